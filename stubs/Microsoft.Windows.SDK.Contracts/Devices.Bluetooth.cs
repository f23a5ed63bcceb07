// Stand-in for Windows.Devices.Bluetooth of the Windows Runtime (package Microsoft.Windows.SDK.Contracts,
// not served here). The radio and the devices are hardware: here there is no adapter and no device.
using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode
    {
        Cached,
        Uncached,
    }

    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected,
    }

    public sealed class BluetoothAdapter
    {
        private BluetoothAdapter() { }

        /// <summary>No Bluetooth adapter exists here: the result is null.</summary>
        public static IAsyncOperation<BluetoothAdapter> GetDefaultAsync() =>
            AsyncOperation<BluetoothAdapter>.FromResult(null);
    }

    /// <summary>A Bluetooth LE device; none can be opened here.</summary>
    public sealed class BluetoothLEDevice : IDisposable
    {
        private BluetoothLEDevice() { }

        /// <summary>No device is reachable here: the result is null.</summary>
        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId) =>
            AsyncOperation<BluetoothLEDevice>.FromResult(null);

        /// <summary>No device is reachable here: the result is null.</summary>
        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress) =>
            AsyncOperation<BluetoothLEDevice>.FromResult(null);

        public string DeviceId { get; } = string.Empty;

        public string Name { get; } = string.Empty;

        public ulong BluetoothAddress { get; }

        public BluetoothConnectionStatus ConnectionStatus => BluetoothConnectionStatus.Disconnected;

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        public DeviceInformation DeviceInformation { get; } = new DeviceInformation();

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode) =>
            AsyncOperation<GattDeviceServicesResult>.FromResult(GattDeviceServicesResult.Unreachable);

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid, BluetoothCacheMode cacheMode) =>
            AsyncOperation<GattDeviceServicesResult>.FromResult(GattDeviceServicesResult.Unreachable);

        public void Dispose() { }
    }
}
