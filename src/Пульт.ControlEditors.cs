/*
 * Part of the Пульт window that connects the property editors to the selected panel control, stops
 * device parameter reading when a control no longer needs it, and deletes controls.
 * Привязка_свойств_текущего_контрола binds the shared editors first, then binds the type-specific
 * radio buttons, then prepares the parameter list. Stopping a control's reading goes through
 * Прекратить_чтение_параметра for each device parameter. A parameter is only dropped from polling
 * when no other control still reads it. Deletion stops reading first, then resets the editors,
 * then removes the control from Контролы_пульта and its element from Область_пульта.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using MViewer.Классы.Приложение;

namespace MViewer
{
    public partial class Пульт : Window
    {
        #region Привязка свойств контрола

        /// <summary>
        /// Returns null when there is no current control or it has no animation data.
        /// Привязка_радио_кнопок then leaves the animation buttons unbound.
        /// </summary>
        private static Binding Привязка_режима_анимации()
        {
            var данные_анимации = Классы.Приложение.Данные.Текущий_контрол?.Данные_анимированного_изображения;
            if (данные_анимации == null)
                return null;
            return new Binding
            {
                Source = данные_анимации,
                Path = new PropertyPath("Режим_анимации"),
                Mode = BindingMode.TwoWay,
                Converter = new Режим_анимации_Converter(),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Binds one group of radio buttons to a single source value. Each button gets its own copy
        /// of the binding, with the button's position as the converter parameter.
        /// </summary>
        private static void Привязка_радио_кнопок(
            DependencyObject[] радио_кнопки,
            Binding привязка)
        {
            if (радио_кнопки == null)
                return;

            // Every button is passed to Удалить_привязку_контрола first, including when привязка
            // is null. Switching controls therefore removes the previous control's bindings even
            // when nothing new is bound.
            foreach (var кнопка in радио_кнопки)
            {
                Удалить_привязку_контрола(кнопка, ToggleButton.IsCheckedProperty);
            }

            for (int i = 0; i < радио_кнопки.Length; i++)
            {
                if (радио_кнопки[i] == null)
                    continue;

                // A separate Clone per button is needed because each button needs a different
                // ConverterParameter. With a null привязка no button is bound.
                var clone = привязка?.Clone();
                if (clone == null)
                    continue;

                // The converter receives the button's index in the array. For example, the third
                // button gets 2, so it can be checked only for the value the converter matches to
                // 2.
                clone.ConverterParameter = i;

                BindingOperations.SetBinding(
                    радио_кнопки[i],
                    ToggleButton.IsCheckedProperty,
                    clone);
            }
        }

        private void Привязка_свойств_текстового_индикатора()
        {
            // Текстовый_индикатор is bound TwoWay, so clicking a button writes the converted index
            // back to the current control.
            var привязка = Биндинг_текущего_контрола(
                "Текстовый_индикатор",
                BindingMode.TwoWay,
                new Текстовый_индикатор_Converter());

            Привязка_радио_кнопок(
                Радио_кнопки_текстового_индикатора(), привязка);
        }

        private void Привязка_свойств_прогрессбара()
        {
            var привязка = Биндинг_текущего_контрола(
                "Текст_прогресса",
                BindingMode.TwoWay,
                new Прогрессбар_Converter());

            Привязка_радио_кнопок(
                Радио_кнопки_прогрессбара(), привязка);
        }

        private void Привязка_свойств_анимации()
        {
            // Unlike the other two types, the source here is the animation data object, not the
            // current control itself.
            Привязка_радио_кнопок(
                Радио_кнопки_анимации(), Привязка_режима_анимации());
        }

        /// <summary>
        /// Binds each editor that exists to the matching property of the current control. Editors
        /// that are null are skipped one by one, so one missing element does not block the rest.
        /// </summary>
        private void Общие_привязки_свойств_текущего_контрола()
        {
            if (Классы.Приложение.Данные.Текущий_контрол == null)
                return;

            if (Ширина_контрола != null)
            {
                BindingOperations.SetBinding(
                    Ширина_контрола,
                    Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty,
                    Биндинг_текущего_контрола("Ширина", BindingMode.TwoWay));
                // IsEnabled is assigned once from IsResizing and is not bound. A later change to
                // IsResizing does not update the width and height editors until the bindings are
                // made again.
                Ширина_контрола.IsEnabled
                    = Классы.Приложение.Данные.Текущий_контрол.IsResizing;
            }

            if (Высота_контрола != null)
            {
                BindingOperations.SetBinding(
                    Высота_контрола,
                    Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty,
                    Биндинг_текущего_контрола("Высота", BindingMode.TwoWay));
                Высота_контрола.IsEnabled
                    = Классы.Приложение.Данные.Текущий_контрол.IsResizing;
            }

            if (Позиция_x_контрола != null)
                BindingOperations.SetBinding(
                    Позиция_x_контрола,
                    Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty,
                    Биндинг_текущего_контрола("Позиция_x", BindingMode.TwoWay));

            if (Позиция_y_контрола != null)
                BindingOperations.SetBinding(
                    Позиция_y_контрола,
                    Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty,
                    Биндинг_текущего_контрола("Позиция_y", BindingMode.TwoWay));

            if (Угол_поворота_контрола != null)
                BindingOperations.SetBinding(
                    Угол_поворота_контрола,
                    Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty,
                    Биндинг_текущего_контрола("Угол_поворота", BindingMode.TwoWay));

            // The font group is enabled OneWay from the control's Тип through
            // Группа_шрифта_Converter. The user cannot change it from here.
            if (Группа_шрифт != null)
                BindingOperations.SetBinding(
                    Группа_шрифт,
                    IsEnabledProperty,
                    Биндинг_текущего_контрола(
                        "Тип",
                        BindingMode.OneWay,
                        new Группа_шрифта_Converter()));

            if (Размер_шрифта != null)
                BindingOperations.SetBinding(
                    Размер_шрифта,
                    Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty,
                    Биндинг_текущего_контрола("Размер_шрифта", BindingMode.TwoWay));

            if (Тип_шрифта != null)
                BindingOperations.SetBinding(
                    Тип_шрифта,
                    Selector.SelectedItemProperty,
                    Биндинг_текущего_контрола("Тип_шрифта", BindingMode.TwoWay));

            if (Список_параметров != null)
                BindingOperations.SetBinding(
                    Список_параметров,
                    ItemsControl.ItemsSourceProperty,
                    Биндинг_текущего_контрола(
                        "Параметры_контрола",
                        BindingMode.OneWay));

            if (Выбранный_цвет != null)
                BindingOperations.SetBinding(
                    Выбранный_цвет,
                    Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty,
                    Биндинг_текущего_контрола(
                        "Цвет",
                        BindingMode.TwoWay,
                        new Выбор_цвета_Converter()));

            if (Выбранный_цвет_тумблера != null)
                BindingOperations.SetBinding(
                    Выбранный_цвет_тумблера,
                    Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty,
                    Биндинг_текущего_контрола(
                        "Цвет_2",
                        BindingMode.TwoWay,
                        new Выбор_цвета_Converter()));

            // The first tumbler caption box is bound to Подпись_2 and the second to Подпись.
            if (Подпись_тумблера_1 != null)
                BindingOperations.SetBinding(
                    Подпись_тумблера_1,
                    TextBox.TextProperty,
                    Биндинг_текущего_контрола("Подпись_2", BindingMode.TwoWay));

            if (Подпись_тумблера_2 != null)
                BindingOperations.SetBinding(
                    Подпись_тумблера_2,
                    TextBox.TextProperty,
                    Биндинг_текущего_контрола("Подпись", BindingMode.TwoWay));

            if (Чек_вкладка != null)
                BindingOperations.SetBinding(
                    Чек_вкладка,
                    ToggleButton.IsCheckedProperty,
                    Биндинг_текущего_контрола(
                        "TabGuid",
                        BindingMode.TwoWay,
                        new BindingATabConverter()));

            if (Чек_привязка_к_сетке != null)
                BindingOperations.SetBinding(
                    Чек_привязка_к_сетке,
                    ToggleButton.IsCheckedProperty,
                    Биндинг_текущего_контрола(
                        "Привязка_к_сетке",
                        BindingMode.TwoWay,
                        new Привязка_контрола_к_сетке_Converter()));

            // Both tumbler caption boxes share one ControlTextAlignment value, so changing the
            // alignment in one box also changes it in the other.
            if (Подпись_тумблера_1 != null)
                BindingOperations.SetBinding(
                    Подпись_тумблера_1,
                    TextBox.TextAlignmentProperty,
                    Биндинг_текущего_контрола(
                        "ControlTextAlignment", BindingMode.TwoWay));

            if (Подпись_тумблера_2 != null)
                BindingOperations.SetBinding(
                    Подпись_тумблера_2,
                    TextBox.TextAlignmentProperty,
                    Биндинг_текущего_контрола(
                        "ControlTextAlignment", BindingMode.TwoWay));

            if (Поле_количество_знаков_после_запятой != null)
                BindingOperations.SetBinding(
                    Поле_количество_знаков_после_запятой,
                    Xceed.Wpf.Toolkit.Primitives.UpDownBase<ushort?>.ValueProperty,
                    Биндинг_текущего_контрола(
                        "Количество_знаков_после_запятой",
                        BindingMode.TwoWay));

            if (Keypicker_ItemSource != null)
                BindingOperations.SetBinding(
                    Keypicker_ItemSource,
                    Selector.SelectedItemProperty,
                    Биндинг_текущего_контрола(
                        "KeyShortcut", BindingMode.TwoWay));

            if (Использовать_сочетание_клавиш != null)
                BindingOperations.SetBinding(
                    Использовать_сочетание_клавиш,
                    ToggleButton.IsCheckedProperty,
                    Биндинг_текущего_контрола(
                        "IsUseKeyShortCut", BindingMode.TwoWay));
        }

        private void Индивидуальные_привязки_текущего_контрола()
        {
            if (Классы.Приложение.Данные.Текущий_контрол == null)
                return;

            // Only these three types have radio-button groups. For any other type this method
            // binds nothing extra.
            switch (Классы.Приложение.Данные.Текущий_контрол.Тип)
            {
                case Тип_контрола.Текстовый_индикатор:
                    Привязка_свойств_текстового_индикатора();
                    break;

                case Тип_контрола.Прогрессбар:
                    Привязка_свойств_прогрессбара();
                    break;

                case Тип_контрола.Анимация:
                    Привязка_свойств_анимации();
                    break;
            }
        }

        /// <summary>
        /// Runs even when there is no current control. A null control makes параметры null, so the
        /// else branch runs.
        /// </summary>
        private void Настроить_список_параметров_текущего_контрола()
        {
            var параметры
                = Классы.Приложение.Данные.Текущий_контрол?.Параметры_контрола;

            if (параметры != null && параметры.Count > 0)
            {
                // Selecting the first parameter makes the parameter editors show it.
                if (Список_параметров != null)
                    Список_параметров.SelectedIndex = 0;

                if (Классы.Приложение.Данные.Текущий_контрол.Тип
                    == Тип_контрола.Битовая_группа)
                {
                    // Bit groups also need their bits bound to the list that now has a selection.
                    Привязка_битов_битовой_группы();
                }
            }
            else
            {
                // With no parameters there is nothing to show, so the parameter name is cleared
                // and Добавить_настройки_параметров is called instead.
                if (Название_параметра != null)
                    Название_параметра.Text = "";

                Добавить_настройки_параметров();
            }
        }

        /// <summary>
        /// Entry point that rebinds all editors after the current control changes.
        /// </summary>
        private void Привязка_свойств_текущего_контрола()
        {
            if (Классы.Приложение.Данные.Текущий_контрол != null)
            {
                Общие_привязки_свойств_текущего_контрола();

                // Clearing the selection to -1 first means the later SelectedIndex = 0 in
                // Настроить_список_параметров_текущего_контрола is always a real change, even if
                // index 0 was selected before.
                if (Список_параметров != null)
                    Список_параметров.SelectedIndex = -1;

                Индивидуальные_привязки_текущего_контрола();
            }

            Настроить_список_параметров_текущего_контрола();
        }

        #endregion

        #region Остановка обновления параметров контрола

        /// <summary>
        /// Returns true if any entry in параметры refers to параметр_устройства (compared with ==)
        /// and has Разрешено_чтение. An entry that refers to the parameter but may not read it does
        /// not count. A null or empty list gives false.
        /// </summary>
        private bool Среди_параметров_контрола_обнаружено_применение_чтения_параметра(
            IList<Классы.Пульт.Класс_параметра_пульта> параметры,
            Классы.Устройство.Параметр.Parameter параметр_устройства)
        {
            if (параметры == null || параметры.Count == 0 || параметр_устройства == null)
                return false;

            return параметры.Any(параметр =>
            {
                var найденный_параметр_устройства = параметр?.Параметр_устройства;
                return найденный_параметр_устройства != null
                    && найденный_параметр_устройства == параметр_устройства
                    && параметр.Разрешено_чтение;
            });
        }

        /// <summary>
        /// Set only while Остановить_обновление_параметров_контрола runs. It tells
        /// Применено_чтение_параметра which control to leave out, instead of Текущий_контрол.
        /// </summary>
        private Классы.Пульт.Класс_контрола _останавливаемый_контрол;

        /// <summary>
        /// Reports whether any other control still reads this parameter. The control whose reading
        /// is being stopped, or else the current control, is excluded by its tag, and so are
        /// controls with a blank tag.
        /// </summary>
        private bool Применено_чтение_параметра(
            Классы.Устройство.Параметр.Parameter параметр)
        {
            var контролы = Классы.Приложение.Данные.Контролы_пульта;
            // The excluded control is matched both by reference and by tag. If its tag is null,
            // only the reference check applies.
            var исключаемый = _останавливаемый_контрол ?? Классы.Приложение.Данные.Текущий_контрол;
            var тэг = исключаемый?.Тэг;

            // With no control list, this reports "not used". The caller then stops reading the
            // parameter.
            if (контролы == null)
                return false;

            // Example: controls with tags "1" and "2" both read parameter P. Stopping control "1"
            // finds control "2", so this returns true and P keeps being read.
            return контролы.Any(контрол =>
            {
                var параметры = контрол?.Параметры_контрола;
                return параметры != null
                    && !string.IsNullOrWhiteSpace(контрол.Тэг)
                    && контрол != исключаемый
                    && (тэг == null || контрол.Тэг != тэг)
                    && Среди_параметров_контрола_обнаружено_применение_чтения_параметра(
                        параметры, параметр);
            });
        }

        /// <summary>
        /// Clears Непрерывно on the first reading entry for параметр. This only happens when the
        /// device index is in range, the device has no continuous update, the parameter is not on a
        /// chart, and the reading list is not empty.
        /// </summary>
        private void Убрать_у_параметра_свойство_непрерывно(
            Классы.Устройство.Параметр.Parameter параметр)
        {
            if (параметр != null && Классы.Приложение.Данные.Устройства != null
                && параметр.Номер_устройства >= 0
                && Классы.Приложение.Данные.Устройства.Count
                > параметр.Номер_устройства)
            {
                var устройство
                    = Классы.Приложение.Данные.Устройства[параметр.Номер_устройства];

                if (устройство != null && !устройство.Непрерывное_обновление
                    && !параметр.На_графике
                    && Классы.Приложение.Данные.Считываемые_параметры != null
                    && Классы.Приложение.Данные.Считываемые_параметры.Count > 0)
                {
                    var найденный_считываемый_параметр
                        = Классы.Приложение.Данные.Считываемые_параметры.FirstOrDefault(
                            считываемый => считываемый != null && считываемый.Параметр == параметр);

                    if (найденный_считываемый_параметр != null)
                    {
                        LogService.Logger.Debug(
                            $"У параметра пульта \"{параметр.Название}\" снято непрерывное обновление");
                        найденный_считываемый_параметр.Непрерывно = false;
                        // The return skips the warning below. The warning is logged in every other
                        // case, including when the device updates continuously or the parameter is
                        // on a chart.
                        return;
                    }
                }
            }

            LogService.Logger.Warn(
                "Не удалось убрать свойство Непрерывно у параметра"
                + $" пульта (номер устройства = {параметр?.Номер_устройства}"
                + $", название = {параметр?.Название})");
        }

        /// <summary>
        /// Continuous update for the whole device is switched off only once the reading list is
        /// null or empty. While any entry remains, nothing is changed.
        /// </summary>
        private void Отключить_непрерывное_обновление_при_необходимости(
            int Номер_устройства)
        {
            if (Классы.Приложение.Данные.Считываемые_параметры == null
                || Классы.Приложение.Данные.Считываемые_параметры.Count == 0)
            {
                if (Классы.Приложение.Данные.Главное_окно != null
                    && Классы.Приложение.Данные.Устройства != null
                    && Классы.Приложение.Данные.Устройства.Count > Номер_устройства)
                {
                    Классы.Приложение.Данные.Главное_окно
                        .Отключить_непрерывное_обновление(
                        Классы.Приложение.Данные.Устройства[Номер_устройства]);
                }
            }
        }

        /// <summary>
        /// Removes this parameter's reading entries and then checks whether the device can stop
        /// continuous update.
        /// </summary>
        private void Убрать_параметр_из_списка_считываемых(
            Классы.Устройство.Параметр.Parameter параметр)
        {
            if (Классы.Приложение.Данные.Считываемые_параметры == null)
                return;

            if (Классы.Приложение.Данные.Считываемые_параметры.Count > 0
                && параметр != null && !параметр.На_графике)
            {
                LogService.Logger.Debug(
                    $"Параметр пульта \"{параметр.Название}\" удалён из считываемых");
                // && binds tighter than ||. So this removes every null entry, plus entries for
                // параметр whose Индекс_в_таблице is -1. Entries for параметр with a table index
                // stay in the list.
                Классы.Приложение.Данные.Считываемые_параметры.RemoveAll(считываемый
                    => считываемый == null
                    || считываемый.Параметр == параметр
                    && считываемый.Индекс_в_таблице == -1);
            }
            else
            {
                LogService.Logger.Warn(
                    "Не удалось удалить параметр из считываемых (номер устройства"
                    + $" = {параметр?.Номер_устройства}, название = {параметр?.Название})");
            }

            // This runs after a removal and also after the warning branch. Example: if P's entry
            // with index -1 was the only one, the list becomes empty and continuous update is
            // switched off for P's device.
            if (параметр != null)
                Отключить_непрерывное_обновление_при_необходимости(
                    параметр.Номер_устройства);
        }

        /// <summary>
        /// Метод убирает опрос выбранного параметра, если он не применяется в других контролах
        /// и не применен на графике.
        /// </summary>
        /// <param name="параметр">Выбранный параметр на пульте.</param>
        public void Прекратить_чтение_параметра(
            Классы.Устройство.Параметр.Parameter параметр)
        {
            if (параметр == null)
                return;

            // The parameter is taken off the panel before the check for other users.
            параметр.Удалить_с_пульта();
            if (!Применено_чтение_параметра(параметр))
            {
                // This must come before the removal on the next line.
                // Убрать_у_параметра_свойство_непрерывно looks the entry up in
                // Считываемые_параметры, and after the removal it would find nothing.
                Убрать_у_параметра_свойство_непрерывно(параметр);
                Убрать_параметр_из_списка_считываемых(параметр);
                LogService.Logger.Info(
                    $"Чтение параметра \"{параметр.Название}\" контрола прекращено");
            }
        }

        /// <summary>
        /// Stops and disposes only when the phase-portrait parameter has a device point. A
        /// parameter without one is left as it is.
        /// </summary>
        private void Прекратить_чтение_параметра_фазового_портрета(
            Классы.Пульт.Контролы.Фазовый_портрет.Параметр_фазового_портрета параметр)
        {
            var параметр_устройства = параметр?.Параметр_точки;
            if (параметр_устройства != null)
            {
                Прекратить_чтение_параметра(параметр_устройства);
                параметр.Dispose();
            }
        }

        private void Остановить_чтение_фазового_портрета(
            Классы.Пульт.Класс_контрола кнопка)
        {
            var лист_параметров = кнопка?.Данные_фазового_портрета?.Лист_параметров;
            if (лист_параметров == null || лист_параметров.Count <= 0)
                return;

            // Each list item's X and Y parameters are stopped before the item itself is disposed.
            foreach (var параметр in лист_параметров)
            {
                Прекратить_чтение_параметра_фазового_портрета(параметр?.Параметр_x);
                Прекратить_чтение_параметра_фазового_портрета(параметр?.Параметр_y);
                параметр?.Dispose();
            }
        }

        private void Остановить_чтение_параметров_контрола(
            Классы.Пульт.Класс_контрола кнопка)
        {
            if (кнопка?.Параметры_контрола == null)
                return;

            // Every entry is disposed, including entries with no device parameter. Reading is
            // stopped only for entries that have one.
            for (int i = 0; i < кнопка.Параметры_контрола.Count; i++)
            {
                var параметр_устройства
                    = кнопка.Параметры_контрола[i]?.Параметр_устройства;
                if (параметр_устройства != null)
                    Прекратить_чтение_параметра(параметр_устройства);
                кнопка.Параметры_контрола[i]?.Dispose();
            }
        }

        /// <summary>
        /// Метод останавливает обновление (чтение) всех параметров контрола на пульте.
        /// </summary>
        /// <param name="кнопка">Контрол пульта</param>
        public void Остановить_обновление_параметров_контрола(
            Классы.Пульт.Класс_контрола кнопка)
        {
            if (кнопка != null)
            {
                LogService.Logger.Debug(
                    $"Попытка остановить обновление параметров контрола пульта \"{кнопка.Наименование}\"");

                // The previous value is saved and restored in finally, so a nested call or an
                // exception still leaves the field as it was.
                var прежний_контрол = _останавливаемый_контрол;
                _останавливаемый_контрол = кнопка;
                try
                {
                    Остановить_чтение_параметров_контрола(кнопка);
                    Остановить_чтение_фазового_портрета(кнопка);
                }
                finally
                {
                    _останавливаемый_контрол = прежний_контрол;
                }
            }
            else
                LogService.Logger.Debug("Не удалось остановить обновление параметров контрола");
        }

        #endregion

        #region Удаление контрола

        /// <summary>
        /// Removes the control's data from Контролы_пульта only when it is present. A null control,
        /// an empty list or an unknown control does nothing.
        /// </summary>
        private void Удалить_контрол_пульта(
            Классы.Пульт.Класс_контрола контрол_пульта)
        {
            if (Классы.Приложение.Данные.Контролы_пульта == null
                || Классы.Приложение.Данные.Контролы_пульта.Count <= 0
                || контрол_пульта == null
                || !Классы.Приложение.Данные.Контролы_пульта.Contains(
                    контрол_пульта))
                return;

            LogService.Logger.Info(
                $"Контрол пульта {контрол_пульта.Тип} удалён");

            Классы.Приложение.Данные.Контролы_пульта.Remove(
                контрол_пульта);
        }

        private void Удалить_компонент_с_области_пульта(
            FrameworkElement компонент)
        {
            if (компонент == null)
                return;

            // Tag is read before ClearAllBindings. Clearing bindings drops bound values, so the
            // tag would be lost if Tag were bound.
            string тэг = компонент.Tag?.ToString();

            BindingOperations.ClearAllBindings(компонент);

            if (Область_пульта?.Children != null
                && Область_пульта.Children.Contains(компонент))
            {
                Область_пульта.Children.Remove(компонент);
            }

            // The selection frame is removed by tag even when the element was not a child of the
            // area. The tag may be null.
            Удалить_рамку_выделения(тэг);
        }

        /// <summary>
        /// Unsubscribes and unbinds the editors, then deselects and forgets the current control,
        /// and finally disables the property panel.
        /// </summary>
        private void Сбросить_настройки_текущего_контрола()
        {
            Подписать_на_изменения_текущего_контрола(null);

            // Название is cleared on the control object itself while it is still the current
            // control, before Текущий_контрол is set to null.
            if (Классы.Приложение.Данные.Текущий_контрол != null)
                Классы.Приложение.Данные.Текущий_контрол.Название = "";

            Отвязать_настройки_контролов(true);

            if (Классы.Приложение.Данные.Текущий_контрол != null)
                Классы.Приложение.Данные.Текущий_контрол.Выделенный = false;

            Классы.Приложение.Данные.Текущий_контрол = null;

            Название_текущего_контрола = "";

            Сброс_высоты_строк();
            Обновить_режим_панели_свойств(false);

            if (Поле_свойств_пульта != null)
                Поле_свойств_пульта.IsEnabled = false;
        }

        private void Удаление_контрола(
            Классы.Пульт.Класс_контрола контрол_пульта)
        {
            if (контрол_пульта == null
                || Область_пульта?.Children == null)
            {
                return;
            }

            // This runs before the reset below. The check for other users excludes the control
            // being stopped by its tag, so parameters that other controls share keep being read.
            Остановить_обновление_параметров_контрола(контрол_пульта);

            Сбросить_настройки_текущего_контрола();

            // The visual element is looked up by tag before the control's data is removed from
            // Контролы_пульта.
            var компонент
                = Найденный_контрол_по_тэгу(контрол_пульта.Тэг);

            Удалить_контрол_пульта(контрол_пульта);

            Удалить_компонент_с_области_пульта(компонент);

            Сброс_высоты_строк();

            // Detaches the parameter list so it no longer shows the deleted control's parameters.
            if (Список_параметров != null)
                Список_параметров.ItemsSource = null;
        }

        /// <summary>
        /// Entry used by undo/redo. It deletes without asking for confirmation and does not
        /// register a new undo step.
        /// </summary>
        public void Удаление_контрола_UndoRedo(Классы.Пульт.Класс_контрола control)
        {
            Удаление_контрола(control);
        }

        private void Удалить_контрол(FrameworkElement sender)
        {
            LogService.Logger.Info("Нажата кнопка удаления контрола");

            var контролы = Классы.Приложение.Данные.Контролы_пульта;
            var тэг = sender?.Tag;

            // The confirmation box is shown only when the sender has a tag and controls exist. Any
            // answer other than Yes cancels the deletion.
            if (тэг == null || контролы == null
                || контролы.Count <= 0 || MessageBox.Show(this,
                "Удалить контрол?", "Пульт",
                MessageBoxButton.YesNo, MessageBoxImage.Question)
                != MessageBoxResult.Yes)
            {
                return;
            }

            // Looks up the control by comparing its Тэг with the element's Tag as a string.
            var контрол_пульта = контролы.FirstOrDefault(
                контрол => контрол != null && контрол.Тэг == тэг.ToString());
            // The deletion is registered before it runs, while the control is still in
            // Контролы_пульта and on the panel area.
            _undoRedoService.RegisterDeleteControl(контрол_пульта);
            Удаление_контрола(контрол_пульта);
        }

        private void Кнопка_пульта_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes a control only in panel editing mode. If sender is not a
            // FrameworkElement, the cast gives null and Удалить_контрол returns without asking.
            if (Классы.Приложение.Данные.Состояние_приложения != null
                && Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта
                && sender != null && e != null && e.Key == Key.Delete)
            {
                Удалить_контрол(sender as FrameworkElement);
            }
        }

        #endregion

        #region Привязка состояний активных бит битовой группы

        /// <summary>
        /// Builds a new array of the nine check, text and color editors for states 3 to 5 on every
        /// call.
        /// </summary>
        private System.Windows.FrameworkElement[] Контролы_состояний_бит() =>
            new System.Windows.FrameworkElement[]
            {
                Состояние_3_чек, Состояние_4_чек, Состояние_5_чек,
                Состояние_3_текст, Состояние_4_текст,
                Состояние_5_текст, Состояние_3_цвет, Состояние_4_цвет,
                Состояние_5_цвет
            };

        /// <summary>
        /// Enables the state 3–5 editors from the selected parameter's Бит, through
        /// InversConverter.
        /// </summary>
        private void Привязка_бит(
            Классы.Пульт.Класс_параметра_пульта Выбранный_параметр_пульта)
        {
            var binding = Привязка_параметра_пульта_с_конвертером(
                            "Бит",
                            new InversConverter(),
                            Выбранный_параметр_пульта);

            if (binding == null)
                return;

            // One Binding object is shared by all nine elements. Контролы_состояний_бит is called
            // again for the length and for each element, building a new array each time.
            for (int i = 0; i < Контролы_состояний_бит().Length; i++)
            {
                var element = Контролы_состояний_бит()[i];
                if (element != null)
                {
                    BindingOperations.SetBinding(
                        element,
                        UIElement.IsEnabledProperty,
                        binding);
                }
            }
        }

        #endregion
    }
}
