using Microsoft.Extensions.DependencyInjection;
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.ViewModels;
using MViewer.Bootloader.ViewModels.Settings;
using MViewer.Design.Dialogs;

namespace MViewer;

public static partial class Locator
{
    /// <summary>
    /// Загрузчик: его окно и окно настроек сохраняют состояние между открытиями, у каждого свой
    /// менеджер диалогов.
    /// </summary>
    static partial void Службы_загрузчика(IServiceCollection службы)
    {
        службы.ConfigureBootloaderServices();
        службы.AddSingleton<BootloaderViewModel>();
        службы.AddSingleton<SettingsViewModel>();
        службы.AddKeyedSingleton<DialogManager>(nameof(BootloaderViewModel));
        службы.AddKeyedSingleton<DialogManager>(nameof(SettingsViewModel));
    }
}
