/*
 * Takes its view model from the service locator and keeps the log scrolled to the bottom as
 * content grows.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Bootloader.ViewModels.Controls;

namespace MViewer.Bootloader.Views.Controls;

/// <summary>
/// Interaction logic for LogView.xaml
/// </summary>
public partial class LogView : UserControl
{
    public LogView()
    {
        InitializeComponent();
        
        DataContext = Locator.ServiceProvider.GetRequiredService<LogViewModel>();
    }
    
    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (sender is not ScrollViewer scrollViewer)
            return;

        // Reacts only when the content height changes. A user scrolling alone does not jump back
        // until new lines arrive.
        if (!(e.ExtentHeightChange != 0.0))
            return;

        scrollViewer.ScrollToEnd();
    }
}
