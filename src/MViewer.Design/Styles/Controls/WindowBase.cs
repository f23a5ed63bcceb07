using System.Windows;

namespace MViewer.Design.Styles.Controls;

/// <summary>
/// The base of the program's windows (MViewer.Themes.ViewerWindow derives from it).
/// </summary>
public class WindowBase : Window
{
}
