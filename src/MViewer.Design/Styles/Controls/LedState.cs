namespace MViewer.Design.Styles.Controls;

/// <summary>
/// The colour a LedControl shows: Default is off.
/// </summary>
public enum LedState
{
    Default,
    Green,
    Yellow,
    Red
}
