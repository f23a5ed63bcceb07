/*
 * Carries the outcome of a pairing attempt as a result, an exception, both or neither. The
 * searcher reads the status from Result, or else shows the exception's message.
 */
using System;
using Windows.Devices.Enumeration;

namespace MViewer.Bluetooth.DeviceSearcher;

public class DevicePairingResultWithException
{
    public DevicePairingResult? Result { get; set; }
    public Exception? Exception { get; set; }

    public DevicePairingResultWithException(DevicePairingResult? result = null, Exception? exception = null)
    {
        Result = result;
        Exception = exception;
    }
}
