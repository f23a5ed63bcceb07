using NModbus.IO;

namespace MViewer.Protocols.Common.Bluetooth;

/// <summary> A paired BLE device whose notifying characteristic serves as a byte stream. </summary>
public interface IBlePairableService : IStreamResource
{
    bool IsPaired { get; }

    Task<bool> SubscribeAsync(Guid characteristic);
}

/// <summary> GATT client of one BLE device. </summary>
public interface IBleService : IBlePairableService
{
    Task<byte[]> ReadAsync(Guid characteristic);

    Task<bool> WriteAsync(Guid characteristic, byte[] data);
}
