namespace MViewer.Protocols.Common.Communication;

/// <summary> Register exchange with one device; every call returns its outcome instead of throwing. </summary>
public interface ICommunicationProtocol : IDisposable
{
    /// <summary> Repeats after a failed attempt (no answer or a damaged one) </summary>
    int RetriesCount { get; set; }

    int WaitToRetryMilliseconds { get; set; }

    /// <summary> Адрес устройства (Unit ID или идентификатор ответа CAN) </summary>
    uint DeviceId { get; }

    /// <summary> Наибольшее число регистров в одном запросе чтения </summary>
    ushort MaximumReadHoldingRegisters { get; }

    /// <summary> Registers as big-endian bytes, two per register </summary>
    CommunicationResult<byte[]> ReadHoldingRegisters(ushort address, ushort registersCount);

    CommunicationResult<bool> WriteSingleRegister(ushort address, ushort value);

    CommunicationResult<bool> WriteMultipleRegisters(ushort address, byte[] data);

    /// <summary> The device's answer to function 0x11 after its byte count </summary>
    CommunicationResult<byte[]> ReadDeviceInformation();

    /// <summary> Record of function 0x14: file number in the high word, record number in the low word; the length is in bytes </summary>
    CommunicationResult<byte[]> ReadFileRecord(uint recordNumber, byte recordLength);
}

/// <summary> Manufacturer functions of Modbus (e.g. 0x41, the device map) </summary>
public interface IModbusCustomFunctionProtocol
{
    /// <summary> Returns the answer data after the function code, which must be exactly that long </summary>
    Task<byte[]> ExecuteCustomFunctionAsync(byte functionCode, byte[] requestData, int expectedResponseDataLength,
        CancellationToken cancellationToken);

    /// <summary> The answer starts with its byte count, as the standard reading functions do; it is returned whole </summary>
    Task<byte[]> ExecuteCustomFunctionAsync(byte functionCode, byte[] requestData, CancellationToken cancellationToken);
}
