using System.Runtime.ExceptionServices;

namespace MViewer.Protocols.Common.Events;

/// <summary> Outcome of one protocol operation: its function code, and either data or the exception. </summary>
public class ProtocolEventArgs : EventArgs
{
    public enum ProtocolEventArgType
    {
        RequestResponse
    }

    public ProtocolEventArgs(byte functionCode)
    {
        FunctionCode = functionCode;
        Type = ProtocolEventArgType.RequestResponse;
    }

    public ProtocolEventArgs(ProtocolEventArgType type)
    {
        Type = type;
    }

    public ProtocolEventArgType Type { get; }

    public byte FunctionCode { get; }

    public byte[]? Data { get; private set; }

    public Exception? Exception { get; private set; }

    public bool IsSuccess => Exception is null;

    public ProtocolEventArgs WithData(byte[] data)
    {
        Data = data;
        return this;
    }

    public ProtocolEventArgs WithException(Exception exception)
    {
        Exception = exception;
        return this;
    }

    /// <summary> Rethrows the failure with its original stack. </summary>
    public void ThrowIfFailed()
    {
        if (Exception is not null)
            ExceptionDispatchInfo.Capture(Exception).Throw();
    }
}
