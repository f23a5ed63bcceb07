using System.Windows.Input;
using System.Windows.Media;

namespace MViewer;

/// <summary>
/// Moving the program's borderless windows by their header: a press in the top strip drags the
/// window; a maximized window is first restored under the cursor, keeping the grab point; a
/// double click toggles maximized. Presses that a control in the strip handles are left alone.
/// </summary>
public static class WindowDragRestoreBehavior
{
    public const double DefaultHeaderHeight = 40;

    /// <summary>Handles header presses on the window itself.</summary>
    public static void Attach(Window window, double headerHeight = DefaultHeaderHeight)
    {
        window.MouseLeftButtonDown += (_, e) =>
        {
            // A window that also calls HandleMouseLeftButtonDown from its own handler has already
            // marked the press handled, so it is not dragged twice.
            if (!e.Handled)
                HandleMouseLeftButtonDown(window, e, headerHeight);
        };
    }

    public static void HandleMouseLeftButtonDown(Window window, MouseButtonEventArgs e, double headerHeight = DefaultHeaderHeight)
    {
        Point position = e.GetPosition(window);
        if (position.Y > headerHeight || e.ButtonState != MouseButtonState.Pressed)
            return;

        e.Handled = true;
        if (e.ClickCount == 2)
        {
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            return;
        }

        if (window.WindowState == WindowState.Maximized)
        {
            double ratio = window.ActualWidth > 0 ? position.X / window.ActualWidth : 0.5;
            Point cursor = window.PointToScreen(position);
            Matrix fromDevice = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            cursor = fromDevice.Transform(cursor);

            window.WindowState = WindowState.Normal;
            double width = window.RestoreBounds.IsEmpty ? window.Width : window.RestoreBounds.Width;
            window.Left = cursor.X - width * ratio;
            window.Top = cursor.Y - position.Y;
        }

        window.DragMove();
    }
}
