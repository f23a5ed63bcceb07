using Microsoft.Extensions.DependencyInjection;

namespace MViewer;

/// <summary>
/// Общие службы программы: журнал Serilog (тот, что настроил LogService.Logger) и контейнер служб.
/// Контейнер строится один раз, при первом обращении; службы каждой части программы
/// регистрируются в своём файле Locator.*.cs.
/// </summary>
public static partial class Locator
{
    private static readonly Lazy<IServiceProvider> контейнер = new(Построить_контейнер);

    public static Serilog.ILogger Logger => Serilog.Log.Logger;

    public static IServiceProvider ServiceProvider => контейнер.Value;

    internal static ServiceProvider Построить_контейнер()
    {
        var службы = new ServiceCollection();
        // Сведения своего устройства у каждого Устройство (его конструктор берёт их отсюда).
        службы.AddTransient<DeviceInformationViewModel>();
        Службы_связи(службы);
        Службы_загрузчика(службы);
        Службы_Bluetooth(службы);
        return службы.BuildServiceProvider();
    }

    static partial void Службы_связи(IServiceCollection службы);
    static partial void Службы_загрузчика(IServiceCollection службы);
    static partial void Службы_Bluetooth(IServiceCollection службы);
}
