// Stand-in for Windows.Devices.Enumeration of the Windows Runtime (package Microsoft.Windows.SDK.Contracts,
// not served here). Pairing talks to a device; none is found here, so pairing fails.
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceAccessStatus
    {
        Allowed,
        DeniedBySystem,
    }

    public enum DevicePairingResultStatus
    {
        Paired,
        AlreadyPaired,
        Failed,
    }

    [System.Flags]
    public enum DevicePairingKinds
    {
        None = 0,
        ProvidePin = 4,
    }

    public sealed class DevicePairingResult
    {
        internal DevicePairingResult(DevicePairingResultStatus status) => Status = status;

        public DevicePairingResultStatus Status { get; }
    }

    public sealed class DevicePairingRequestedEventArgs
    {
        internal DevicePairingRequestedEventArgs() { }

        /// <summary>No device asks for a PIN here, so there is no one to hand it to.</summary>
        public void Accept(string pin) { }
    }

    public sealed class DeviceInformationCustomPairing
    {
        internal DeviceInformationCustomPairing() { }

        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        /// <summary>No device answers here, so pairing fails.</summary>
        public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported) =>
            AsyncOperation<DevicePairingResult>.FromResult(new DevicePairingResult(DevicePairingResultStatus.Failed));
    }

    public sealed class DeviceInformationPairing
    {
        internal DeviceInformationPairing() { }

        public bool CanPair => false;

        public bool IsPaired => false;

        public DeviceInformationCustomPairing Custom { get; } = new DeviceInformationCustomPairing();

        /// <summary>Nothing is paired here, so there is nothing to undo; the result says whether a pairing was removed.</summary>
        public IAsyncOperation<bool> UnpairAsync() => AsyncOperation<bool>.FromResult(false);
    }

    public sealed class DeviceInformation
    {
        internal DeviceInformation() { }

        public DeviceInformationPairing Pairing { get; } = new DeviceInformationPairing();
    }
}
