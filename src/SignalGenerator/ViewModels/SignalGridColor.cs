/*
 * Four grid colour choices for a signal plot.
 */
namespace MViewer.SignalGenerator.ViewModels;

public enum SignalGridColor
{
    LightGray,
    Gray,
    BlueGray,
    GreenGray
}
