/*
 * Pairs a SignalWriteStatus with a message text; both are set once in the constructor and are
 * read-only afterwards.
 */
namespace MViewer.SignalGenerator.Models
{
    public sealed class SignalWriteResult
    {
        public SignalWriteResult(SignalWriteStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public SignalWriteStatus Status { get; }

        public string Message { get; }
    }
}
