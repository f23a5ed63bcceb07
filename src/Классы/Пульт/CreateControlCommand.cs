/*
 * Wraps the creation of one control as an undoable step: Execute passes the control to the create
 * action and Undo passes the same instance to the delete action.
 */
using System;

namespace MViewer.Классы.Пульт;

/// <summary>
/// Undo command for adding a new control on the dashboard.
/// </summary>
public sealed class CreateControlCommand : IUndoableCommand
{
    private readonly Класс_контрола _control;
    private readonly Action<Класс_контрола> _createAction;
    private readonly Action<Класс_контрола> _deleteAction;

    public CreateControlCommand(Класс_контрола control, Action<Класс_контрола> createAction, Action<Класс_контрола> deleteAction)
    {
        // All three arguments are required and null throws here, so Execute and Undo can call the
        // actions without checks.
        _control = control ?? throw new ArgumentNullException(nameof(control));
        _createAction = createAction ?? throw new ArgumentNullException(nameof(createAction));
        _deleteAction = deleteAction ?? throw new ArgumentNullException(nameof(deleteAction));
    }

    public string Description => "Создание контрола";

    public void Execute()
    {
        _createAction(_control);
    }

    public void Undo()
    {
        _deleteAction(_control);
    }
}
