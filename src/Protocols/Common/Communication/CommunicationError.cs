/*
 * Turns an exception from a device exchange into a CommunicationError. That record pairs a coarse
 * category with the exception itself and with the device id, function code and optional register
 * address of the failed request. Classify first unwraps AggregateException through InnerException,
 * then maps the exception's type to a category. Anything unmatched is Unknown.
 */
using System.IO;
using System.Net.Sockets;
using MViewer.Protocols.Common.Transport;
using MViewer.Protocols.Modbus;
using NModbus;

namespace MViewer.Protocols.Common.Communication;

public enum CommunicationErrorCategory
{
    Unknown,
    Timeout,
    Canceled,
    TransportDisconnected,
    DeviceUnavailable,
    DeviceException,
    ProtocolError,
    CorruptedResponse,
    UnsupportedAddress,
    InterfaceSettingsConflict
}

/// <summary> A failed operation: what went wrong, with which device, function and address. </summary>
public sealed class CommunicationError
{
    internal CommunicationError(CommunicationErrorCategory category, Exception exception, uint deviceId,
        byte functionCode, ushort? address)
    {
        Category = category;
        Exception = exception;
        DeviceId = deviceId;
        FunctionCode = functionCode;
        Address = address;
    }

    public CommunicationErrorCategory Category { get; }
    public Exception Exception { get; }
    public uint DeviceId { get; }
    public byte FunctionCode { get; }
    /// <summary>
    /// Null when the caller of Create passes no address.
    /// </summary>
    public ushort? Address { get; }

    public override string ToString() => $"{Category}: {Exception.Message}";
}

public static class CommunicationErrorClassifier
{
    public static CommunicationError Create(Exception exception, uint deviceId, byte functionCode, ushort? address = null)
        => new(Classify(exception), exception, deviceId, functionCode, address);

    public static CommunicationErrorCategory Classify(Exception exception)
    {
        // Only InnerException is followed, so an aggregate holding several failures is classified
        // by its first. An aggregate with no inner exception reaches the switch and comes out
        // Unknown.
        if (exception is AggregateException { InnerException: { } inner })
            return Classify(inner);

        // Arms are tested top to bottom and also match derived types, so a specific exception must
        // stay above any base type it derives from. OperationCanceledException, for instance, also
        // catches TaskCanceledException.
        return exception switch
        {
            TimeoutException => CommunicationErrorCategory.Timeout,
            OperationCanceledException => CommunicationErrorCategory.Canceled,
            TransportDisconnectedException or ObjectDisposedException => CommunicationErrorCategory.TransportDisconnected,
            SocketException or UnauthorizedAccessException => CommunicationErrorCategory.DeviceUnavailable,
            SlaveException or ModbusAcknowledgeException or ModbusCustomFunctionException => CommunicationErrorCategory.DeviceException,
            UnsupportedAddressException => CommunicationErrorCategory.UnsupportedAddress,
            InterfaceSettingsConflictException => CommunicationErrorCategory.InterfaceSettingsConflict,
            FormatException or InvalidDataException => CommunicationErrorCategory.CorruptedResponse,
            IOException or NotSupportedException => CommunicationErrorCategory.ProtocolError,
            _ => CommunicationErrorCategory.Unknown
        };
    }
}
