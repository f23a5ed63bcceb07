/*
 * Holds one scanned Bluetooth LE device's id, name, address and signal strength for display. Only
 * Rssi can be set from outside, so later advertisements refresh it in place.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using MViewer.Bluetooth.Services;

namespace MViewer.Bluetooth.DeviceSearchData.Components;

public class AdvertisementViewModel : ReactiveObject
{
    [Reactive] public string Id { get; private set; }
    [Reactive] public short Rssi { get; set; }
    [Reactive] public string Name { get; private set; }
    [Reactive] public BluetoothAddress Address { get; private set; }

    public AdvertisementViewModel(string id, string name, ulong address, short rssi)
    {
        Id = id;
        Name = name;
        Rssi = rssi;
        Address = new BluetoothAddress(address);
    }

    /// <summary>
    /// Takes the byte at index 3 of the address in big-endian order. The searcher compares this
    /// byte with the device ids stored in its database.
    /// </summary>
    public static byte GetDeviceId(AdvertisementViewModel advertisement) => advertisement.Address.ToByteArrayBigEndian()[3];
}
