namespace MViewer.Классы.Пульт;

/// <summary>
/// Execute and Undo must be inverse operations so that redo can replay a command after it is
/// undone.
/// </summary>
public interface IUndoableCommand
{
    /// <summary> Описание действия </summary>
    string Description { get; }

    /// <summary> Выполнить действие </summary>
    void Execute();
    
    /// <summary> Отменить действие</summary>
    void Undo();
}
