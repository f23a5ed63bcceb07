/*
 * Keeps one undo and redo history for edits to the panel's controls and tabs, shared across the
 * whole process, and shows both histories as numbered text in the panel window. Callers record an
 * edit through NewAction. It copies the affected values into ParameterUR records, grouped by
 * control tag or tab header, pushes one entry onto the undo stack, and empties the redo stack
 * unless an entry is being applied. Undo and Redo move an entry between the two stacks and run its
 * Work through Apply. Work writes the stored values back. For creation and deletion it also flips
 * the entry's type, so the next application does the reverse. Value edits toggle instead through
 * ParameterUR.GetOld, which swaps the stored old and new values on each read, and after a push,
 * undo or redo UndoRedoStackToPultView rebuilds both history texts.
 */
using MViewer.Классы.Приложение;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

namespace MViewer.Классы.Пульт
{
    /// <summary>
    /// Each instance is one history entry: an action type plus its recorded parameter lists, either
    /// for controls or for tabs. The static members hold the stacks that all entries share.
    /// </summary>
    internal class UndoRedo
    {
        /// <summary>
        /// The kind of step this entry performs on its next Work. Work turns NewControl into
        /// DeleteControl and back, and NewTab into DeleteTab and back, after applying them. An
        /// undone creation therefore re-adds the control when it is redone.
        /// </summary>
        private TypeAction _actionType;
        /// <summary>
        /// Parameter lists keyed by control tag (Тэг); null for tab entries. Adding two controls
        /// with the same tag to one entry would make Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, List<ParameterUR>> _actionControlls;
        /// <summary>
        /// Parameter lists keyed by the tab's header text at record time; null for control entries.
        /// Work and the history text read only the first pair.
        /// </summary>
        private Dictionary<string, List<ParameterUR>> _actionTabs;
        /// <summary>
        /// Undo sets this after the entry has been applied. The header and position cases of Work
        /// read it to choose the redo direction and then clear it. Other cases leave it set.
        /// </summary>
        public bool undone;

        /// <summary>
        /// Label for the entry's current type. Because the type flips on apply, an undone control
        /// creation is labelled as a deletion in the redo list.
        /// </summary>
        private string _messageText
        {
            get
            {
                if (s_message.ContainsKey(_actionType))
                    return s_message[_actionType];
                else
                    return "Неизвестное действие";
            }
        }

        /// <summary>
        /// These label strings also serve as the switch cases in UndoRedoStackToPultView. Changing
        /// a label here without changing the matching case text sends that type to the default
        /// branch, which prints only the label. The tab header and tab position types already go to
        /// that branch.
        /// </summary>
        private static Dictionary<TypeAction, string> s_message = new Dictionary<TypeAction, string>()
        {
            {TypeAction.NewControl, "Создание контрола"},
            {TypeAction.DeleteControl, "Удаление контрола"},
            {TypeAction.ChangingSize, "Изменение размера"},
            {TypeAction.ChangingAngle, "Изменение угла наклона"},
            {TypeAction.ChangingPosition, "Изменение позиции"},
            {TypeAction.ChangingFont, "Изменение шрифта"},
            {TypeAction.ChangingText, "Изменение подписи"},
            {TypeAction.NewTab, "Создание вкладки"},
            {TypeAction.DeleteTab, "Удаление вкладки"},
            {TypeAction.ChangingHeaderTab, "Изменение заголовка вкладки"},
            {TypeAction.ChangingPositionTab, "Изменение позиции вкладки"},
        };

        /// <summary>
        /// Действия изменяющие состояние контролов
        /// </summary>
        public static Stack<UndoRedo> _undoStack = new Stack<UndoRedo>();
        /// <summary>
        /// Действия отмененные UndoStack
        /// </summary>
        private static Stack<UndoRedo> _redoStack = new Stack<UndoRedo>();
        /// <summary>
        /// Буфер команд
        /// </summary>
        private static Stack<UndoRedo> _buffStack = new Stack<UndoRedo>();
        /// <summary>
        /// Set while Undo or Redo applies an entry
        /// </summary>
        private static bool s_applying;

        /// <summary>
        /// Создание действия для добавления в UndoStack
        /// </summary>
        /// <param name="action"></param>
        /// <param name="actionControll"></param>
        public static void NewAction(TypeAction action, Класс_контрола actionControll)
        {
            // A single control is wrapped in a list so that the grouping, filtering and stack
            // handling live in one place.
            NewAction(action, new List<Класс_контрола>() { actionControll });
            // Runs even while a project is opening or saving. In that case the list overload
            // records nothing and skips its own refresh.
            UndoRedoStackToPultView();
        }

        /// <summary>
        /// Создание действия для вкладки
        /// </summary>
        /// <param name="action"></param>
        /// <param name="actionTabs"></param>
        public static void NewAction(TypeAction action, TabItem actionTabs, int tabLocationIndex = 0, TabClass tab = null, string lastHeaderTab = null,
            TabControl tabControl_ChangePosition = null, int targetIndex = 0, string newHeaderTab = null)
        {
            // Wraps the single tab in a list and passes every tab detail through unchanged. Which
            // of them are stored depends on the action, as the tab overload of
            // GetControlParameters shows.
            NewAction(action, new List<TabItem>() { actionTabs }, tabLocationIndex, tab, lastHeaderTab, tabControl_ChangePosition, targetIndex, newHeaderTab);
            UndoRedoStackToPultView();
        }

        /// <summary>
        /// Создание действия для множества контролов
        /// </summary>
        /// <param name="action"></param>
        /// <param name="actionControlls"></param>
        public static void NewAction(TypeAction action, List<Класс_контрола> actionControlls)
        {
            // Nothing is recorded for an empty list or while Открытие_сохранение_проекта is set,
            // so loading or saving a project leaves both stacks as they are.
            if (actionControlls.Count > 0 && !Данные.Состояние_приложения.Открытие_сохранение_проекта)
            {
                Dictionary<string, List<ParameterUR>> actions = new Dictionary<string, List<ParameterUR>>();

                foreach (Класс_контрола control in actionControlls)
                {
                    // Only controls whose tracked value really changed are kept. For
                    // ChangingPosition, a control with OldX 10, Позиция_x 10 and OldY -1 is
                    // dropped.
                    if (ComparisonOfParameters(action, control))
                        actions.Add(control.Тэг, GetControlParameters(action, control));
                }
                // One entry covers every kept control, so a single Undo reverts the whole group.
                if (actions.Count > 0)
                {
                    _undoStack.Push(new UndoRedo(action, actions));
                    // A step recorded while Undo or Redo applies an entry is part of that entry.
                    if (!s_applying)
                        _redoStack.Clear();
                }
                UndoRedoStackToPultView();
            }
        }

        public static void UndoRedoStackToPultView()
        {
            // Rebuilds both history panes from scratch. The undo stack is drained into _buffStack,
            // which reverses it and leaves the oldest entry on top. Each pass labels the top of
            // _buffStack and pushes it back, which restores the undo stack to its former order.
            // undoTexts[0] therefore holds the oldest entry.
            string[] undoTexts = new string[_undoStack.Count];
            string actionStackOut = string.Empty;

            int stackSize = _undoStack.Count - 1;
            for (int i = 0; i <= stackSize; i++)
                _buffStack.Push(_undoStack.Pop());
            for (int i = 0; i <= stackSize; i++)
            {
                try
                {
                    // Every case reads only the first control's list (Values.First()), so a
                    // grouped entry is shown through one control. Its name and type come from that
                    // list's last parameter.
                    switch (_buffStack.Peek()._messageText)
                    {
                        case "Создание контрола":
                            // Creation and deletion entries carry a single "control" parameter, so
                            // only the label and type are shown. These cases never call GetOld, so
                            // the stored pair is not touched.
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                  "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                  ")\n    " + _buffStack.Peek()._messageText;
                            _undoStack.Push(_buffStack.Pop());
                            break;
                        case "Удаление контрола":
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                  "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                  ")\n" + _buffStack.Peek()._messageText;
                            _undoStack.Push(_buffStack.Pop());
                            break;

                        case "Изменение размера":
                            // Each GetOld is followed by a GetNew on the same parameter. GetOld
                            // returns the old value and swaps; GetNew then returns the new value
                            // and swaps back, so the pair is unchanged afterwards. With Width 100
                            // → 150 the line reads "Width: 100 --> 150" and _old is 100 again.
                            // Last() is Heigth and First() is Width, in the order
                            // GetControlParameters adds them.
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                      "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                      ")\n    " + _buffStack.Peek()._messageText + "  контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew + "\n    " +

                                      _buffStack.Peek()._actionControlls.Values.First().First().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetNew;
                            _undoStack.Push(_buffStack.Pop());
                            break;

                        case "Изменение угла наклона":
                            // Angle entries hold one parameter, so only one line of values follows
                            // the header.
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                      "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                      ")\n    " + _buffStack.Peek()._messageText + " контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew;
                            _undoStack.Push(_buffStack.Pop());
                            break;

                        case "Изменение позиции":
                            // Position entries hold X then Y, so Last() prints Y first and First()
                            // prints X. After an undo has swapped the pair, the same entry in the
                            // redo pane shows the values reversed, for example 40 --> 25.
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                      "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                      ")\n    " + _buffStack.Peek()._messageText + " контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew + "\n    " +

                                      _buffStack.Peek()._actionControlls.Values.First().First().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetNew;
                            _undoStack.Push(_buffStack.Pop());
                            break;

                        case "Изменение подписи":
                            // ChangingText entries hold a single "Label" parameter. First() and
                            // Last() both name it, so both pairs print the same change.
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                     "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                     ")\n    " + _buffStack.Peek()._messageText + " контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew + "\n    " +

                                      _buffStack.Peek()._actionControlls.Values.First().First().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetNew;
                            _undoStack.Push(_buffStack.Pop());
                            break;

                        case "Изменение шрифта":
                            // For font entries Last() is the "Font" family and First() is the
                            // "FontSize" value.
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                    "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                    ")\n    " + _buffStack.Peek()._messageText + " контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew + "\n    " +

                                      _buffStack.Peek()._actionControlls.Values.First().First().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetNew;
                            _undoStack.Push(_buffStack.Pop());
                            break;

                        case "Создание вкладки":
                            // undoTexts[0] is filled first, for the oldest entry. While it is
                            // still empty, for example when the oldest entry is itself a tab
                            // creation, a tab creation is put back with no text and its numbered
                            // line stays blank.
                            if (undoTexts[0] == null)
                            {
                                _undoStack.Push(_buffStack.Pop());
                                break;
                            }
                            // Tab entries are keyed by header, so the first key is the tab's
                            // header when the entry was recorded.
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionTabs.Keys.FirstOrDefault() +
                                  "\"\n    " + _buffStack.Peek()._messageText;
                            _undoStack.Push(_buffStack.Pop());

                            break;
                        case "Удаление вкладки":
                            undoTexts[i] = " \"" + _buffStack.Peek()._actionTabs.Keys.FirstOrDefault() +
                                  "\"\n    " + _buffStack.Peek()._messageText;
                            _undoStack.Push(_buffStack.Pop());
                            break;
                        default:
                            // Header-change and position-change tab entries, and any type missing
                            // from s_message, get only their label.
                            undoTexts[i] = " " + _buffStack.Peek()._messageText;
                            _undoStack.Push(_buffStack.Pop());
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while building a line is logged at debug level and not rethrown,
                    // so the panel still receives a text.
                    Locator.Logger.Debug("{exception}", ex);
                }
            }

            // Lines are printed newest first. With entries A (oldest), B and C, stackSize is 2 and
            // i = 2, 1, 0 yields "1.  C", "2.  B", "3.  A".
            for (int i = stackSize; i >= 0; i--)
            {
                actionStackOut += (stackSize - i + 1) + ".  " + undoTexts[i] + "\n";
            }
            MainWindow.Окно_пульта.ActionHistoryTextPush(actionStackOut);

            // _buffStack is shared by both passes and must be empty before the redo pass reuses
            // it.
            _buffStack.Clear();



            // Same drain-and-restore pass for the redo stack, whose top is the most recently
            // undone entry. This pass has no try/catch, so a failure here reaches the caller.
            string[] redoTexts = new string[_redoStack.Count];
            actionStackOut = string.Empty;

            stackSize = _redoStack.Count - 1;
            for (int i = 0; i <= stackSize; i++)
                _buffStack.Push(_redoStack.Pop());
            for (int i = 0; i <= stackSize; i++)
            {
                switch (_buffStack.Peek()._messageText)
                {
                    case "Создание контрола":
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                              "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                              ")\n    " + _buffStack.Peek()._messageText;
                        _redoStack.Push(_buffStack.Pop());
                        break;
                    case "Удаление контрола":
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                              "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                              ")\n    " + _buffStack.Peek()._messageText;
                        _redoStack.Push(_buffStack.Pop());
                        break;

                    case "Изменение размера":
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                        "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                        ")\n    " + _buffStack.Peek()._messageText + " контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew + "\n    " +

                                      _buffStack.Peek()._actionControlls.Values.First().First().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetNew;

                        _redoStack.Push(_buffStack.Pop());
                        break;

                    case "Изменение угла наклона":
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                  "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                  ")\n    " + _buffStack.Peek()._messageText + " контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew;
                        _redoStack.Push(_buffStack.Pop());
                        break;

                    case "Изменение позиции":
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                  "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                  ")\n    " + _buffStack.Peek()._messageText + " контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew + "\n    " +

                                      _buffStack.Peek()._actionControlls.Values.First().First().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetNew;
                        _redoStack.Push(_buffStack.Pop());
                        break;

                    case "Изменение подписи":
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                 "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                 ")\n  " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew + "\n    " +

                                      _buffStack.Peek()._actionControlls.Values.First().First().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetNew;
                        _redoStack.Push(_buffStack.Pop());
                        break;

                    case "Изменение шрифта":
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlLabel +
                                "\"(Тип: " + _buffStack.Peek()._actionControlls.Values.First().Last().GetControlType +
                                ")\n  " + _buffStack.Peek()._messageText + " контрола:\n    " + _buffStack.Peek()._actionControlls.Values.First().Last().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().Last().GetNew + "\n    " +

                                      _buffStack.Peek()._actionControlls.Values.First().First().Name + ": " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetOld + " --> " +
                                      _buffStack.Peek()._actionControlls.Values.First().First().GetNew;
                        _redoStack.Push(_buffStack.Pop());
                        break;

                    case "Создание вкладки":
                        // Unlike the undo pass, a tab creation always gets its text here.
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionTabs.Keys.FirstOrDefault() +
                              "\"\n  " + _buffStack.Peek()._messageText;
                        _redoStack.Push(_buffStack.Pop());
                        break;
                    case "Удаление вкладки":
                        redoTexts[i] = " \"" + _buffStack.Peek()._actionTabs.Keys.FirstOrDefault() +
                                  "\"\n  " + _buffStack.Peek()._messageText;
                        _redoStack.Push(_buffStack.Pop());
                        break;
                    default:
                        redoTexts[i] = " " + _buffStack.Peek()._messageText;
                        _redoStack.Push(_buffStack.Pop());
                        break;
                }
            }

            for (int i = stackSize; i >= 0; i--)
            {
                // The redo list is numbered the same way, so "1." is the entry the next Redo will
                // apply.
                actionStackOut += (stackSize - i + 1) + ".  " + redoTexts[i] + "\n";
            }
            MainWindow.Окно_пульта.RedoActionHistoryTextPush(actionStackOut);

            // Clears the shared buffer so the next refresh starts empty.
            _buffStack.Clear();
        }

        /// <summary>
        /// Создание действия для вкладки
        /// </summary>
        /// <param name="action"></param>
        /// <param name="actionTabs"></param>
        public static void NewAction(TypeAction action, List<TabItem> actionTabs, int tabLocationIndex, TabClass tab, string lastHeaderTab,
            TabControl tabControl_ChangePosition, int targetIndex, string newHeaderTab)
        {
            if (actionTabs.Count >= 0)
            {
                Dictionary<string, List<ParameterUR>> actions = new Dictionary<string, List<ParameterUR>>();

                foreach (TabItem control in actionTabs)
                {
                    // The header string at record time becomes the dictionary key. The history
                    // text shows the tab by that key.
                    if (ComparisonOfParameters(action, control))
                        actions.Add(control.Header.ToString(), GetControlParameters(action, control, tabLocationIndex, tab, lastHeaderTab, tabControl_ChangePosition, targetIndex, newHeaderTab));
                }
                if (actions.Count >= 0)
                {
                    // Tab entries pass null for the control dictionary. Work and the history text
                    // reach their data only through _actionTabs.
                    _undoStack.Push(new UndoRedo(action, null, actions));
                    if (!s_applying)
                        _redoStack.Clear();
                }
            }
            UndoRedoStackToPultView();
        }

        /// <summary>
        /// Сравнение типов действий с отменой
        /// </summary>
        /// <param name="action"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        private static bool ComparisonOfParameters(TypeAction action, Класс_контрола control)
        {
            // A control is recorded only when a tracked value differs from its saved counterpart
            // and that counterpart is set. An unset counterpart is -1, or null for the font and ""
            // for the label. && binds tighter than ||, so each axis is tested as its own pair, and
            // size or position needs only one axis to change. For example, OldWidth 100, Ширина
            // 120 and OldHeigth -1 give true.
            switch (action)
            {
                // Creation and deletion are always recorded, whatever the control's saved values.
                case TypeAction.NewControl: return true;
                case TypeAction.DeleteControl: return true;
                case TypeAction.ChangingSize: return control.OldWidth != control.Ширина && control.OldWidth != -1 || control.OldHeigth != control.Высота && control.OldHeigth != -1;
                case TypeAction.ChangingAngle: return control.OldAngle != control.Угол_поворота && control.OldAngle != -1;
                case TypeAction.ChangingPosition: return control.OldX != control.Позиция_x && control.OldX != -1 || control.OldY != control.Позиция_y && control.OldY != -1;
                case TypeAction.ChangingFont: return control.OldFont != control.Тип_шрифта && control.OldFont != null || control.OldFontSize != control.Размер_шрифта && control.OldFontSize != -1;
                case TypeAction.ChangingText: return control.OldLabel != control.Подпись && control.OldLabel != "";
                default: return false;
            }
        }

        /// <summary>
        /// Сравнение типов действий с отменой
        /// </summary>
        /// <param name="action"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        private static bool ComparisonOfParameters(TypeAction action, TabItem control)
        {
            // Every tab action type is accepted; control action types fall through to false.
            switch (action)
            {
                case TypeAction.NewTab:
                case TypeAction.DeleteTab:
                case TypeAction.ChangingHeaderTab:
                case TypeAction.ChangingPositionTab:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Получение значений для отмены операции по типу действия 
        /// </summary>
        /// <param name="action"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        private static List<ParameterUR> GetControlParameters(TypeAction action, Класс_контрола control)
        {
            // Builds the parameters that Work later reads back by name. For size, position and
            // font, an unset old value falls back to the current value, so an unchanged axis
            // restores to itself. For a height-only change with OldWidth -1 and Ширина 80, Width
            // is stored as 80 → 80.
            List<ParameterUR> list = new List<ParameterUR>();
            switch (action)
            {
                // The control object itself is stored as the old value with a null new value.
                // GetOld on it never swaps and always returns that same instance.
                case TypeAction.NewControl: list.Add(new ParameterUR("control", control, null, controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null)); break;
                case TypeAction.DeleteControl: list.Add(new ParameterUR("control", control, null, controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null)); break;
                case TypeAction.ChangingSize:
                    // Width is added before Heigth; the history text relies on this order when it
                    // uses First() and Last().
                    list.Add(new ParameterUR("Width", control.OldWidth != -1 ? control.OldWidth : control.Ширина, control.Ширина,
                          controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null));
                    list.Add(new ParameterUR("Heigth", control.OldHeigth != -1 ? control.OldHeigth : control.Высота, control.Высота,
                          controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null));
                    break;
                // Angle and Label have no fallback. ComparisonOfParameters has already required
                // their old values to be set before this is called.
                case TypeAction.ChangingAngle: list.Add(new ParameterUR("Angle", control.OldAngle, control.Угол_поворота, controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null)); break;
                case TypeAction.ChangingPosition:
                    list.Add(new ParameterUR("X", control.OldX != -1 ? control.OldX : control.Позиция_x, control.Позиция_x, controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null));
                    list.Add(new ParameterUR("Y", control.OldY != -1 ? control.OldY : control.Позиция_y, control.Позиция_y, controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null));
                    break;
                case TypeAction.ChangingFont:
                    // FontSize is added before Font, so First() is the size and Last() the family
                    // in the history text.
                    list.Add(new ParameterUR("FontSize", control.OldFontSize != -1 ? control.OldFontSize : control.Размер_шрифта, control.Размер_шрифта, controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null));
                    list.Add(new ParameterUR("Font", control.OldFont != null ? control.OldFont : control.Тип_шрифта, control.Тип_шрифта, controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null));
                    break;
                case TypeAction.ChangingText: list.Add(new ParameterUR("Label", control.OldLabel, control.Подпись, controlLabel: control.Наименование, controlType: control.Тип.ToString(), tabLabel: null)); break;

            }
            return list;
        }

        /// <summary>
        /// Получение значений для отмены операции по типу действия.<br/>
        /// Для вкладок
        /// </summary>
        /// <param name="action"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        private static List<ParameterUR> GetControlParameters(TypeAction action, TabItem control, int tabLocationIndex,
            //NewTab
            TabClass tab = null,
            //ChangingHeaderTab
            string lastHeaderTab = null,

            //ChangingPositionTab
            TabControl tabControl_ChangePosition = null,
            int targetIndex = 0,
            string newHeaderTab = null)
        {
            // Tab parameters store the TabItem as the old value with a null new value, so GetOld
            // never swaps it. The position and header data are kept in the extra fields. Creation
            // and deletion keep the index and TabClass that are needed to re-insert the tab.
            List<ParameterUR> list = new List<ParameterUR>();
            switch (action)
            {
                case TypeAction.NewTab:
                    list.Add(new ParameterUR("tab", control, null, tabLocationIndex, tab, controlLabel: null)); break;
                case TypeAction.DeleteTab:
                    list.Add(new ParameterUR("tab", control, null, tabLocationIndex, tab, controlLabel: null)); break;
                case TypeAction.ChangingHeaderTab:
                    // Header changes keep both the previous and the new header. Work picks one by
                    // the undone flag.
                    list.Add(new ParameterUR("tab", control, null, tabLocationIndex, tab, lastHeaderTab, newHeaderTab: newHeaderTab)); break;
                case TypeAction.ChangingPositionTab:
                    // Position changes keep the TabControl and both indexes; newHeaderTab is
                    // passed as null here.
                    list.Add(new ParameterUR("tab", control, null, tabLocationIndex, tab, lastHeaderTab, tabControl_ChangePosition, targetIndex, null)); break;

            }
            return list;
        }

        /// <summary>
        /// Отмена действия
        /// </summary>
        /// <returns></returns>
        public static string Undo()
        {

            // Both checks return a message to the caller instead of throwing, and nothing moves
            // while panel editing is off.
            if (Данные.Состояние_приложения.Редактирование_пульта == false)
                return "Редактирование пульта отключено";

            if (_undoStack.Count == 0)
                return "Невозможно отменить действие, стек пуст";

            // Apply runs before undone is set. The header and position cases therefore see undone
            // false during an undo and true on the redo that follows.
            UndoRedo x = _undoStack.Pop();
            Apply(x);
            x.undone = true;

            // The entry is pushed only if it is not already on top of the redo stack, so the same
            // object is never stacked twice in a row.
            if (_redoStack.Count == 0 || _redoStack.Peek() != x)
                _redoStack.Push(x);
            // Work has already refreshed the view, before the entry reached the redo stack. This
            // refresh shows the final state of both stacks.
            UndoRedoStackToPultView();
            return "Действие \"" + x._messageText + "\" отменено";
        }

        /// <summary>
        /// Повтор отмененного действия
        /// </summary>
        /// <returns></returns>
        public static string Redo()
        {
            if (Данные.Состояние_приложения.Редактирование_пульта == false)
                return "Редактирование пульта отключено";

            if (_redoStack.Count == 0)
                return "Невозможно возвратить действие, стек пуст";

            // Redo leaves undone alone. The header and position cases clear it themselves when
            // they apply the redo.
            UndoRedo y = _redoStack.Pop();
            Apply(y);
            // Pushing onto the undo stack here does not clear the redo stack, so the remaining
            // undone entries can still be redone.
            _undoStack.Push(y);

            UndoRedoStackToPultView();

            return "Действие \"" + y._messageText + "\" возвращено";
        }

        /// <summary>
        /// Runs an entry's Work with s_applying set, so the steps it records leave the redo stack as it is.
        /// </summary>
        private static void Apply(UndoRedo entry)
        {
            // The previous value is saved and restored, not reset to false, because Work for
            // DeleteTab can call Undo, and so Apply, again. The inner call must leave the flag set
            // for the rest of the outer one.
            bool applying = s_applying;
            s_applying = true;
            try
            {
                // finally restores the flag even if Work throws. A failed step therefore does not
                // keep later NewAction calls from clearing the redo stack.
                entry.Work();
            }
            finally
            {
                s_applying = applying;
            }
        }

        /// <summary>
        /// Применение действия
        /// </summary>
        private void Work()
        {
            // Each case reverts the entry's effect. For value changes GetOld swaps the stored
            // pair, so the next call writes the other value. With Width 100 → 150, undo writes 100
            // and swaps, and redo then reads 150 and swaps back.
            switch (_actionType)
            {
                case TypeAction.NewControl:

                    //Контрол который был удалён
                    foreach (KeyValuePair<string, List<ParameterUR>> list in _actionControlls)
                    {
                        // GetOld on the stored control never swaps because its new value is null.
                        // Repeated undo and redo keep referring to the same instance and tag.
                        string tag = ((Класс_контрола)list.Value.First().GetOld).Тэг;

                        // A control that is no longer in Контролы_пульта is skipped rather than
                        // removed.
                        if (Данные.Контролы_пульта.ToList().Exists(c => c.Тэг == tag))
                        {
                            Класс_контрола? actionControl = Данные.Контролы_пульта.Where(c => c.Тэг == tag)?.First();
                            if (actionControl != null)

                                MainWindow.Окно_пульта.Удаление_контрола_UndoRedo(actionControl);
                        }
                    }
                    // The entry now stands for the deletion, so its next Work re-adds the control.
                    _actionType = TypeAction.DeleteControl;
                    break;
                case TypeAction.DeleteControl:
                    foreach (KeyValuePair<string, List<ParameterUR>> list in _actionControlls)
                    {
                        Класс_контрола control = (Класс_контрола)list.Value.First().GetOld;
                        // The same object that was recorded is added back to Контролы_пульта and
                        // placed on the window.
                        Данные.Контролы_пульта.Add(control);
                        MainWindow.Окно_пульта.Перенос_контрола_пульта(control, true, null);
                        // The restored control becomes the current one only when no control is
                        // current.
                        if (Данные.Текущий_контрол == null)
                            Данные.Текущий_контрол = control;
                    }
                    _actionType = TypeAction.NewControl;
                    break;
                case TypeAction.ChangingSize:
                    foreach (KeyValuePair<string, List<ParameterUR>> actionControl in _actionControlls)
                    {
                        // Controls missing by tag are skipped. Each GetOld swaps its parameter, so
                        // both the Width and the Heigth pairs flip for the next apply.
                        if (Данные.Контролы_пульта.ToList().Exists(c => c.Тэг == actionControl.Key))
                        {
                            Класс_контрола control = Данные.Контролы_пульта.First(c => c.Тэг == actionControl.Key);
                            // The stored values are unboxed as double, so the recorded value must
                            // be a boxed double or the cast throws.
                            control.Ширина = (double)actionControl.Value.First(p => p.Name == "Width").GetOld;
                            control.Высота = (double)actionControl.Value.First(p => p.Name == "Heigth").GetOld;
                        }
                    }
                    break;
                case TypeAction.ChangingAngle:
                    foreach (KeyValuePair<string, List<ParameterUR>> actionControl in _actionControlls)
                    {
                        if (Данные.Контролы_пульта.ToList().Exists(c => c.Тэг == actionControl.Key))
                            Данные.Контролы_пульта.First(c => c.Тэг == actionControl.Key).Угол_поворота = (double)actionControl.Value.First(p => p.Name == "Angle").GetOld;
                    }
                    break;
                case TypeAction.ChangingPosition:
                    foreach (KeyValuePair<string, List<ParameterUR>> actionControl in _actionControlls)
                    {
                        if (Данные.Контролы_пульта.ToList().Exists(c => c.Тэг == actionControl.Key))
                        {
                            Класс_контрола control = Данные.Контролы_пульта.First(c => c.Тэг == actionControl.Key);
                            control.Позиция_x = (double)actionControl.Value.First(p => p.Name == "X").GetOld;
                            control.Позиция_y = (double)actionControl.Value.First(p => p.Name == "Y").GetOld;
                        }
                    }
                    break;
                case TypeAction.ChangingFont:
                    foreach (KeyValuePair<string, List<ParameterUR>> actionControl in _actionControlls)
                    {
                        if (Данные.Контролы_пульта.ToList().Exists(c => c.Тэг == actionControl.Key))
                        {
                            Класс_контрола control = Данные.Контролы_пульта.First(c => c.Тэг == actionControl.Key);
                            // Font and size are read by name, so the order in which
                            // GetControlParameters added them does not matter here.
                            control.Тип_шрифтаUndo = (System.Windows.Media.FontFamily)actionControl.Value.First(p => p.Name == "Font").GetOld;
                            control.Размер_шрифта = (double)actionControl.Value.First(p => p.Name == "FontSize").GetOld;
                        }
                    }
                    break;
                case TypeAction.ChangingText:
                    foreach (KeyValuePair<string, List<ParameterUR>> actionControl in _actionControlls)
                    {
                        if (Данные.Контролы_пульта.Count > 0 && Данные.Контролы_пульта.ToList().Exists(c => c.Тэг == actionControl.Key))
                            Данные.Контролы_пульта.First(c => c.Тэг == actionControl.Key).Подпись = (string)actionControl.Value.First(p => p.Name == "Label").GetOld;
                    }
                    break;

                case TypeAction.NewTab:
                    // The header is read from the stored TabItem now, so the tab is removed under
                    // its current header.
                    string name = ((TabItem)_actionTabs.First().Value.First(p => p.Name == "tab").GetOld).Header.ToString();
                    bool undoRedo = true;
                    MainWindow.Окно_пульта.Удаление_вкладки(name, undoRedo);
                    _actionType = TypeAction.DeleteTab;
                    break;

                case TypeAction.DeleteTab:
                    TabControl TabControl_Pult = MainWindow.Окно_пульта.Вкладки_пульта;
                    ItemCollection? TabControlItems = TabControl_Pult?.Items;
                    // Without the panel's tab collection the method returns here. That skips the
                    // type flip and the closing history refresh.
                    if (TabControlItems == null)
                        return;
                    string h = ((TabItem)_actionTabs.First().Value.First(p => p.Name == "tab").GetOld).Header.ToString();
                    // The tab goes back at the index and with the TabClass recorded when it was
                    // created or deleted.
                    int i = _actionTabs.First().Value.First(p => p.Name == "tab").TabLocationIndex;
                    bool g = true;
                    var TabClassItem = (TabClass)_actionTabs.First().Value.First(p => p.Name == "tab").TabClassItem;
                    MainWindow.Окно_пульта.Добавление_вкладки_на_форму(h,TabControlItems, i, g, TabClassItem);
                    // Restoring a tab also pops one more undo when the newest undo entry is a
                    // deletion of controls of this tab, so controls deleted along with the tab
                    // come back in the same step. Undo then pushes this entry to the redo stack
                    // first and the tab entry after it.
                    if (_undoStack.Count > 0 && _undoStack.First()._actionType == TypeAction.DeleteControl
                        && _undoStack.First()._actionControlls.Values.All(p => ((Класс_контрола)p.First().GetOld).TabGuid == TabClassItem?.Guid))
                        Undo();
                    // The flip happens after any nested Undo, so the tab entry goes to the redo
                    // stack as a creation.
                    _actionType = TypeAction.NewTab;
                    break;
                case TypeAction.ChangingHeaderTab:
                    int TabLocationIndex;
                    TabLocationIndex = _actionTabs.First().Value.First(p => p.Name == "tab").TabLocationIndex;

                    string LastHeaderTab = _actionTabs.First().Value.First(p => p.Name == "tab").LastHeaderTab;

                    // On undo (undone false) the tab at the stored index gets LastHeaderTab, the
                    // header before the change. On redo (undone true) it gets NewHeaderTab, and
                    // the flag is cleared for the next undo.
                    if (undone)
                    {
                        LastHeaderTab = _actionTabs.First().Value.First(p => p.Name == "tab").NewHeaderTab;
                        undone = false;
                    }

                    MainWindow.Окно_пульта.Переименовать_вкладку_UndoRedo(TabLocationIndex, LastHeaderTab);
                    break;
                case TypeAction.ChangingPositionTab:
                    // The TabItem and TabControl are the objects captured when the move was
                    // recorded.
                    TabItem TabItem = (TabItem)_actionTabs.First().Value.First(p => p.Name == "tab").GetOld;
                    TabControl TabControl = _actionTabs.First().Value.First(p => p.Name == "tab").TabControl_ChangePosition;
                    int TargetIndex = _actionTabs.First().Value.First(p => p.Name == "tab").TargetIndex;

                    int TabLocationIndex_2 = _actionTabs.First().Value.First(p => p.Name == "tab").TabLocationIndex;

                    if (undone)
                    {
                        TargetIndex = _actionTabs.First().Value.First(p => p.Name == "tab").TabLocationIndex;
                        TabLocationIndex_2 = _actionTabs.First().Value.First(p => p.Name == "tab").TargetIndex;
                        undone = false;
                    }

                    // The tab moves between the stored TargetIndex and TabLocationIndex. On redo
                    // the two indexes are swapped, so the move is applied in the other direction.
                    MainWindow.Окно_пульта.ChangePositionTabItem(TabItem, TabControl, TargetIndex, TabLocationIndex_2);
                    break;
            }
            // Refreshes the history after every case except the early DeleteTab return. Undo and
            // Redo refresh again once the entry has changed stacks.
            UndoRedoStackToPultView();
        }

        /// <summary>
        /// Получение содержимого стека
        /// </summary>
        /// <param name="stack"></param>
        /// <returns></returns>
        private static string getContentStack(Stack<UndoRedo> stack)
        {
            // Builds a debug listing, top of the stack first, because Stack enumerates from the
            // top: the type, the number of control keys and the undone flag for each entry.
            string contentStack = string.Empty;
            foreach (UndoRedo action in stack)
                contentStack += action._actionType + " " + action._actionControlls.Count + " " + action.undone + "\n";
            return contentStack;
        }

        /// <summary>
        /// Private, so entries are created only by NewAction. Control entries pass the first
        /// dictionary and tab entries the second.
        /// </summary>
        private UndoRedo(TypeAction action, Dictionary<string, List<ParameterUR>>? actionControlls = null, Dictionary<string, List<ParameterUR>>? actionTabs = null)
        {
            _actionType = action;
            _actionControlls = actionControlls;
            _actionTabs = actionTabs;
        }

        /// <summary>
        /// One recorded value under the name Work looks up ("Width", "X", "tab" and so on). Old and
        /// new swap on read, so the same record serves both undo and redo.
        /// </summary>
        public class ParameterUR
        {
            private string _name;
            /// <summary>
            /// The value the next GetOld or GetNew returns.
            /// </summary>
            public object _old;
            /// <summary>
            /// A null new value means the pair never swaps, as for stored controls and tabs.
            /// </summary>
            private object _new;
            //Для вкладок
            private int _tabLocationIndex;
            /// <summary>
            /// TabClass passed back when a deleted tab is re-inserted.
            /// </summary>
            private TabClass _tabClassItem;
            //Стандартная строка имени вкладки
            private string _lastHeaderTab;
            private TabControl _tabControl_ChangePosition;
            private int _targetIndex;
            private string _newHeaderTab;
            private string _controlLabel;
            private string _controlType;
            private string _tabLabel;

            /// <summary>
            /// Control entries use only name, O and N plus the label and type. The remaining
            /// arguments default to zero or null and are filled in for tabs.
            /// </summary>
            public ParameterUR(string name, object O
            , object N,
            int tabLocationIndex = 0, TabClass tabClassItem = null,
            string lastHeaderTab = null,
            TabControl tabControl_ChangePosition = null, int targetIndex = 0, string newHeaderTab = null,
            string controlLabel = null, string controlType = null, string tabLabel = null)
            {
                _name = name;
                _old = O;
                _new = N;
                _tabLocationIndex = tabLocationIndex;
                _tabClassItem = tabClassItem;
                _lastHeaderTab = lastHeaderTab;
                _tabControl_ChangePosition = tabControl_ChangePosition;
                _targetIndex = targetIndex;
                _newHeaderTab = newHeaderTab;
                _controlLabel = controlLabel;
                _controlType = controlType;
                _tabLabel = tabLabel;
            }

            /// <summary>
            /// Вернуть
            /// </summary>
            public string Name
            {
                get { return _name; }
            }
            public int TabLocationIndex
            {
                get { return _tabLocationIndex; }
            }
            public object TabClassItem
            {
                get { return _tabClassItem; }
            }
            public string LastHeaderTab
            {
                get { return _lastHeaderTab; }
            }
            public TabControl TabControl_ChangePosition
            {
                get { return _tabControl_ChangePosition; }
            }
            public int TargetIndex
            {
                get { return _targetIndex; }
            }
            public string NewHeaderTab
            {
                get { return _newHeaderTab; }
            }
            /// <summary>
            /// Вернуть и переместить старое значение в новое
            /// </summary>
            public object GetOld
            {
                get
                {
                    // Returns the current old value and, when a new value exists, swaps the two.
                    // Alternate reads of a Width 100 → 150 pair therefore return 100, 150, 100,
                    // and so on.
                    object buff = _old;
                    if (_new != null)
                    {
                        _old = _new;
                        _new = buff;
                    }
                    return buff;
                }
            }
            /// <summary>
            /// Вернуть и переместить новое значение в старое
            /// </summary>
            public object GetNew
            {
                get
                {
                    // Same body as GetOld: it returns the current _old and swaps. Read right after
                    // GetOld, it yields the value GetOld swapped in and then swaps back. This is
                    // how the history text prints old --> new without changing the pair.
                    object buff = _old;
                    if (_new != null)
                    {
                        _old = _new;
                        _new = buff;
                    }
                    return buff;
                }
            }
            /// <summary>
            /// Control name captured at record time; null for tab parameters.
            /// </summary>
            public string GetControlLabel
            {
                get { return _controlLabel; }
            }

            /// <summary>
            /// Control type as text, captured when the entry was recorded.
            /// </summary>
            public string GetControlType
            {
                get { return _controlType; }
            }
        }
    }
}
