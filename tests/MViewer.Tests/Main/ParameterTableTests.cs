/*
 * Runs the main window's private read and write methods against a local ModbusTcpDevice, and also
 * checks Excel row parsing and the display of a UINT32 limit. Each WPF-dependent body is run by
 * name through WpfLoadContext.Run and builds its parameters with the Параметр helper. The device
 * bodies then put their Устройство in the static Данные.Устройства, connect and wait for
 * HasCheckedConnect. They invoke Считать_группу or Запись_параметров by reflection on a MainWindow
 * created without its constructor. Shared statics are reset in finally.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using ModbusDevice;
using MViewer.Connection.Models;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Tests.Protocols;
using MViewer.Устройства.Models;
using NPOI.HSSF.UserModel;
using Xunit;

namespace MViewer.Tests.Main;

/// <summary>
/// The parameter table against the device stand-in, through the main window's read and write paths.
/// </summary>
public class ParameterTableTests
{
    /// <summary>
    /// The fact only passes the private body's name to WpfLoadContext.Run, which runs that body.
    /// </summary>
    [Fact]
    public void Группа_читается_в_значения_а_правка_пишется_в_регистры_в_пределах_мин_макс() => WpfLoadContext.Run(typeof(ParameterTableTests), nameof(Чтение_и_запись));

    [Fact]
    public void Дробная_правка_с_точкой_пишется_с_учётом_коэффициента() => WpfLoadContext.Run(typeof(ParameterTableTests), nameof(Дробная_запись));

    [Fact]
    public void Предел_UINT32_выше_int_показывается_в_HEX_и_BIN_без_искажения() => WpfLoadContext.Run(typeof(ParameterTableTests), nameof(Предел_UINT32));

    private static void Предел_UINT32()
    {
        // 0..4294967295 is the full UINT32 range. Its maximum is past int.MaxValue, so going
        // through int would distort the HEX and BIN texts.
        var счётчик = Параметр("101", "UINT32", 0, 4294967295);
        счётчик.Вид.Текущий_элемент = "HEX";
        // UpdateByTypeAndFormat is called after each change of Вид so that DisplayedMaxValue is
        // recomputed in the new base.
        счётчик.UpdateByTypeAndFormat();
        Assert.Equal("0xFFFFFFFF", счётчик.DisplayedMaxValue);
        счётчик.Вид.Текущий_элемент = "BIN";
        счётчик.UpdateByTypeAndFormat();
        // BIN shows the 32 ones as eight groups of four joined by spaces.
        Assert.Equal(string.Join(" ", Enumerable.Repeat("1111", 8)), счётчик.DisplayedMaxValue);
    }

    [Fact]
    public void Строка_Excel_с_0_в_столбце_скрытия_даёт_полный_параметр() => WpfLoadContext.Run(typeof(ParameterTableTests), nameof(Строка_Excel));

    private static void Строка_Excel()
    {
        // Cells 0 to 6 hold the row's texts. The assert shows that column 1 is read as the name,
        // column 0 as the tag and column 6 as the address.
        var строка = new HSSFWorkbook().CreateSheet().CreateRow(1);
        string[] ячейки = { "1.1", "Ток", "", "А", "INT16", "DEC", "100" };
        for (int i = 0; i < ячейки.Length; i++) строка.CreateCell(i).SetCellValue(ячейки[i]);
        // Column 15 gets "0", the value the test name describes as the hide column; with it,
        // CreateParameter still returns a named parameter.
        строка.CreateCell(15).SetCellValue("0");
        var параметр = ExcelDeviceFileParser.CreateParameter(new ObservableCollection<Parameter>(), строка);
        Assert.Equal(("Ток", "1.1", "100"), (параметр.Название, параметр.Тэг, параметр.Адрес));
    }

    [Fact]
    public void Дробный_предел_текстом_из_Excel_читается_с_дробной_частью()
    {
        var ячейка = new HSSFWorkbook().CreateSheet().CreateRow(1).CreateCell(8);
        ячейка.SetCellValue("1.5");
        // The limit is stored as the text "1.5", and GetDecimalCellValue returns 1.5 with its
        // fraction kept.
        Assert.Equal(1.5, ExcelDeviceFileParser.GetDecimalCellValue(ячейка));
    }

    private static Parameter Параметр(string адрес, string формат, double мин = double.NaN, double макс = double.NaN)
    {
        // Callers that give no limits leave Мин and Макс as NaN, as the counter in Чтение_и_запись
        // does.
        var параметр = new Parameter(формат, формат, 0) { Адрес = адрес, Мин = мин, Макс = макс };
        параметр.Вид.Текущий_элемент = "DEC";
        параметр.Порядок_байт.Текущий_элемент = "Прямой";
        параметр.Значение_и_формат.Формат.Текущий_элемент = формат;
        параметр.UpdateByTypeAndFormat(); // the format sets the size: 2 or 4 bytes
        return параметр;
    }

    private static void Чтение_и_запись()
    {
        using var прибор = new ModbusTcpDevice(unitId: 7);
        // 0xFFFE is -2 as INT16. Registers 101 and 102 hold the two words of the UINT32 counter.
        прибор.HoldingRegisters[100] = 0xFFFE;
        прибор.HoldingRegisters[101] = 0x0002;
        прибор.HoldingRegisters[102] = 0x0001;
        var настройки = TcpSettings.For(прибор.Port);
        var ток = Параметр("100", "INT16", -100, 100);
        var счётчик = Параметр("101", "UINT32");
        // Данные.Устройства is static, so each body replaces it with a list holding only its own
        // device.
        var устройство = new Устройство("Привод", new ConnectionViewModel(настройки)) { Параметры = [ток, счётчик] };
        Данные.Устройства = [устройство];
        MainWindow.Поток_чтения = new BackgroundWorker();
        // GetUninitializedObject gives a MainWindow without running its constructor, so no window
        // is built before the private methods are invoked on it.
        var окно = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
        try
        {
            устройство.Connection.Connect();
            // Reading starts only after the connection has checked the device, and the wait is
            // capped at five seconds.
            Assert.True(SpinWait.SpinUntil(() => устройство.Connection.HasCheckedConnect, 5000));

            var группа = new List<Читаемый_Записываемый_параметр> { new() { Параметр = ток }, new() { Параметр = счётчик } };
            var лог = new List<Логируемый_параметр>();
            double процент = 0;
            var аргументы = new object[] { группа, лог, процент, 100.0 };
            // Reading gives -2 for ток from 0xFFFE. For счётчик, the low word 0x0002 at 101 and
            // the high word 0x0001 at 102 give 1 × 65536 + 2 = 65538.
            typeof(MainWindow).GetMethod("Считать_группу", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(окно, аргументы);
            // "Прямой" order: the low word comes first.
            Assert.Equal(("-2", "65538"), (ток.Значение_и_формат.Значение.Текущий_элемент, счётчик.Значение_и_формат.Значение.Текущий_элемент));

            var запись = typeof(MainWindow).GetMethod("Запись_параметров", BindingFlags.Instance | BindingFlags.NonPublic)!;
            Данные.Записываемые_параметры = [new() { Параметр = ток, Строковое_значение = "-5" }];
            // -5 lies within -100..100, so the write returns true and register 100 becomes 0xFFFB,
            // the 16-bit two's complement of -5.
            Assert.True((bool)запись.Invoke(окно, new object[] { ток, устройство.Connection })!);
            Assert.Equal(0xFFFB, прибор.HoldingRegisters[100]);
            Данные.Записываемые_параметры = [new() { Параметр = ток, Строковое_значение = "101" }];
            // 101 is above Макс 100, so the write returns false and register 100 keeps 0xFFFB from
            // the previous write.
            Assert.False((bool)запись.Invoke(окно, new object[] { ток, устройство.Connection })!);
            Assert.Equal(0xFFFB, прибор.HoldingRegisters[100]);
        }
        finally
        {
            устройство.Connection.Dispose();
            // The static worker and pending writes are cleared so that tests running later do not
            // see this body's state.
            MainWindow.Поток_чтения = null;
            Данные.Записываемые_параметры = null;
        }
    }

    private static void Дробная_запись()
    {
        using var прибор = new ModbusTcpDevice(unitId: 7);
        var уставка = Параметр("100", "INT16");
        уставка.Коэффициент = 1; // 1.5 is stored as 15
        var устройство = new Устройство("Привод", new ConnectionViewModel(TcpSettings.For(прибор.Port))) { Параметры = [уставка] };
        Данные.Устройства = [устройство];
        MainWindow.Поток_чтения = new BackgroundWorker();
        var окно = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
        var культура = CultureInfo.CurrentCulture;
        // en-US makes "." the decimal separator, so "1.5" parses the same whatever the machine's
        // culture. The previous culture is restored in finally.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        try
        {
            устройство.Connection.Connect();
            Assert.True(SpinWait.SpinUntil(() => устройство.Connection.HasCheckedConnect, 5000));
            Данные.Записываемые_параметры = [new() { Параметр = уставка, Строковое_значение = "1.5" }];
            var запись = typeof(MainWindow).GetMethod("Запись_параметров", BindingFlags.Instance | BindingFlags.NonPublic)!;
            // The value 1.5 with Коэффициент 1 reaches the device as the integer 15, so the write
            // succeeds without the fraction being rejected or truncated.
            Assert.True((bool)запись.Invoke(окно, new object[] { уставка, устройство.Connection })!);
            Assert.Equal(15, прибор.HoldingRegisters[100]);
        }
        finally
        {
            CultureInfo.CurrentCulture = культура;
            устройство.Connection.Dispose();
            MainWindow.Поток_чтения = null;
            Данные.Записываемые_параметры = null;
        }
    }
}
