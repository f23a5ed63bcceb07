/*
 * Records dashboard edits in the UndoRedo history. Each Register method first calls
 * SyncEditStateFromLegacyRuntime on the affected controls, then passes a TypeAction with the
 * controls or tab data to UndoRedo.NewAction. Creating or deleting a single control is also pushed
 * onto the optional CommandUndoRedoStack, but only when the stack and both callbacks were
 * supplied. Undo and Redo go to UndoRedo alone and return its string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace MViewer.Классы.Пульт
{
    public sealed class LegacyUndoRedoService : IUndoRedoService
    {
        /// <summary>
        /// Optional. If it is null, or either callback is null, the command-stack push is skipped
        /// and only the UndoRedo record is made.
        /// </summary>
        private readonly CommandUndoRedoStack _commandStack;
        private readonly Action<Класс_контрола> _restoreControlAction;
        private readonly Action<Класс_контрола> _deleteControlAction;

        public LegacyUndoRedoService(
            CommandUndoRedoStack commandStack = null,
            Action<Класс_контрола> restoreControlAction = null,
            Action<Класс_контрола> deleteControlAction = null)
        {
            _commandStack = commandStack;
            _restoreControlAction = restoreControlAction;
            _deleteControlAction = deleteControlAction;
        }

        private static void SyncEditState(Класс_контрола control)
        {
            control?.SyncEditStateFromLegacyRuntime();
        }

        private static void SyncEditStates(IEnumerable<Класс_контрола> controls)
        {
            if (controls == null)
            {
                return;
            }

            foreach (Класс_контрола control in controls.Where(control => control != null))
            {
                control.SyncEditStateFromLegacyRuntime();
            }
        }

        public void RegisterNewControl(Класс_контрола control)
        {
            if (control == null)
            {
                return;
            }

            // Syncing runs before both records, so neither is made from a control whose edit state
            // has not been synced.
            SyncEditState(control);

            if (_commandStack != null && _restoreControlAction != null && _deleteControlAction != null)
            {
                // CreateControlCommand receives the restore callback before the delete callback,
                // the reverse of the argument order used for DeleteControlCommand below.
                _commandStack.PushExecuted(new CreateControlCommand(control, _restoreControlAction, _deleteControlAction));
            }

            UndoRedo.NewAction(TypeAction.NewControl, control);
        }

        public void RegisterDeleteControl(Класс_контрола control)
        {
            if (control == null)
            {
                return;
            }

            SyncEditState(control);

            if (_commandStack != null && _restoreControlAction != null && _deleteControlAction != null)
            {
                // DeleteControlCommand takes delete then restore, so its Undo calls the restore
                // callback.
                _commandStack.PushExecuted(new DeleteControlCommand(control, _deleteControlAction, _restoreControlAction));
            }

            UndoRedo.NewAction(TypeAction.DeleteControl, control);
        }

        public void RegisterDeleteControls(List<Класс_контрола> controls)
        {
            // A null or empty list records nothing. Unlike RegisterDeleteControl, list deletions
            // go only to UndoRedo and never to the command stack.
            if (controls != null && controls.Count > 0)
            {
                SyncEditStates(controls);
                UndoRedo.NewAction(TypeAction.DeleteControl, controls);
            }
        }

        /// <summary>
        /// Like the other list-based Register methods, this one skips null or empty lists and makes
        /// a single NewAction call for the whole list.
        /// </summary>
        public void RegisterChangedPosition(List<Класс_контрола> controls)
        {
            if (controls != null && controls.Count > 0)
            {
                SyncEditStates(controls);
                UndoRedo.NewAction(TypeAction.ChangingPosition, controls);
            }
        }

        public void RegisterChangedSize(List<Класс_контрола> controls)
        {
            if (controls != null && controls.Count > 0)
            {
                SyncEditStates(controls);
                UndoRedo.NewAction(TypeAction.ChangingSize, controls);
            }
        }

        public void RegisterChangedAngle(List<Класс_контрола> controls)
        {
            if (controls != null && controls.Count > 0)
            {
                SyncEditStates(controls);
                UndoRedo.NewAction(TypeAction.ChangingAngle, controls);
            }
        }

        public void RegisterChangedText(List<Класс_контрола> controls)
        {
            if (controls != null && controls.Count > 0)
            {
                SyncEditStates(controls);
                UndoRedo.NewAction(TypeAction.ChangingText, controls);
            }
        }

        public void RegisterChangedFont(List<Класс_контрола> controls)
        {
            if (controls != null && controls.Count > 0)
            {
                SyncEditStates(controls);
                UndoRedo.NewAction(TypeAction.ChangingFont, controls);
            }
        }

        public void RegisterNewTab(TabItem tabItem, int tabLocationIndex, TabClass tab)
        {
            // A null tab item or tab records nothing.
            if (tabItem == null || tab == null)
            {
                return;
            }

            UndoRedo.NewAction(TypeAction.NewTab, tabItem, tabLocationIndex, tab);
        }

        public void RegisterDeleteTab(TabItem tabItem, int tabLocationIndex, TabClass tab)
        {
            if (tabItem == null || tab == null)
            {
                return;
            }

            UndoRedo.NewAction(TypeAction.DeleteTab, tabItem, tabLocationIndex, tab);
        }

        public void RegisterChangedPositionTab(TabItem tabItem, int oldIndex, TabControl tabControl, int targetIndex)
        {
            if (tabItem == null || tabControl == null)
            {
                return;
            }

            // Only the tab item, its old index, the tab control and the target index are passed;
            // the two arguments in between are null.
            UndoRedo.NewAction(TypeAction.ChangingPositionTab, tabItem, oldIndex, null, null, tabControl, targetIndex);
        }

        public string Undo()
        {
            // Undo and Redo delegate to UndoRedo only; the command stack is never consulted here.
            return UndoRedo.Undo();
        }

        public string Redo()
        {
            return UndoRedo.Redo();
        }
    }
}
