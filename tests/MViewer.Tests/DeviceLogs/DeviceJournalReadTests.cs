/*
 * Runs the device journal's full read against a Modbus TCP device on a local port and checks how
 * two file records become rows of event cells. It also round-trips a journal configuration with a
 * timer through an .xls sheet. Each fact hands a private method to WpfLoadContext.Run, and the
 * work happens there. The read test sets the shared statics Данные.Устройства, Данные.Главное_окно
 * and MainWindow.Поток_чтения, then calls the journal's private members by reflection. It clears
 * the last two in finally.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using ModbusDevice;
using MViewer.Connection.Models;
using MViewer.DeviceLogs.Models;
using MViewer.DeviceLogs.ViewModels;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Tests.Protocols;
using NPOI.HSSF.UserModel;
using Xunit;

namespace MViewer.Tests.DeviceLogs;

/// <summary>
/// "Считать все строки" of the device journal: the device's records, read as file records from the device stand-in, become rows of event values.
/// </summary>
public class DeviceJournalReadTests
{
    [Fact]
    public void Записи_журнала_с_устройства_становятся_строками_событий() => WpfLoadContext.Run(typeof(DeviceJournalReadTests), nameof(Чтение));

    [Fact]
    public void Конфигурация_с_таймером_выгружается_и_загружается() => WpfLoadContext.Run(typeof(DeviceJournalReadTests), nameof(Конфигурация_с_таймером));

    /// <summary>
    /// Packs a timer event and an Равно event into a sheet and reads them back. The timer's 65 s
    /// plus 250 ms must come back as one time of 65250 ms. The Равно event must resolve to the very
    /// Parameter object held by the device, not to a copy.
    /// </summary>
    private static void Конфигурация_с_таймером()
    {
        var ток = Параметр("Ток", "UINT16");
        var устройство = new Устройство("Привод") { Параметры = [ток] };
        Данные.Устройства = [устройство];
        Класс_события[] события =
        [
            new() { Номер_строки = "0", Значение = new(), Тип_события = Типы_событий.Таймер, Время = TimeSpan.FromSeconds(65), Миллисекунды = 250 },
            new() { Номер_строки = "1", Значение = new() { Текущий_элемент = "3" }, Тип_события = Типы_событий.Равно, Параметр_события = ток },
        ];
        var книга = new HSSFWorkbook();
        DeviceLogExcelManager.PackConfigurationInSheet(книга, new(события));

        // The collection is pre-filled with one event. After loading, indices 0 and 1 must hold
        // the timer and the Равно event.
        var загруженные = new ObservableCollection<Класс_события> { new() { Значение = new() } };
        // The loader is private, so it is called by reflection. Its argument is the sheet named
        // Configuration, which the packing call above put into the workbook.
        typeof(DeviceLogExcelManager).GetMethod("GettingConfigurationFromSheet", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [книга.GetSheet("Configuration"), загруженные, устройство]);

        Assert.Equal((Типы_событий.Таймер, TimeSpan.FromMilliseconds(65250)), (загруженные[0].Тип_события, загруженные[0].Время));
        Assert.Same(ток, загруженные[1].Параметр_события);
    }

    /// <summary>
    /// Builds a two-byte parameter in DEC view with direct byte order and coefficient 0. Callers
    /// vary only its name, its format and an optional address.
    /// </summary>
    private static Parameter Параметр(string название, string формат, string адрес = null)
    {
        var параметр = new Parameter(название, название, 0) { Адрес = адрес, Коэффициент = 0 };
        параметр.Вид.Текущий_элемент = "DEC";
        параметр.Порядок_байт.Текущий_элемент = "Прямой";
        параметр.Размер.Текущий_элемент = "2";
        параметр.Значение_и_формат.Формат.Текущий_элемент = формат;
        return параметр;
    }

    private static void Чтение()
    {
        using var прибор = new ModbusTcpDevice(unitId: 7);
        // Each record holds one journal row as three 16-bit registers. In record 1, 0xFFF6 is -10
        // as INT16, 0x0065 is 101 (the address given to Скорость) and 0xFFFE is -2. In record 2
        // the values are 25, 101 and 7.
        прибор.SetFileRecord(1, [0xFF, 0xF6, 0x00, 0x65, 0xFF, 0xFE]);
        прибор.SetFileRecord(2, [0x00, 0x19, 0x00, 0x65, 0x00, 0x07]);
        var настройки = TcpSettings.For(прибор.Port);
        var устройство = new Устройство("Привод", new ConnectionViewModel(настройки)) { Параметры = [Параметр("Скорость", "INT16", "101")] };
        // Two records are read, matching the two file records set above. The second row then
        // carries RowNumber 2.
        устройство.ЖурналСобытий.Количество_записей_журнала = 2;
        Данные.Устройства = [устройство];
        // The window is created without running its constructor, so no WPF window is built. The
        // static slot is simply non-null during the read.
        Данные.Главное_окно = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
        // The journal stops the table's polling before it reads (Остановить_обновление_параметров_для_журнала).
        MainWindow.Поток_чтения = new BackgroundWorker { WorkerSupportsCancellation = true };
        // The worker is never started. CancelAsync only sets CancellationPending, which is allowed
        // because WorkerSupportsCancellation is true.
        MainWindow.Поток_чтения.CancelAsync();
        // The rows asserted below have three cells for four events, and their values match the
        // INT16, Addr and Val events in order. So the blank first event adds no cell.
        var журнал = new DeviceLogs_ViewModel
        {
            Текущее_устройство = устройство,
            Список_событий =
            [
                new Класс_события(),
                new Класс_события { Тип_события = Типы_событий.Любое_изменение, Параметр_события = Параметр("Температура", "INT16") },
                new Класс_события { Тип_события = Типы_событий.Addr, Параметр_события = Параметр("Адрес", "UINT16") },
                new Класс_события { Тип_события = Типы_событий.Val, Параметр_события = Параметр("Значение", "UINT16") },
            ],
            Чтение_журнала = true,
        };
        var вид = typeof(DeviceLogs_ViewModel);
        // The whole-journal read is chosen through a private field, set by reflection before the
        // rows are filled.
        вид.GetField("Чтение_всего_журнала", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(журнал, true);
        try
        {
            устройство.Connection.Connect();
            // The test waits up to 5000 ms for the connection check and fails if it never
            // completes, so the read does not start on an unchecked link.
            Assert.True(SpinWait.SpinUntil(() => устройство.Connection.HasCheckedConnect, 5000));
            вид.GetMethod("Заполнить_строки_журнала", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(журнал, null);

            var строки = (JournalRowCollection)вид.GetField("journalRowCollection", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(журнал)!;
            // The Addr cell names the device's parameter, and the Val cell is decoded in that parameter's format.
            Assert.Equal(new[] { "-10", "Скорость", "-2" }, строки[0].Cells.Select(ячейка => ячейка.Value));
            Assert.Equal(new[] { "25", "Скорость", "7" }, строки[1].Cells.Select(ячейка => ячейка.Value));
            Assert.Equal(2u, строки[1].RowNumber);
        }
        finally
        {
            // Disposing in finally closes the link even when an assert fails. The statics are
            // reset so that later tests do not find this window or worker.
            устройство.Connection.Dispose();
            MainWindow.Поток_чтения = null;
            Данные.Главное_окно = null;
        }
    }
}
