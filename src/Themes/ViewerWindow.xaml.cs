/*
 * A window that hides instead of closing, so its instance is kept for reuse.
 */
using System.ComponentModel;
using System.Windows;
using MViewer.Design.Styles.Controls;

namespace MViewer.Themes;

public class ViewerWindow : WindowBase
{
    static ViewerWindow()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewerWindow),
            new FrameworkPropertyMetadata(typeof(ViewerWindow)));
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Set before the base call, which then sees the close already cancelled.
        e.Cancel = true;
        Hide();
        base.OnClosing(e);
    }
}
