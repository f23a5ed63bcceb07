using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Bluetooth.Device;
using MViewer.Bluetooth.DeviceSearchData.Components;
using MViewer.Bluetooth.Services;
using Xunit;

namespace MViewer.Tests.Connection;

/// <summary> Searching and pairing a Bluetooth device, with the services the program takes from its container. </summary>
public class BleSearchTests
{
    /// <summary> A scanned device is known when byte 3 of its address (the first byte after the maker's prefix) is an id in the device base. </summary>
    [Fact]
    public void DeviceIdIsTheFourthAddressByte()
    {
        var advertisement = new AdvertisementViewModel("id", "MV", 0x0000_A1B2C3D4E5F6, -60);

        Assert.Equal(0xD4, AdvertisementViewModel.GetDeviceId(advertisement));
        Assert.True(advertisement.Address == 0xA1B2C3D4E5F6UL);
    }

    [Fact]
    public async Task DeviceThatCannotBeOpenedIsNotPaired()
    {
        var device = Locator.ServiceProvider.GetRequiredService<BleDeviceViewModel>();
        var advertisement = new AdvertisementViewModel("BluetoothLE#absent", "MV", 0x0000_A1B2C3D4E5F6, -60);

        var pairing = await device.Pair(advertisement).Timeout(TimeSpan.FromSeconds(5));

        Assert.Null(pairing.Result);
        Assert.Null(pairing.Exception);
        Assert.False(Locator.ServiceProvider.GetRequiredService<BleService>().IsPaired);
    }
}
