/*
 * Wraps an ICommunicationProtocol behind the application protocol interface. Each register or file
 * operation forwards to the wrapped protocol, tags the outcome with its Modbus function code and
 * pushes it to OperationComplete as a ProtocolEventArgs. Reads come back as plain byte arrays,
 * writes either return or drop the event arguments, and custom function calls pass straight
 * through without events. The adapter owns the wrapped protocol and disposes it along with itself.
 */
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Common.Events;
using MViewer.Protocols.Modbus;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace MViewer.Services.Protocols;

public sealed class ApplicationProtocolAdapter : IApplicationProtocol, IDisposable, IModbusCustomFunctionProtocol
{
    private bool _disposed;
    /// <summary>
    /// A hot subject shared by all operations, so subscribers only see events raised after they
    /// subscribe.
    /// </summary>
    private readonly Subject<ProtocolEventArgs> _operations = new();

    public ApplicationProtocolAdapter(ICommunicationProtocol protocol)
    {
        CommunicationProtocol = protocol ?? throw new ArgumentNullException(nameof(protocol));
    }

    public ICommunicationProtocol CommunicationProtocol { get; }
    public bool IsDisposed => _disposed;

    public IObservable<ProtocolEventArgs> OperationComplete => _operations.AsObservable();

    public int RetriesCount
    {
        get => CommunicationProtocol.RetriesCount;
        set => CommunicationProtocol.RetriesCount = value;
    }

    public int WaitToRetryMilliseconds
    {
        get => CommunicationProtocol.WaitToRetryMilliseconds;
        set => CommunicationProtocol.WaitToRetryMilliseconds = value;
    }

    public byte[] ReadHoldingRegisters(ushort address, ushort registersCount)
    {
        // Function code 3 is Modbus Read Holding Registers. A failed read yields an empty array,
        // so the error is visible only in the published event.
        return Adapt(CommunicationProtocol.ReadHoldingRegisters(address, registersCount),
            3);
    }

    public void WriteSingleRegister(ushort address, ushort value)
    {
        // The event arguments are published but not returned, so failures reach only
        // OperationComplete subscribers.
        Publish(CommunicationProtocol.WriteSingleRegister(address, value),
            6);
    }

    public ProtocolEventArgs WriteMultipleRegisters(ushort address, byte[] data)
    {
        return Publish(CommunicationProtocol.WriteMultipleRegisters(address, data),
            16);
    }

    public byte[] ReadDeviceInformation()
    {
        return Adapt(CommunicationProtocol.ReadDeviceInformation(),
            17);
    }

    public byte[] ReadFileRecord(uint recordNumber, byte recordLength)
    {
        return Adapt(CommunicationProtocol.ReadFileRecord(recordNumber, recordLength),
            20);
    }

    /// <summary>
    /// Does the same read as ReadFileRecord but returns the full result, so callers can tell a
    /// failure from empty data.
    /// </summary>
    public CommunicationResult<byte[]> TryReadFileRecord(uint recordNumber, byte recordLength)
    {
        CommunicationResult<byte[]> result =
            CommunicationProtocol.ReadFileRecord(recordNumber, recordLength);
        _operations.OnNext(ToEventArgs(result, 20));
        return result;
    }

    public Task<byte[]> ExecuteCustomFunctionAsync(
        byte functionCode,
        byte[] requestData,
        int expectedResponseDataLength,
        CancellationToken cancellationToken)
    {
        return GetCustomProtocol().ExecuteCustomFunctionAsync(
            functionCode,
            requestData,
            expectedResponseDataLength,
            cancellationToken);
    }

    public Task<byte[]> ExecuteCustomFunctionAsync(
        byte functionCode,
        byte[] requestData,
        CancellationToken cancellationToken)
    {
        return GetCustomProtocol().ExecuteCustomFunctionAsync(
            functionCode,
            requestData,
            cancellationToken);
    }

    private IModbusCustomFunctionProtocol GetCustomProtocol()
    {
        // Custom functions need the wrapped protocol itself to implement
        // IModbusCustomFunctionProtocol. Otherwise each call throws NotSupportedException.
        return CommunicationProtocol as IModbusCustomFunctionProtocol
               ?? throw new NotSupportedException(
                   "Выбранный протокол не поддерживает пользовательские функции Modbus.");
    }

    private byte[] Adapt(CommunicationResult<byte[]> result, byte functionCode)
    {
        ProtocolEventArgs args = ToEventArgs(result, functionCode);
        _operations.OnNext(args);

        return result.IsSuccess ? result.Value : [];
    }

    private ProtocolEventArgs Publish(CommunicationResult<bool> result, byte functionCode)
    {
        ProtocolEventArgs args = ToEventArgs(result, functionCode);
        _operations.OnNext(args);
        return args;
    }

    private static ProtocolEventArgs ToEventArgs<T>(
        CommunicationResult<T> result,
        byte functionCode)
    {
        var args = new ProtocolEventArgs(functionCode);

        // A failure attaches the exception. A success attaches data only for byte-array results,
        // so write events from Publish carry neither.
        if (!result.IsSuccess)
            args.WithException(result.Error.Exception);
        else if (result.Value is byte[] data)
            args.WithData(data);

        return args;
    }

    public void Dispose()
    {
        if (_disposed) return;

        // Set first so that a repeated Dispose returns early. The subject completes before it is
        // disposed, so subscribers get OnCompleted.
        _disposed = true;
        _operations.OnCompleted();
        _operations.Dispose();
        CommunicationProtocol.Dispose();
    }
}
