using MViewer.Bluetooth.DeviceSearchData.Components;
using Xunit;

namespace MViewer.Tests.Connection;

/// <summary> A scanned Bluetooth device is known when byte 3 of its address (the first byte after the maker's prefix) is an id in the device base. </summary>
public class BleSearchTests
{
    [Fact]
    public void DeviceIdIsTheFourthAddressByte()
    {
        var advertisement = new AdvertisementViewModel("id", "MV", 0x0000_A1B2C3D4E5F6, -60);

        Assert.Equal(0xD4, AdvertisementViewModel.GetDeviceId(advertisement));
        Assert.True(advertisement.Address == 0xA1B2C3D4E5F6UL);
    }
}
