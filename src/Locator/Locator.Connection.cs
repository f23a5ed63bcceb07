/*
 * Registers the connection services that Locator.Построить_контейнер adds first, before the
 * bootloader and Bluetooth services, into the container it builds once.
 */
using Microsoft.Extensions.DependencyInjection;
using MViewer.Connection.ViewModels;
using MViewer.Классы.Устройство.Services;

namespace MViewer;

public static partial class Locator
{
    /// <summary>Подключение устройств и окно настроек подключения (одно на программу).</summary>
    static partial void Службы_связи(IServiceCollection службы)
    {
        // Each interface maps to one shared instance for the container's lifetime, so any state
        // these services hold is seen by every class that receives them.
        службы.AddSingleton<ITransportService, TransportService>();
        службы.AddSingleton<IProtocolService, ProtocolService>();
        службы.AddSingleton<IConnectionDialogService, ConnectionDialogService>();
        службы.AddSingleton<ITimeoutService, TimeoutService>();
        службы.AddSingleton<IReconnectService, ReconnectService>();
        службы.AddSingleton<SettingsWindowViewModel>();
    }
}
