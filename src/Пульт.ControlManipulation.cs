/*
 * Handles editing of the dashboard's controls. Mouse events over the dashboard area finish a
 * drag-selection and record resized controls for undo. Keyboard-driven handlers delete, cut, copy,
 * paste and nudge the selected controls. Copy and cut fill a clipboard list held on the
 * selection-area object with fresh copies, and adding them to the form copies them again, so each
 * paste gets new names and tags. Every delete path registers the removal with the undo service
 * before removing anything. Nudging moves a group by one shared step, which is shrunk by the first
 * control that meets an edge so the group keeps its layout; window chrome handlers and limit and
 * binding helpers for button and toggle value fields complete the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

using MViewer.Классы.Пульт;
using JetBrains.Annotations;
using MViewer.Классы.Устройство;
using OxyPlot;
using MViewer.Классы.Устройство.Параметр;
using Ookii.Dialogs.Wpf;
using System.Diagnostics.CodeAnalysis;
using OxyPlot.Annotations;
using Xceed.Wpf.Toolkit;
using System.Windows.Input.StylusPlugIns;
using MViewer.LogService;
using MViewer.Классы.Приложение;
using WindowState = System.Windows.WindowState;
using Приложение = MViewer.Классы.Приложение;

namespace MViewer
{
    public partial class Пульт : Window, INotifyPropertyChanged
    {
        #region Контролы служебного назначения

        #region Процедуры пульта

        /// <summary>
        ///     Событие - изменение выделения области на пульте.
        /// </summary>
        /// <param name="sender">Объект - отправитель.</param>
        /// <param name="e">Аргументы.</param>
        private void Область_пульта_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Если выбранная область изменена выделением контролов, выделяем контролы
            if (Область_выделения_активна())
                Выделить_контролы();

            // Runs on every mouse-up, whether or not controls were selected, so the selection
            // rectangle does not outlive the drag.
            _dashboardSelectionAreaService.CollapseSelection();

            // Обрабатываем событие изменения размеров контрола: свертываем вспомогательные данные в ноль
            _dashboardSelectionService.ResetControlDeltas();

            // Выберем для обработки изменений контролы, у которых изменены ширина или высота или и то, и другое.
            var changedSizeControls = Приложение.Данные.Контролы_пульта
                .Where(control => control != null && control.OldWidth != -1 && control.OldHeigth != -1 &&
                                  (control.OldWidth != control.Ширина || control.OldHeigth != control.Высота)).ToList();

            // OldWidth and OldHeigth hold -1 when no resize is pending. A control qualifies only
            // if both were recorded and at least one differs from the current size, for example
            // OldWidth 100 with Ширина 120. An empty result registers nothing with undo.
            if (changedSizeControls.Count > 0)
            {
                // All resized controls go to the undo service in a single call, before their
                // sentinels are reset below.
                _undoRedoService.RegisterChangedSize(changedSizeControls);

                foreach (var control in changedSizeControls)
                {
                    // Resetting to -1 marks the resize as consumed, so the next mouse-up does not
                    // register the same change again.
                    control.OldWidth = -1;
                    control.OldHeigth = -1;
                }
            }
        }


        /// <summary>
        ///     Событие - изменение выделения области на пульте.
        /// </summary>
        /// <param name="sender">Объект - отправитель.</param>
        /// <param name="e">Аргументы.</param>
        private void Область_пульта_MouseMove(object sender, MouseEventArgs e)
        {
            // A null argument ends the handler, since the cursor position and button state are
            // read from it.
            if (e == null)
                return;

            // The position is taken relative to Область_пульта, so the selection rectangle is kept
            // in the dashboard area's own coordinates.
            _dashboardSelectionAreaService.UpdateSelection(e.GetPosition(Область_пульта), e.LeftButton);
        }



        /// <summary>
        ///     Событие - покинут пульт.
        /// </summary>
        private void Область_пульта_MouseLeave(object sender, MouseEventArgs e)
        {
            // Если не нажата левая кнопка мыши, снимаем выделение области выделения.
            if (e?.LeftButton != MouseButtonState.Pressed)
            {
                // A null e also lands here, because e?.LeftButton is then null and so not Pressed;
                // the null-conditional call also tolerates a missing service.
                _dashboardSelectionAreaService?.CollapseSelection();

                return;
            }

            // Если выбранная область изменена выделением контролов, выделяем контролы
            if (Область_выделения_активна())
                Выделить_контролы();

            // With the button still held, leaving the area ends the drag as a mouse-up would, but
            // without the resize and undo bookkeeping that MouseUp does.
            _dashboardSelectionAreaService.CollapseSelection();
        }

        #endregion

        #region Служебные процедурки


        /// <summary>
        ///     Создаем копию контрола для вставки.
        /// </summary>
        /// <param name="Оригинал">Оригинал контрола.</param>
        /// <returns>Копия контрола.</returns>
        private Класс_контрола Копия_контрола(Класс_контрола Оригинал)
        {
            // Without both an original and the random generator no copy is made, and callers get
            // null.
            if (Оригинал != null && рандом != null)
            {
                // The copy starts selected, with a fresh name from
                // MainWindow.Новое_название_контрола based on the existing controls, no current
                // parameter (-1), and a tag built from the current tick count followed by a number
                // from 0 to 999. It is placed on the selected tab, or gets Guid.Empty when there
                // is no tab control or the first tab is selected. Nested data is copied through
                // the original's Копия helpers.
                var КопияКонтрола = new Класс_контрола(Оригинал.Тип)
                {
                    Вертикальный = Оригинал.Вертикальный,
                    Выделенный = true,
                    Тип = Оригинал.Тип,
                    Размер_шрифта = Оригинал.Размер_шрифта,
                    Высота = Оригинал.Высота,
                    Ширина = Оригинал.Ширина,
                    Тип_шрифта = Оригинал.Тип_шрифта,
                    ControlTextAlignment = Оригинал.ControlTextAlignment,
                    Угол_поворота = Оригинал.Угол_поворота,
                    Подпись = Оригинал.Подпись,
                    Подпись_2 = Оригинал.Подпись_2,
                    Кнопка = Оригинал.Кнопка,
                    Максимум = Оригинал.Максимум,
                    Минимум = Оригинал.Минимум,
                    Позиция_x = Оригинал.Позиция_x,
                    Позиция_y = Оригинал.Позиция_y,
                    Привязка_к_сетке = Оригинал.Привязка_к_сетке,
                    Наименование = MainWindow.Новое_название_контрола(Оригинал.Кнопка,
                        Приложение.Данные.Контролы_пульта),
                    Название = Оригинал.Название,
                    Индекс_текущего_параметра = -1,
                    Тэг = DateTime.Now.Ticks.ToString() + рандом.Next(0, 1000).ToString(),
                    Цвет = Оригинал.Цвет,
                    Цвет_2 = Оригинал.Цвет_2,
                    Цена_деления = Оригинал.Цена_деления,
                    Шаг_кнопок = Оригинал.Шаг_кнопок,
                    TabGuid = Вкладки_пульта == null
                        ? System.Guid.Empty
                        : Вкладки_пульта.SelectedIndex == 0
                            ? System.Guid.Empty
                            : _selectTab.Guid,
                    Текстовый_индикатор = Оригинал.Текстовый_индикатор,
                    Текст_прогресса = Оригинал.Текст_прогресса,
                    Данные_фазового_портрета = Оригинал.Данные_фазового_портрета?.Копия(),
                    Данные_анимированного_изображения = Оригинал.Данные_анимированного_изображения?.Копия(),
                    PlotModel = Оригинал.Новая_модель_графика(),
                    Отображать_сетку = Оригинал.Отображать_сетку,
                    Цвет_сетки = Оригинал.Цвет_сетки,
                    Ограничение_времени_графика = Оригинал.Ограничение_времени_графика,
                    Макс_прямое = Оригинал.Макс_прямое,
                    Нейтральное = Оригинал.Нейтральное,
                    Макс_обратное = Оригинал.Макс_обратное,
                    Формат_изображения = Оригинал.Формат_изображения,
                    Байты_картинки = Оригинал.Байты_картинки,
                    Картинка = Оригинал.Картинка,
                    Имя = Оригинал.Имя,
                    Элементы_битовой_группы = Оригинал.Копия_элементов_битовой_группы(),
                    Текущий_элемент_битовой_группы = Оригинал.Текущий_элемент_битовой_группы?.Копия(),
                    Сохраняемое_название_шрифта = Оригинал.Сохраняемое_название_шрифта,
                    Количество_знаков_после_запятой = Оригинал.Количество_знаков_после_запятой,
                };

                // Parameters are copied after construction because Копия_параметров_контрола is
                // given the new control, which cannot be referenced inside its own initializer.
                КопияКонтрола.Параметры_контрола = Оригинал.Копия_параметров_контрола(КопияКонтрола);
                return КопияКонтрола;
            }
            
            return null;
        }

        private void Удалить_один_выделенный_контрол()
        {
            // Only these control types are deleted by this path; for any other type, or with no
            // current control, the method does nothing.
            if (Приложение.Данные.Текущий_контрол != null && (
                    Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Текстовый_индикатор ||
                    Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Прогрессбар ||
                    Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Группа || 
                    Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Линейка ||
                    Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Таблица ||
                    Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Ключи_Excel ||
                    Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Системная_команда || 
                    Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Строка))
            {
                // Only a Yes answer leads to undo registration and then removal, in that order.
                if (System.Windows.MessageBox.Show(this, "Удалить контрол?", "Пульт", MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    _undoRedoService.RegisterDeleteControl(Приложение.Данные.Текущий_контрол);
                    Удаление_контрола(Приложение.Данные.Текущий_контрол);
                }
            }
        }

        private void Удалить_все_выделенные_контролы(List<Класс_контрола> контролы_пульта)
        {
            // This path needs more than one control; short-circuit evaluation means the
            // confirmation appears only after the null and count checks pass.
            if (контролы_пульта != null && контролы_пульта.Count > 1 &&
                System.Windows.MessageBox.Show(this, "Удалить выделенные контролы?", "Пульт",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // All controls are registered in one call before any of them is removed.
                _undoRedoService.RegisterDeleteControls(контролы_пульта);
                foreach (var control in контролы_пульта) Удаление_контрола(control);
            }
        }

        /// <summary>
        ///     Кнопка - удалить контрол.
        /// </summary>
        private void Кнопка_удалить_контролы(List<Класс_контрола> контролы_пульта)
        {
            Logger.Debug("Кнопка удалить контролы пульта");
            // Deletion is allowed only while the dashboard is in edit mode.
            if (контролы_пульта == null ||
                Приложение.Данные.Состояние_приложения == null ||
                !Приложение.Данные.Состояние_приложения.Редактирование_пульта)
                return;

            // A one-item list holding the current control takes the type-checked single path.
            // Anything else goes to the bulk path, which needs at least two controls, so a single
            // control that is not the current one is left in place.
            if (контролы_пульта.Count == 1 && Приложение.Данные.Текущий_контрол != null && контролы_пульта[0] == Приложение.Данные.Текущий_контрол)
                Удалить_один_выделенный_контрол();
            else
                Удалить_все_выделенные_контролы(контролы_пульта);
        }
            
        

        private void Скопировать_контролы_для_вставки(List<Класс_контрола> контролы_пульта)
        {
            // The clipboard list lives on the selection-area object, so without that object
            // nothing can be copied.
            if (Приложение.Данные.Выделенная_область_пульта == null)
                return;

            if (контролы_пульта != null)
            {
                // Each call starts a new list and drops earlier copies; a null argument leaves the
                // old list untouched.
                Приложение.Данные.Выделенная_область_пульта.Контролы_для_вставки = new List<Класс_контрола>();
                
                { 
                    foreach (var control in контролы_пульта)
                    {
                        // Копия_контрола may return null, which is logged and skipped.
                        var копия_контрола = Копия_контрола(control);
                        if (копия_контрола != null)
                        {
                            Logger.Info("Контрол " + копия_контрола.Тип + " скопирован");
                            // The list receives a second copy made from the first, so the stored
                            // control has a name and tag of its own.
                            Приложение.Данные.Выделенная_область_пульта.Контролы_для_вставки.Add(Копия_контрола(копия_контрола));
                        }
                        else
                        {
                            Logger.Warn("Не удалось создать копию контрола");
                        }
                    }
                }
            }
        }

        private void Удалить_выделенные_контролы(List<Класс_контрола> контролы_пульта)
        {
            // Unlike the confirmed delete paths, this one asks no question; it is called by the
            // cut handler after copying.
            if (контролы_пульта == null || контролы_пульта.Count == 0)
                return;

            _undoRedoService.RegisterDeleteControls(контролы_пульта);
            foreach (var control in контролы_пульта)
                Удаление_контрола(control);
        }

        /// <summary>
        ///     Кнопка - вырезать контролы
        /// </summary>
        private void Кнопка_вырезать_контролы(List<Класс_контрола> контролы_пульта)
        {
            // Cut runs only while either Ctrl key is held, and only when a selection-area object
            // exists to hold the copies.
            if ((!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) || Приложение.Данные.Выделенная_область_пульта == null)
                return;

            Logger.Debug("Кнопка вырезать контролы пульта");

            Скопировать_контролы_для_вставки(контролы_пульта);

            // Controls are removed only if copying left at least one control in the clipboard
            // list, so if nothing was copied nothing is deleted.
            if (Приложение.Данные.Выделенная_область_пульта?.Контролы_для_вставки != null &&
                Приложение.Данные.Выделенная_область_пульта.Контролы_для_вставки.Count > 0)
                Удалить_выделенные_контролы(контролы_пульта);
        }

        /// <summary>
        /// Moves a coordinate toward zero by the shared step and clamps at zero; when clamped, the
        /// step is cut to the distance actually moved. For example, position 3 with step 10 gives 0
        /// and the step becomes 3, so the rest of the group also moves by 3. A control already at 0
        /// sets the step to 0, which stops the whole group.
        /// </summary>
        private static double Новая_позиция_влево_вверх(ref double инкремент, double позиция_x_y)
        {
            var новая_позиция = позиция_x_y - инкремент;
            if (новая_позиция <= 0)
            {
                инкремент = позиция_x_y;
                новая_позиция = 0;
            }

            return новая_позиция;
        }

        private void Сдвинуть_скролл_позиция_влево_вверх(ref bool Выход_за_границу, double новая_позиция, bool X)
        {
            if (новая_позиция < 0 || Скролл_пульта == null ||
                новая_позиция >= (X ? Скролл_пульта.HorizontalOffset : Скролл_пульта.VerticalOffset) || Выход_за_границу)
                return;
            
            if (X)
                Скролл_пульта.ScrollToHorizontalOffset(новая_позиция);
            else
                Скролл_пульта.ScrollToVerticalOffset(новая_позиция);

            Выход_за_границу = true;
        }

        /// <summary>
        /// The caller sorts ascending, so the topmost control goes first and sets the step for the
        /// rest.
        /// </summary>
        private void Сдвинуть_контрол_вверх(Класс_контрола контрол, ref double инкремент, ref bool Выход_за_границу)
        {
            if (контрол == null || Область_пульта == null)
                return;

            var новая_позиция = Новая_позиция_влево_вверх(ref инкремент, контрол.Позиция_y);
            // The new position is kept only if the control still fits within the rendered height
            // of the area.
            if (новая_позиция <= Область_пульта.RenderSize.Height - контрол.Высота)
                контрол.Позиция_y = новая_позиция;
        }

        /// <summary>
        /// Same as the upward move, on the X axis against the area's rendered width.
        /// </summary>
        private void Сдвинуть_контрол_влево(Класс_контрола контрол, ref double инкремент, ref bool Выход_за_границу)
        {
            if (контрол == null || Область_пульта == null)
                return;

            var новая_позиция = Новая_позиция_влево_вверх(ref инкремент, контрол.Позиция_x);
            if (новая_позиция <= Область_пульта.RenderSize.Width - контрол.Ширина)
                контрол.Позиция_x = новая_позиция;
        }

        /// <summary>
        /// Moves a coordinate away from zero and clamps it so the far edge stays inside the area,
        /// shrinking the step to what was actually moved. For example, area 500, size 100, position
        /// 380 and step 50 give 430, which passes 400, so the position becomes 400 and the step 20.
        /// </summary>
        private static double Новая_позиция_вправо_вниз(ref double инкремент, double позиция_x_y, double ширина_высота,
            double ширина_высота_области_пульта)
        {
            var новая_позиция = позиция_x_y + инкремент;
            if (новая_позиция >=
                ширина_высота_области_пульта - ширина_высота)
            {
                инкремент = ширина_высота_области_пульта -
                            ширина_высота - позиция_x_y;
                новая_позиция = ширина_высота_области_пульта - ширина_высота;
            }

            return новая_позиция;
        }

        private void Сдвинуть_контрол_вниз(Класс_контрола контрол, ref double инкремент,
            ref bool Выход_за_границу)
        {
            if (контрол == null || Область_пульта == null || Скролл_пульта == null)
                return;

            // The selection handle size is added to the height, so the handle below the control
            // also stays inside the area.
            var новая_позиция = Новая_позиция_вправо_вниз(ref инкремент, контрол.Позиция_y,
                контрол.Высота + Размер_ручки_выделения, Область_пульта.RenderSize.Height);

            // A negative result occurs when the control plus handle is taller than the area; the
            // position is then left unchanged.
            if (новая_позиция >= 0)
                контрол.Позиция_y = новая_позиция;

            // The flag is raised when the moved control's bottom plus 20 passes the bottom of the
            // visible viewport, that is, the vertical offset plus the viewport height.
            if (новая_позиция <= Область_пульта.RenderSize.Height - контрол.Высота &&
                новая_позиция + контрол.Высота + 20 >
                Скролл_пульта.VerticalOffset + Скролл_пульта.ActualHeight && !Выход_за_границу)
                Выход_за_границу = true;
        }

        private void Сдвинуть_контрол_вправо(Класс_контрола контрол, ref double инкремент,
            ref bool Выход_за_границу)
        {
            if (контрол == null || Область_пульта == null || Скролл_пульта == null)
                return;

            // Unlike the downward move, only the width is clamped here; the handle size enters
            // only the visibility test below.
            var новая_позиция = Новая_позиция_вправо_вниз(ref инкремент, контрол.Позиция_x, контрол.Ширина,
                Область_пульта.RenderSize.Width);

            if (новая_позиция >= 0)
                контрол.Позиция_x = новая_позиция;

            if (новая_позиция <= Область_пульта.RenderSize.Width - контрол.Ширина &&
                новая_позиция + контрол.Ширина + Размер_ручки_выделения >
                Скролл_пульта.HorizontalOffset + Скролл_пульта.ActualWidth && !Выход_за_границу)
                Выход_за_границу = true;
        }

        private void Сдвинуть_контрол_по_направлению(Позиция_курсора направление,
            List<Класс_контрола> контролы_пульта, double инкремент)
        {
            if (контролы_пульта == null)
                return;

            // The flag is shared by every control of one move and starts cleared.
            var Выход_за_границу = false;

            switch (направление)
            {
                case Позиция_курсора.Верх:
                    // Ordering puts the control nearest the target edge first, so it clamps the
                    // shared step before the others move and the group keeps its spacing. Null
                    // entries get a null key, sort first, and are skipped by the move methods.
                    foreach (var control in контролы_пульта.OrderBy(контрол => контрол?.Позиция_y))
                        Сдвинуть_контрол_вверх(control, ref инкремент, ref Выход_за_границу);

                    break;

                case Позиция_курсора.Низ:
                    // For down and right the key is the far edge, position plus size, sorted
                    // descending.
                    foreach (var control in контролы_пульта.OrderByDescending(контрол => контрол?.Позиция_y + контрол?.Высота))
                        Сдвинуть_контрол_вниз(control, ref инкремент, ref Выход_за_границу);

                    break;

                case Позиция_курсора.Лево:
                    foreach (var control in контролы_пульта.OrderBy(контрол => контрол?.Позиция_x))
                        Сдвинуть_контрол_влево(control, ref инкремент, ref Выход_за_границу);

                    break;

                case Позиция_курсора.Право:
                    foreach (var control in контролы_пульта.OrderByDescending(контрол => контрол?.Позиция_x + контрол?.Ширина))
                        Сдвинуть_контрол_вправо(control, ref инкремент, ref Выход_за_границу);

                    break;
            }
        }

        private void Кнопка_контрол_сдвинуть(Позиция_курсора направление, List<Класс_контрола> контролы_пульта, ref KeyEventArgs e, double? высота_ширина_сетки, string shiftMode)
        {
            // A step of one unit is used for the single-pixel mode.
            var инкремент = 1.0;

            // Any other mode string moves nothing, but the key event is still marked handled.
            switch (shiftMode)
            {
                case "onePixelShift":
                    if (контролы_пульта != null && контролы_пульта.Count > 0)
                        Сдвинуть_контрол_по_направлению(направление, контролы_пульта, инкремент);

                    break;

                case "gridSizeShift":
                    if (высота_ширина_сетки != null)
                    {
                        // In grid mode the step is the grid size; with no grid size nothing moves.
                        инкремент = высота_ширина_сетки.Value;
                        if (контролы_пульта != null && контролы_пульта.Count > 0)
                            Сдвинуть_контрол_по_направлению(направление, контролы_пульта, инкремент);
                    }

                    break;
            }
            
            // e is passed by ref; Handled is set only when it carries a routed event, and args
            // without one are left as they are.
            if (e?.RoutedEvent != null) e.Handled = true;
        }

        private void Кнопка_контрол_вверх(List<Класс_контрола> контролы_пульта, ref KeyEventArgs e, string shiftMode)
        {
            // Vertical moves use the grid height as their step, horizontal ones the grid width.
            Кнопка_контрол_сдвинуть(Позиция_курсора.Верх, контролы_пульта, ref e, Высота_сетки?.Value, shiftMode);
        }

        private void Кнопка_контрол_вниз(List<Класс_контрола> контролы_пульта, ref KeyEventArgs e, string shiftMode)
        {
            Кнопка_контрол_сдвинуть(Позиция_курсора.Низ, контролы_пульта, ref e, Высота_сетки?.Value, shiftMode);
        }

        private void Кнопка_контрол_влево(List<Класс_контрола> контролы_пульта, ref KeyEventArgs e, string shiftMode)
        {
            Кнопка_контрол_сдвинуть(Позиция_курсора.Лево, контролы_пульта, ref e, Ширина_сетки?.Value, shiftMode);
        }

        private void Кнопка_контрол_вправо(List<Класс_контрола> контролы_пульта, ref KeyEventArgs e, string shiftMode)
        {
            Кнопка_контрол_сдвинуть(Позиция_курсора.Право, контролы_пульта, ref e, Ширина_сетки?.Value, shiftMode);
        }


        private void Кнопка_контрол_копировать()
        {
            // All four checks must pass; otherwise the copy does nothing and logs nothing.
            if (Приложение.Данные.Контролы_пульта != null && Приложение.Данные.Контролы_пульта.Count > 0 && Приложение.Данные.Выделенная_область_пульта != null && Вкладки_пульта != null)
            {
                Logger.Debug("Кнопка копировать контрол пульта");

                // A selected control counts if it sits on the selected tab or has an empty tab
                // Guid, which copies also get when the first tab is selected.
                List<Класс_контрола> контролы_для_копирования = Приложение.Данные.Контролы_пульта
                    .Where(контрол => контрол != null && 
                               контрол.Выделенный && 
                               ((_selectTab != null && контрол.TabGuid == _selectTab.Guid) || 
                                контрол.TabGuid == System.Guid.Empty)
                    ).ToList();
                if (контролы_для_копирования.Any())
                {
                    Скопировать_контролы_для_вставки(контролы_для_копирования);
                }
                else
                {
                    Logger.Warn("Не удалось скопировать контролы. Отсутствуют выделенные контролы на выделенной вкладке");
                }
            }
        }

        private void Добавить_на_форму_копии_контролов(List<Класс_контрола> копии)
        {
            if (копии == null || копии.Count == 0 || Приложение.Данные.Контролы_пульта == null)
                return;
            
            foreach (var control in копии)
            {
                
                // Each added control is another fresh copy, so adding the same list twice gives
                // controls with different names and tags, placed on the currently selected tab.
                var копия_контрола = Копия_контрола(control);
                if (копия_контрола != null)
                {
                    Logger.Info("Контрол " + копия_контрола.Тип + " вставлен в область пульта");
                    Приложение.Данные.Контролы_пульта.Add(копия_контрола);
                    // Each added copy becomes the current control in turn, so after the loop the
                    // last one is current and its properties are shown.
                    Приложение.Данные.Текущий_контрол = копия_контрола;
                    Название_текущего_контрола = Приложение.Данные.Текущий_контрол.Наименование;
                    Задать_свойства_текущего_контрола();
                }
                else
                {
                    Logger.Warn("Не удалось создать копию контрола");
                }
                // The form element is created for the last control in the shared list, using the
                // source control's Кнопка value.
                AddControlOnForm(control?.Кнопка, Приложение.Данные.Контролы_пульта.Last(), true, null);
            }
        }
        //Отключаем драг&дроп при отпускании левой кнопки мыши
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The cursor is updated only when a current control exists and is not selected.
            if (Приложение.Данные.Текущий_контрол != null && !Приложение.Данные.Текущий_контрол.Выделенный)
            {
                _dashboardCursorService.UpdateCursor(sender as FrameworkElement, e);
            }
        }

        /// <summary>
        /// Маневрирование окном
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowDragRestoreBehavior.HandleMouseLeftButtonDown(this, e, 40d);
        }

        private void Закрыть_Click(object sender, RoutedEventArgs e)
        {
            // Hiding rather than closing keeps the window object usable, since a closed WPF window
            // cannot be shown again.
            Hide();
        }

        private void Развернуть_Click(object sender, RoutedEventArgs e)
        {
            // A minimized window is left unchanged by this button.
            switch (WindowState)
            {
                case WindowState.Normal:

                    WindowState = WindowState.Maximized;

                    break;

                case WindowState.Maximized:

                    WindowState = WindowState.Normal;

                    break;
            }
        }

        private void Свернуть_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        //Разворачиваем окно при двойном клике мышки.
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }

        #endregion

        #region Процедуры для работы с кнопками-тумблерами

        private void Установить_макс_и_мин_значение_DoubleUpDown(
            DoubleUpDown кнопка, 
            double максимум,
            double минимум)
        {
            // NaN limits are ignored and the field keeps its previous range.
            if (кнопка == null || Double.IsNaN(максимум) || Double.IsNaN(минимум)) return;

            кнопка.Minimum = минимум;
            кнопка.Maximum = максимум;
        }
        
        private void Установить_записываемые_значения_кнопок_и_тумблеров()
        {
            var parameters = Приложение.Данные.Текущий_контрол?.Параметры_контрола;

            // The current parameter index must fall within the list; -1, the value given to fresh
            // copies, exits here.
            if (parameters == null || Приложение.Данные.Текущий_контрол.Индекс_текущего_параметра < 0 ||
                parameters.Count <= Приложение.Данные.Текущий_контрол.Индекс_текущего_параметра) return;
            
            var parameter = parameters[Приложение.Данные.Текущий_контрол.Индекс_текущего_параметра]?.Параметр_устройства;
            if (parameter == null) return;

            //Настройка ограничений на задаваемые значения через кнопки или тумблеры
            Установить_макс_и_мин_значение_DoubleUpDown(Записываемое_значение_кнопки, parameter.Макс, parameter.Мин);
            // The same device limits apply to the write and reset values of both buttons and
            // toggles.
            Установить_макс_и_мин_значение_DoubleUpDown(Записываемое_значение_тумблера, parameter.Макс, parameter.Мин);
            Установить_макс_и_мин_значение_DoubleUpDown(Сбрасываемое_значение_кнопки, parameter.Макс, parameter.Мин);
            Установить_макс_и_мин_значение_DoubleUpDown(Сбрасываемое_значение_тумблера, parameter.Макс, parameter.Мин);
        }

        private static void Привязка_значений_кнопок_тумблеров(DoubleUpDown контрол, Класс_параметра_пульта параметр,
            string свойство)
        {
            // Binds the field's Value to the named property of the dashboard parameter through
            // Привязка_параметра_пульта; a null argument or blank property name leaves the
            // existing binding unchanged.
            if (контрол != null && параметр != null && !String.IsNullOrWhiteSpace(свойство))
                BindingOperations.SetBinding(контрол, DoubleUpDown.ValueProperty,
                    Привязка_параметра_пульта(свойство, параметр));
        }

        private static void Привязка_разрешений_внесений_изменений(System.Windows.Controls.CheckBox контрол, Класс_параметра_пульта параметр,
            string свойство)
        {
            // Same as above for a CheckBox's IsChecked property.
            if (контрол != null && параметр != null && !String.IsNullOrWhiteSpace(свойство))
                BindingOperations.SetBinding(контрол, System.Windows.Controls.CheckBox.IsCheckedProperty,
                    Привязка_параметра_пульта(свойство, параметр));
        }

        #endregion
        #endregion
    }
}
