/*
 * Code-behind that binds the window to a new ConstructorViewModel and hides the window instead of
 * closing it, so the same instance can be shown again and reconfigured through Configure.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MViewer.Constructor.ViewModels;
using MViewer.Models;

namespace MViewer.Constructor.Views;

public partial class ConstructorWindow : Window
{
    private readonly ConstructorViewModel viewModel;

    public ConstructorWindow()
    {
        InitializeComponent();

        viewModel = new ConstructorViewModel();
        viewModel.RequestClose += ViewModel_RequestClose;
        DataContext = viewModel;
    }

    public UIElement FocusTarget => BrowseButton;

    public void Configure(Ветка branch, StringCollection storedPaths)
    {
        viewModel.Configure(branch, storedPaths);
    }

    private void ViewModel_RequestClose(object? sender, EventArgs e)
    {
        Hide();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Cancelling the close keeps the window and its view model alive; the view model's
        // RequestClose takes the same Hide path.
        e.Cancel = true;
        Hide();
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Enter confirms only when the command can run; marking it handled stops the focused
        // control from also acting on it.
        if (e.Key != Key.Enter || !viewModel.ConfirmCommand.CanExecute(null))
        {
            return;
        }

        viewModel.ConfirmCommand.Execute(null);
        e.Handled = true;
    }
}
