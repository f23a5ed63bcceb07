/*
 * Shows the written-values window, bound to the same signal generator view model that its caller
 * passes in.
 */
using MViewer.Themes;
using MViewer.SignalGenerator.ViewModels;

namespace MViewer.SignalGenerator.Views;

/// <summary>
/// Логика взаимодействия для WrittenValuesWindow.xaml
/// </summary>
public partial class WrittenValuesWindow : ViewerWindow
{
    public WrittenValuesWindow(SignalGeneratorWindowViewModel viewModel)
    {
        InitializeComponent();
        this.DataContext = viewModel;
    }
}
