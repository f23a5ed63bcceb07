// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile of the Windows Runtime (package
// Microsoft.Windows.SDK.Contracts, not served here). GATT talks to a device; with none here every
// read, write and lookup reports it unreachable.
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable,
    }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        None = 0,
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16,
    }

    public enum GattWriteOption
    {
        WriteWithResponse,
        WriteWithoutResponse,
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None,
        Notify,
    }

    public sealed class GattDeviceServicesResult
    {
        internal static readonly GattDeviceServicesResult Unreachable = new GattDeviceServicesResult();

        private GattDeviceServicesResult() { }

        public GattCommunicationStatus Status => GattCommunicationStatus.Unreachable;

        public IReadOnlyList<GattDeviceService> Services { get; } = Array.Empty<GattDeviceService>();
    }

    public sealed class GattCharacteristicsResult
    {
        internal static readonly GattCharacteristicsResult Unreachable = new GattCharacteristicsResult();

        private GattCharacteristicsResult() { }

        public GattCommunicationStatus Status => GattCommunicationStatus.Unreachable;

        public IReadOnlyList<GattCharacteristic> Characteristics { get; } = Array.Empty<GattCharacteristic>();
    }

    public sealed class GattReadResult
    {
        internal static readonly GattReadResult Unreachable = new GattReadResult();

        private GattReadResult() { }

        public GattCommunicationStatus Status => GattCommunicationStatus.Unreachable;

        public IBuffer Value { get; } = new DataWriter().DetachBuffer();
    }

    public sealed class GattValueChangedEventArgs
    {
        private GattValueChangedEventArgs() { }

        public IBuffer CharacteristicValue { get; } = new DataWriter().DetachBuffer();
    }

    /// <summary>A service of a device; none exists here.</summary>
    public sealed class GattDeviceService : IDisposable
    {
        private GattDeviceService() { }

        public Guid Uuid { get; }

        public IAsyncOperation<DeviceAccessStatus> RequestAccessAsync() =>
            AsyncOperation<DeviceAccessStatus>.FromResult(DeviceAccessStatus.DeniedBySystem);

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode) =>
            AsyncOperation<GattCharacteristicsResult>.FromResult(GattCharacteristicsResult.Unreachable);

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid, BluetoothCacheMode cacheMode) =>
            AsyncOperation<GattCharacteristicsResult>.FromResult(GattCharacteristicsResult.Unreachable);

        public void Dispose() { }
    }

    /// <summary>A characteristic of a device; none exists here.</summary>
    public sealed class GattCharacteristic
    {
        private GattCharacteristic() { }

        public Guid Uuid { get; }

        public GattDeviceService Service { get; }

        public GattCharacteristicProperties CharacteristicProperties => GattCharacteristicProperties.None;

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public IAsyncOperation<GattReadResult> ReadValueAsync() =>
            AsyncOperation<GattReadResult>.FromResult(GattReadResult.Unreachable);

        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption) =>
            AsyncOperation<GattCommunicationStatus>.FromResult(GattCommunicationStatus.Unreachable);

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(
            GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue) =>
            AsyncOperation<GattCommunicationStatus>.FromResult(GattCommunicationStatus.Unreachable);
    }
}
