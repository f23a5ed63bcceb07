/*
 * Saw signal direction: Up (0) or Down (1).
 */
namespace MViewer.SignalGenerator.Models;

public enum SawDirection
{
    Up,
    Down
}
