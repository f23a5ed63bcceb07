namespace MViewer;

/// <summary>
/// Общие службы программы: журнал Serilog (тот, что настроил LogService.Logger) и контейнер служб.
/// </summary>
public static class Locator
{
    public static Serilog.ILogger Logger => Serilog.Log.Logger;
}
