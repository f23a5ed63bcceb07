using MViewer.Base;
using MViewer.Bluetooth.DeviceSearchData.Components;
using System.Windows.Controls;
using System.Windows.Input;

namespace MViewer.Bluetooth.DeviceSearchData;

/// <summary>
/// Представлеие экрана устройства Bluetooth перед сопоставлением
/// </summary>
public partial class DeviceSearchDataView : UserControl
{
    /// <summary>
    /// Создание экземпляра представлния экрана устройства Bluetooth перед сопоставлением
    /// </summary>
    public DeviceSearchDataView()
    {
        // The DataContext is not set here. It is expected to be assigned to a
        // DeviceSearchDataViewModel from outside.
        InitializeComponent();
    }
}

/// <summary>
/// Модель представления экрана устройства Bluetooth перед сопоставлением
/// </summary>
public class DeviceSearchDataViewModel : ViewModelBase
{
    /// <summary>
    /// Флаг состояния устройства
    /// </summary>
    public bool IsKnownDevice { get; set; }
    
    /// <summary>
    /// Инициализация экземпляра модели представления экрана устройства Bluetooth перед сопоставлением
    /// </summary>
    public DeviceSearchDataViewModel(ICommand pairCommand, AdvertisementViewModel advertisement)
    {
        // The view model does not pair anything itself. It only exposes the command and the
        // advertisement that were handed to it.
        PairCommand = pairCommand;
        Advertisement = advertisement;
    }
    
    /// <summary>
    /// Команда сопоставления устройства с Windows
    /// </summary>
    public ICommand PairCommand { get; }
    
    /// <summary>
    /// Информация об устройстве
    /// </summary>
    public AdvertisementViewModel Advertisement { get; }
}
