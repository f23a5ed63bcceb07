/*
 * Settings window that takes its view model from the service locator and can open the bootloader
 * ini file in the shell's associated program.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Bootloader.ViewModels.Settings;
using MViewer.Core.Helpers;
using MViewer.Themes;

namespace MViewer.Bootloader.Views.Settings;

/// <summary>
/// Interaction logic for SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow : ViewerWindow
{
    public SettingsWindow()
    {
        InitializeComponent();
        DataContext = Locator.ServiceProvider.GetRequiredService<SettingsViewModel>();
        
    }

    private void OnClickOpenBootloaderFile(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!File.Exists(ProjectInformationHelper.BootLoaderIniFile))
            {
                // Creates an empty file when it is missing so the shell has something to open.
                // Close releases the handle straight away.
                File.Create(ProjectInformationHelper.BootLoaderIniFile).Close();
            }
            
            // UseShellExecute hands the file path to the shell, which picks the program. Any
            // failure is swallowed.
            Process.Start(new ProcessStartInfo(ProjectInformationHelper.BootLoaderIniFile) { UseShellExecute = true });
        }
        catch
        {
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Lets the close proceed even if an earlier handler set Cancel.
        e.Cancel = false;
    }

    private void OnClickCloseWindow(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
