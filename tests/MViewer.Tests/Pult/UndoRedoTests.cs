/*
 * Tests panel editing through Пульт's private handlers. Moving a control via the X field's focus
 * handlers records an action that Кнопка_отменить_вернуть_действие undoes with false and redoes
 * with true. A new move after an undo leaves nothing to redo. Пульт_с_контролом sets up the shared
 * state the handlers read: MainWindow.Окно_пульта, Данные.Состояние_приложения with editing on,
 * and Данные.Контролы_пульта holding one selected control. The file also checks one axis of a
 * selection area and the row count of a chart export sheet.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using OxyPlot;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using Xunit;

namespace MViewer.Tests.Pult;

/// <summary>
/// A control moved through the panel's X field is undone and redone as Ctrl+Z and Ctrl+Shift+Z reach it.
/// </summary>
public class UndoRedoTests
{
    [Fact]
    public void Перемещённый_контрол_отменяется_и_возвращается() => WpfLoadContext.Run(typeof(UndoRedoTests), nameof(Отмена_и_повтор_перемещения));

    private static void Отмена_и_повтор_перемещения()
    {
        var (контрол, Вызвать) = Пульт_с_контролом("Число 1");
        // The value is changed between the GotFocus and LostFocus handlers, which bracket the edit
        // as one move.
        Вызвать("Позиция_x_контрола_GotFocus", null, null);
        контрол.Позиция_x = 120;
        Вызвать("Позиция_x_контрола_LostFocus", null, null);

        Вызвать("Кнопка_отменить_вернуть_действие", false);
        // Undo returns x to 40 and leaves y at 20.
        Assert.Equal((40.0, 20.0), (контрол.Позиция_x, контрол.Позиция_y));
        Вызвать("Кнопка_отменить_вернуть_действие", true);
        Assert.Equal((120.0, 20.0), (контрол.Позиция_x, контрол.Позиция_y));
    }

    private delegate void Обработчик(string метод, params object[] аргументы);

    /// <summary>
    /// An editable panel holding one selected number control at (40, 20), and a way to call the
    /// panel's handlers.
    /// </summary>
    private static (Класс_контрола, Обработчик) Пульт_с_контролом(string тэг)
    {
        var пульт = new Пульт();
        // The history boxes get fresh TextBox objects so the handlers have boxes to write the
        // action history to.
        foreach (var поле in new[] { "ActionHistoryTextBox", "RedoActionHistoryTextBox" })
            typeof(Пульт).GetField(поле, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(пульт, new TextBox());
        MainWindow.Окно_пульта = пульт;
        Данные.Состояние_приложения = new Состояние { Редактирование_пульта = true };
        var контрол = new Класс_контрола(Тип_контрола.Число) { Тэг = тэг, Позиция_x = 40, Позиция_y = 20, Выделенный = true };
        Данные.Контролы_пульта = new ObservableCollection<Класс_контрола> { контрол };
        // Each call looks up the named non-public instance method on this panel and invokes it
        // with the arguments as given.
        return (контрол, (метод, аргументы) => typeof(Пульт).GetMethod(метод, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(пульт, аргументы));
    }

    [Fact]
    public void Новое_действие_после_отмены_не_повторяется_старым() => WpfLoadContext.Run(typeof(UndoRedoTests), nameof(Повтор_после_нового_перемещения));

    private static void Повтор_после_нового_перемещения()
    {
        var (контрол, Вызвать) = Пульт_с_контролом("Число 2");
        void Переместить(double x)
        {
            Вызвать("Позиция_x_контрола_GotFocus", null, null);
            контрол.Позиция_x = x;
            Вызвать("Позиция_x_контрола_LostFocus", null, null);
        }
        Переместить(120);
        Вызвать("Кнопка_отменить_вернуть_действие", false);
        Переместить(60);

        // The move to 120 was undone before the move to 60, so there is nothing left to redo.
        Вызвать("Кнопка_отменить_вернуть_действие", true);
        // Redo leaves x at 60. Replaying the undone move would have put it back to 120.
        Assert.Equal(60.0, контрол.Позиция_x);
    }

    [Fact]
    public void Выделение_через_начальную_точку_влево_меряется_от_неё() => WpfLoadContext.Run(typeof(UndoRedoTests), nameof(Выделение_влево_за_начальную_точку));

    private static void Выделение_влево_за_начальную_точку()
    {
        // One axis of a selection started at 100 and dragged right to 150, then left to 80.
        var метод = typeof(DashboardSelectionAreaService).GetMethod("UpdateAreaSizeAndPosition", BindingFlags.Static | BindingFlags.NonPublic)!;
        var аргументы = new object[] { 50.0, 100.0, 150.0, 80.0, 20.0 };
        // Invoke writes by-reference parameters back into the array, so the first two entries hold
        // a size of 20 (100 − 80) and a position of 80.
        метод.Invoke(null, аргументы);
        Assert.Equal((20.0, 80.0), ((double)аргументы[0], (double)аргументы[1]));
    }

    [Fact]
    public void Полный_последний_лист_экспорта_графика_заполняется() => WpfLoadContext.Run(typeof(UndoRedoTests), nameof(Строки_полного_последнего_листа));

    private static void Строки_полного_последнего_листа()
    {
        var точки = Enumerable.Range(0, 65534).Select(i => new DataPoint(i, i)).ToList();
        var строки = typeof(Класс_контрола).GetMethod("Количество_строк_в_таблице", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(new Класс_контрола(Тип_контрола.Число), new object[] { 0, 65534, точки, 1 });
        // The count equals the point total, so a last sheet filled exactly to 65534 rows keeps
        // every row.
        Assert.Equal(65534, строки);
    }
}
