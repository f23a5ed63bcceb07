using Microsoft.Extensions.DependencyInjection;
using MViewer.Bluetooth.BleWindow;
using MViewer.Bluetooth.Device;
using MViewer.Bluetooth.DeviceSearcher;
using MViewer.Bluetooth.Services;
using MViewer.Services;

namespace MViewer;

public static partial class Locator
{
    /// <summary>
    /// Bluetooth: одно окно со своей навигацией; экраны поиска и устройства создаются заново при
    /// каждом переходе.
    /// </summary>
    static partial void Службы_Bluetooth(IServiceCollection службы)
    {
        службы.AddSingleton<BleService>();
        службы.AddSingleton<BleWindowViewModel>();
        службы.AddKeyedSingleton<INavigationService, NavigationService>(nameof(BleWindowViewModel));
        службы.AddTransient<DeviceSearcherViewModel>();
        службы.AddTransient<BleDeviceViewModel>();
    }
}
