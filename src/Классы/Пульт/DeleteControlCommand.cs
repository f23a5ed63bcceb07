/*
 * Wraps a control deletion as an undoable command: Execute passes the control to the delete
 * callback, and Undo passes the same control to the restore callback.
 */
using System;

namespace MViewer.Классы.Пульт
{
    public sealed class DeleteControlCommand : IUndoableCommand
    {
        private readonly Класс_контрола _control;
        private readonly Action<Класс_контрола> _deleteAction;
        private readonly Action<Класс_контрола> _restoreAction;

        public DeleteControlCommand(
            Класс_контрола control,
            Action<Класс_контрола> deleteAction,
            Action<Класс_контрола> restoreAction)
        {
            // All three arguments are required; a null one throws here rather than later in
            // Execute or Undo.
            _control = control ?? throw new ArgumentNullException(nameof(control));
            _deleteAction = deleteAction ?? throw new ArgumentNullException(nameof(deleteAction));
            _restoreAction = restoreAction ?? throw new ArgumentNullException(nameof(restoreAction));
        }

        public string Description => "Удаление контрола";

        public void Execute()
        {
            _deleteAction(_control);
        }

        public void Undo()
        {
            _restoreAction(_control);
        }
    }
}
