// Stand-in for Windows.Devices.Bluetooth.Advertisement of the Windows Runtime (package
// Microsoft.Windows.SDK.Contracts, not served here). The watcher listens to the radio; with no
// adapter here it hears no device, so Received is never raised.
using Windows.Foundation;

namespace Windows.Devices.Bluetooth.Advertisement
{
    public sealed class BluetoothLEAdvertisement
    {
        internal BluetoothLEAdvertisement() { }

        public string LocalName { get; } = string.Empty;
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        private BluetoothLEAdvertisementReceivedEventArgs() { }

        public BluetoothLEAdvertisement Advertisement { get; } = new BluetoothLEAdvertisement();

        public ulong BluetoothAddress { get; }

        public short RawSignalStrengthInDBm { get; }
    }

    public sealed class BluetoothLEAdvertisementWatcher
    {
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

        /// <summary>Starts listening; no device is heard here.</summary>
        public void Start() { }

        /// <summary>Stops listening.</summary>
        public void Stop() { }
    }
}
