/*
 * Code-behind for the boot loader window: the view model is resolved from the shared service
 * provider, a click handler opens the boot loader directory, and closing the window stops and
 * resets the view model's device manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MViewer.Bootloader.ViewModels;
using MViewer.Core.Helpers;
using MViewer.Themes;
using ReactiveUI;
using Microsoft.Extensions.DependencyInjection;

namespace MViewer.Bootloader.Views;

public partial class BootloaderWindow : ViewerWindow
{
    public BootloaderWindow()
    {
        InitializeComponent();
        DataContext = Locator.ServiceProvider.GetRequiredService<BootloaderViewModel>();
        Closed += OnClosed;
    }

    private void OpenBootloaderFolderClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute passes the directory path to the shell so it opens in a file browser
            // instead of being started as a program; any failure is swallowed.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ProjectInformationHelper.MyBootLoaderDirectory) { UseShellExecute = true });
        }
        catch
        {
            // ignored
        }
    }

    private void OnClosed(object sender, EventArgs e)
    {
        if (DataContext is BootloaderViewModel viewModel)
        {
            viewModel.DevicesManager.StopAndReset();
        }
    }
}
