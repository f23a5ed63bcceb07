/*
 * Checks that График's private SaveGraphToXLS writes the current device's oscilloscope lines to an
 * .xls workbook. FillOscilloscopeCases names the channels from the Scr lines, points are added to
 * each line, and the device is placed in Данные.Текущее_устройство, where the export reads it. The
 * window is created without its constructor. The temporary file and the shared current device are
 * cleared afterwards.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using MViewer.Классы.Осциллограф;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using NPOI.HSSF.UserModel;
using OxyPlot;
using Xunit;

namespace MViewer.Tests.Oscilloscope;

public class OscilloscopeExportTests
{
    /// <summary> The oscilloscope's captured lines are saved as .xls under the names of the chosen case's channels. </summary>
    [Fact]
    public void CapturedLinesAreSavedAsXlsUnderTheCasesChannelNames() => WpfLoadContext.Run(typeof(OscilloscopeExportTests), nameof(SavedAsXls));

    private static void SavedAsXls()
    {
        var осциллограф = new Класс_осциллографа();
        // Each entry maps a Scr index to a channel name, and those names become the sheet's
        // headers.
        осциллограф.FillOscilloscopeCases(new List<string> { "Scr[1.0] = Ток", "Scr[1.1] = Напряжение" });
        осциллограф.Линии_осциллографа[0].Точки.AddRange(new[] { new DataPoint(0, 1.5), new DataPoint(1, 2.5) });
        осциллограф.Линии_осциллографа[1].Точки.Add(new DataPoint(0, 220));
        Данные.Текущее_устройство = new Устройство("Привод") { Осцилл = осциллограф };
        var окно = (График)RuntimeHelpers.GetUninitializedObject(typeof(График));
        string файл = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
        try
        {
            typeof(График).GetMethod("SaveGraphToXLS", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(окно, new object[] { файл, true });

            using var поток = File.OpenRead(файл);
            var лист = new HSSFWorkbook(поток).GetSheetAt(0);
            // The channel headers sit in columns 1 and 3, and each channel's values start in row 1
            // under its header.
            Assert.Equal("Ток", лист.GetRow(0)?.GetCell(1).StringCellValue);
            Assert.Equal("Напряжение", лист.GetRow(0).GetCell(3).StringCellValue);
            Assert.Equal(new[] { 1.5, 2.5 }, new[] { лист.GetRow(1).GetCell(1).NumericCellValue, лист.GetRow(2).GetCell(1).NumericCellValue });
            Assert.Equal(220, лист.GetRow(1).GetCell(3).NumericCellValue);
        }
        finally
        {
            File.Delete(файл);
            // Данные.Текущее_устройство is static shared state, so it is reset for the tests that
            // follow.
            Данные.Текущее_устройство = null;
        }
    }
}
