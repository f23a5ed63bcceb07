/*
 * Routes keyboard and mouse input on the dashboard's controls to actions, and builds the WPF
 * bindings that tie each element to its control description. Each handler reads the element's Tag
 * and finds the first entry in the shared Данные.Контролы_пульта list whose Тэг equals that tag's
 * string. Many handlers ignore input while Состояние_приложения.Редактирование_пульта is set;
 * Контрол_пульта_OnMouseDown instead does selection in that mode. Button and toggle presses add
 * values to Данные.Записываемые_параметры and then start MainWindow.Поток_записи if it is idle.
 * The binding helpers tie position, size, rotation, font, caption and colour to control
 * properties, and set the Tag binding that every lookup here relies on.
 */
using MViewer.Классы.Пульт;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Приложение;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;
using OxyPlot.Wpf;
using UIElement = System.Windows.UIElement;
namespace MViewer
{
    public partial class Пульт : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes the value typed into a text-like element (number, drop-down list or UNION list)
        /// by finding its control description through the element's Tag and passing both to the
        /// type-specific writer.
        /// </summary>
        private void Записать_значение_текстового_контрола(FrameworkElement sender)
        {
            // A null sender, a missing Tag, or an absent or empty control list all end the call
            // with nothing written.
            if (sender?.Tag == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            // Tags are compared as strings, so a Tag of any type matches a control whose Тэг
            // equals its ToString(); if several controls share a Тэг, only the first one is used.
            Класс_контрола cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == sender.Tag.ToString());
            
            if (cntrl == null)
            {
                return;
            }

            // Only these three control types have a write action here; for any other type the
            // Enter key has no effect.
            switch (cntrl.Тип)
            {
                case Тип_контрола.Число: Записать_значение_числа(sender, cntrl); break;
                case Тип_контрола.Выпадающий_список: Записать_значение_выпадающего_списка(sender, cntrl); break;
                case Тип_контрола.Список_UNION: Записать_значение_списка_UNION(sender, cntrl); break;
            }
            
            return;
        }
        
        /// <summary>
        /// Clears the recorded points of every parameter shown on a chart and resets its axes.
        /// Unlike the key handlers, it does not check whether the dashboard is being edited.
        /// </summary>
        private static void Удалить_точки_графика_и_сбросить_масштаб(object sender)
        {
            object? nullable = (sender as PlotView)?.Tag;
            
            if (nullable == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            Класс_контрола? cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == nullable.ToString());
            if (cntrl == null || cntrl.Параметры_контрола == null)
            {
                return;
            }

            foreach (Класс_параметра_пульта parameter in cntrl.Параметры_контрола)
            {
                // Each parameter's point collection is emptied through MainWindow.ClearCollection;
                // a null parameter is passed on as a null collection.
                MainWindow.ClearCollection(parameter?.Точки);
            }

            var plotModel = cntrl.PlotModel;
            if (plotModel is null) return;
            // Axes are reset even while the chart is running, but the plot is redrawn here only
            // when График_остановлен is set.
            plotModel.ResetAllAxes();
            if (cntrl.График_остановлен)
            {
                plotModel.InvalidatePlot(true);
            }
        }
        
        /// <summary>
        /// Turns zooming on one axis off while a zoom key is held and back on when it is released;
        /// 'on' is the key-pressed state.
        /// </summary>
        private static void Включено_выключено_масштабирование_оси_графика(Key key, ElementCollection<OxyPlot.Axes.Axis> axes, bool on)
        {
            // At least two axes are needed because Y picks index 0 and X picks index 1.
            if (axes == null || axes.Count < 2)
            {
                return;
            }

            // Key.Y selects axes[0]; any other key, in practice X, selects axes[1].
            OxyPlot.Axes.Axis axis = axes[key == Key.Y ? 0 : 1];

            if (axis == null)
            {
                return;
            }
            
            // Pressed (on = true) sets IsZoomEnabled to false, so holding Y locks the first axis
            // and leaves zoom working on the other; releasing the key sets it back to true.
            axis.IsZoomEnabled = !on;
            MViewer.LogService.Logger.Debug("Масштабирование по оси " + ((key == Key.Y) ? "X" : "Y") + " графика пульта \"" + ((!on).ToString() ?? ""));
        }
        
        /// <summary>
        /// Handles the X and Y keys on a chart: finds the control behind the PlotView and toggles
        /// zoom on the axis that the key selects, for both key-down and key-up.
        /// </summary>
        private static void Нажата_клавиша_масштаба(object sender, Key key, bool pressed)
        {
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения == null || MViewer.Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
            {
                return;
            }

            object? nullable = (sender as PlotView)?.Tag;
            if (nullable == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            Класс_контрола cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == nullable.ToString());
            
            if (cntrl == null)
            {
                return;
            }

            ElementCollection<OxyPlot.Axes.Axis> axes = cntrl.PlotModel?.Axes;
            
            // The control's own chart is preferred; only when it has fewer than two axes is the
            // phase-portrait chart of the same control tried.
            if (axes != null && axes.Count > 1)
            {
                Включено_выключено_масштабирование_оси_графика(key, axes, pressed);
                return;
            }

            ElementCollection<OxyPlot.Axes.Axis> axes2 = cntrl.Данные_фазового_портрета?.PlotModel?.Axes;
            
            if (axes2 != null && axes2.Count > 1)
            {
                Включено_выключено_масштабирование_оси_графика(key, axes2, pressed);
            }
        }
        
        /// <summary>
        /// Enter commits a text control's value, but only outside dashboard editing, so that typing
        /// in edit mode does not write to the device.
        /// </summary>
        private void Нажата_клавиша_ввод(object sender)
        {
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения == null || MViewer.Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
            {
                return;
            }
            
            Записать_значение_текстового_контрола(sender as FrameworkElement);
        }

        /// <summary>
        /// The S key saves the chart of the focused PlotView through the control's
        /// Сохранить_график; with no matching control, the null-conditional call does nothing.
        /// </summary>
        private static void Нажата_клавиша_сохранить(object sender)
        {
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения == null || MViewer.Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
            {
                return;
            }

            object? nullable = (sender as PlotView)?.Tag;
            if (nullable == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            Класс_контрола? cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == nullable.ToString());
            
            cntrl?.Сохранить_график();
        }
        
        /// <summary>
        /// Single key-down entry point for dashboard elements. It logs the key and dispatches
        /// Delete/Back, Enter, X/Y and S; all other keys are ignored.
        /// </summary>
        private void Кнопка_пульта_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender == null || e == null || MViewer.Классы.Приложение.Данные.Состояние_приложения is null)
            {
                return;
            }
            
            MViewer.LogService.Logger.Debug("На контроле " + sender.GetType() + " нажата кнопка \"" + e.Key.ToString() + "\"");
            
            switch (e.Key)
            {
                case Key.Delete:
                case Key.Back:
                    // Both Delete and Back go to one handler, which receives the key so it can
                    // tell them apart.
                    Нажата_клавиша_удалить(sender, e.Key);
                    break;
                case Key.Return:
                    Нажата_клавиша_ввод(sender);
                    break;
                case Key.X:
                case Key.Y:
                    Нажата_клавиша_масштаба(sender, e.Key, pressed: true);
                    break;
                case Key.S:
                    Нажата_клавиша_сохранить(sender);
                    break;
            }
        }
        
        /// <summary>
        /// Only X and Y need a key-up action: releasing them re-enables zoom on the axis that the
        /// key-down disabled.
        /// </summary>
        private void Кнопка_пульта_KeyUp(object sender, KeyEventArgs e)
        {
            if (sender == null || e == null || MViewer.Классы.Приложение.Данные.Состояние_приложения is null)
            {
                return;
            }
            
            switch (e.Key)
            {
                case Key.X:
                case Key.Y:
                    Нажата_клавиша_масштаба(sender, e.Key, pressed: false);
                    break;
            }
        }
        
        /// <summary>
        /// Turns one numeric value into a formatted write request for the device parameter and
        /// appends it to the shared write list.
        /// </summary>
        private void Добавить_значение_кнопки_в_записываемые(Класс_параметра_пульта selectedParameter, Parameter? newParameter, double value)
        {
            // NaN means there is nothing to send; the value is dropped, not written as zero.
            if (double.IsNaN(value) || MViewer.Классы.Приложение.Данные.Записываемые_параметры == null) return;
            
            // The value is formatted from value.ToString(), which follows the current culture,
            // before MainWindow applies the parameter's own formatting; a null result stops the
            // write.
            string? содержимое = MainWindow.Форматированное_значение(value.ToString(), newParameter);
            
            if (содержимое == null) return;
            
            // The request is built with the third argument set to false and is added only if
            // construction succeeds.
            MViewer.Классы.Устройство.Читаемый_Записываемый_параметр? rwParameter = MainWindow.Новый_записываемый_параметр(содержимое, newParameter, false);
            
            if (rwParameter == null) return;
            
            MViewer.Классы.Приложение.Данные.Записываемые_параметры.Add(rwParameter);
            
            if (selectedParameter != null)
            {
                selectedParameter.Разрешено_чтение = selectedParameter.Разрешено_чтение;
            }
        }

        /// <summary>
        /// Chooses which configured value a button or toggle writes for one parameter, then queues
        /// it through Добавить_значение_кнопки_в_записываемые.
        /// </summary>
        private void Добавить_значение_и_сброс_кнопки_в_записываемые(Класс_контрола? control, Класс_параметра_пульта selectedParameter, object sender, bool isReturn)
        {
            if (control == null || sender == null)
            {
                return;
            }
            
            // Without a device parameter or a write list there is nothing to address, so the call
            // returns before any value is picked.
            Parameter? nullable = selectedParameter?.Параметр_устройства;
            if (nullable == null || MViewer.Классы.Приложение.Данные.Записываемые_параметры == null)
            {
                return;
            }
            
            double value = 0.0;
            switch (control.Тип)
            {
                case Тип_контрола.Кнопка:
                    // For a Кнопка, press (isReturn false) writes Записываемое_значение and
                    // release writes Значение_сброса; a null value falls back to 0.0.
                    value = (isReturn ? selectedParameter?.Значение_сброса : selectedParameter?.Записываемое_значение)?? value;
                    break;
                case Тип_контрола.Тумблер:
                    // For a Тумблер, isReturn true writes Записываемое_значение and false writes
                    // Записываемое_значение_2. Control types other than these two keep value at
                    // 0.0.
                    value = (isReturn ? selectedParameter?.Записываемое_значение : selectedParameter?.Записываемое_значение_2)?? value;
                    break;
            }

            Добавить_значение_кнопки_в_записываемые(selectedParameter, nullable, value);
        }
        
        /// <summary>
        /// Mouse-down on a button or toggle. It queues the press value of every write-enabled
        /// parameter of the control, then starts the write worker.
        /// </summary>
        private void Новая_кнопка_пульта_KeyDown(object sender, MouseButtonEventArgs e)
        {
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            object? nullable = (sender as FrameworkElement)?.Tag;
            if (nullable == null || MViewer.Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
            {
                return;
            }
            
            Класс_контрола? cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == nullable.ToString());
            if (cntrl == null || cntrl.Параметры_контрола == null)
            {
                return;
            }

            switch (cntrl.Тип)
            {
                case Тип_контрола.Кнопка:
                    foreach (Класс_параметра_пульта parameter in cntrl.Параметры_контрола)
                    {
                        // Parameters that are null or not write-enabled are skipped one by one;
                        // the loop still continues over the rest.
                        if (parameter?.Разрешена_запись ?? false)
                        {
                            Добавить_значение_и_сброс_кнопки_в_записываемые(cntrl, parameter, sender, isReturn: false);
                        }
                    }

                    break;
                case Тип_контрола.Тумблер:
                {
                    // The toggle's current IsChecked picks the value. Checked gives isReturn true,
                    // so Записываемое_значение is written; unchecked or null gives
                    // Записываемое_значение_2.
                    bool isReturn = ((sender as System.Windows.Controls.Primitives.ToggleButton)?.IsChecked ?? false) ? true : false;
                    foreach (Класс_параметра_пульта parameter2 in cntrl.Параметры_контрола)
                    {
                        if (parameter2?.Разрешена_запись ?? false)
                        {
                            Добавить_значение_и_сброс_кнопки_в_записываемые(cntrl, parameter2, sender, isReturn);
                        }
                    }

                    break;
                }
            }

            // The worker is started only when it exists and is idle. If it is already busy it is
            // not restarted, and the entries just added remain in the shared write list.
            BackgroundWorker? worker = MainWindow.Поток_записи;
            if (worker == null || worker.IsBusy) return;
            worker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Mouse-up on a button or toggle. It writes the reset or return value, but only for
        /// parameters that have at least one reset flag set.
        /// </summary>
        private void Новая_кнопка_пульта_KeyUP(object sender, MouseButtonEventArgs e)
        {
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            object? nullable = (sender as FrameworkElement)?.Tag;
            if (nullable == null || MViewer.Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
            {
                return;
            }
            
            Класс_контрола? cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == nullable.ToString());
            if (cntrl == null || cntrl.Параметры_контрола == null)
            {
                return;
            }
            
            foreach (Класс_параметра_пульта parameter in cntrl.Параметры_контрола)
            {
                // A parameter qualifies when it is non-null, write-enabled, and has either
                // Осуществлять_сброс_2 or Осуществлять_сброс set.
                if (parameter != null && parameter.Разрешена_запись && parameter.Осуществлять_сброс_2 || parameter != null && parameter.Разрешена_запись && parameter.Осуществлять_сброс)
                {
                    // isReturn true means a Кнопка writes Значение_сброса and a Тумблер writes
                    // Записываемое_значение.
                    Добавить_значение_и_сброс_кнопки_в_записываемые(cntrl, parameter, sender, isReturn: true);
                }
            }

            BackgroundWorker? worker = MainWindow.Поток_записи;
            if (worker == null || worker.IsBusy) return;
            worker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Mouse-down on any dashboard control. In edit mode it selects the control and updates the
        /// drag offsets; otherwise it marks the control as changed by the user.
        /// </summary>
        private void Контрол_пульта_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            object? nullable = (sender as FrameworkElement)?.Tag;
            if (nullable == null)
            {
                return;
            }
            
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
            {
                // Ctrl held means the click is adding to or removing from a multiple selection, so
                // the drag offsets are not recalculated.
                bool flag2 = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                // The position is taken relative to Область_пульта before selection changes, so
                // the offsets stored for the selected controls are measured from the click point.
                Point position = e.GetPosition(Область_пульта);
                Выделение_контрола_при_редактировании_пульта(sender, e, nullable);

                if (!flag2)
                {
                    if (MViewer.Классы.Приложение.Данные.Текущий_контрол != null)
                    {
                        _dashboardSelectionService.UpdateSelectedControlsDelta(position, _selectTab?.Guid);
                    }
                }

                // Marking the event handled keeps it from reaching other handlers on the route
                // while the dashboard is being edited.
                e.Handled = true;
            }
            else
            {
                Класс_контрола? cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == nullable.ToString());
            
                if (cntrl != null)
                {
                    // Outside edit mode, a click clears Программное_изменение on the matching
                    // control.
                    cntrl.Программное_изменение = false;
                }
            }
        }
                
        /// <summary>
        /// When a control loses focus, its read-state binding is set up again through
        /// Привязка_чтения_состояния_контрола.
        /// </summary>
        private void Новая_кнопка_пульта_LostFocus(object sender, RoutedEventArgs e)
        {
            object? nullable = (sender as FrameworkElement)?.Tag;
            if (nullable == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            Класс_контрола? cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == nullable.ToString());
            
            if (cntrl != null)
            {
                Привязка_чтения_состояния_контрола(cntrl);
            }
        }
        
        /// <summary>
        /// Mouse-down on a bit-mapped control. It reads the current state of one bit of the first
        /// parameter's device value and passes it to InvertBit.
        /// </summary>
        private void Контрол_пульта_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения == null || MViewer.Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
            {
                return;
            }
            
            object? nullable = (sender as FrameworkElement)?.Tag;
            if (nullable == null || MViewer.Классы.Приложение.Данные.Контролы_пульта == null || MViewer.Классы.Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }
            
            Класс_контрола? cntrl = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == nullable.ToString());
            
            ObservableCollection<Класс_параметра_пульта>? observableCollection = cntrl?.Параметры_контрола;
            
            if (observableCollection == null || observableCollection.Count <= 0)
            {
                return;
            }
            
            Parameter? parameter_устройства = observableCollection[0]?.Параметр_устройства;

            // Only the first parameter is used, and it must be write-enabled and marked as a bit.
            if (parameter_устройства == null || !observableCollection[0].Разрешена_запись || !observableCollection[0].Бит)
            {
                return;
            }
            
            // The size comes from Размер.Текущий_элемент as a string; a value that does not parse,
            // or one that is zero or negative, stops the action.
            if (!int.TryParse(parameter_устройства.Размер?.Текущий_элемент, out var размер) || размер <= 0)
            {
                return;
            }
            
            byte[] байты_значения = parameter_устройства.Байты_значения;
            
            if (байты_значения == null || байты_значения.Length < размер)
            {
                return;
            }

            // Each byte becomes eight binary digits in array order. For example {0x01, 0x80} gives
            // "0000000110000000".
            string text = string.Join("", байты_значения.Select((byte x) => Convert.ToString(x, 2).PadLeft(8, '0')));
            // Only the last размер bytes are kept. With 4 bytes and размер 2, the first 16
            // characters are removed.
            if (text.Length > размер * 8)
            {
                text = text.Remove(0, text.Length - размер * 8);
            }

            // Bit numbers count from the right end of the string. In "0000000110000000", bit 0 is
            // at index 15 and reads '0', while bit 7 is at index 8 and reads '1'.
            bool on = text[text.Length - 1 - observableCollection[0].Номер_бита] == '1';
            
            InvertBit(text, parameter_устройства, observableCollection[0], on);
        }

        /// <summary>
        /// Builds a one-way binding to a control property and attaches a converter parameter; the
        /// helpers here pass the control itself. Returns null when the base binding cannot be made.
        /// </summary>
        private Binding Привязка_свойства_контрола_с_параметром(Класс_контрола? control, string property, IValueConverter converter, object convertableParameter)
        {
            Binding? binding = ControlPropertiesBinding(control, property, BindingMode.OneWay, converter);
            if (binding == null) return null;
            binding.ConverterParameter = convertableParameter;
            return binding;
        }
        
        /// <summary>
        /// Binds Content to the control's Подпись only for types not in the excluded list; those
        /// types show their caption in other ways or have none.
        /// </summary>
        private void Установить_привязку_Имя(ref FrameworkElement? component, Класс_контрола? control)
        {
            if (component != null && control != null && control.Тип != Тип_контрола.Число && control.Тип != Тип_контрола.Строка && control.Тип != Тип_контрола.Слайдер && control.Тип != Тип_контрола.Подпись && control.Тип != Тип_контрола.Системная_команда && control.Тип != Тип_контрола.Текстовый_индикатор && control.Тип != Тип_контрола.Прогрессбар && control.Тип != Тип_контрола.Фазовый_портрет && control.Тип != Тип_контрола.График && control.Тип != Тип_контрола.Анимация && control.Тип != Тип_контрола.Линейка && control.Тип != Тип_контрола.Группа && control.Тип != Тип_контрола.Тумблер && control.Тип != Тип_контрола.Системная_команда)
            {
                component.SetBinding(ContentControl.ContentProperty, ControlPropertiesBinding(control, "Подпись", BindingMode.TwoWay, null));
            }
        }

        private void Установить_привязку_высоты(ref FrameworkElement? component, Класс_контрола? control)
        {
            // A type whose underlying value is zero gets the height binding only when its Кнопка
            // is "Кнопка 1". The types listed after it never get it.
            if (component != null && control != null && (control.Тип != 0 || control.Кнопка == "Кнопка 1") && control.Тип != Тип_контрола.Лампочка_1 && control.Тип != Тип_контрола.Список_UNION && control.Тип != Тип_контрола.Подпись && control.Тип != Тип_контрола.Текстовый_индикатор && control.Тип != Тип_контрола.Системная_команда)
            {
                component.SetBinding(FrameworkElement.HeightProperty, Привязка_свойства_контрола_с_параметром(control, "Высота", new Ширина_контрола_Converter(), control));
            }
        }
        
        /// <summary>
        /// Applies the bindings shared by every dashboard element: caption, height, Tag, canvas
        /// position, rotation and font.
        /// </summary>
        private void Привязать_общие_свойства_контролов(ref FrameworkElement? component, Класс_контрола? control)
        {
            if (component == null || control == null)
            {
                return;
            }
            
            Установить_привязку_Имя(ref component, control);
            Установить_привязку_высоты(ref component, control);
            
            if (component == null)
            {
                return;
            }
            
            // Tag is bound OneTime, so it is read once. It has to be in place before input
            // arrives, because every handler above finds its control through this Tag.
            component.SetBinding(FrameworkElement.TagProperty, ControlPropertiesBinding(control, "Тэг", BindingMode.OneTime, null));
            // Position converters receive the control as a parameter, so they can take its other
            // properties into account when mapping Позиция_x and Позиция_y to canvas coordinates.
            component.SetBinding(Canvas.LeftProperty, Привязка_свойства_контрола_с_параметром(control, "Позиция_x", new Позиция_x_контрола_Converter(), control));
            component.SetBinding(Canvas.TopProperty, Привязка_свойства_контрола_с_параметром(control, "Позиция_y", new Позиция_y_контрола_Converter(), control));
            component.SetBinding(UIElement.RenderTransformProperty, ControlPropertiesBinding(control, "Угол_поворота", BindingMode.TwoWay, new Угол_поворота_Converter()));
            component.SetBinding(Control.FontSizeProperty, ControlPropertiesBinding(control, "Размер_шрифта", BindingMode.TwoWay, null));
            component.SetBinding(Control.FontFamilyProperty, ControlPropertiesBinding(control, "Тип_шрифта", BindingMode.TwoWay, null));
        }

        /// <summary>
        /// Builds a toggle's colour from its own IsChecked together with the control's Цвет and
        /// Цвет_2. The converter receives the three values in that order.
        /// </summary>
        private MultiBinding Привязка_цвета_тумблера(ref FrameworkElement? component, Класс_контрола? control)
        {
            return new MultiBinding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Bindings = 
                {
                    new Binding
                    {
                        Source = component,
                        Path = new PropertyPath("IsChecked"),
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    },
                    ControlPropertiesBinding(control, "Цвет", BindingMode.TwoWay, null),
                    ControlPropertiesBinding(control, "Цвет_2", BindingMode.TwoWay, null)
                },
                Converter = new Цвет_тумблера_Convert()
            };
        }
        /// <summary>
        /// Builds a toggle's caption the same way, from IsChecked, Подпись and Подпись_2 in that
        /// order.
        /// </summary>
        private MultiBinding Привязка_подписи_тумблера(ref FrameworkElement? component, Класс_контрола? control)
        {
            return new MultiBinding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Bindings = 
                {
                    new Binding
                    {
                        Source = component,
                        Path = new PropertyPath("IsChecked"),
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    },
                    ControlPropertiesBinding(control, "Подпись", BindingMode.TwoWay, null),
                    ControlPropertiesBinding(control, "Подпись_2", BindingMode.TwoWay, null)
                },
                Converter = new Подпись_тумблера_Convert()
            };
        }
        
        /// <summary>
        /// Builds a binding to a property of the application state. The Source is the
        /// Состояние_приложения object at the time of the call, so if that object is replaced
        /// later, the binding stays on the old one.
        /// </summary>
        private static Binding Привязка_состояния_приложения(string property, BindingMode mode = BindingMode.Default, IValueConverter converter = null)
        {
            return new Binding
            {
                Source = MViewer.Классы.Приложение.Данные.Состояние_приложения,
                Path = new PropertyPath(property),
                Mode = mode,
                Converter = converter,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
    }
}
