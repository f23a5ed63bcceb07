/*
 * Six colour choices for a signal plot.
 */
namespace MViewer.SignalGenerator.ViewModels;

public enum SignalPlotColor
{
    Blue,
    Green,
    Orange,
    Red,
    Purple,
    Gray
}
