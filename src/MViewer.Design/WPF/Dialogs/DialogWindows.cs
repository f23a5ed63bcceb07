/*
 * Each Dialog becomes a WPF Window, and Present blocks in ShowDialog until that window closes.
 * Present picks the active window as owner, fills the window with the result of View, and links
 * the two ways a dialog can end through one local flag. Dialog.CloseView closes the window when
 * the manager closes the dialog, and the window's Closed event sends a close by the user back as
 * Dialog.Cancel. The flag keeps either path from setting off the other. Message dialogs get
 * wrapped text and a right-aligned row of buttons whose clicks go to Dialog.Press.
 */
using System.Windows;
using System.Windows.Controls;
using MViewer.Design.Dialogs;

namespace MViewer.Design.WPF.Dialogs;

/// <summary>
/// Shows a DialogManager's dialogs as modal windows over the active window. A view model's view
/// is the class of the same name under .Views (…ViewModels.X.RenameDialogViewModel →
/// …Views.X.RenameDialogView); closing the window by hand counts as cancel.
/// </summary>
internal static class DialogWindows
{
    public static void Present(Dialog dialog)
    {
        // With no application or no active window, owner stays null and the window is centred on
        // the screen instead of over its owner.
        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
        var window = new Window
        {
            Title = dialog.Title ?? owner?.Title ?? "",
            Content = View(dialog),
            MaxWidth = dialog.MaxWidth,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            Owner = owner
        };

        var closed = false;
        dialog.CloseView = () =>
        {
            if (!closed)
            {
                closed = true;
                window.Close();
            }
        };
        window.Closed += (_, _) =>
        {
            if (!closed)
            {
                closed = true;
                dialog.Cancel();
            }
        };

        // DialogManager.Open has already added the dialog to Dialogs before calling Present, so
        // Press and Cancel find it open while this call blocks.
        window.ShowDialog();
    }

    private static object View(Dialog dialog)
    {
        if (dialog.Content is { } viewModel)
        {
            var type = viewModel.GetType();
            // String.Replace swaps every ".ViewModels." segment; a type name without one keeps its
            // namespace.
            var viewName = type.FullName.Replace(".ViewModels.", ".Views.");
            if (viewName.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                // Only the final "Model" is cut, so the "ViewModel" suffix becomes "View".
                viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            }

            // The view is looked up only in the view model's own assembly; if it is missing or
            // isn't a FrameworkElement, the view model goes into a ContentControl instead.
            if (type.Assembly.GetType(viewName) is { } viewType
                && typeof(FrameworkElement).IsAssignableFrom(viewType)
                && Activator.CreateInstance(viewType) is FrameworkElement view)
            {
                view.DataContext = viewModel;
                return view;
            }

            return new ContentControl { Content = viewModel };
        }

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 16, 0, 0)
        };
        foreach (var button in dialog.Buttons)
        {
            var control = new Button { Content = button.Text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), IsCancel = button.IsCancel };
            control.Click += (_, _) => dialog.Press(button);
            buttons.Children.Add(control);
        }

        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock { Text = dialog.Message, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(buttons);
        return panel;
    }
}
