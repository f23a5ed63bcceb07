/*
 * Connects the panel's on-screen controls to live device parameter values through WPF data
 * bindings. The public entry point first unbinds all panel controls, then picks the first readable
 * parameter of a panel control. It builds a base MultiBinding whose first input is that
 * parameter's Числовое_значение, and dispatches on the control type. Each type-specific method
 * finds its element on the panel canvas by Tag. It then attaches the base MultiBinding as is,
 * appends extra inputs and swaps its converter, or builds its own bindings. The write handlers
 * queue a value on the background write worker and then re-run the read binding.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using CircularGauge;
using MViewer.Design.CustomControls;
using MViewer.LogService;
using MViewer.Классы.Пульт;
using MViewer.Классы.Устройство.Параметр;
using Xceed.Wpf.Toolkit;
using static MViewer.Классы.Приложение.Данные;

namespace MViewer;

public partial class Пульт : Window
{
    /// <summary>
    /// Returns a one-way binding to the parameter font's Цвет, or null when the panel parameter,
    /// its device parameter or the font is missing. Callers skip setting Foreground on null.
    /// </summary>
    private Binding Привязка_цвета_шрифта(Класс_параметра_пульта selectedParameter)
    {
        var font = selectedParameter?.Параметр_устройства?.Шрифт;
        if (font == null)
            return null;
        return new Binding
        {
            Source = font,
            Path = new PropertyPath(nameof(font.Цвет)),
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    /// <summary>
    /// Clears a binding only when one exists on that property. Null arguments do nothing.
    /// </summary>
    private void Удалить_привязку(DependencyObject obj, DependencyProperty property)
    {
        if (obj == null || property == null) return;
        if (BindingOperations.GetBinding(obj, property) != null)
            BindingOperations.ClearBinding(obj, property);
    }

    /// Привязки контрола с цифровым форматом.
    private void Привязка_числа(FrameworkElement element,
        Класс_контрола control, MultiBinding textReadingSettingsBinding,
        Класс_параметра_пульта selectedParameter)
    {
        // Only a DoubleUpDown with a base binding is handled; any other element is left untouched.
        if (element is not DoubleUpDown target || textReadingSettingsBinding == null)
            return;
        Удалить_привязку(target, DoubleUpDown.ValueProperty);
        BindingOperations.SetBinding(target, DoubleUpDown.ValueProperty,
            textReadingSettingsBinding);
        // Foreground is cleared even when no font binding follows, so a colour bound for an
        // earlier parameter does not linger.
        Удалить_привязку(target, DoubleUpDown.ForegroundProperty);
        var fontBinding = Привязка_цвета_шрифта(selectedParameter);
        if (fontBinding != null)
            BindingOperations.SetBinding(target, DoubleUpDown.ForegroundProperty,
                fontBinding);
        // Without a control model, the range and display format keep their previous values.
        if (control == null)
            return;
        Удалить_привязку(target, DoubleUpDown.MaximumProperty);
        target.SetBinding(DoubleUpDown.MaximumProperty,
            Привязка_контрола(control, nameof(Класс_контрола.Максимум)));
        Удалить_привязку(target, DoubleUpDown.MinimumProperty);
        target.SetBinding(DoubleUpDown.MinimumProperty,
            Привязка_контрола(control, nameof(Класс_контрола.Минимум)));
        // Digits after the decimal point are raised to the first parameter's Коэффициент when that
        // is larger, and the change is stored back in the control model. Example: Коэффициент 3
        // and 1 stored digit give 3 digits.
        var count = control.Параметры_контрола.First().Параметр_устройства.Коэффициент;
        var count2 = control.Количество_знаков_после_запятой;
        if (count > count2)
            control.Количество_знаков_после_запятой = (ushort)count;
        // Standard fixed-point format string: with 3 digits it is "F3", so 2.5 displays as
        // "2.500".
        target.FormatString = $"F{control.Количество_знаков_после_запятой}";
    }

    /// Привязки стрелочного контрола.
    private void Привязка_стрелочного(FrameworkElement element,
        MultiBinding textReadingSettingsBinding,
        Класс_параметра_пульта selectedParameter)
    {
        if (element == null || textReadingSettingsBinding == null)
            return;
        // Both gauge properties are cleared first, so the dial keeps no old text when
        // Привязка_значения_текста returns null for the new parameter.
        Удалить_привязку(element, CircularGaugeControl.CurrentValueProperty);
        Удалить_привязку(element, CircularGaugeControl.DialTextProperty);
        BindingOperations.SetBinding(element,
            CircularGaugeControl.CurrentValueProperty, textReadingSettingsBinding);
        var displayBinding = Привязка_значения_текста(selectedParameter);
        if (displayBinding != null)
            BindingOperations.SetBinding(element,
                CircularGaugeControl.DialTextProperty, displayBinding);
    }

    /// Привязки слайдера.
    private void Привязка_слайдера(FrameworkElement element,
        MultiBinding textReadingSettingsBinding,
        Класс_параметра_пульта selectedParameter)
    {
        // The old value binding is cleared before the null checks, so a slider without a new
        // binding ends up unbound.
        Удалить_привязку(element, Slider.ValueProperty);
        if (element != null && textReadingSettingsBinding != null)
            BindingOperations.SetBinding(element, Slider.ValueProperty,
                textReadingSettingsBinding);
        (element as Slider).AutoToolTipPrecision =
            selectedParameter.Текущий_контрол.Количество_знаков_после_запятой;
    }

    /// <summary>
    /// Handles Число, Стрелочный and Слайдер, which use the base binding with its default
    /// Значение_параметра_пульта_Converter. A null converter means no base binding was built
    /// properly, so nothing is attached.
    /// </summary>
    private void Привязки_слайдера_числа_и_стрелочного(Класс_контрола? component,
        MultiBinding textReadingSettingsBinding, Класс_параметра_пульта selectedParameter)
    {
        if (component?.Тэг == null || textReadingSettingsBinding?.Converter == null)
            return;
        var element = Найденный_контрол_по_тэгу(component.Тэг);
        if (element == null)
            return;
        switch (component.Тип)
        {
            case Тип_контрола.Число:
                Привязка_числа(element, component, textReadingSettingsBinding, selectedParameter);
                break;
            case Тип_контрола.Стрелочный:
                Привязка_стрелочного(element, textReadingSettingsBinding, selectedParameter);
                break;
            case Тип_контрола.Слайдер:
                Привязка_слайдера(element, textReadingSettingsBinding, selectedParameter);
                break;
        }
    }

    /// <summary>
    /// Appends three inputs after the numeric value and replaces the converter.
    /// Триггер_индикатора_Converter therefore receives, in order: numeric value, panel parameter,
    /// device parameter, bit number. The same MultiBinding instance is returned, not a copy.
    /// </summary>
    private static MultiBinding? Привязка_индикатора(Класс_параметра_пульта? selectedParameter,
        MultiBinding? textReadingSettingsBinding,
        Binding? bitNumberBinding)
    {
        if (textReadingSettingsBinding == null || selectedParameter?.Параметр_устройства == null
            || bitNumberBinding == null)
            return null;
        // A Binding with a Source and no Path yields the source object itself as the input value.
        var parameterBinding = new Binding
        {
            Source = selectedParameter
        };
        var deviceParameterBinding = new Binding
        {
            Source = selectedParameter.Параметр_устройства
        };
        // WPF rejects changes to a binding once it has been applied. These additions must
        // therefore happen on the freshly built MultiBinding before SetBinding is called.
        textReadingSettingsBinding.Bindings.Add(parameterBinding);
        textReadingSettingsBinding.Bindings.Add(deviceParameterBinding);
        textReadingSettingsBinding.Bindings.Add(bitNumberBinding);
        textReadingSettingsBinding.Converter = new Триггер_индикатора_Converter();

        return textReadingSettingsBinding;
    }

    /// <summary>
    /// Returns the first child of Область_пульта whose Tag text equals tag, skipping the selection
    /// area and selection frames. It returns null when the area has no children. When
    /// Выбран_exe_пульта is false, an area with a single child also returns null.
    /// </summary>
    public FrameworkElement? Найденный_контрол_по_тэгу(string tag)
    {
        if (Область_пульта?.Children == null
            || Область_пульта.Children.Count <= (Выбран_exe_пульта ? 0 : 1))
            return null;
        foreach (FrameworkElement? item in Область_пульта.Children)
            if (item != Выделенная_область! && !Это_рамка_выделения(item)
                && item?.Tag is { } itemTag && itemTag.ToString() == tag)
                return item;
        return null;
    }

    /// <summary>
    /// A lamp needs a readable device parameter, a non-blank tag and an element that is a Control.
    /// The combined value and bit state drive its Background.
    /// </summary>
    private void Привязка_настройки_чтения_лампочек(Класс_контрола? control,
        Класс_параметра_пульта? selectedParameter,
        MultiBinding? textReadingSettingsBinding,
        Binding? bitNumberBinding)
    {
        if (selectedParameter?.Параметр_устройства == null)
            return;
        if (string.IsNullOrWhiteSpace(control?.Тэг) || textReadingSettingsBinding == null || bitNumberBinding == null)
            return;
        var indicator = Найденный_контрол_по_тэгу(control.Тэг);
        if (indicator is not Control target)
            return;
        var bindings = Привязка_индикатора(selectedParameter, textReadingSettingsBinding,
            bitNumberBinding);
        if (bindings != null)
            BindingOperations.SetBinding(target, Control.BackgroundProperty, bindings);
    }

    /// <summary>
    /// One binding to the panel parameter's Номер_бита serves two uses. It drives the Номер_бита
    /// editor's Value, and it is the last input of the lamp MultiBinding, so both follow the same
    /// bit number.
    /// </summary>
    private void Привязка_номера_бита(Класс_контрола control,
        Класс_параметра_пульта? selectedParameter,
        MultiBinding? textReadingSettingsBinding)
    {
        Binding? bitNumberBinding = null;
        if (selectedParameter != null)
            bitNumberBinding = Привязка_параметра_пульта(nameof(selectedParameter.Номер_бита), selectedParameter);
        if (bitNumberBinding == null)
            return;
        if (Номер_бита != null)
            BindingOperations.SetBinding(Номер_бита, DoubleUpDown.ValueProperty, bitNumberBinding);
        Привязка_настройки_чтения_лампочек(control, selectedParameter, textReadingSettingsBinding,
            bitNumberBinding);
    }

    /// <summary>
    /// The lamp is bound only when it has a panel parameter and a parameter list. The bit number
    /// and lamp background are bound first, then the remaining lamp bindings.
    /// </summary>
    private void Привязки_лампочек(Класс_контрола control,
        Класс_параметра_пульта? selectedParameter,
        MultiBinding? textReadingSettingsBinding)
    {
        if (selectedParameter == null || control?.Параметры_контрола == null)
            return;
        Привязка_номера_бита(control, selectedParameter, textReadingSettingsBinding);
        Прочие_привязки_лампочек(selectedParameter);
    }

    /// <summary>
    /// One-way binding to the value the toggle writes. The toggle converter compares the read value
    /// with it.
    /// </summary>
    private static Binding Привязка_записываемое_значение(
        Класс_параметра_пульта selectedParameter)
    {
        return new Binding
        {
            Source = selectedParameter,
            Path = new PropertyPath(nameof(Класс_параметра_пульта.Записываемое_значение)),
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    /// <summary>
    /// Triggered_тумблера_Converter receives the numeric value followed by Записываемое_значение
    /// and sets IsChecked. Nothing is bound when no element carries the control's tag.
    /// </summary>
    private void Привязка_тумблера(Класс_контрола control, Класс_параметра_пульта selectedParameter,
        MultiBinding textReadingSettingsBinding)
    {
        if (control?.Тэг == null || selectedParameter == null ||
            textReadingSettingsBinding == null)
            return;

        var element = Найденный_контрол_по_тэгу(control.Тэг);
        if (element == null)
            return;
        textReadingSettingsBinding.Bindings.Add(Привязка_записываемое_значение(selectedParameter));
        textReadingSettingsBinding.Converter = new Триггер_тумблера_Converter();
        BindingOperations.SetBinding(element, ToggleButton.IsCheckedProperty,
            textReadingSettingsBinding);
    }

    /// <summary>
    /// The converter gets the numeric value and the panel parameter, plus the control model as
    /// ConverterParameter, and sets IsEnabled. The element must be a Control to be bound.
    /// </summary>
    private void Привязка_битовой_группы(Класс_контрола control, Класс_параметра_пульта? selectedParameter,
        MultiBinding textReadingSettingsBinding)
    {
        if (textReadingSettingsBinding == null || selectedParameter?.Параметр_устройства == null
            || control?.Тэг == null)
            return;
        var parameterBinding = new Binding
        {
            Source = selectedParameter
        };
        textReadingSettingsBinding.Bindings.Add(parameterBinding);
        textReadingSettingsBinding.ConverterParameter = control;
        textReadingSettingsBinding.Converter = new Битовая_группа_Converter();
        var element = Найденный_контрол_по_тэгу(control.Тэг);
        if (element is Control target)
            BindingOperations.SetBinding(target, UIElement.IsEnabledProperty,
                textReadingSettingsBinding);
        // The first parameter's Бит flag is set even when no matching element was found, as long
        // as the list has a non-null first entry.
        var parameters = control.Параметры_контрола;
        if (parameters == null || parameters.Count <= 0 || parameters[0] == null)
            return;
        parameters[0]!.Бит = true;
    }

    /// <summary>
    /// Combines the parameter's write permission with the application's panel-editing state through
    /// Выпадающий_список_Convert to decide IsEnabled. Returns null when either source is missing.
    /// </summary>
    private static MultiBinding? Привязка_раскрывающегося_списка(Класс_параметра_пульта? selectedParameter)
    {
        if (selectedParameter == null || Состояние_приложения == null)
            return null;
        var enableBinding = new Binding
        {
            Source = selectedParameter,
            Path = new PropertyPath(nameof(Класс_параметра_пульта.Разрешена_запись)),
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
        var stateBinding = new Binding
        {
            Source = Состояние_приложения,
            Path = new PropertyPath(nameof(Состояние_приложения.Редактирование_пульта)),
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
        var multiBinding = new MultiBinding
        {
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            Bindings = { enableBinding, stateBinding },
            Converter = new Выпадающий_список_Convert()
        };

        return multiBinding;
    }

    private static Binding Привязка_элементов_значения(Класс_Комбо value)
    {
        return new Binding
        {
            Source = value,
            Path = new PropertyPath(nameof(Класс_Комбо.Элементы)),
            Mode = BindingMode.OneWay
        };
    }

    /// <summary>
    /// Two-way binding with a PropertyChanged trigger, so a change in the control is written
    /// straight to Текущий_элемент.
    /// </summary>
    private static Binding Привязка_текущего_значения(Класс_Комбо value)
    {
        return new Binding
        {
            Source = value,
            Path = new PropertyPath(nameof(Класс_Комбо.Текущий_элемент)),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    /// <summary>
    /// Shared by both list kinds. currentValueProperty is SelectedItem for a plain drop-down and
    /// SelectedItemsText for CheckedComboBox. The element must be an ItemsControl, and the value
    /// must have an Элементы collection.
    /// </summary>
    private void Привязка_списка(Класс_контрола? control,
        Класс_параметра_пульта selectedParameter, DependencyProperty currentValueProperty)
    {
        if (control?.Тэг == null || selectedParameter?.Параметр_устройства?.Значение_и_формат?.Значение == null)
            return;
        var value = selectedParameter.Параметр_устройства?.Значение_и_формат?.Значение;
        if (value?.Элементы == null)
            return;
        var element = Найденный_контрол_по_тэгу(control.Тэг);
        if (element is not ItemsControl target || currentValueProperty == null)
            return;
        target.SetBinding(ItemsControl.ItemsSourceProperty, Привязка_элементов_значения(value));
        target.SetBinding(currentValueProperty, Привязка_текущего_значения(value));
        var selectedBinding = Привязка_раскрывающегося_списка(selectedParameter);
        if (selectedBinding != null)
            target.SetBinding(UIElement.IsEnabledProperty, selectedBinding);
        var fontBinding = Привязка_цвета_шрифта(selectedParameter);
        if (fontBinding != null)
            BindingOperations.SetBinding(target, Control.ForegroundProperty, fontBinding);
    }

    private void Привязка_выпадающего_списка(Класс_контрола? control,
        Класс_параметра_пульта selectedParameter)
    {
        Привязка_списка(control, selectedParameter, Selector.SelectedItemProperty);
    }

    private void Привязка_списка_UNION(Класс_контрола? control,
        Класс_параметра_пульта selectedParameter)
    {
        Привязка_списка(control, selectedParameter, CheckedComboBox.SelectedItemsTextProperty);
    }

    /// Сброс привязанных данных, чтобы повторно применить новую привязку.
    private static void Обновить_привязку(DependencyObject? control,
        DependencyProperty? property, Binding? binding)
    {
        if (control == null || property == null || binding == null)
            return;
        Удалить_привязку_контрола(control, property);
        BindingOperations.SetBinding(control, property, binding);
    }

    /// <summary>
    /// Shows the numeric value as text through Не_пустой_текст_Converter, with the control model as
    /// ConverterParameter. Only a TextBlock target is bound.
    /// </summary>
    private void Привязка_текстового_индикатора(Класс_контрола? control,
        Класс_параметра_пульта? selectedParameter)
    {
        if (control?.Тэг == null || selectedParameter?.Параметр_устройства == null)
            return;
        var parameter = selectedParameter.Параметр_устройства;
        var binding = Привязка_числового_значения_параметра(parameter, new Не_пустой_текст_Converter(), control);
        if (binding == null)
            return;
        if (Найденный_контрол_по_тэгу(control.Тэг) is not TextBlock target)
            return;
        Обновить_привязку(target, TextBlock.TextProperty, binding);
    }

    /// <summary>
    /// A TextBox bound two-way with a PropertyChanged trigger writes every keystroke into the
    /// value's Текущий_элемент.
    /// </summary>
    private void Привязки_контрола_строка(Класс_контрола? control,
        Класс_параметра_пульта selectedParameter)
    {
        if (control?.Тэг == null || selectedParameter?.Параметр_устройства?.Значение_и_формат?.Значение == null)
            return;
        var value = selectedParameter.Параметр_устройства?.Значение_и_формат?.Значение;
        var element = Найденный_контрол_по_тэгу(control.Тэг);
        if (element is not TextBox target)
            return;
        target.SetBinding(TextBox.TextProperty, Привязка_текущего_значения(value));
    }

    /// <summary>
    /// The numeric value drives the TextBlock's IsEnabled through Системная_команда_Converter
    /// rather than its text.
    /// </summary>
    private void Привязка_системной_команды(Класс_контрола? control,
        Класс_параметра_пульта selectedParameter)
    {
        if (control?.Тэг == null || selectedParameter?.Параметр_устройства == null)
            return;
        var parameter = selectedParameter.Параметр_устройства;
        var binding = Привязка_числового_значения_параметра(parameter, new Системная_команда_Converter(), control);
        if (binding == null)
            return;
        if (Найденный_контрол_по_тэгу(control.Тэг) is not TextBlock target)
            return;
        Обновить_привязку(target, TextBlock.IsEnabledProperty, binding);
    }

    /// Привязка чтения значения параметра пульта: числовое значение параметра устройства.
    /// Привязки контролов добавляют к ней свои значения и ставят свой конвертер.
    private static MultiBinding? Привязка_настроек_чтения_текста(Класс_параметра_пульта? selectedParameter,
        Класс_контрола? control)
    {
        // Returns null when there is no device parameter or no control model. Callers treat a null
        // base binding as nothing to attach.
        if (selectedParameter?.Параметр_устройства == null || control == null)
            return null;
        var binding = new MultiBinding
        {
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            Converter = new Значение_параметра_пульта_Converter()
        };
        binding.Bindings.Add(Привязка_числового_значения_параметра(selectedParameter.Параметр_устройства, null, null));
        return binding;
    }

    /// <summary>
    /// One-way binding to Числовое_значение. converter and its parameter are optional and passed
    /// through as given.
    /// </summary>
    private static Binding Привязка_числового_значения_параметра(Parameter parameter,
        IValueConverter? converter, object? convertable)
    {
        return new Binding
        {
            Source = parameter!,
            Path = new PropertyPath(nameof(Parameter.Числовое_значение)),
            Converter = converter,
            ConverterParameter = convertable,
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    /// <summary>
    /// The found element must be a Grid with exactly two children: ProgressBar first and Label
    /// second. Any other layout is left unbound.
    /// </summary>
    private void Привязка_прогрессбара(Класс_контрола? control,
        Класс_параметра_пульта selectedParameter)
    {
        if (control?.Тэг == null || selectedParameter?.Параметр_устройства == null)
            return;
        var tag = control.Тэг;
        var parameter = selectedParameter.Параметр_устройства;
        if (Найденный_контрол_по_тэгу(tag!) is not Grid foundControl || foundControl.Children.Count != 2)
            return;
        if (foundControl.Children[0] is not ProgressBar progress)
            return;
        if (foundControl.Children[1] is not Label label)
            return;
        // The bar gets the raw number. The label gets the same number formatted by
        // Значение_прогрессбара_Converter with the control as parameter. ContentProperty is the
        // ContentControl property, which Label inherits.
        Обновить_привязку(progress, RangeBase.ValueProperty,
            Привязка_числового_значения_параметра(parameter, null, null));
        Обновить_привязку(label, ContentProperty,
            Привязка_числового_значения_параметра(parameter, new Значение_прогрессбара_Converter(), control));
    }

    /// <summary>
    /// In Параметр mode the text shows the parameter value; any other mode shows system date or
    /// time.
    /// </summary>
    private void Привязки_текстового_индикатора(Класс_контрола? control,
        Класс_параметра_пульта? selectedParameter)
    {
        if (control == null)
            return;
        if (control.Текстовый_индикатор == Тип_текстового_индикатора.Параметр)
            Привязка_текстового_индикатора(control, selectedParameter);
        else
            Привязка_системных_даты_времени(control);
    }

    /// <summary>
    /// The base binding is built once. The list, text indicator, progress bar, system command and
    /// string types ignore it and build their own. Types not listed get no binding.
    /// </summary>
    private void Выбор_привязки_чтения_состояния_контрола(Класс_контрола? control, Класс_параметра_пульта selectedParameter)
    {
        if (control == null)
            return;
        var textReadingSettingsBinding = Привязка_настроек_чтения_текста(selectedParameter, control);
        switch (control.Тип)
        {
            case Тип_контрола.Число:
            case Тип_контрола.Стрелочный:
            case Тип_контрола.Слайдер:
                Привязки_слайдера_числа_и_стрелочного(control, textReadingSettingsBinding, selectedParameter);
                break;
            case Тип_контрола.Лампочка:
            case Тип_контрола.Лампочка_1:
                Привязки_лампочек(control, selectedParameter, textReadingSettingsBinding);
                break;
            case Тип_контрола.Тумблер:
                Привязка_тумблера(control, selectedParameter, textReadingSettingsBinding);
                break;
            case Тип_контрола.Битовая_группа:
                Привязка_битовой_группы(control, selectedParameter, textReadingSettingsBinding);
                break;
            case Тип_контрола.Выпадающий_список:
                Привязка_выпадающего_списка(control, selectedParameter);
                break;
            case Тип_контрола.Список_UNION:
                Привязка_списка_UNION(control, selectedParameter);
                break;
            case Тип_контрола.Текстовый_индикатор:
                Привязки_текстового_индикатора(control, selectedParameter);
                break;
            case Тип_контрола.Прогрессбар:
                Привязка_прогрессбара(control, selectedParameter);
                break;
            case Тип_контрола.Системная_команда:
                Привязка_системной_команды(control, selectedParameter);
                break;
            case Тип_контрола.Строка:
                Привязки_контрола_строка(control, selectedParameter);
                break;
        }
    }

    /// <summary>
    /// Unbinds first even when control is null, so passing null just clears the panel's read
    /// bindings.
    /// </summary>
    public void Привязка_чтения_состояния_контрола(Класс_контрола? control)
    {
        Отвязать_настройки_контролов(false);
        if (control == null)
            return;
        Logger.Debug($"Привязка чтения состояния контрола пульта \"{control.Наименование}\" (тип {control.Тип})");
        var parameters = control.Параметры_контрола;
        if (parameters != null && parameters.Count > 0)
        {
            // Only the first parameter with read permission is used. Example: permissions [false,
            // true, true] select the second parameter.
            var selectedParameter = parameters.FirstOrDefault(parameter => parameter is { Разрешено_чтение: true });
            if (selectedParameter != null)
            {
                Выбор_привязки_чтения_состояния_контрола(control, selectedParameter);
                return;
            }
        }
        // With no readable parameter, only a text indicator in date/time mode is still bound,
        // since it needs no device parameter.
        if (control.Тип == Тип_контрола.Текстовый_индикатор
            && control.Текстовый_индикатор != Тип_текстового_индикатора.Параметр)
            Привязка_системных_даты_времени(control);
    }

    /// <summary>
    /// Binds to the application's system time. The indicator type is passed as ConverterParameter
    /// so the converter can format date or time accordingly.
    /// </summary>
    private static Binding Привязка_системного_времени(Тип_текстового_индикатора indicatorType)
    {
        return new Binding
        {
            Source = Состояние_приложения,
            Path = new PropertyPath(nameof(Состояние_приложения.Системное_время)),
            Mode = BindingMode.OneWay,
            Converter = new Системные_дата_время_Converter(),
            ConverterParameter = indicatorType,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    /// <summary>
    /// The indicator must be a TextBlock. Nothing is done when application state is absent.
    /// </summary>
    private void Привязка_системных_даты_времени(Класс_контрола control)
    {
        if (control?.Тэг == null || Состояние_приложения == null)
            return;
        if (Найденный_контрол_по_тэгу(control.Тэг) is not TextBlock target)
            return;
        Обновить_привязку(target, TextBlock.TextProperty, Привязка_системного_времени(control.Текстовый_индикатор));
    }

    /// <summary>
    /// Queues the checked items of a closed CheckedComboBox for writing to the first parameter,
    /// which must allow writing. Nothing happens while the drop-down is open or the list is empty.
    /// </summary>
    private void Добавить_параметр_списка_UNION_на_запись(Класс_контрола currentControl, object sender)
    {
        var control = sender as CheckedComboBox;
        if (control is not { IsDropDownOpen: false } || control.Items.Count <= 0 || control.SelectedItems == null)
            return;
        var parameters = currentControl?.Параметры_контрола;
        if (parameters == null || parameters.Count <= 0)
            return;
        var parameter = parameters?[0];
        if (parameter == null || !parameter.Разрешена_запись || parameter.Параметр_устройства == null)
            return;
        var selectedWorker = MainWindow.Поток_записи;
        if (selectedWorker == null || Записываемые_параметры == null)
            return;
        // Each non-blank selected item is followed by CR LF. Example: items "A" and "B" give
        // "A\r\nB\r\n".
        var text = control.SelectedItems
            .Cast<object>()
            .Where(t => !string.IsNullOrWhiteSpace(t.ToString()))
            .Aggregate(string.Empty, (current, t) => current + t + "\r\n");
        // Если ничего не выбрано, отправляется директива "NONE""
        if (string.IsNullOrWhiteSpace(text))
            text = "NONE";
        // The write entry is queued before the worker is checked, so it is not lost when the
        // worker is already running.
        Записываемые_параметры.Add(MainWindow.Новый_записываемый_параметр(text, parameter.Параметр_устройства, false));
        parameter.Разрешено_чтение = parameter.Разрешено_чтение;
        // RunWorkerAsync throws on a busy BackgroundWorker, so the worker is started only when
        // idle.
        if (selectedWorker.IsBusy == false)
            selectedWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Queues the typed number, then rebinds. The rebind clears and rebuilds the control's read
    /// binding from the current parameter.
    /// </summary>
    private void Записать_значение_числа(FrameworkElement sender, Класс_контрола textControl)
    {
        Добавить_параметр_текстового_контрола_на_запись(textControl, sender);
        Привязка_чтения_состояния_контрола(textControl);
    }

    /// <summary>
    /// Queues the chosen item for writing, then restores the read binding for the same control.
    /// </summary>
    private void Записать_значение_выпадающего_списка(FrameworkElement sender, Класс_контрола textControl)
    {
        Добавить_параметр_выпадающего_списка_на_запись(textControl, sender);
        Привязка_чтения_состояния_контрола(textControl);
    }

    /// <summary>
    /// Queues the UNION selection, then rebinds so the control shows read values again.
    /// </summary>
    private void Записать_значение_списка_UNION(FrameworkElement sender, Класс_контрола textControl)
    {
        Добавить_параметр_списка_UNION_на_запись(textControl, sender);
        Привязка_чтения_состояния_контрола(textControl);
    }
}
