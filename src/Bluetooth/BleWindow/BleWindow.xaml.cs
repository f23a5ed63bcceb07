/*
 * Window code-behind that gets its view model from the service locator. When the first page shown
 * is the device searcher, it starts a scan at once.
 */
using Microsoft.Extensions.DependencyInjection;
using MViewer.Bluetooth.DeviceSearcher;
using MViewer.Themes;

namespace MViewer.Bluetooth.BleWindow;

public partial class BleWindow : ViewerWindow
{
    public BleWindow()
    {
        InitializeComponent();
        DataContext = Locator.ServiceProvider.GetRequiredService<BleWindowViewModel>();
        if (DataContext is BleWindowViewModel { CurrentViewModel: DeviceSearcherViewModel deviceSearcherViewModel })
        {
            deviceSearcherViewModel.ScanDeviceCommand.Execute(null);
        }
    }
}
