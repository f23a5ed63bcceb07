using NModbus;

namespace MViewer.Protocols.Modbus;

/// <summary> Exception code 05: the device has taken the request and is still working on it. </summary>
public class ModbusAcknowledgeException : Exception
{
    public ModbusAcknowledgeException(byte slaveAddress, byte functionCode)
        : base($"Устройство {slaveAddress} приняло запрос функции 0x{functionCode:X2} и ещё выполняет его (код 05).")
    {
        SlaveAddress = slaveAddress;
        FunctionCode = functionCode;
    }

    public byte SlaveAddress { get; }
    public byte FunctionCode { get; }
}

/// <summary> A manufacturer function failed: the device refused it with a code, or its answer did not fit. </summary>
public class ModbusCustomFunctionException : Exception
{
    public ModbusCustomFunctionException(byte functionCode, byte? exceptionCode, string message)
        : base(message)
    {
        FunctionCode = functionCode;
        ExceptionCode = exceptionCode;
    }

    public byte FunctionCode { get; }
    public byte? ExceptionCode { get; }
}

public static class ModbusExceptionCodes
{
    public const byte Acknowledge = 5;
    public const byte GatewayPathUnavailable = 10;
    public const byte GatewayTargetDeviceFailedToRespond = 11;

    /// <summary> The exception code the device sent, looked up through wrapping exceptions. </summary>
    public static bool TryGet(Exception? exception, out byte code)
    {
        switch (exception)
        {
            case null:
                code = 0;
                return false;
            case SlaveException slave:
                code = slave.SlaveExceptionCode;
                return true;
            case ModbusAcknowledgeException:
                code = Acknowledge;
                return true;
            case ModbusCustomFunctionException { ExceptionCode: { } custom }:
                code = custom;
                return true;
            case AggregateException aggregate:
                foreach (var inner in aggregate.Flatten().InnerExceptions)
                    if (TryGet(inner, out code))
                        return true;
                code = 0;
                return false;
            default:
                return TryGet(exception.InnerException, out code);
        }
    }

    /// <summary> Codes 10 and 11: a gateway could not reach the device, so the device never answered. </summary>
    public static bool IsGatewayError(Exception? exception)
        => TryGet(exception, out var code) && code is GatewayPathUnavailable or GatewayTargetDeviceFailedToRespond;
}
