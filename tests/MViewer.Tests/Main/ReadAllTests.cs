/*
 * Drives the main window's read-all completion and its write-loop condition through private
 * methods, called by reflection inside WpfLoadContext.Run. The report test feeds one answered
 * parameter and one parameter marked with a timeout through the value filling and the end-of-pass
 * step. It then inspects the arguments of the Completed event. It sets Данные.Устройства,
 * Данные.Обновление_параметров and MainWindow.Поток_чтения, and resets the worker afterwards.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using MViewer.Services.Protocols;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using Xunit;

namespace MViewer.Tests.Main;

/// <summary>
/// "Считать всё": the report counts as read the parameters whose values came back, and only those.
/// </summary>
public class ReadAllTests
{
    [Fact]
    public void Отчёт_считает_ответившие_параметры_считанными() => WpfLoadContext.Run(typeof(ReadAllTests), nameof(Отчёт));

    private static void Отчёт()
    {
        var окно = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
        var ток = Параметр("Ток", 0, null);
        var напряжение = Параметр("Напряжение", 1, CommunicationErrorKind.Timeout);
        var устройство = new Устройство("Привод") { Параметры = new ObservableCollection<Parameter> { ток, напряжение } };
        // The handler is attached to the device's own СчитатьЗаписатьВсё, and the end-of-pass
        // method must raise Completed on that object for итог to be set.
        var чтение = устройство.СчитатьЗаписатьВсё;
        чтение.Параметры = new ObservableCollection<Parameter> { ток, напряжение };
        (чтение.TotalCount, чтение.Режим) = (2, Режим_записи_чтения.Считать_всё);
        ReadWriteAllCompletedEventArgs? итог = null;
        чтение.Completed += (_, e) => итог = e;
        Данные.Устройства = new ObservableCollection<Устройство> { устройство };
        Данные.Обновление_параметров = false;
        MainWindow.Поток_чтения = new BackgroundWorker();
        try
        {
            var группа = new List<Читаемый_Записываемый_параметр> { new() { Параметр = ток }, new() { Параметр = напряжение } };
            // Bytes 0 and 5 give ток, at parameter index 0, the UINT16 value 5 asserted below.
            // напряжение, at index 1 and already carrying a Timeout, gets the two nulls.
            object[] аргументы = { группа, new byte?[] { 0, 5, null, null }, new List<Логируемый_параметр>() };
            typeof(MainWindow).GetMethod("Заполнить_значения_считанных_параметров", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(окно, аргументы);
            // The end-of-pass method gets true. It raises Completed with the failed parameters and
            // the text of the report.
            typeof(MainWindow).GetMethod("Окончание_процесса_Считать_Записать_всё", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(окно, new object[] { true });

            Assert.Equal("5", ток.Значение_и_формат.Значение.Текущий_элемент);
            Assert.NotNull(итог);
            // Only напряжение, the parameter with a communication error kind set, is listed as
            // failed.
            Assert.Equal(new[] { напряжение }, итог.FailedParameters);
            Assert.Contains("Считано параметров: 1 из 2", итог.Report);
        }
        finally
        {
            MainWindow.Поток_чтения = null;
        }
    }

    [Fact]
    public void Опустевшая_очередь_записи_завершает_проход() => WpfLoadContext.Run(typeof(ReadAllTests), nameof(Пустая_очередь_записи));

    private static void Пустая_очередь_записи()
    {
        // The queue can empty between the write loop's check and its condition.
        Данные.Записываемые_параметры = new List<Читаемый_Записываемый_параметр>();
        // Both argument slots start null; reflection writes any out values back into this array.
        object[] аргументы = { null, null };
        Assert.False((bool)typeof(MainWindow).GetMethod("Условие_записи_цикла_чтения_параметров", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, аргументы)!);
    }

    /// <summary>
    /// Builds a two-byte UINT16 parameter in DEC view at the given index, with ошибка stored as its
    /// communication error kind. ток gets null and напряжение gets Timeout.
    /// </summary>
    private static Parameter Параметр(string название, int индекс, CommunicationErrorKind? ошибка)
    {
        var параметр = new Parameter(название, название, индекс) { Вид_ошибки_связи = ошибка };
        параметр.Размер.Текущий_элемент = "2";
        параметр.Значение_и_формат.Формат.Текущий_элемент = "UINT16";
        параметр.Вид.Текущий_элемент = "DEC";
        return параметр;
    }
}
