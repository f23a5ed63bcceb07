/*
 * Points Logger at a new temporary folder and writes one error through the static Logger and one
 * debug line through Locator.Logger. OnProcessExit is called before the file is read, so the lines
 * must be on disk by then. Both lines must appear in Debug\debug.log with their braces kept as
 * literal text.
 */
using MViewer.LogService;
using Xunit;

namespace MViewer.Tests.Core;

public class LoggerTests
{
    [Fact]
    public void Пишет_в_Debug_debug_log_папки_логов_и_не_разбирает_фигурные_скобки()
    {
        string папка = Path.Combine(Path.GetTempPath(), "mviewer-logs-" + Guid.NewGuid().ToString("N"));
        try
        {
            Logger.Задать_папку_логов(папка);
            Logger.Error("Ошибка {не шаблон}", "Сохранить_журнал");
            Locator.Logger.Debug("Лог выгружен по пути: {filePath}", "C:\\a.log");
            Logger.OnProcessExit();

            string текст = File.ReadAllText(Path.Combine(папка, "Debug", "debug.log"));
            Assert.Contains("[ERR] Сохранить_журнал: Ошибка {не шаблон}", текст);
            Assert.Contains("[DBG] Лог выгружен по пути: C:\\a.log", текст);
        }
        finally
        {
            if (Directory.Exists(папка)) Directory.Delete(папка, true);
        }
    }
}
