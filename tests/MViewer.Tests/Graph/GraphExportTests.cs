/*
 * Checks two things of the graph code through WpfLoadContext.Run. First, SaveGraphToXLS writes
 * each line as a time column and a value column. Second, Класс_графика recomputes another line's
 * points when the line on the X axis changes. Both tests set shared Данные statics, create windows
 * without running their constructors, and reach private members by reflection.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using MViewer.Классы.График;
using MViewer.Классы.Приложение;
using NPOI.HSSF.UserModel;
using OxyPlot;
using OxyPlot.Axes;
using Xunit;

namespace MViewer.Tests.Graph;

/// <summary>
/// The graph window saves its lines as .xls ("Сохранить" with the .xls filter) and plots lines against the line on the X axis.
/// </summary>
public class GraphExportTests
{
    [Fact]
    public void Две_линии_графика_сохраняются_в_xls_по_два_столбца() => WpfLoadContext.Run(typeof(GraphExportTests), nameof(Экспорт));

    /// <summary>
    /// Turns a millisecond offset from DateTime's zero tick into an OxyPlot axis value. The export
    /// writes Ток's 1500 ms point as 2001-01-01 00:00:01.500, as the asserts below check.
    /// </summary>
    private static DataPoint Точка(int миллисекунды, double значение) =>
        new(DateTimeAxis.ToDouble(new DateTime(TimeSpan.FromMilliseconds(миллисекунды).Ticks)), значение);

    private static void Экспорт()
    {
        var напряжение = new Класс_линии_графика { Название = "Напряжение", Точки = [Точка(1000, 220.5), Точка(2000, 221)] };
        var ток = new Класс_линии_графика { Название = "Ток", Точки = [Точка(500, 1.25), Точка(1500, 1.5), Точка(2500, 1.75)] };
        Данные.Данные_графика = new Класс_графика { Линии_графика = [напряжение, ток] };
        // The window is made without its constructor, so the lines it saves are the ones just
        // placed in Данные.Данные_графика.
        var окно = (График)RuntimeHelpers.GetUninitializedObject(typeof(График));
        // A GUID file name in the temp folder keeps runs apart, and finally deletes the file.
        string файл = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
        try
        {
            typeof(График).GetMethod("SaveGraphToXLS", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(окно, new object[] { файл, false });

            using var поток = File.OpenRead(файл);
            var лист = new HSSFWorkbook(поток).GetSheet("Лист 1");
            var заголовок = лист.GetRow(0);
            // The longest line comes first.
            Assert.Equal(new[] { "Время", "Ток", "Время", "Напряжение" }, Enumerable.Range(0, 4).Select(i => заголовок.GetCell(i).StringCellValue));
            // Row 0 is the header, so row 2 holds each line's second point. Ток's 1500 ms is in
            // column 0 and Напряжение's 2000 ms is in column 2.
            Assert.Equal(new DateTime(2001, 1, 1, 0, 0, 1, 500), лист.GetRow(2).GetCell(0).DateCellValue);
            Assert.Equal(new[] { 1.25, 1.5, 1.75 }, Enumerable.Range(1, 3).Select(i => лист.GetRow(i).GetCell(1).NumericCellValue));
            Assert.Equal(new[] { 220.5, 221 }, Enumerable.Range(1, 2).Select(i => лист.GetRow(i).GetCell(3).NumericCellValue));
            Assert.Equal(new DateTime(2001, 1, 1, 0, 0, 2), лист.GetRow(2).GetCell(2).DateCellValue);
            // Напряжение has only two points, so its time column has no cell in row 3. Ток's three
            // points fill rows 1 to 3.
            Assert.Null(лист.GetRow(3).GetCell(2));
        }
        finally
        {
            File.Delete(файл);
        }
    }

    [Fact]
    public void Другая_линия_на_оси_X_пересчитывает_точки() => WpfLoadContext.Run(typeof(GraphExportTests), nameof(Смена_линии_оси_X));

    private static void Смена_линии_оси_X()
    {
        var окно = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
        // The constructor never runs, so the worker is stored straight into the auto-property's
        // backing field. This gives the window a worker when the index changes.
        typeof(MainWindow).GetField("<Поток_конструктора>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(окно, new System.ComponentModel.BackgroundWorker());
        // Each line has points at 1000 and 2000 ms with values v and 2v. Line a gives 1 and 2, b
        // gives 10 and 20, and c gives 100 and 200.
        Класс_линии_графика Линия(double значение) => new() { Точки = [Точка(1000, значение), Точка(2000, 2 * значение)] };
        var (a, b, c) = (Линия(1), Линия(10), Линия(100));
        var график = new Класс_графика { Линии_графика = [a, b, c] };
        Данные.Главное_окно = окно;
        try
        {
            график.Индекс_линии_на_оси_X = 0;
            // Moving from 0 to 1 makes c's function points take b's values as X, giving (10, 100)
            // and (20, 200).
            график.Индекс_линии_на_оси_X = 1;

            Assert.Equal(new[] { (10.0, 100.0), (20.0, 200.0) }, c.Точки_функции.Select(т => (т.X, т.Y)));
        }
        finally
        {
            // Clears the shared window slot so later tests do not see this uninitialized window.
            Данные.Главное_окно = null;
        }
    }
}
