/*
 * Talks Modbus to one unit over a shared transport: each public read or write builds a request PDU
 * and passes it to Execute. Execute sends it through the RTU or TCP framing under the client's
 * lock, checks the function code of the answer and hands the data to a per-function parser.
 * Timeouts and damaged answers are retried; device exceptions, argument errors and cancellation
 * end the operation at once. The synchronous methods turn the outcome into a CommunicationResult,
 * while the custom-function methods run on the thread pool and rethrow the error, keeping its
 * stack.
 */
using System.IO;
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Common.Transport;
using NModbus;

namespace MViewer.Protocols.Modbus;

/// <summary>
/// Modbus master for one device: builds the function requests, checks the answers, and repeats a
/// failed attempt (no answer or a damaged one) RetriesCount times.
/// </summary>
public class ModbusProtocol : ICommunicationProtocol, IModbusCustomFunctionProtocol
{
    /// <summary>
    /// Standard Modbus function codes. Check maps device exceptions for exactly these codes to
    /// NModbus SlaveException, and for any other code to ModbusCustomFunctionException.
    /// </summary>
    private const byte ReadHoldingRegistersFunction = 3;
    private const byte WriteSingleRegisterFunction = 6;
    private const byte WriteMultipleRegistersFunction = 16;
    private const byte ReportServerIdFunction = 17;
    private const byte ReadFileRecordFunction = 20;

    private readonly ITransportClient _client;
    private readonly ModbusFraming _framing;
    private readonly byte _unitId;
    private bool _disposed;

    private protected ModbusProtocol(ITransportClient client, uint deviceId, byte unitId, ModbusFraming framing)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        DeviceId = deviceId;
        _unitId = unitId;
        _framing = framing;
    }

    /// <summary>
    /// The unit address is the low byte of unitId (300 gives 44), while DeviceId keeps the full
    /// value for error reports.
    /// </summary>
    public static ModbusProtocol CreateRtu(ITransportClient client, uint unitId)
        => new(client, unitId, (byte)unitId, new ModbusRtuFraming());

    public static ModbusProtocol CreateTcp(ITransportClient client, uint unitId)
        => new(client, unitId, (byte)unitId, new ModbusTcpFraming());

    /// <summary>
    /// Attempts are RetriesCount + 1; a negative value still gives one attempt.
    /// </summary>
    public int RetriesCount { get; set; }

    /// <summary>
    /// Waited before each retry, never before the first attempt.
    /// </summary>
    public int WaitToRetryMilliseconds { get; set; }

    public uint DeviceId { get; }

    /// <summary>
    /// 125 registers is the Modbus limit for function 3.
    /// </summary>
    public ushort MaximumReadHoldingRegisters => 125;

    public CommunicationResult<byte[]> ReadHoldingRegisters(ushort address, ushort registersCount)
    {
        return Execute(ReadHoldingRegistersFunction, address, () =>
        {
            // The check runs inside the request builder, within Execute's try. A bad count is
            // therefore returned as a failed result through the classifier, not thrown to the
            // caller.
            if (registersCount is 0 or > 125)
                throw new ArgumentOutOfRangeException(nameof(registersCount));
            // For 10 registers CountedData expects a byte count of 20, i.e. 21 data bytes after
            // the function code.
            return [(byte)(address >> 8), (byte)address, (byte)(registersCount >> 8), (byte)registersCount];
        }, ResponseShape.ByteCount, data => CountedData(data, registersCount * 2), CancellationToken.None).ToResult(this, ReadHoldingRegistersFunction, address);
    }

    public CommunicationResult<bool> WriteSingleRegister(ushort address, ushort value)
    {
        return Execute(WriteSingleRegisterFunction, address,
            () => [(byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value],
            ResponseShape.Fixed(4), _ => true, CancellationToken.None).ToResult(this, WriteSingleRegisterFunction, address);
    }

    public CommunicationResult<bool> WriteMultipleRegisters(ushort address, byte[] data)
    {
        return Execute(WriteMultipleRegistersFunction, address, () =>
        {
            // 246 bytes is 123 registers, the Modbus limit for function 16.
            if (data == null || data.Length == 0 || data.Length % 2 != 0 || data.Length > 246)
                throw new ArgumentException("Нужно чётное число байт, от 2 до 246.", nameof(data));
            int count = data.Length / 2;
            // Address, register count and byte count precede the data; 4 bytes give count 2 and
            // byte count 4.
            byte[] head = [(byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count, (byte)data.Length];
            return head.Concat(data).ToArray();
        }, ResponseShape.Fixed(4), _ => true, CancellationToken.None).ToResult(this, WriteMultipleRegistersFunction, address);
    }

    public CommunicationResult<byte[]> ReadDeviceInformation()
    {
        // Function 17 sends no data, and its byte count is checked only against the answer's own
        // length.
        return Execute(ReportServerIdFunction, null, () => [], ResponseShape.ByteCount,
            data => CountedData(data, null), CancellationToken.None).ToResult(this, ReportServerIdFunction, null);
    }

    public CommunicationResult<byte[]> ReadFileRecord(uint recordNumber, byte recordLength)
    {
        // The high 16 bits pick the file and the low 16 the record: 0x00020005 is file 2, record
        // 5. An odd length is rounded up to whole registers, so 5 bytes read 3 registers.
        ushort file = (ushort)(recordNumber >> 16);
        ushort record = (ushort)recordNumber;
        int registers = (recordLength + 1) / 2;
        return Execute(ReadFileRecordFunction, record,
            () => [7, 6, (byte)(file >> 8), (byte)file, (byte)(record >> 8), (byte)record, 0, (byte)registers],
            ResponseShape.ByteCount, data =>
            {
                // For 3 registers the answer's byte count must be 8 and the sub-response length 7,
                // followed by reference type 6. Take(recordLength) then drops the padding byte of
                // an odd length.
                var body = CountedData(data, registers * 2 + 2);
                if (body[0] != registers * 2 + 1 || body[1] != 6)
                    throw new IOException($"Unexpected byte count. Expected {registers * 2 + 1}, received {body[0]}.");
                return body.Skip(2).Take(recordLength).ToArray();
            }, CancellationToken.None).ToResult(this, ReadFileRecordFunction, record);
    }

    /// <summary>
    /// The answer must have exactly expectedResponseDataLength data bytes; the overload below
    /// instead expects a leading byte count.
    /// </summary>
    public Task<byte[]> ExecuteCustomFunctionAsync(byte functionCode, byte[] requestData, int expectedResponseDataLength,
        CancellationToken cancellationToken)
        => CustomAsync(functionCode, requestData, ResponseShape.Fixed(expectedResponseDataLength), cancellationToken);

    public Task<byte[]> ExecuteCustomFunctionAsync(byte functionCode, byte[] requestData, CancellationToken cancellationToken)
        => CustomAsync(functionCode, requestData, ResponseShape.ByteCount, cancellationToken);

    /// <summary>
    /// Execute blocks, holding the lock and waiting out retry delays, so it runs on the thread
    /// pool. The stored error is rethrown with its original stack, which is what lets callers catch
    /// TimeoutException or read exception codes.
    /// </summary>
    private Task<byte[]> CustomAsync(byte functionCode, byte[] requestData, ResponseShape shape, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            var (value, error) = Execute(functionCode, null, () => requestData ?? [], shape, data =>
            {
                if (shape.FixedDataLength is { } length && data.Length != length)
                    throw new ModbusCustomFunctionException(functionCode, null,
                        $"Unexpected byte count of function 0x{functionCode:X2}. Expected {length}, received {data.Length}.");
                return data;
            }, cancellationToken);
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return value;
        }, cancellationToken);
    }

    /// <summary> One request with its retries; the answer's data (after the function code) goes to parse. </summary>
    private (T Value, Exception? Error) Execute<T>(byte function, ushort? address, Func<byte[]> request, ResponseShape shape,
        Func<byte[], T> parse, CancellationToken cancellationToken)
    {
        // Holds the last error for Record(false) and the caller; each attempt that is retried
        // overwrites it.
        Exception? last = null;
        for (int attempt = 0; attempt <= Math.Max(0, RetriesCount); attempt++)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (_disposed) throw new ObjectDisposedException(GetType().Name);
                // If the token fires during the delay, Wait may throw an AggregateException; the
                // general catch unwraps it to the inner exception.
                if (attempt > 0 && WaitToRetryMilliseconds > 0)
                    Task.Delay(WaitToRetryMilliseconds, cancellationToken).Wait(cancellationToken);

                // request() is called again on every attempt.
                byte[] pdu = new[] { function }.Concat(request()).ToArray();
                byte[] answer;
                // The lock serializes exchanges with other users of the same client. Discarding
                // the input buffer stops a late answer from an earlier timed-out attempt from
                // being read as this one's.
                lock (_client.SyncRoot)
                {
                    var stream = _client.Transport;
                    stream.ReadTimeout = _client.ReadTimeout;
                    stream.WriteTimeout = _client.WriteTimeout;
                    stream.DiscardInBuffer();
                    answer = _framing.Exchange(stream, _unitId, pdu, shape);
                }

                // Parse errors such as a wrong byte count are IOExceptions and are retried.
                // Metrics count one success or one failure per operation, not per attempt.
                var value = parse(Check(function, answer));
                Record(true);
                return (value, null);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException && e is not TransportDisconnectedException)
            {
                last = e;
            }
            catch (Exception e)
            {
                last = e is AggregateException { InnerException: { } inner } ? inner : e;
                break;
            }
        }

        Record(false);
        // Reached when every attempt failed or a non-retryable error broke the loop; the value is
        // only a placeholder beside the error.
        return (default!, last);
    }

    /// <summary> The answer's data, or the exception the device sent instead. </summary>
    private byte[] Check(byte function, byte[] answer)
    {
        // An exception answer carries the function code with its top bit set, so function 0x41
        // comes back as 0xC1, followed by the code. Code 05 becomes ModbusAcknowledgeException for
        // any function; ModbusExceptionCodes.TryGet reads the code from all three exception types.
        if (answer.Length >= 2 && answer[0] == (function | 0x80))
        {
            byte code = answer[1];
            if (code == ModbusExceptionCodes.Acknowledge)
                throw new ModbusAcknowledgeException(_unitId, function);
            if (function is not (ReadHoldingRegistersFunction or WriteSingleRegisterFunction or WriteMultipleRegistersFunction
                or ReportServerIdFunction or ReadFileRecordFunction))
                throw new ModbusCustomFunctionException(function, code,
                    $"Устройство отклонило функцию 0x{function:X2}: код исключения {code:X2}.");
            throw new SlaveException(_unitId, answer[0], code);
        }

        // A wrong function code is an IOException, so the attempt is retried.
        if (answer.Length == 0 || answer[0] != function)
            throw new IOException($"Received response with unexpected Function Code. Expected {function}, received {(answer.Length == 0 ? "nothing" : answer[0].ToString())}.");

        return answer.Skip(1).ToArray();
    }

    /// <summary> Data that starts with its byte count; the count must match when it is known. </summary>
    private static byte[] CountedData(byte[] data, int? expected)
    {
        // The first byte must equal the number of bytes after it, and also `expected` when given:
        // 05 plus five bytes passes and returns those five.
        if (data.Length == 0 || data[0] != data.Length - 1 || expected is { } count && data[0] != count)
            throw new IOException($"Unexpected byte count. Expected {expected ?? data.Length - 1}, received {(data.Length == 0 ? 0 : data[0])}.");
        return data.Skip(1).ToArray();
    }

    /// <summary>
    /// Metrics are recorded only when the client is a DeviceSession.
    /// </summary>
    private void Record(bool success) => (_client as DeviceSession)?.Metrics.RecordLogicalOperation(success);

    /// <summary>
    /// Only sets the flag; a later Execute reports ObjectDisposedException as its error without
    /// touching the transport.
    /// </summary>
    public void Dispose() => _disposed = true;
}

internal static class ExecuteResultExtensions
{
    /// <summary>
    /// Success wraps the value; a failure is classified with this protocol's DeviceId, the function
    /// and the register or record address (null when there is none).
    /// </summary>
    public static CommunicationResult<T> ToResult<T>(this (T Value, Exception? Error) outcome, ICommunicationProtocol protocol,
        byte function, ushort? address)
        => outcome.Error is null
            ? CommunicationResult<T>.Success(outcome.Value)
            : CommunicationErrorClassifier.Create(outcome.Error, protocol.DeviceId, function, address);
}
