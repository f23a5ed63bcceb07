/*
 * Connects the dashboard's property-panel editors to the control being edited and to that
 * control's data, and handles key and mouse selection of controls while the dashboard is edited. A
 * click handler records the chosen control in Приложение.Данные.Текущий_контрол and then calls
 * Задать_свойства_текущего_контрола. That method binds the editors only if the control is already
 * in Приложение.Данные.Контролы_пульта. It first binds the parameter list, then switches on the
 * control's Тип to one binder per editor group. Most bindings are TwoWay with the PropertyChanged
 * trigger, so every edit in a widget is written to the model as it is typed or clicked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using MViewer.LogService;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using Xceed.Wpf.Toolkit;
using Приложение = MViewer.Классы.Приложение;

namespace MViewer;

/// <summary>
///     Редакторы индикаторов пульта: состояния, параметры, контролы, фазовый портрет, анимации.
/// </summary>
public partial class Пульт
{
    #region --ИНДИКАТОРЫ СОСТОЯНИЙ БИТОВ И ПАРАМЕТРОВ УСТРОЙСТВ--

    /// <summary>
    ///     Привязка полей состояния выбранного индикатора битовой кнопки или параметра пульта
    /// </summary>
    private static Binding Привязка_состояния_индикатора(ObservableCollection<Состояние_индикатора> состояния_индикатора,
        string Свойство, int Номер, IValueConverter Конвертер)
    {
        // Returns null when there is no state at the requested index, so callers skip that widget.
        // For example, with three states, index 4 gives null.
        if (состояния_индикатора == null || (Номер < 0) | (состояния_индикатора.Count <= Номер)) return null;

        // Source is the item held at this index right now. The binding keeps following that object
        // even if the collection is changed later.
        return new Binding
        {
            Source = состояния_индикатора[Номер],
            Path = new PropertyPath(Свойство),
            Mode = BindingMode.TwoWay,
            Converter = Конвертер,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }
    /// <summary>
    ///     Чек боксы состояний индикатора битовой кнопки или параметра пульта
    /// </summary>
    private FrameworkElement[] Массив_чекбокосов_индикаторов()
    {
        // The position of a widget in this array is the index of the state it edits: element 0
        // edits state 0, element 4 edits state 4. All four arrays use the same five-slot order.
        return
        [
            Состояние_1_чек,
            Состояние_2_чек,
            Состояние_3_чек,
            Состояние_4_чек,
            Состояние_5_чек
        ];
    }
    /// <summary>
    ///     Пояснения состояний индикатора битовой кнопки или параметра пульта
    /// </summary>
    private FrameworkElement[] Массив_текстбокосов_индикаторов()
    {
        // Same slot order as the check boxes; this array feeds the Текст binding.
        return
        [
            Состояние_1_текст,
            Состояние_2_текст,
            Состояние_3_текст,
            Состояние_4_текст,
            Состояние_5_текст
        ];
    }
    /// <summary>
    ///     Цвета фона состояний индикатора битовой кнопки или параметра пульта
    /// </summary>
    private FrameworkElement[] Массив_цветов_индикаторов()
    {
        // Colour pickers in the same slot order; they are bound through
        // ColorPicker.SelectedColorProperty.
        return
        [
            Состояние_1_цвет,
            Состояние_2_цвет,
            Состояние_3_цвет,
            Состояние_4_цвет,
            Состояние_5_цвет
        ];
    }
    /// <summary>
    ///     Чек боксы мигания состояний индикатора битовой кнопки или параметра пульта
    /// </summary>
    private FrameworkElement[] Массив_повторов_индикаторов()
    {
        // Blink check boxes in the same slot order; their IsChecked edits each state's Повтор.
        return
        [
            Состояние_1_повтор,
            Состояние_2_повтор,
            Состояние_3_повтор,
            Состояние_4_повтор,
            Состояние_5_повтор
        ];
    }
    /// <summary>
    ///     Привязка состояний индикатора битовой кнопки или параметра пульта к свойствам активности чек боксов
    /// </summary>
    private static void Привязка_настроек_состояний_индикаторов(ObservableCollection<Состояние_индикатора> состояния_индикатора, FrameworkElement[] компоненты, string свойство, DependencyProperty свойство_компонента)
    {
        // A null collection, widget array or target property leaves every widget with the binding
        // it already had.
        if (состояния_индикатора == null || компоненты == null || свойство_компонента == null) return;
        // The loop runs over the widgets, not the states. With 5 widgets and 3 states, slots 3 and
        // 4 get a null binding and are skipped. Those two widgets therefore keep any binding from
        // an earlier indicator.
        for (int i = 0; i < компоненты.Length; i++)
        {
            Binding привязка = Привязка_состояния_индикатора(состояния_индикатора, свойство, i, null);
            if (привязка is null) continue;
            if (компоненты[i] is null) continue;
            // Replaces whatever binding the widget had on this property with one to the state at
            // the same index.
            BindingOperations.SetBinding(компоненты[i], свойство_компонента, привязка);
        }
    }
    /// <summary>
    /// Each of these four wrappers pairs one Состояние_индикатора property with one widget array
    /// and its target dependency property, and none of them passes a converter.
    /// </summary>
    private void Привязка_Активно(ObservableCollection<Состояние_индикатора> состояния_индикатора)
    {
        Привязка_настроек_состояний_индикаторов(
            состояния_индикатора,
            Массив_чекбокосов_индикаторов(), nameof(Состояние_индикатора.Активно), ToggleButton.IsCheckedProperty);
    }
    private void Привязка_Текст(ObservableCollection<Состояние_индикатора> состояния_индикатора)
    {
        Привязка_настроек_состояний_индикаторов(
            состояния_индикатора,
            Массив_текстбокосов_индикаторов(), nameof(Состояние_индикатора.Текст), TextBox.TextProperty);
    }
    private void Привязка_Цвет(ObservableCollection<Состояние_индикатора> состояния_индикатора)
    {
        Привязка_настроек_состояний_индикаторов(
            состояния_индикатора,
            Массив_цветов_индикаторов(), nameof(Состояние_индикатора.Цвет), ColorPicker.SelectedColorProperty);
    }
    private void Привязка_Повтор(ObservableCollection<Состояние_индикатора> состояния_индикатора)
    {
        Привязка_настроек_состояний_индикаторов(
            состояния_индикатора,
            Массив_повторов_индикаторов(), nameof(Состояние_индикатора.Повтор), ToggleButton.IsCheckedProperty);
    }
    /// <summary>
    ///     Привязка инверсного значения параметра пульта
    /// </summary>
    private static Binding Привязка_выбрано_значение(Класс_параметра_пульта Выбранный_параметр_пульта)
    {
        // Binds the same Бит property as Выбран_бит, but through InversConverter. The two boxes
        // therefore act as opposite choices of one bit, and checking this one writes the converted
        // value back.
        return new Binding
        {
            Source = Выбранный_параметр_пульта,
            Path = new PropertyPath(nameof(Класс_параметра_пульта.Бит)),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            Converter = new InversConverter()
        };
    }
    /// <summary>
    ///     Привязка индикаторов значения параметра пульта
    /// </summary>
    private void Привязки_выбран_бит_выбрано_значение(Класс_параметра_пульта Выбранный_параметр_пульта)
    {
        // Nothing is bound unless the parameter and all four widgets exist.
        if (Выбранный_параметр_пульта == null || Выбран_бит == null || Выбрано_значение == null || Состояние_1_текст == null || Состояние_2_текст == null) return;
        // One Binding object is applied to three targets, so Выбран_бит and both state texts
        // follow Бит together.
        Binding привязка_значение = Привязка_параметра_пульта(nameof(Класс_параметра_пульта.Бит), Выбранный_параметр_пульта);
        Binding привязка_выбрано_значение = Привязка_выбрано_значение(Выбранный_параметр_пульта);
        // The direct assignments show the current value at once; the SetBinding calls that follow
        // replace these local values with bound ones.
        Выбран_бит.IsChecked = Выбранный_параметр_пульта.Бит;
        Выбрано_значение.IsChecked = !(Выбранный_параметр_пульта.Бит);
        BindingOperations.SetBinding(Выбран_бит, ToggleButton.IsCheckedProperty, привязка_значение);
        BindingOperations.SetBinding(Выбрано_значение, ToggleButton.IsCheckedProperty, привязка_выбрано_значение);
        // The read-only state of the first two state texts is driven by the same Бит binding as
        // Выбран_бит.
        BindingOperations.SetBinding(Состояние_1_текст, TextBox.IsReadOnlyProperty, привязка_значение);
        BindingOperations.SetBinding(Состояние_2_текст, TextBox.IsReadOnlyProperty, привязка_значение);
    }
    #endregion

    #region --УПРАВЛЕНИЕ КОНТРОЛАМИ ПУЛЬТА: УДАЛЕНИЕ, ВЫДЕЛЕНИЕ--

    /// <summary>
    ///     Нажата клавиша одного из выделенных контролов
    /// </summary>
    private void Нажата_клавиша_удалить(object sender, Key Клавиша)
    {
        // Without application state, neither deleting nor clearing can happen.
        if (Приложение.Данные.Состояние_приложения == null) return;
        // In edit mode only Delete acts and removes the sender. Outside edit mode the key is not
        // checked, so any key routed here clears the chart points and resets the scale.
        if (Приложение.Данные.Состояние_приложения.Редактирование_пульта)
        {
            if (Клавиша == Key.Delete) Удалить_контрол(sender as FrameworkElement);
        }
        else
        {
            Удалить_точки_графика_и_сбросить_масштаб(sender);
            Logger.Debug("Очищен график пульта");
        }
    }

    /// <summary>
    ///     Выделение контрола для настройки
    /// </summary>
    private void Выделение_контрола_при_редактировании_пульта(object sender, MouseButtonEventArgs e, object тэг)
    {
        // Controls are matched by comparing Тэг with the tag's string form.
        if (тэг == null || Приложение.Данные.Контролы_пульта == null) return;
        // If several controls share a tag, FirstOrDefault picks the first one in Контролы_пульта.
        Класс_контрола control = Приложение.Данные.Контролы_пульта.FirstOrDefault(контрол =>
            контрол != null && контрол.Тэг == тэг.ToString());
        if (control == null) return;

        // Ctrl+click toggles the control in the selection on the current tab instead of replacing
        // the selection.
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
            _dashboardSelectionService.ToggleControlSelection(control, _selectTab?.Guid);
            // A control that has just been added to the selection becomes current, and its editors
            // are filled.
            if (control.Выделенный)
            {
                Приложение.Данные.Текущий_контрол = control;
                Задать_свойства_текущего_контрола(); // Контрол попадает в поле свойств пульта
                Синхронизировать_выделение_дерева_контролов();
                if (Поле_свойств_пульта != null) Поле_свойств_пульта.IsEnabled = true;
            }
            else if (Приложение.Данные.Текущий_контрол == control)
            {
                // When the current control was deselected, the first control still selected on the
                // current tab, or one with an empty TabGuid, takes its place.
                Приложение.Данные.Текущий_контрол = Приложение.Данные.Контролы_пульта.FirstOrDefault(контрол =>
                                                                     контрол != null && контрол.Выделенный &&
                                                                     ((_selectTab != null && контрол.TabGuid == _selectTab.Guid) || контрол.TabGuid == Guid.Empty));
                if (Приложение.Данные.Текущий_контрол != null)
                {
                    Задать_свойства_текущего_контрола(); // Контрол попадает в поле свойств пульта
                    Синхронизировать_выделение_дерева_контролов();
                    if (Поле_свойств_пульта != null) Поле_свойств_пульта.IsEnabled = true;
                }
                else if (Поле_свойств_пульта != null)
                {
                    // When no selected control remains, the panel is disabled and the tree
                    // highlight is cleared.
                    Поле_свойств_пульта.IsEnabled = false;
                    Сбросить_выделение_дерева_контролов();
                }
            }
        }
        else
        {
            // A plain click reads the selection of the current tab (or tab-less controls) from the
            // selection service.
            System.Collections.Generic.List<Класс_контрола> selectedControls = _dashboardSelectionService.GetSelectedControls(_selectTab?.Guid);
            // Clicking a control that is already part of a group of two or more keeps the group
            // intact and only makes that control current.
            if (control.Выделенный && selectedControls.Count > 1)
            {
                Приложение.Данные.Текущий_контрол = control;
                Обновить_поле_перед_выделением_контрола(); // Контрол попадает в поле свойств пульта
                Операции_с_выделенным_текущим_контролом(sender, e);
            }
            else
            {
                // Otherwise the selection becomes just this control, and the tree is synchronised
                // to it.
                _dashboardSelectionService.SelectSingleControl(control, _selectTab?.Guid);
                Приложение.Данные.Текущий_контрол = control;
                Обновить_поле_перед_выделением_контрола(); // Контрол попадает в поле свойств пульта
                Операции_с_выделенным_текущим_контролом(sender, e);
                Синхронизировать_выделение_дерева_контролов();
            }
        }
    }
    #endregion

    #region --ИНДИВИДУАЛЬНЫЕ РЕДАКТОРЫ КОНТРОЛОВ ПУЛЬТА--

    /// <summary>
    ///     Привязка редактора параметров контрола к выбранному контролу пульта
    /// </summary>
    private void Привязать_название_параметра_и_его_индекс(ObservableCollection<Класс_параметра_пульта> параметры_контрола)
    {
        // Only the collection's null state is checked. The bindings themselves come from
        // Биндинг_текущего_контрола, not from this collection.
        if (параметры_контрола == null) return;
        // TwoWay, so choosing a row in the list writes Индекс_текущего_параметра and a change in
        // the model moves the list.
        if (Список_параметров != null)
            BindingOperations.SetBinding(Список_параметров, Selector.SelectedIndexProperty, Биндинг_текущего_контрола("Индекс_текущего_параметра", BindingMode.TwoWay));
        // The name is shown only, so OneWay is enough.
        if (Название_параметра != null)
            BindingOperations.SetBinding(Название_параметра, TextBlock.TextProperty, Биндинг_текущего_контрола("Название", BindingMode.OneWay));
    }
    /// <summary>
    ///     Привязка недиапазонных редакторов контрола к выбранному контролу пульта
    /// </summary>
    /// <param name="control"></param>
    private void Привязать_максимум_минимум(Класс_контрола control)
    {
        if (control == null) return;
        // Each editor is bound only if it exists; the other one is still bound.
        if (Minimi != null)
            BindingOperations.SetBinding(Minimi, DoubleUpDown.ValueProperty, ControlPropertiesBinding(control, nameof(control.Минимум), BindingMode.TwoWay));
        if (Maxima != null)
            BindingOperations.SetBinding(Maxima, DoubleUpDown.ValueProperty, ControlPropertiesBinding(control, nameof(control.Максимум), BindingMode.TwoWay));
        // The format is changed only when the control has at least one parameter; otherwise both
        // editors keep their previous FormatString.
        if (control.Параметры_контрола.Any())
        {
            // Standard numeric format: with 2 decimal places the string is "F2", so 1.5 is shown
            // as 1.50.
            Minimi.FormatString = $"F{control.Количество_знаков_после_запятой}";
            Maxima.FormatString = $"F{control.Количество_знаков_после_запятой}";
        }
    }
    /// <summary>
    ///     Привязка редакторов графика фазового портрета к выбранному контролу пульта
    /// </summary>
    private static Binding Привязка_фазового_портрета(Класс_фазового_портрета фазовый_портрет, string свойство = nameof(Класс_фазового_портрета.Текущий_параметр))
    {
        // By default the binding targets Текущий_параметр; other callers pass the name of a
        // display property.
        return new Binding
        {
            Source = фазовый_портрет,
            Path = new PropertyPath(свойство),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }
    /// <summary>
    ///     Привязка параметров контрола в общем случае
    /// </summary>
    private static Binding Привязка_параметров_контрола(ObservableCollection<Класс_параметра_пульта> параметры_контрола, string свойство)
    {
        return new Binding
        {
            Source = параметры_контрола,
            Path = new PropertyPath(свойство),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }
    private void Привязать_настройки_фазового_портрета(Класс_фазового_портрета фазовый_портрет)
    {
        if (фазовый_портрет == null) return;
        // Чек_отображать_сетку_графика and Цвет_сетки_графика are also bound by the chart binder.
        // Whichever binder ran last owns these two widgets.
        if (Цвет_линии_графика != null) BindingOperations.SetBinding(Цвет_линии_графика, ColorPicker.SelectedColorProperty, Привязка_фазового_портрета(фазовый_портрет, nameof(фазовый_портрет.Цвет_линии)));
        if (Толщина_линии_графика != null) BindingOperations.SetBinding(Толщина_линии_графика, UShortUpDown.ValueProperty, Привязка_фазового_портрета(фазовый_портрет, nameof(фазовый_портрет.Толщина_линии)));
        if (Размер_точек_графика != null) BindingOperations.SetBinding(Размер_точек_графика, UShortUpDown.ValueProperty, Привязка_фазового_портрета(фазовый_портрет, nameof(фазовый_портрет.Размер_точек)));
        if (Шрифт_графика != null) BindingOperations.SetBinding(Шрифт_графика, UShortUpDown.ValueProperty, Привязка_фазового_портрета(фазовый_портрет, nameof(фазовый_портрет.Размер_шрифта)));
        if (Цвет_шрифта_графика != null) BindingOperations.SetBinding(Цвет_шрифта_графика, ColorPicker.SelectedColorProperty, Привязка_фазового_портрета(фазовый_портрет, nameof(фазовый_портрет.Цвет_шрифта)));
        if (Чек_отображать_сетку_графика != null) BindingOperations.SetBinding(Чек_отображать_сетку_графика, ToggleButton.IsCheckedProperty, Привязка_фазового_портрета(фазовый_портрет, nameof(фазовый_портрет.Отображать_сетку)));
        if (Цвет_сетки_графика != null) BindingOperations.SetBinding(Цвет_сетки_графика, ColorPicker.SelectedColorProperty, Привязка_фазового_портрета(фазовый_портрет, nameof(фазовый_портрет.Цвет_сетки)));
    }
    /// <summary>
    ///     Привязка анимированного изображения в общем случае
    /// </summary>
    private static Binding Привязка_анимированного_изображения(Класс_анимированного_изображения анимация,
        string свойство, BindingMode режим, IValueConverter конвертер)
    {
        // Shared builder for animation bindings. Mode and converter are chosen by the two wrappers
        // below.
        return new Binding
        {
            Source = анимация,
            Path = new PropertyPath(свойство),
            Mode = режим,
            Converter = конвертер,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }
    /// <summary>
    ///     Привязка свойства режима анимированного изображения
    /// </summary>
    private static Binding Привязка_режима_анимации(Класс_анимированного_изображения анимация, IValueConverter конвертер)
    {
        // OneWay, because these bindings only derive enabled state, height or visibility from
        // Режим_анимации and never write back.
        return Привязка_анимированного_изображения(анимация, nameof(анимация.Режим_анимации), BindingMode.OneWay,
            конвертер);
    }
    /// <summary>
    ///     Простая привязка свойства анимированного изображения
    /// </summary>
    private static Binding Простая_привязка_анимации(Класс_анимированного_изображения анимация, string свойство = nameof(Класс_анимированного_изображения.Текущий_байт))
    {
        // TwoWay with no converter, so the widget value goes straight into the named property. The
        // default is Текущий_байт.
        return Привязка_анимированного_изображения(анимация, свойство, BindingMode.TwoWay, null);
    }
    private void Привязать_настройки_анимации(Класс_анимированного_изображения анимация)
    {
        // With no animation data, none of the animation editors is rebound.
        if (анимация == null) return;
        if (Частота_анимации != null)
            BindingOperations.SetBinding(Частота_анимации, DoubleUpDown.ValueProperty, Простая_привязка_анимации(анимация, nameof(анимация.Максимальная_частота)));
        if (Максимальное_прямое_значение != null)
            BindingOperations.SetBinding(Максимальное_прямое_значение, DoubleUpDown.ValueProperty, Простая_привязка_анимации(анимация, nameof(анимация.Макс_прямое_значение)));
        if (Максимальное_обратное_значение != null)
            BindingOperations.SetBinding(Максимальное_обратное_значение, DoubleUpDown.ValueProperty, Простая_привязка_анимации(анимация, nameof(анимация.Макс_обратное_значение)));
        if (Нейтральное_значение != null)
            BindingOperations.SetBinding(Нейтральное_значение, DoubleUpDown.ValueProperty, Простая_привязка_анимации(анимация, nameof(анимация.Нейтральное_значение)));
        // The value editors are bound twice: their Value edits the number, and their IsEnabled
        // follows the animation mode through a converter.
        if (Максимальное_прямое_значение != null)
            BindingOperations.SetBinding(Максимальное_прямое_значение, IsEnabledProperty, Привязка_режима_анимации(анимация, new Макс_нейтрал_анимация_Converter()));
        if (Нейтральное_значение != null)
            BindingOperations.SetBinding(Нейтральное_значение, IsEnabledProperty, Привязка_режима_анимации(анимация, new Макс_нейтрал_анимация_Converter()));
        if (Максимальное_обратное_значение != null)
            BindingOperations.SetBinding(Максимальное_обратное_значение, IsEnabledProperty, Привязка_режима_анимации(анимация, new Макс_обрат_анимация_Converter()));
        // The frequency row's height comes from the animation mode, so the row can be collapsed
        // for modes that do not use frequency.
        if (Строка_частота_анимации != null)
            BindingOperations.SetBinding(Строка_частота_анимации, RowDefinition.HeightProperty, Привязка_режима_анимации(анимация, new Актуальность_частоты_Converter()));
        if (Группа_макс_нейтр_параметра_анимации != null)
            BindingOperations.SetBinding(Группа_макс_нейтр_параметра_анимации, VisibilityProperty, Привязка_режима_анимации(анимация, new Актуальность_параметров_анимации_Converter()));
    }
    private void Привязать_настройки_прогрессбара(Класс_контрола контрол)
    {
        // Minimum and maximum are bound first; then the font colour picker edits the control's
        // Цвет_сетки property.
        Привязать_максимум_минимум(контрол);
        if (Цвет_шрифта_прогресса != null && контрол != null) BindingOperations.SetBinding(Цвет_шрифта_прогресса, ColorPicker.SelectedColorProperty, Простая_привязка_свойства_контрола(контрол, nameof(контрол.Цвет_сетки)));
    }
    private Binding Простая_привязка_свойства_контрола(Класс_контрола контрол, string свойство)
    {
        // Every simple control-property binding is TwoWay.
        return ControlPropertiesBinding(контрол, свойство, BindingMode.TwoWay);
    }
    private void Привязать_настройки_слайдера(Класс_контрола control)
    {
        // Unlike the maximum/minimum binder, this one returns early on null before touching any
        // widget.
        if (control == null) return;
        if (Цена_деления != null) BindingOperations.SetBinding(Цена_деления, DoubleUpDown.ValueProperty, Простая_привязка_свойства_контрола(control, nameof(control.Цена_деления)));
        if (Шаг_кнопок != null) BindingOperations.SetBinding(Шаг_кнопок, DoubleUpDown.ValueProperty, Простая_привязка_свойства_контрола(control, nameof(control.Шаг_кнопок)));
        if (Вертикальный != null) BindingOperations.SetBinding(Вертикальный, ToggleButton.IsCheckedProperty, Простая_привязка_свойства_контрола(control, nameof(control.Вертикальный)));
        // Количество знаков после запятой формата слайдера берется из параметра пульта
        int знаков = 0;
        // The first parameter's Коэффициент is truncated to an int to give a digit count; for
        // example, 2.7 gives 2.
        if (control.Параметры_контрола.Count > 0) знаков = (int)control.Параметры_контрола.First().Параметр_устройства.Коэффициент;
        // The count is only raised, never lowered: if the control already uses 3 places and the
        // coefficient gives 2, it stays at 3.
        if (знаков > control.Количество_знаков_после_запятой) control.Количество_знаков_после_запятой = (ushort)знаков;
        // The step editors use the same "F" format as the minimum/maximum editors.
        Цена_деления.FormatString = $"F{control.Количество_знаков_после_запятой}";
        Шаг_кнопок.FormatString = $"F{control.Количество_знаков_после_запятой}";
        // Runs after the digit count is settled, so the minimum and maximum get the same format as
        // the step editors.
        Привязать_максимум_минимум(control);
    }
    private void Привязать_настройки_графика(Класс_контрола контрол)
    {
        if (контрол == null) return;
        if (Чек_отображать_сетку_графика != null) BindingOperations.SetBinding(Чек_отображать_сетку_графика, ToggleButton.IsCheckedProperty, Простая_привязка_свойства_контрола(контрол, nameof(контрол.Отображать_сетку)));
        if (Цвет_сетки_графика != null) BindingOperations.SetBinding(Цвет_сетки_графика, ColorPicker.SelectedColorProperty, Простая_привязка_свойства_контрола(контрол, nameof(контрол.Цвет_сетки)));
        // Binds the chart's time window through TimeSpanUpDown.
        if (Отрезок_времени != null) BindingOperations.SetBinding(Отрезок_времени, TimeSpanUpDown.ValueProperty, Простая_привязка_свойства_контрола(контрол, nameof(контрол.Ограничение_времени_графика)));
        ObservableCollection<Класс_параметра_пульта> параметры = контрол.Параметры_контрола;
        // A chart with no lines keeps the grid and time bindings and skips the per-line binding.
        if (параметры is null || параметры.Count <= 0) return;
        foreach (Класс_параметра_пульта линия in параметры)
            Привязать_настройки_линий_графика(линия);
    }
    /// <summary>
    ///     Привязка редакторов контрола пульта к выбранному контролу пульта
    /// </summary>
    private void Привязать_индивидуальные_настройки_контролов(Класс_контрола контрол)
    {
        if (контрол == null) return;
        // Types without a case here get no type-specific bindings, only the parameter-list
        // bindings made by the caller.
        switch (контрол.Тип)
        {
            // Number, dial and ruler controls need only the minimum and maximum.
            case Тип_контрола.Число:
            case Тип_контрола.Стрелочный:
            case Тип_контрола.Линейка:
                Привязать_максимум_минимум(контрол);
                break;
            case Тип_контрола.Прогрессбар:
                Привязать_настройки_прогрессбара(контрол);
                break;
            case Тип_контрола.Слайдер:
                Привязать_настройки_слайдера(контрол);
                break;
            case Тип_контрола.Фазовый_портрет:
                // The phase portrait and animation editors bind to the control's nested data
                // objects, not to the control itself.
                Привязать_настройки_фазового_портрета(контрол.Данные_фазового_портрета);
                break;
            case Тип_контрола.График:
                Привязать_настройки_графика(контрол);
                break;
            case Тип_контрола.Анимация:
                Привязать_настройки_анимации(контрол.Данные_анимированного_изображения);
                break;
        }
    }
    #endregion

    #region --ПРИВЯЗКА РЕДАКТОРОВ КОНТРОЛОВ ПУЛЬТА--

    /// <summary>
    ///     Привязка редакторов контрола пульта
    /// </summary>
    private void Привязать_настройки_контрола(Класс_контрола контрол)
    {
        // With no controls on the dashboard nothing is bound, even when a control is passed in.
        if (Приложение.Данные.Контролы_пульта == null || Приложение.Данные.Контролы_пульта.Count <= 0) return;
        // With no control given, the last control in the list is used.
        контрол ??= Приложение.Данные.Контролы_пульта.Last();
        if (контрол == null) return;
        Logger.Debug($"Привязать настройки контрола пульта \"{контрол.Наименование}\", тип {контрол.Кнопка}");
        // The parameter list is bound before the type-specific editors.
        Привязать_название_параметра_и_его_индекс(контрол.Параметры_контрола);
        Привязать_индивидуальные_настройки_контролов(контрол);
    }
    /// <summary>
    ///     Заполнение полей свойств пульта после выделения контрола
    /// </summary>
    private void Задать_свойства_текущего_контрола()
    {
        // Nothing happens until a current control has been chosen.
        if (Приложение.Данные.Текущий_контрол == null) return;
        // Список битовой группы получает элементы текущего контрола
        if (Контрол is ListBox редактор && Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Битовая_группа)
        {
            ObservableCollection<Элемент_битовой_группы> элементы = Приложение.Данные.Текущий_контрол.Элементы_битовой_группы;
            // A null element list leaves the list box showing the previous items.
            if (элементы is not null) редактор.ItemsSource = элементы;
        }
        // Проверка - контрол уже размещен на пульте? У нового контрола это может быть не так
        if (Приложение.Данные.Контролы_пульта != null && Приложение.Данные.Контролы_пульта.Count > 0 && Приложение.Данные.Контролы_пульта.Contains(Приложение.Данные.Текущий_контрол))
        {
            // Binds the editors only for a control that is already in Контролы_пульта; a control
            // that is not yet placed skips this step.
            Привязать_настройки_контрола(Приложение.Данные.Текущий_контрол);
        }
        // These two steps run whether or not the control is placed.
        Привязка_свойств_текущего_контрола();
        Привязка_чтения_состояния_контрола(Приложение.Данные.Текущий_контрол);
    }
    #endregion
}
