/*
 * Connects the panel's visual elements to their control models (Класс_контрола) and to the shared
 * application data in Классы.Приложение.Данные. Binding works in three steps: common properties
 * first, then a width binding for many control types, then per-type properties such as colour,
 * caption, alignment and visibility. Event setup works the same way: shared mouse and key handlers
 * first, then per-type handlers. Handlers find a control's model by matching the element's Tag to
 * control.Тэг. Outside panel editing, and only when the first parameter allows writing and its
 * device connection is checked, slider and number changes are written to every parameter of that
 * control. Other helpers freeze a parameter while a combo box has focus, rebuild the tab strip,
 * and register or remove a control's device parameters on the panel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using Binding = System.Windows.Data.Binding;
using ComboBox = System.Windows.Controls.ComboBox;
using Window = System.Windows.Window;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для Пульт.xaml
    /// </summary>
    public partial class Пульт : Window
    {   
        /// <summary>
        ///     Привязать индивидуальные свойства контролов
        /// </summary>
        /// <param name="component">контрол</param>
        /// <param name="control">параметры контрола</param>
        private void Привязать_индивидуальные_свойства_контролов(ref FrameworkElement component, Классы.Пульт.Класс_контрола control)
        {
            // Either argument missing means nothing is bound; the element keeps whatever the
            // common binding step already set.
            if (control == null || component == null)
            {
                return;
            }

            // Types without a case here (for example Число, Стрелочный, Таблица) get no per-type
            // bindings; for some of them the caller's width binding is all they receive.
            switch (control.Тип)
            {
                case Тип_контрола.Список_UNION:
                    {
                        // The height setting drives MinHeight, not Height, in OneWay mode, so the
                        // list is never drawn smaller than the configured height.
                        component.SetBinding(MinHeightProperty, ControlPropertiesBinding(control, nameof(control.Высота), BindingMode.OneWay));
                        break;
                    }
                case Тип_контрола.Кнопка:
                case Тип_контрола.Лампочка:
                case Тип_контрола.Лампочка_1:
                    {
                        component.SetBinding(BackgroundProperty, ControlPropertiesBinding(control, nameof(control.Цвет))); // Устанавливаем цвет
                        component.SetBinding(TextBlock.TextAlignmentProperty, ControlPropertiesBinding(control, nameof(control.ControlTextAlignment))); // выравнивание подписей

                        // For Лампочка the configured height also sets the width, so it is drawn
                        // square. Лампочка_1, and buttons whose template is not "Кнопка 1", get no
                        // width binding in this method.
                        if (control.Тип == Тип_контрола.Лампочка)
                        {
                            component.SetBinding(WidthProperty, ControlPropertiesBinding(control, nameof(control.Высота))); // Устанавливаем ширину лампочек (высота является шириной лампочек)
                        }
                        else if (control.Кнопка == "Кнопка 1")
                        {
                            component.SetBinding(WidthProperty, ControlPropertiesBinding(control, nameof(control.Ширина)));// Устанавливаем ширину кнопок (шаблон кнопки 1)
                        }

                        break;
                    }
                case Тип_контрола.Тумблер:
                    {
                        component.SetBinding(TextBlock.TextAlignmentProperty, ControlPropertiesBinding(control, nameof(control.ControlTextAlignment))); // выравнивание подписей

                        // Colour and caption of the toggle come from helper bindings built against
                        // this same element, so the element must already exist before this point.
                        BindingOperations.SetBinding(component, BackgroundProperty, Привязка_цвета_тумблера(ref component, control)); // цвет заливки тумблера
                        BindingOperations.SetBinding(component, ContentProperty, Привязка_подписи_тумблера(ref component, control)); // подпись в тумблере
                        break;
                    }
                case Тип_контрола.Подпись:
                    {
                        component.SetBinding(TextBlock.TextProperty, ControlPropertiesBinding(control, nameof(control.Подпись)));
                        component.SetBinding(TextBlock.TextAlignmentProperty, ControlPropertiesBinding(control, nameof(control.ControlTextAlignment))); // выравнивание подписей

                        break;
                    }
                case Тип_контрола.Группа:
                    {
                        component.SetBinding(System.Windows.Controls.HeaderedContentControl.HeaderProperty, ControlPropertiesBinding(control, nameof(control.Подпись)));
                        component.SetBinding(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, ControlPropertiesBinding(control, nameof(control.ControlTextAlignment))); // выравнивание подписей

                        break;
                    }
                case Тип_контрола.Слайдер:
                    {
                        component.SetBinding(ForegroundProperty, ControlPropertiesBinding(control, nameof(control.Цвет))); // Цвет фона
                        component.SetBinding(ToolTipProperty, ControlPropertiesBinding(control, nameof(control.Подпись))); // текст кнопки
                        break;
                    }
                case Тип_контрола.Изображение:
                    {
                        // The image is expected as the Child of a Border. If the element is not a
                        // Border, or its child is not an Image, both the source and the
                        // border-thickness bindings are skipped.
                        if (((component as Border)?.Child as System.Windows.Controls.Image) is not {} image)
                        {
                            break;
                        }

                        image.SetBinding(System.Windows.Controls.Image.SourceProperty, ControlPropertiesBinding(control, nameof(control.Картинка), BindingMode.OneWay));
                        // The border thickness is derived from the image format setting through a
                        // converter, not stored directly on the model.
                        component.SetBinding(Border.BorderThicknessProperty, ControlPropertiesBinding(control, nameof(control.Формат_изображения), BindingMode.OneWay, new Толщина_границы_Converter()));
                        break;
                    }
                case Тип_контрола.Текстовый_индикатор:
                    {
                        component.SetBinding(ForegroundProperty, ControlPropertiesBinding(control, nameof(control.Цвет))); // Цвет фона

                        break;
                    }
                case Тип_контрола.Системная_команда:
                    {
                        component.SetBinding(TextBlock.TextProperty, ControlPropertiesBinding(control, nameof(control.Подпись)));
                        component.SetBinding(TextBlock.TextAlignmentProperty, ControlPropertiesBinding(control, nameof(control.ControlTextAlignment))); // выравнивание подписей

                        // Without application state no visibility binding is created, so the
                        // command element stays visible on every tab and in every mode.
                        if (Классы.Приложение.Данные.Состояние_приложения != null)
                        {
                            Binding redaction_binding = Привязка_состояния_приложения(nameof(Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта), BindingMode.OneWay);
                            Binding selectedIndex_binding = new Binding { Source = Вкладки_пульта, Path = new PropertyPath("SelectedIndex"), Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                            // The converter receives two values in the order they are added: the
                            // panel-editing flag first, then the selected tab index. It also gets
                            // the control model as its parameter, so visibility updates whenever
                            // either value changes.
                            var binding_visibility = new MultiBinding() { Converter = new Отображение_системной_команды_Convert(), ConverterParameter = control };
                            binding_visibility.Bindings.Add(redaction_binding);
                            binding_visibility.Bindings.Add(selectedIndex_binding);

                            component.SetBinding(UIElement.VisibilityProperty, binding_visibility); // Видимость

                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Привязка свойств контролов
        /// </summary>
        /// <param name="component">контрол</param>
        /// <param name="control">контрол</param>
        private void Привязка_свойств_контролов(ref FrameworkElement component, Классы.Пульт.Класс_контрола control)
        {
            // A non-empty control list is required because a null control argument is replaced by
            // the last list entry below.
            if (component == null 
                || Классы.Приложение.Данные.Контролы_пульта == null 
                || Классы.Приложение.Данные.Контролы_пульта.Count <= 0) return;

            // When no control is passed, the element is assumed to belong to the most recently
            // added control model.
            control ??= Классы.Приложение.Данные.Контролы_пульта.Last();

            // Common bindings run first so that the width and per-type bindings that follow can
            // override the same properties.
            Привязать_общие_свойства_контролов(ref component, control);

            // Re-checked because the list's last entry may itself be null.
            if (control == null || component == null) return;

            switch (control.Тип)
            {
                case Тип_контрола.Число:
                case Тип_контрола.Тумблер:
                case Тип_контрола.Битовая_группа:
                case Тип_контрола.Слайдер:
                case Тип_контрола.Изображение:
                case Тип_контрола.Выпадающий_список:
                case Тип_контрола.Список_UNION:
                case Тип_контрола.Фазовый_портрет:
                case Тип_контрола.График:
                case Тип_контрола.Прогрессбар:
                case Тип_контрола.Анимация:
                case Тип_контрола.Линейка:
                case Тип_контрола.Группа:
                case Тип_контрола.Таблица:
                case Тип_контрола.Ключи_Excel:
                case Тип_контрола.Строка:
                    {
                        // Width goes through a converter that also receives the control model as
                        // its parameter. Types not listed here (buttons, lamps, captions, system
                        // commands) get their width from the per-type step, or not at all.
                        component.SetBinding(WidthProperty, Привязка_свойства_контрола_с_параметром(control, nameof(control.Ширина), new Ширина_контрола_Converter(), control)); // Ширина
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            Привязать_индивидуальные_свойства_контролов(ref component, control); // Привязка свойств для конкретного имени контрола
        }

        /// <summary>
        /// Установить общие события контролов
        /// </summary>
        /// <param name="component">контрол в которого устанавливаем события</param>
        private void Установить_общие_события_контролов(ref FrameworkElement component)
        {
            if (component == null) return;

            // Passing true as handledEventsToo makes the handler run even when the inner control,
            // such as a Button, has already marked the press as handled.
            component.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Контрол_пульта_OnMouseDown), true);
            component.KeyDown += Кнопка_пульта_KeyDown;

            // When Выбран_exe_пульта is set, only the press and key handlers are attached; the
            // release and move handlers are left out.
            if (Классы.Приложение.Данные.Выбран_exe_пульта) return;

            component.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Контрол_пульта_OnMouseUp), true);
            component.AddHandler(PreviewMouseMoveEvent, new MouseEventHandler(Контрол_пульта_OnMouseMove), true);
        }

        /// <summary>
        /// Установить события числа
        /// </summary>
        /// <param name="doubleUpDownButton">контрол "число" на который необходимо навесить события</param>
        private void Установить_события_числа(Xceed.Wpf.Toolkit.DoubleUpDown doubleUpDownButton)
        {
            // The caller passes the result of an "as" cast, so an element that is not a
            // DoubleUpDown arrives here as null and gets no events.
            if (doubleUpDownButton == null) return;

            doubleUpDownButton.LostFocus += Новая_кнопка_пульта_LostFocus;
            doubleUpDownButton.PreviewKeyDown += Кнопка_пульта_PreviewKeyDown;
            doubleUpDownButton.Spinned += Новая_кнопка_пульта_Spinned;
            doubleUpDownButton.PreviewTextInput += Кнопка_пульта_PreviewTextInput;
        }

        /// <summary>
        ///     Установить индивидуальные события контролов
        /// </summary>
        /// <param name="component">контрол в которого устанавливаем события</param>
        /// <param name="control">параметры контрола</param>
        private void Установить_индивидуальные_события_контролов(ref FrameworkElement component, Классы.Пульт.Класс_контрола control)
        {
            if (component == null || control == null) return;

            switch (control.Тип)
            {
                case Тип_контрола.Число:
                    {
                        Установить_события_числа(component as Xceed.Wpf.Toolkit.DoubleUpDown);
                        break;
                    }
                case Тип_контрола.Кнопка:
                    {
                        if (component is Button button)
                        {
                            // Buttons get handlers for both press and release, while the toggle
                            // below gets only the press handler.
                            button.PreviewMouseLeftButtonDown += Новая_кнопка_пульта_KeyDown;
                            button.PreviewMouseLeftButtonUp += Новая_кнопка_пульта_KeyUP;
                        }

                        break;
                    }
                case Тип_контрола.Тумблер:
                    {
                        if (component is ToggleButton togleButton) togleButton.PreviewMouseLeftButtonDown += Новая_кнопка_пульта_KeyDown; // PreviewMouseLeftButtonDown

                        break;
                    }

                case Тип_контрола.Лампочка:
                case Тип_контрола.Лампочка_1:
                    {
                        // Lamps use the bubbling MouseDown, which does not fire if an inner
                        // element has already handled the press.
                        component.MouseDown += Контрол_пульта_MouseDown;

                        break;
                    }
                case Тип_контрола.Фазовый_портрет:
                case Тип_контрола.График:
                    {
                        component.LostFocus += Новая_кнопка_пульта_LostFocus;//LostFocus
                        component.KeyUp += Кнопка_пульта_KeyUp;
                        break;
                    }
                case Тип_контрола.Подпись:
                case Тип_контрола.Стрелочный:
                case Тип_контрола.Изображение:
                case Тип_контрола.Текстовый_индикатор:
                case Тип_контрола.Прогрессбар:
                case Тип_контрола.Анимация:
                case Тип_контрола.Линейка:
                case Тип_контрола.Группа:
                case Тип_контрола.Таблица:
                case Тип_контрола.Системная_команда:
                case Тип_контрола.Ключи_Excel:
                case Тип_контрола.Строка:
                    {
                        // These display-type controls only react to losing focus.
                        component.LostFocus += Новая_кнопка_пульта_LostFocus;//LostFocus
                        break;
                    }
                case Тип_контрола.Слайдер:
                    {
                        if (component is Slider slider)
                        {
                            slider.ValueChanged += Новая_кнопка_пульта_ValueChanged;
                        }

                        break;
                    }
                case Тип_контрола.Выпадающий_список:
                case Тип_контрола.Список_UNION:
                    {
                        if (component is ComboBox comboBox)
                        {
                            // The focus events bubble, so focus moving onto elements inside the
                            // combo box also reaches these handlers and toggles the freeze again.
                            comboBox.AddHandler(GotFocusEvent, new RoutedEventHandler(Начало_ввода_в_ячейку));
                            comboBox.AddHandler(LostFocusEvent, new RoutedEventHandler(Конец_ввода_в_ячейку));
                        }

                        break;
                    }
                case Тип_контрола.Битовая_группа:
                    {
                        // A bit group gets no per-type events, only the shared ones.
                        break;
                    }
            }
        }

        /// <summary>
        /// Установить заморозку параметра при вводе
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Начало_ввода_в_ячейку(object sender, RoutedEventArgs e)
        {
            Ввод_в_ячейку_заморозить_параметр(sender, true);
        }

        /// <summary>
        /// Снять заморозку параметра при вводе
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Конец_ввода_в_ячейку(object sender, RoutedEventArgs e)
        {
            Ввод_в_ячейку_заморозить_параметр(sender, false);
        }

        /// <summary>
        /// Заморозить параметр на время ввода (для комбобокса "ячейки")
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="inputStart"></param>
        private void Ввод_в_ячейку_заморозить_параметр(object sender, bool inputStart)
        {
            // Freezing happens only outside panel-editing mode. With several controls sharing a
            // Tag, only the first match counts, and only its first parameter is frozen or
            // released. Example: focus entering sets Заморожена to true, and focus leaving sets it
            // back to false.
            if (Классы.Приложение.Данные.Состояние_приложения != null && !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
            {
                var tag = (sender as FrameworkElement)?.Tag;
                if (tag != null)
                {
                    if (Классы.Приложение.Данные.Контролы_пульта != null && Классы.Приложение.Данные.Контролы_пульта.Count > 0)
                    {
                        var parameters = Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == tag.ToString())?.Параметры_контрола;
                        if (parameters != null && parameters.Count > 0)
                        {
                            var device_parameter = parameters[0]?.Параметр_устройства;
                            if (device_parameter != null)
                            {
                                device_parameter.Заморожена = inputStart;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Добавить события контролов
        /// </summary>
        /// <param name="component">контрол в который добавлять событие</param>
        /// <param name="control">параметры контрола</param>
        private void Добавить_события_контролов(ref FrameworkElement component, Классы.Пульт.Класс_контрола control)
        {
            // Needs a non-empty control list for the same last-entry fallback used when binding
            // properties.
            if (Классы.Приложение.Данные.Контролы_пульта == null || Классы.Приложение.Данные.Контролы_пульта.Count <= 0) return;

            control ??= Классы.Приложение.Данные.Контролы_пульта.Last();

            // Shared handlers are attached before the per-type ones.
            Установить_общие_события_контролов(ref component);
            Установить_индивидуальные_события_контролов(ref component, control);
        }

        /// <summary>
        /// Записать положение слайдера
        /// </summary>
        /// <param name="e">Событие изменения слайдера</param>
        /// <param name="control">Данные контрола</param>
        private void Записать_положение_слайдера(ref Классы.Пульт.Класс_контрола control, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (e != null && control?.Параметры_контрола != null && Классы.Приложение.Данные.Устройства != null && control.Параметры_контрола.Count > 0)
            {
                var parameters = control.Параметры_контрола[0];
                if (parameters != null)
                {
                    var device_parameter = parameters.Параметр_устройства;
                    // The device number must be a valid index into the device list, so 0 through
                    // Count-1.
                    if (device_parameter != null && device_parameter.Номер_устройства >= 0 && Классы.Приложение.Данные.Устройства.Count > device_parameter.Номер_устройства)
                    {
                        var connection = Классы.Приложение.Данные.Устройства[device_parameter.Номер_устройства]?.Connection;
                        // Write permission and connection are checked on the first parameter only.
                        // After that, every parameter of the control is written, each through its
                        // own device parameter.
                        if (connection != null && parameters.Разрешена_запись && connection.HasCheckedConnect)
                        {
                            // The new slider position is turned into text with the current culture
                            // before being written.
                            var value_position = e.NewValue.ToString();
                            foreach (var parameter in control.Параметры_контрола)
                            {
                                MainWindow.Записать_значение_параметра(parameter.Параметр_устройства, value_position, false);
                            }
                            parameters.Разрешено_чтение = parameters.Разрешено_чтение;
                            // After writing, the reading of the control's state is bound again so
                            // the display follows the device value.
                            Привязка_чтения_состояния_контрола(control); // Привязка чтения состояния контрола
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Событие в новой кнопке пульта изменение значения слайдера
        /// </summary>
        /// <param name="sender">Контрол вызывающий событие</param>
        /// <param name="e">Параметры события</param>
        private void Новая_кнопка_пульта_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            var tag = (sender as Slider)?.Tag;
            if (tag != null)
            {
                if (Классы.Приложение.Данные.Контролы_пульта != null && Классы.Приложение.Данные.Контролы_пульта.Count > 0)
                {
                    var control = Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == tag.ToString());
                    if (control != null)
                    {
                        // A change made by code (Программное_изменение) is not written back to the
                        // device, and neither is any change made in editing mode.
                        if (!control.Программное_изменение && Классы.Приложение.Данные.Состояние_приложения != null && !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта)
                        {
                            Записать_положение_слайдера(ref control, e);
                        }

                        // The flag is cleared after every event, so one programmatic change
                        // suppresses exactly one write.
                        control.Программное_изменение = false;
                    }
                }
            }
        }

        /// <summary>
        /// Записать значение из "числа" на устройство
        /// </summary>
        /// <param name="parameters">Параметры контрола</param>
        /// <param name="text">Значение параметра из числа</param>
        /// <param name="e">Событие "spined"</param>
        private void Записать_значение_инкремента_числа(ObservableCollection<Классы.Пульт.Класс_параметра_пульта> parameters, string text, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            // Each guard below ends the method quietly, so a failed check writes nothing and
            // leaves the freeze state untouched.
            if (parameters == null || parameters.Count <= 0)
                return;

            var parameter = parameters[0];
            if (parameter == null)
                return;

            var device_parameter = parameter.Параметр_устройства;
            if (device_parameter == null)
                return;

            if (!parameter.Разрешена_запись || device_parameter.Номер_устройства < 0)
                return;

            if (Классы.Приложение.Данные.Устройства == null || Классы.Приложение.Данные.Устройства.Count <= device_parameter.Номер_устройства)
                return;

            var connection = Классы.Приложение.Данные.Устройства[device_parameter.Номер_устройства]?.Connection;
            if (connection == null || !connection.HasCheckedConnect)
                return;

            // The device's current value must be present, even though the new value is computed
            // from the element's text.
            if (device_parameter.Значение_и_формат?.Значение == null)
                return;

            // Text is parsed with the current culture; a NaN increment stops the write.
            if (!double.TryParse(text, out double value) || double.IsNaN(parameter.Инкремент))
                return;

            // Example: text "5" with increment 0.5 gives 5.5 when spinning up. Spinning down gives
            // 5 + 0.5 - 1.0 = 4.5. A null event argument counts as an increase.
            double result_value = value + parameter.Инкремент;
            if (e != null && e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Decrease)
            {
                result_value -= 2.0 * parameter.Инкремент;
            }

            // Only the first parameter's device value is frozen, and it is not released anywhere
            // in this method.
            device_parameter.Заморожена = true;

            foreach (var control_parameter in parameters)
            {
                // The same computed value goes to every parameter of the control, converted to
                // text with the current culture.
                MainWindow.Записать_значение_параметра(control_parameter.Параметр_устройства, result_value.ToString(), false);
            }
        }

        /// <summary>
        ///     Событие в новой кнопке пульта Spinned
        /// </summary>
        /// <param name="sender">элемент вызывающий события</param>
        /// <param name="e">параметры события</param>
        private void Новая_кнопка_пульта_Spinned(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (Классы.Приложение.Данные.Состояние_приложения != null && !Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта
                && Классы.Приложение.Данные.Контролы_пульта != null && Классы.Приложение.Данные.Контролы_пульта.Count > 0)
            {
                var tag = (sender as Xceed.Wpf.Toolkit.DoubleUpDown)?.Tag;
                if (tag != null)
                {
                    // The sender is known to be a DoubleUpDown at this point, because the Tag was
                    // read through the "as" cast above.
                    var text = ((Xceed.Wpf.Toolkit.DoubleUpDown)sender).Text;
                    if (text != null)
                    {
                        var parameter_control = Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == tag.ToString());

                        if (parameter_control != null)
                        {
                            Записать_значение_инкремента_числа(parameter_control.Параметры_контрола, text, e);

                            // Sends an Enter keystroke to the window with keyboard focus and waits
                            // for it to be processed. This happens even if the write above
                            // returned early.
                            System.Windows.Forms.SendKeys.SendWait("{ENTER}");

                            // Reading is bound again after the spin so the element shows the value
                            // coming back from the device.
                            Привязка_чтения_состояния_контрола(parameter_control);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Событие для перемещения контрола пульта, с добавлением в коллекцию и в xml файл, а так же с резервацией
        /// </summary>
        /// <param name="control">элемент для перемещения</param>
        /// <param name="callUndoRedo">указывает нужно ли сохранять для undo redo</param>
        /// <param name="замер">замер времени загрузки</param>
        public bool Перенос_контрола_пульта(Классы.Пульт.Класс_контрола control, bool callUndoRedo = false, DashboardLoadTimings замер = null)
        {
            // Without a measurement object (null) the steps run untimed.
            замер.Замерить("перенос параметров", () => MainWindow.Перенос_параметров_на_пульт(control));

            // Steps run in order: parameters are moved to the panel, then the element is created,
            // then reading is bound. The third argument is the inverse of callUndoRedo, and the
            // method returns whether the element was added. Reading is bound even when adding
            // failed.
            bool ok = AddControlOnForm(control?.Кнопка, control, !callUndoRedo, замер);

            замер.Замерить("привязка чтения", () => Привязка_чтения_состояния_контрола(control));
            return ok;
        }

        private void Привязка_контрола_ко_вкладке(ref System.Windows.FrameworkElement newControl, Классы.Пульт.Класс_контрола control)
        {
            if (newControl != null && Вкладки_пульта != null && control != null)
            {
                // When Выбран_exe_пульта is set, the Excel keys control is hidden for good. Every
                // other control's visibility follows the selected tab through a converter that
                // gets the control model as its parameter.
                if (control.Тип == Тип_контрола.Ключи_Excel && Классы.Приложение.Данные.Выбран_exe_пульта)
                {
                    newControl.Visibility = Visibility.Collapsed;
                }
                else
                {
                    BindingOperations.SetBinding(newControl, UIElement.VisibilityProperty, new Binding { Source = Вкладки_пульта, Path = new PropertyPath("SelectedIndex"), Converter = new Вкладка_Converter(), ConverterParameter = control, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                }
            }
        }

        /// <summary>
        /// Цикл для восстановления вкладок после перемещения между ними контролов
        /// </summary>
        /// <param name="tabsCollection">коллекция вкладок</param>
        public void Цикл_восстановления_вкладок(List<Классы.Пульт.TabClass> tabsCollection)
        {
            if (tabsCollection == null || Вкладки_пульта == null) return;

            if (Строка_вкладок_пульта != null && Классы.Приложение.Данные.Выбран_exe_пульта)
            {
                // When Выбран_exe_пульта is set, the tab strip row is fixed at 50 pixels.
                Строка_вкладок_пульта.Height = new GridLength(50, GridUnitType.Pixel);
            }

            // Tabs that are null or have an empty name are skipped. A tab item is created for each
            // remaining entry as the loop reaches it, and keeps that entry's protected flag and
            // view mode.
            foreach (var tab in tabsCollection
                .Where(tab => tab != null && !string.IsNullOrEmpty(tab.Название_вкладки))
                .Select(tab => Новая_вкладка(tab.Название_вкладки, tab.Защищена, tab.Режим_просмотра)))
            {
                if (tab == null) continue;

                // The tab context menu is attached only when Выбран_exe_пульта is not set.
                if (!Классы.Приложение.Данные.Выбран_exe_пульта)
                {
                    // контекстное меню по нажатию на вкладку
                    tab.ContextMenuOpening += Открыто_контекстное_меню_вкладки;
                }

                Вкладки_пульта.Items.Add(tab);
            }

            // The control tree is refreshed once, after all tabs have been added.
            Обновить_дерево_контролов();
        }

        /// <summary>
        /// Активировать параметры контрола
        /// </summary>
        /// <param name="control">Контрол</param>
        private static void Активировать_параметры_контрола(Классы.Пульт.Класс_контрола control)
        {
            // Each of the control's device parameters is registered on the panel, skipping null
            // entries.
            foreach (var parameter in control.Параметры_контрола)
            {
                parameter?.Параметр_устройства?.Добавить_на_пульт();
            }

            // A phase portrait also registers the x and y point parameters of each entry in its
            // parameter list.
            if (control.Тип != Тип_контрола.Фазовый_портрет) return;

            var phase_portrait_parameters = control.Данные_фазового_портрета?.Лист_параметров;

            if (phase_portrait_parameters == null) return;

            foreach (var phase_portrait_parameter in phase_portrait_parameters)
            {
                phase_portrait_parameter?.Параметр_x?.Параметр_точки?.Добавить_на_пульт();
                phase_portrait_parameter?.Параметр_y?.Параметр_точки?.Добавить_на_пульт();
            }
        }

        /// <summary>
        /// Деактивировать параметры контрола
        /// </summary>
        /// <param name="control">Контрол</param>
        private static void Деактивировать_параметры_контрола(Классы.Пульт.Класс_контрола control)
        {
            // Mirrors the activation method: device parameters are removed, and for a phase
            // portrait the x and y point parameters are removed too.
            if (control == null) return;

            if (control.Параметры_контрола != null)
            {
                foreach (var parameter in control.Параметры_контрола)
                {
                    if (parameter == null) continue;

                    // Sounds are stopped before the parameter leaves the panel.
                    parameter.Остановить_все_звуки();
                    // Setting the indicator state to -1 clears the stored index, so the next value
                    // is treated as a fresh state.
                    parameter.Текущее_состояние_индикатора = -1; // сброс индексации
                    parameter.Параметр_устройства?.Удалить_с_пульта();
                }
            }

            if (control.Тип != Тип_контрола.Фазовый_портрет) return;

            var phase_portrait_parameters = control.Данные_фазового_портрета?.Лист_параметров;

            if (phase_portrait_parameters == null) return;

            foreach (var phase_portrait_parameter in phase_portrait_parameters)
            {
                phase_portrait_parameter?.Параметр_x?.Параметр_точки?.Удалить_с_пульта();
                phase_portrait_parameter?.Параметр_y?.Параметр_точки?.Удалить_с_пульта();
            }
        }
    }
}
