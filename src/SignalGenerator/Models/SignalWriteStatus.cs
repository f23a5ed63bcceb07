/*
 * Result of a signal write request: Enqueued or Rejected.
 */
namespace MViewer.SignalGenerator.Models;

public enum SignalWriteStatus
{
    Enqueued,
    Rejected
}
