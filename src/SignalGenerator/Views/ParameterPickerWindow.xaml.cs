using System.Windows;
using System.Windows.Input;
using MViewer.Классы.Устройство.Параметр;
using MViewer.SignalGenerator.ViewModels;
using MViewer.Themes;

namespace MViewer.SignalGenerator.Views;

/// <summary>
/// Выбор параметра для генератора сигналов: поиск по списку параметров устройства. Выбранный
/// параметр доступен в AcceptedParameter после закрытия кнопкой «Выбрать» или двойным щелчком.
/// </summary>
public partial class ParameterPickerWindow : Window
{
    private readonly ParameterPickerWindowViewModel _viewModel;

    public ParameterPickerWindow(ParameterPickerWindowViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        Closed += (_, _) => _viewModel.Dispose();
    }

    /// <summary>Null, если окно закрыто без выбора.</summary>
    public Parameter? AcceptedParameter { get; private set; }

    private void Accept()
    {
        if (_viewModel.SelectedItem is null)
            return;

        AcceptedParameter = _viewModel.SelectedItem.Parameter;
        DialogResult = true;
    }

    private void AcceptButton_Click(object sender, RoutedEventArgs e) => Accept();

    private void ParametersList_MouseDoubleClick(object sender, MouseButtonEventArgs e) => Accept();

    private void CancelButton_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
