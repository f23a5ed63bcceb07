using System.IO;
using Serilog;
using Serilog.Events;

namespace MViewer.LogService;

/// <summary>
/// Журнал работы программы. App.Main задаёт папку логов при запуске; записи всех уровней идут в
/// файл Debug\debug.log этой папки (его прикладывает отчёт об ошибке). Тот же журнал становится
/// общим Serilog Log.Logger, который используют Locator.Logger и Log.Logger.
/// До задания папки записи никуда не пишутся.
/// </summary>
public static class Logger
{
    private const string Шаблон_строки = "[{Timestamp:dd.MM.yyyy HH:mm:ss}] [{Level:u3}] {Message:l}{NewLine}{Exception}";

    /// <summary>Папка логов, заданная при запуске.</summary>
    public static string Папка_логов { get; private set; } = string.Empty;

    /// <summary>Файл, в который пишется журнал.</summary>
    public static string Файл_лога => Path.Combine(Папка_логов, "Debug", "debug.log");

    public static void Задать_папку_логов(string папка)
    {
        Папка_логов = папка;
        var журнал = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(Файл_лога, outputTemplate: Шаблон_строки, shared: true,
                flushToDiskInterval: TimeSpan.FromSeconds(1))
            .CreateLogger();
        var прежний = Log.Logger;
        Log.Logger = журнал;
        (прежний as IDisposable)?.Dispose();
    }

    public static void Debug(string сообщение, string источник = null) => Записать(LogEventLevel.Debug, сообщение, источник);

    public static void Info(string сообщение, string источник = null) => Записать(LogEventLevel.Information, сообщение, источник);

    public static void Warn(string сообщение, string источник = null) => Записать(LogEventLevel.Warning, сообщение, источник);

    public static void Error(string сообщение, string источник = null) => Записать(LogEventLevel.Error, сообщение, источник);

    public static void Fatal(string сообщение, string источник = null) => Записать(LogEventLevel.Fatal, сообщение, источник);

    /// <summary>Дописывает всё накопленное в файл и закрывает его при выходе из программы.</summary>
    public static void OnProcessExit() => Log.CloseAndFlush();

    // The text goes in as a property, so braces in interpolated messages are not read as a template.
    private static void Записать(LogEventLevel уровень, string сообщение, string источник) =>
        Log.Logger.Write(уровень, "{Text:l}",
            string.IsNullOrEmpty(источник) ? сообщение : $"{источник}: {сообщение}");
}
