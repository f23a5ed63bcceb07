namespace MViewer;

/// <summary> Причина записи параметров в журнал </summary>
public enum ParamsLogReason
{
    /// <summary>
    /// Stored as the underlying integer, so reordering members changes the meaning of already
    /// logged values.
    /// </summary>
    Reading,
    Editing,
    SignalGenerator,
    OutOfBounds,
    Crash,
    ReadingError
}
