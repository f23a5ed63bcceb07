/*
 * Turns key presses in the panel editor window into edits of its controls, and Ctrl combinations
 * into clipboard, selection, save and undo/redo actions. Действия_с_выделенными_контролами
 * receives the selected controls and the key event. It sends Delete and X to delete and cut, and
 * plain or Shift arrows to the move helpers. Ctrl+arrow and Ctrl+Shift+arrow resize the controls
 * in place. Resizing reads and writes the shared Классы.Приложение.Данные state (the current
 * control and the edit-mode flag), the active tab _selectTab, the grid and field size inputs, and
 * the Скролл_пульта viewer. CtrlPlusKeyForWindow, the Undo and Redo buttons and
 * Кнопка_отменить_вернуть_действие all reach the shared _undoRedoService.
 */
using Newtonsoft.Json;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using static MViewer.Пульт;
using MViewer.Классы.Пульт;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для Пульт.xaml
    /// </summary>
    public partial class Пульт : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses an action from e.Key and the live Shift and Ctrl state read from Keyboard, not
        /// from the event's modifiers. Movement goes to the Кнопка_контрол_* helpers, which also
        /// receive e by reference. Resizing is done here. A single selected control is resized only
        /// when it is also Текущий_контрол. With more than one selection, only controls on the
        /// selected tab or with an empty TabGuid are resized. A single control that is not the
        /// current one is left unchanged.
        /// </summary>
        private void Действия_с_выделенными_контролами (List<Класс_контрола> контролы_пульта, ref KeyEventArgs e)
        {
            // A null or empty selection ends the call, so Delete, X and the arrows do nothing when
            // nothing is selected.
            if(контролы_пульта!=null&& контролы_пульта.Count > 0) { } else { return; }
            // This check runs after the selection check, so a null event with an empty selection
            // also returns silently.
            if (e == null) { return; }
            switch (e.Key)
            {
                // Delete and cut pass the whole list as received, with no edit-mode or tab
                // filtering at this level.
                case Key.Delete:
                    Кнопка_удалить_контролы(контролы_пульта);
                    break;
                case Key.X:
                    Кнопка_вырезать_контролы(контролы_пульта);
                    break;
                case Key.Up:
                    // Ctrl+Shift must be tested before Shift alone, because the Shift-only test
                    // further down would also match Ctrl+Shift. Here Ctrl+Shift+Up grows height by
                    // one grid step.
                    if (e.Key == Key.Up && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        // Resizing is refused outside panel edit mode, and a null application
                        // state counts as not editing. The return ends the whole handler.
                        if (контролы_пульта == null ||
                            Классы.Приложение.Данные.Состояние_приложения == null ||
                            !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта) { return; }
                        if (контролы_пульта.Count == 1 && Классы.Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Классы.Приложение.Данные.Текущий_контрол)
                        {
                            // The control may grow only while its bottom edge plus one grid step
                            // stays strictly below the field height. Example: Высота 100, grid 20,
                            // Позиция_y 300, field 450 gives 420 < 450, so height becomes 120. The
                            // next press gives 440 and height becomes 140. After that 460 is not
                            // below 450, so the height stays at 140. If any operand is null, the
                            // lifted comparison is false and nothing changes.
                            if ((Классы.Приложение.Данные.Текущий_контрол.Высота + Высота_сетки.Value + Классы.Приложение.Данные.Текущий_контрол.Позиция_y) < Высота_поля.Value)
                            {
                                // Because + binds tighter than ??, the ?? 0 applies to the whole
                                // sum, not to the grid value alone.
                                Классы.Приложение.Данные.Текущий_контрол.Высота = Классы.Приложение.Данные.Текущий_контрол.Высота + Высота_сетки.Value ?? 0;
                                // The viewer scrolls one line down only when the single control
                                // actually grew.
                                Скролл_пульта.LineDown();
                            }
                        }
                        // This branch is exclusive with the single-control one above, since that
                        // one needs Count == 1.
                        if (контролы_пульта == null || контролы_пульта.Count > 1)
                        {
                            // Each filtered control is checked against the field bound on its own,
                            // so some may grow while others at the edge stay the same.
                            foreach (var контрол in контролы_пульта.Where(контрол =>
                            контрол != null && ((_selectTab != null && контрол.TabGuid == _selectTab.Guid)
                            || контрол.TabGuid == Guid.Empty)))
                            {
                                if ((контрол.Высота + Высота_сетки.Value + контрол.Позиция_y) < Высота_поля.Value)
                                {
                                    контрол.Высота = контрол.Высота + Высота_сетки.Value ?? 0;
                                }
                            }
                            // The scroll happens once per key press, whether or not any control
                            // was resized.
                            Скролл_пульта.LineDown();
                        }
                        break;
                    }
                    // This is reached only when Ctrl is not also held, so it means Shift alone.
                    // The move is delegated with a step mode of "gridSizeShift".
                    if (e.Key == Key.Up && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    {
                        Кнопка_контрол_вверх(контролы_пульта, ref e, "gridSizeShift");
                        break;
                    }
                    // Ctrl+Up grows height by 1 instead of by the grid step, under the same
                    // edit-mode and selection rules as the grid-step branch.
                    if (e.Key == Key.Up && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (контролы_пульта == null ||
                            Классы.Приложение.Данные.Состояние_приложения == null ||
                            !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта) { return; }
                            if (контролы_пульта.Count == 1 && Классы.Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Классы.Приложение.Данные.Текущий_контрол)
                            {
                                // Example: Высота 100, Позиция_y 348, field 450 gives 449 < 450,
                                // so height becomes 101. With Позиция_y 349 the sum is 450 and
                                // nothing changes.
                                if ((Классы.Приложение.Данные.Текущий_контрол.Высота + 1 + Классы.Приложение.Данные.Текущий_контрол.Позиция_y) < Высота_поля.Value)
                                {
                                    Классы.Приложение.Данные.Текущий_контрол.Высота = Классы.Приложение.Данные.Текущий_контрол.Высота + 1;
                                    Скролл_пульта.LineDown();
                                }
                            }
                            if (контролы_пульта == null || контролы_пульта.Count > 1)
                            {
                                foreach (var контрол in контролы_пульта.Where(контрол =>
                            контрол != null && ((_selectTab != null && контрол.TabGuid == _selectTab.Guid)
                            || контрол.TabGuid == Guid.Empty)))
                                {
                                    // For several controls, this 1-pixel growth is bounded by the
                                    // scroll viewer's ActualHeight, not by the field height input.
                                    if ((контрол.Высота + 1 + контрол.Позиция_y) < Скролл_пульта.ActualHeight)
                                    {
                                        контрол.Высота = контрол.Высота + 1;
                                    }
                                }
                                Скролл_пульта.LineDown();
                            }
                            break;
                        }
                    }
                    // Up with neither Shift nor Ctrl moves the selection by the "onePixelShift"
                    // step. Any other modifier mix falls through to the final break.
                    if (e.Key == Key.Up && (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                        && (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        Кнопка_контрол_вверх(контролы_пульта, ref e, "onePixelShift");
                        break;
                    }
                    break;
                case Key.Down:
                    // Ctrl+Shift+Down shrinks height by one grid step, and the viewer scrolls up
                    // instead of down.
                    if (e.Key == Key.Down && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (контролы_пульта == null ||
                            Классы.Приложение.Данные.Состояние_приложения == null ||
                            !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта) { return; }
                        if (контролы_пульта.Count == 1 && Классы.Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Классы.Приложение.Данные.Текущий_контрол)
                        {
                            // The result must stay strictly above 15. Example: height 40 with grid
                            // 20 gives 20 > 15, so it becomes 20. At height 30, 10 is not above
                            // 15, so a control never drops below 16 through this path.
                            if ((Классы.Приложение.Данные.Текущий_контрол.Высота - Высота_сетки.Value) > 15)
                            {
                                Классы.Приложение.Данные.Текущий_контрол.Высота =
                                    Классы.Приложение.Данные.Текущий_контрол.Высота - Высота_сетки.Value ?? 0;
                                Скролл_пульта.LineUp();
                            }
                        }
                        // Each shrink is checked per control against the same floor of 15, with
                        // the same tab filter as the grow paths.
                        if (контролы_пульта == null || контролы_пульта.Count > 1)
                        {
                            foreach (var контрол in контролы_пульта.Where(контрол =>
                            контрол != null && ((_selectTab != null && контрол.TabGuid == _selectTab.Guid)
                            || контрол.TabGuid == Guid.Empty)))
                            {
                                if ((контрол.Высота - Высота_сетки.Value) > 15)
                                {
                                    контрол.Высота = контрол.Высота - Высота_сетки.Value ?? 0;
                                }
                            }
                            Скролл_пульта.LineUp();
                        }
                        break;
                    }
                    // Since Ctrl+Shift was handled above, this is Shift+Down without Ctrl,
                    // delegated as a grid-step move down.
                    if (e.Key == Key.Down && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    {
                        Кнопка_контрол_вниз(контролы_пульта, ref e, "gridSizeShift");
                        break;
                    }
                    // Ctrl+Down shrinks height by 1 while the result stays above 15. Example:
                    // height 16 gives 15, which is not above 15, so it stays 16.
                    if (e.Key == Key.Down && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (контролы_пульта == null ||
                            Классы.Приложение.Данные.Состояние_приложения == null ||
                            !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта) { return; }
                            if (контролы_пульта.Count == 1 && Классы.Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Классы.Приложение.Данные.Текущий_контрол)
                            {
                                if ((Классы.Приложение.Данные.Текущий_контрол.Высота - 1) > 15)
                                {
                                    Классы.Приложение.Данные.Текущий_контрол.Высота = Классы.Приложение.Данные.Текущий_контрол.Высота - 1;
                                    Скролл_пульта.LineUp();
                                }
                            }
                            if (контролы_пульта == null || контролы_пульта.Count > 1)
                            {
                                foreach (var контрол in контролы_пульта.Where(контрол =>
                            контрол != null && ((_selectTab != null && контрол.TabGuid == _selectTab.Guid)
                            || контрол.TabGuid == Guid.Empty)))
                                {
                                    if ((контрол.Высота - 1) > 15)
                                    {
                                        контрол.Высота = контрол.Высота - 1;
                                    }
                                }
                                Скролл_пульта.LineUp();
                            }
                            // Returning here ends the handler just as break would, because nothing
                            // follows the switch.
                            return;
                        }
                    }
                    // Plain Down moves the selection by the 1-pixel step through
                    // Кнопка_контрол_вниз.
                    if (e.Key == Key.Down && (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                        && (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        Кнопка_контрол_вниз(контролы_пульта, ref e, "onePixelShift");
                        break;
                    }
                    break;
                case Key.Left:
                    // Ctrl+Shift+Left narrows width by one grid step and scrolls the viewer right.
                    if (e.Key == Key.Left && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (контролы_пульта == null ||
                            Классы.Приложение.Данные.Состояние_приложения == null ||
                            !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта) { return; }
                        if (контролы_пульта.Count == 1 && Классы.Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Классы.Приложение.Данные.Текущий_контрол)
                        {
                            // Width uses the same floor of 15 as height. Example: Ширина 50 with
                            // grid 20 gives 30 > 15, so it becomes 30. The next press gives 10,
                            // and the width stays 30.
                            if ((Классы.Приложение.Данные.Текущий_контрол.Ширина - Ширина_сетки.Value) > 15)
                            {
                                Классы.Приложение.Данные.Текущий_контрол.Ширина =
                                    Классы.Приложение.Данные.Текущий_контрол.Ширина - Ширина_сетки.Value ?? 0;
                                Скролл_пульта.LineRight();
                            }
                        }
                        if (контролы_пульта == null || контролы_пульта.Count > 1)
                        {
                            // Several controls are narrowed one by one, using the same tab filter
                            // and floor.
                            foreach (var контрол in контролы_пульта.Where(контрол =>
                            контрол != null && ((_selectTab != null && контрол.TabGuid == _selectTab.Guid)
                            || контрол.TabGuid == Guid.Empty)))
                            {
                                if ((контрол.Ширина - Ширина_сетки.Value) > 15)
                                {
                                    контрол.Ширина = контрол.Ширина - Ширина_сетки.Value ?? 0;
                                }
                            }
                            Скролл_пульта.LineRight();
                        }
                        break;
                    }
                    // Shift+Left without Ctrl moves the selection by one grid step.
                    if (e.Key == Key.Left && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    {
                        Кнопка_контрол_влево(контролы_пульта, ref e, "gridSizeShift");
                        break;
                    }
                    // Ctrl+Left narrows by 1 pixel with the floor of 15, and scrolls right only
                    // when the single current control changed.
                    if (e.Key == Key.Left && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (контролы_пульта == null ||
                            Классы.Приложение.Данные.Состояние_приложения == null ||
                            !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта) { return; }
                            if (контролы_пульта.Count == 1 && Классы.Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Классы.Приложение.Данные.Текущий_контрол)
                            {
                                if ((Классы.Приложение.Данные.Текущий_контрол.Ширина - 1) > 15)
                                {
                                    Классы.Приложение.Данные.Текущий_контрол.Ширина = Классы.Приложение.Данные.Текущий_контрол.Ширина - 1;
                                    Скролл_пульта.LineRight();
                                }
                            }
                            if (контролы_пульта == null || контролы_пульта.Count > 1)
                            {
                                foreach (var контрол in контролы_пульта.Where(контрол =>
                            контрол != null && ((_selectTab != null && контрол.TabGuid == _selectTab.Guid)
                            || контрол.TabGuid == Guid.Empty)))
                                {
                                    if ((контрол.Ширина - 1) > 15)
                                    {
                                        контрол.Ширина = контрол.Ширина - 1;
                                    }
                                }
                                Скролл_пульта.LineRight();
                            }
                            // As with Down, this return ends the handler and skips the final
                            // plain-Left check.
                            return;
                        }
                    }
                    // Plain Left moves the selection by the 1-pixel step.
                    if (e.Key == Key.Left && (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                        && (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        Кнопка_контрол_влево(контролы_пульта, ref e, "onePixelShift");
                        break;
                    }
                    break;
                case Key.Right:
                    // Ctrl+Shift+Right widens by one grid step and scrolls the viewer left.
                    if (e.Key == Key.Right && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (контролы_пульта == null ||
                            Классы.Приложение.Данные.Состояние_приложения == null ||
                            !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта) { return; }
                        if (контролы_пульта.Count == 1 && Классы.Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Классы.Приложение.Данные.Текущий_контрол)
                        {
                            // The right edge (Позиция_x + Ширина) plus one grid step must stay
                            // strictly below the field width. Example: x 200, width 100, grid 20,
                            // field 330 gives 320 < 330, so width becomes 120. The next press
                            // gives 340, and the width stays 120.
                            if ((Классы.Приложение.Данные.Текущий_контрол.Ширина + Ширина_сетки.Value + Классы.Приложение.Данные.Текущий_контрол.Позиция_x) < Ширина_поля.Value)
                            {
                                Классы.Приложение.Данные.Текущий_контрол.Ширина =
                                    Классы.Приложение.Данные.Текущий_контрол.Ширина + Ширина_сетки.Value ?? 0;
                                Скролл_пульта.LineLeft();
                            }
                        }
                        if (контролы_пульта == null || контролы_пульта.Count > 1)
                        {
                            foreach (var контрол in контролы_пульта.Where(контрол =>
                            контрол != null && ((_selectTab != null && контрол.TabGuid == _selectTab.Guid)
                            || контрол.TabGuid == Guid.Empty)))
                            {
                                // For several controls, the same field-width bound is checked per
                                // control, unlike the 1-pixel height case, which uses the viewer
                                // height.
                                if ((контрол.Ширина + Ширина_сетки.Value + контрол.Позиция_x) < Ширина_поля.Value)
                                {
                                    контрол.Ширина =
                                        контрол.Ширина + Ширина_сетки.Value ?? 0;
                                }
                            }
                            Скролл_пульта.LineLeft();
                        }
                        break;
                    }
                    if (e.Key == Key.Right && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    {
                        Кнопка_контрол_вправо(контролы_пульта, ref e, "gridSizeShift");
                        break;
                    }
                    // Ctrl+Right widens by 1 pixel, bounded by the field width for both single and
                    // multiple selections.
                    if (e.Key == Key.Right && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (контролы_пульта == null ||
                            Классы.Приложение.Данные.Состояние_приложения == null ||
                            !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта) { return; }
                            if (контролы_пульта.Count == 1 && Классы.Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Классы.Приложение.Данные.Текущий_контрол)
                            {
                                // Example: x 200, width 129, field 330 gives 330, which is not
                                // below 330, so the width stays 129.
                                if ((Классы.Приложение.Данные.Текущий_контрол.Ширина + 1 + Классы.Приложение.Данные.Текущий_контрол.Позиция_x) < Ширина_поля.Value)
                                {
                                    Классы.Приложение.Данные.Текущий_контрол.Ширина = Классы.Приложение.Данные.Текущий_контрол.Ширина + 1;
                                    Скролл_пульта.LineLeft();
                                }
                            }
                            if (контролы_пульта == null || контролы_пульта.Count > 1)
                            {
                                foreach (var контрол in контролы_пульта.Where(контрол =>
                            контрол != null && ((_selectTab != null && контрол.TabGuid == _selectTab.Guid)
                            || контрол.TabGuid == Guid.Empty)))
                                {
                                    if ((контрол.Ширина + 1 + контрол.Позиция_x) < Ширина_поля.Value)
                                    {
                                        контрол.Ширина = контрол.Ширина + 1;
                                    }
                                }
                                Скролл_пульта.LineLeft();
                            }
                            return;
                        }
                    }
                    // Plain Right moves the selection by the 1-pixel step through
                    // Кнопка_контрол_вправо.
                    if (e.Key == Key.Right && (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                        && (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        Кнопка_контрол_вправо(контролы_пульта, ref e, "onePixelShift");
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles Ctrl combinations for controls. Copy, paste and save run in any mode, while
        /// select-all and reverse selection require panel edit mode.
        /// </summary>
        private void CtrlPlusKeyForControl(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.C:
                    Кнопка_контрол_копировать();
                    break;
                case Key.V:
                    Кнопка_контрол_вставить();
                    break;
                case Key.A:
                    // A null application state reads as false through ?. and ?? false, so Ctrl+A
                    // does nothing unless editing is on.
                    if (!(Классы.Приложение.Данные.Состояние_приложения?.Редактирование_пульта ?? false)) { return; }
                    Button_control_highlight();
                    break;
                case Key.D:
                    // Ctrl+D follows the same edit-mode rule as Ctrl+A.
                    if (!(Классы.Приложение.Данные.Состояние_приложения?.Редактирование_пульта ?? false)) { return; }
                    Control_revers_highlight();
                    break;
                // Ctrl+S opens the save dialog without checking the edit mode.
                case Key.S:
                    Диалог_Сохранить_пульт();
                    break;
            }
        }
        /// <summary>
        /// Both the keyboard and the toolbar buttons come through here, so undo and redo always go
        /// through the single _undoRedoService instance.
        /// </summary>
        private void Кнопка_отменить_вернуть_действие(bool isRedo = false)
        {
            if (!isRedo)
                _undoRedoService.Undo();
            else
                _undoRedoService.Redo();
        }
        /// <summary>
        /// Window-level Ctrl handling. Ctrl+Z undoes, and Ctrl+Shift+Z redoes because the live
        /// Shift state becomes the isRedo flag.
        /// </summary>
        private void CtrlPlusKeyForWindow(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Z:
                    Кнопка_отменить_вернуть_действие(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
                    break;
            }
        }
        /// <summary>
        /// The Undo button uses the default isRedo of false.
        /// </summary>
        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            Кнопка_отменить_вернуть_действие();
        }

        /// <summary>
        /// The Redo button passes isRedo explicitly, taking the same path as Ctrl+Shift+Z.
        /// </summary>
        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            Кнопка_отменить_вернуть_действие(isRedo: true);
        }
    }
}
