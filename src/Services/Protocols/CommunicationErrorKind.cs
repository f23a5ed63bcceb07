namespace MViewer.Services.Protocols;

/// <summary> Вид ошибки связи с устройством</summary>
public enum CommunicationErrorKind
{
    /// <summary>
    /// Other covers failures that fit none of the specific kinds.
    /// </summary>
    Timeout,
    NoConnection,
    DeviceError,
    InvalidResponse,
    UnsupportedAddress,
    Other
}
