using Microsoft.Extensions.DependencyInjection;
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.ViewModels;
using MViewer.Bootloader.ViewModels.Settings;

namespace MViewer;

public static partial class Locator
{
    /// <summary>
    /// Загрузчик (его службы, журнал и менеджеры диалогов задаёт ConfigureBootloaderServices); его
    /// окно и окно настроек сохраняют состояние между открытиями.
    /// </summary>
    static partial void Службы_загрузчика(IServiceCollection службы)
    {
        службы.ConfigureBootloaderServices();
        службы.AddSingleton<BootloaderViewModel>();
        службы.AddSingleton<SettingsViewModel>();
    }
}
