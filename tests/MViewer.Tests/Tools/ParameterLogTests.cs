using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Приложение;
using NPOI.HSSF.UserModel;
using Xunit;

namespace MViewer.Tests.Tools;

/// <summary>
/// "Журнал параметров": rows written to the day's log are shown by the viewer for the chosen date,
/// its filter narrows them, a parameter's button puts its line on the chart, and the .xls export
/// starts with its header row.
/// </summary>
public class ParameterLogTests
{
    private const BindingFlags Скрытые = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

    [Fact]
    public void Записанные_строки_дня_видны_в_таблице_фильтруются_и_выгружаются_с_заголовком() => WpfLoadContext.Run(typeof(ParameterLogTests), nameof(Журнал_дня));

    private static void Журнал_дня()
    {
        Данные.Состояние_приложения = new Состояние();
        string ток = "Ток_" + Guid.NewGuid().ToString("N"), напряжение = "Напряжение_" + Guid.NewGuid().ToString("N");
        string файл_дня;
        bool новый;
        DateTime день_лога = DateTime.Today;
        using (var день = new Лог_Context())
        {
            файл_дня = (string)typeof(Лог_Context).GetField("Путь_к_файлу", Скрытые)!.GetValue(день)!;
            новый = !день.LogData.Any();
        }
        string xls = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
        try
        {
            Assert.True(Запись_лога.Записать(new Строка_лога(DateTime.Now, new Логируемый_параметр { Название_параметра = ток, Значение = "5" }), "тест"));
            Assert.True(Запись_лога.Записать(new Строка_лога(DateTime.Now, new Логируемый_параметр { Название_параметра = напряжение, Значение = "220" }), "тест"));

            try
            {
                typeof(MainWindow).GetMethod("Инициализация_окна_Лога", Скрытые)!.Invoke(null, null);
            }
            // The МРП journal's window, built last there, cannot be built without WPF's own styles.
            catch (TargetInvocationException e) when (e.InnerException is TypeInitializationException) { }
            var журнал = Данные.Модель_лога;
            // What "Обзор" keeps after the folder is chosen.
            typeof(Конфигуратор_лога_ViewModel).GetField("имена_файлов", Скрытые)!.SetValue(журнал, new[] { файл_дня });
            журнал.Выбранная_дата = день_лога;
            Assert.Equal(new[] { "5", "220" }, журнал.Строки_таблицы.Where(с => с.Параметр == ток || с.Параметр == напряжение).Select(с => с.Значение));

            var парсер = (BackgroundWorker)typeof(Конфигуратор_лога_ViewModel).GetField("Поток_парсера", Скрытые)!.GetValue(журнал)!;
            using var готово = new ManualResetEventSlim();
            парсер.RunWorkerCompleted += (_, _) => готово.Set();
            // The lambda that "#Параметр# == ..." stands for: Roslyn, which compiles the filter text, loads
            // the program again in its own load context here, so its lambda would not fit this one.
            typeof(Конфигуратор_лога_ViewModel).GetField("Лямбда", Скрытые)!.SetValue(журнал, new Func<Строка_лога, bool>(с => с.Параметр == напряжение));
            typeof(Конфигуратор_лога_ViewModel).GetMethod("Запустить_поток_парсера", Скрытые)!.Invoke(журнал, null);
            // The date chosen again while the worker parses does not fill its list a second time.
            журнал.Выбранная_дата = день_лога;
            Assert.True(готово.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal((напряжение, "220"), (Assert.Single(журнал.Строки_таблицы).Параметр, журнал.Строки_таблицы[0].Значение));
            Assert.Contains(день_лога, Данные.Календарь_лога.Даты_фильтра);
            var кнопка = Assert.Single(журнал.Кнопки_графика_лога);
            кнопка.IsChecked = true;
            Assert.Equal(220, Assert.IsType<OxyPlot.Series.LineSeries>(Assert.Single(журнал.Модель_графика_лога.Series)).ItemsSource.Cast<OxyPlot.DataPoint>().Single().Y);

            журнал.CurrentTableExportType = "Стандартный вывод";
            typeof(Конфигуратор_лога_ViewModel).GetField("Путь_к_файлу", Скрытые)!.SetValue(журнал, xls);
            typeof(Конфигуратор_лога_ViewModel).GetField("Формат_лога", Скрытые)!.SetValue(журнал, "xls");
            typeof(Конфигуратор_лога_ViewModel).GetMethod("Экспорт_таблицы_лога", Скрытые)!.Invoke(журнал, null);
            using var поток = File.OpenRead(xls);
            var лист = new HSSFWorkbook(поток).GetSheetAt(0);
            Assert.Equal(new[] { "Дата", "Время", "Параметр", "Значение", "Событие" }, лист.GetRow(0)?.Cells.Select(ячейка => ячейка.StringCellValue));
            Assert.Equal(напряжение, лист.GetRow(1).GetCell(2).StringCellValue);
        }
        finally
        {
            File.Delete(xls);
            if (новый)
                File.Delete(файл_дня);
        }
    }

    [Fact]
    public void Нехватка_места_удаляет_архивы_но_не_журнал_дня() => WpfLoadContext.Run(typeof(ParameterLogTests), nameof(Нехватка_места));

    private static void Нехватка_места()
    {
        string папка = MViewer.Core.Helpers.ProjectInformationHelper.MyLogsDirectory;
        Directory.CreateDirectory(папка);
        string архив = Path.Combine(папка, "0001-01-01.zip"), журнал_дня = Path.Combine(папка, "0001-01-02.db");
        File.WriteAllText(архив, "");
        File.WriteAllText(журнал_дня, "");
        try
        {
            var журнал = (Конфигуратор_лога_ViewModel)RuntimeHelpers.GetUninitializedObject(typeof(Конфигуратор_лога_ViewModel));
            // A folder limit of 0 is always reached; the drive's free space is not read here.
            журнал.Макс_размер_папки_лога = 0;

            typeof(Конфигуратор_лога_ViewModel).GetMethod("Проверить_максимальный_размер", Скрытые)!.Invoke(журнал, null);

            Assert.False(File.Exists(архив));
            Assert.True(File.Exists(журнал_дня));
        }
        finally
        {
            File.Delete(архив);
            File.Delete(журнал_дня);
        }
    }

    [Fact]
    public void Подсказка_фильтра_показывает_одну_группу() => WpfLoadContext.Run(typeof(ParameterLogTests), nameof(Одна_подсказка));

    private static void Одна_подсказка()
    {
        var журнал = (Конфигуратор_лога_ViewModel)RuntimeHelpers.GetUninitializedObject(typeof(Конфигуратор_лога_ViewModel));
        журнал.Отображение_значений = true;
        журнал.Отображение_синтаксиса = true;

        Assert.False(журнал.Отображение_значений);
    }
}
