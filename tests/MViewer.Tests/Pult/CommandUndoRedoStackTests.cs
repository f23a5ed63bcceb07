using MViewer.Классы.Пульт;
using Xunit;

namespace MViewer.Tests.Pult;

/// <summary>
/// The panel's undo/redo history. Its create, delete and move commands build on the panel's
/// control model, which needs the main window and WPF; here the history runs with commands that
/// add, remove and move entries of a plain list the same way.
/// </summary>
public class CommandUndoRedoStackTests
{
    private sealed class Команда : IUndoableCommand
    {
        private readonly Action _выполнить, _отменить;
        public Команда(string описание, Action выполнить, Action отменить) { Description = описание; _выполнить = выполнить; _отменить = отменить; }
        public string Description { get; }
        public void Execute() => _выполнить();
        public void Undo() => _отменить();
    }

    [Fact]
    public void Отмена_и_повтор_создания_перемещения_и_удаления_идут_в_обратном_порядке()
    {
        var контролы = new List<string>();
        double x = 0;
        var история = new CommandUndoRedoStack();

        история.Execute(new Команда("Создание", () => контролы.Add("Кнопка"), () => контролы.Remove("Кнопка")));
        история.Execute(new Команда("Перемещение", () => x = 50, () => x = 0));
        история.Execute(new Команда("Удаление", () => контролы.Remove("Кнопка"), () => контролы.Add("Кнопка")));
        Assert.Empty(контролы);

        Assert.Equal("Удаление", история.Undo());
        Assert.Equal("Перемещение", история.Undo());
        Assert.Equal(new[] { "Кнопка" }, контролы);
        Assert.Equal(0, x);

        Assert.Equal("Перемещение", история.Redo());
        Assert.Equal(50, x);
        Assert.Equal((2, 1), (история.UndoCount, история.RedoCount));
    }

    [Fact]
    public void Новое_действие_после_отмены_стирает_повтор_а_пустая_история_ничего_не_делает()
    {
        var история = new CommandUndoRedoStack();
        Assert.Equal(string.Empty, история.Undo());

        история.Execute(new Команда("Создание", () => { }, () => { }));
        история.Undo();
        история.PushExecuted(new Команда("Перемещение", () => throw new InvalidOperationException(), () => { }));

        Assert.Equal(0, история.RedoCount);
        Assert.Equal(string.Empty, история.Redo());
        Assert.Throws<InvalidOperationException>(() => история.Execute(new Команда("Сбой", () => throw new InvalidOperationException(), () => { })));
        Assert.Equal(1, история.UndoCount);
    }
}
