/*
 * Adds parameters from the parameter tree or the device table to the control currently selected on
 * the control panel, and also saves, clears and restores the panel's state. A double click, the
 * tree's context menu or the table's context menu all go through one eligibility check and then
 * through Присвоение_копируемого_параметра_текущему_контролу. That method sends phase-portrait
 * controls down a separate X/Y path and all other controls down a path that appends a panel
 * parameter, sets bounds and indicator states, and starts reading. All of these methods share the
 * static Данные object, above all Данные.Текущий_контрол, and most of them do nothing when it or
 * Окно_пульта is null. Other helpers build unique control names, copy a device tree into the
 * panel's left panel, and reset the panel to its first tab.
 */
using MViewer.LogService;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Устройство.Параметр;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Перепривязываем источник дерева параметров:
        /// если есть окно с редактором кода, то берем оттуда
        /// </summary>
        private void Привязка_дерева_параметров_редактора()
        {
            // The editor window may be absent, so the null-conditional chain yields null and the
            // method leaves the current tree source unchanged.
            var source = Данные.Окно_редактор_кода?.Панель_дерево_редактора;
            if (source == null) return;
            Назначить_источником_дерево_пульта(source);
        }

        #region Обработка дерева параметров
        /// <summary>
        /// Параметр годен для добавления на пульт, если он полный,
        /// ещё не добавлен в текущий контрол (или контрол - фазовый портрет)
        /// и тип контрола допускает добавление
        /// </summary>
        /// <param name="параметр"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        private static bool Параметр_подходит_для_добавления_на_пульт(Parameter параметр, object sender)
        {
            // A duplicate parameter is rejected unless the control is a phase portrait, which may
            // take the same parameter again. An empty list or a list without this parameter
            // passes, and a null entry in the list rejects every addition.
            if (параметр != null && параметр.Полный_параметр == Visibility.Visible &&
                Данные.Текущий_контрол?.Параметры_контрола is { } параметры &&
                (параметры.Count == 0 || параметры.All(элемент => элемент is not null && элемент.Параметр_устройства != параметр) ||
                 Данные.Текущий_контрол.Тип == Тип_контрола.Фазовый_портрет))
                return На_пульт_активна_от_типа_контрола(sender);
            // A parameter that is not full, a missing current control or a missing parameter list
            // all end here.
            return false;
        }

        /// <summary>
        /// Switches the panel window to its control-properties tab so the user sees the settings of
        /// the control that just received a parameter.
        /// </summary>
        private void Активировать_свойства_контрола()
        {
            var tabItem = Окно_пульта?.Свойства_контрола;
            if (tabItem != null)
                tabItem.IsSelected = true;
        }

        private void Панель_дерево_параметров_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a selected tree Node that carries a non-null Параметр continues; folder nodes
            // and empty selections end the handler here.
            if ((sender as TreeView)?.SelectedItem is not Классы.Дерево.Node { Параметр: {} параметр }) return;

            Logger.Debug($"Двойной клик на дереве параметров пульта. Выбран параметр \"{параметр.Название}\"");

            // The tree itself is the sender, so the DataGrid selection test in
            // На_пульт_активна_от_типа_контрола sees a null count and does not block the addition.
            if (!Параметр_подходит_для_добавления_на_пульт(параметр, sender)) return;
            Присвоение_копируемого_параметра_текущему_контролу(параметр);
        }

        /// <summary>
        /// Событие при открытии контекстного меню на дереве параметров
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Пульт_OnTreeViewContextMenuOpening(object sender, RoutedEventArgs e)
        {
            // The menu's item states are stored on the device that owns the selected node. This
            // handler refreshes them each time the menu opens.
            if (sender is not TreeView source) return;
            if (source.SelectedItem is Классы.Дерево.Node и_element)
            {
                // A node counts as a valid parameter only when its parameter exists and is full.
                // The null-conditional comparison turns a missing parameter into false.
                bool isValid = и_element.Параметр?.Полный_параметр == Visibility.Visible;
                // Устройство_по_номеру resolves the node's device number; a null result leaves the
                // menu flags untouched.
                На_график_на_пульт_добавить_вставить_активны(sender, isValid, Устройство_по_номеру(и_element.Номер));
                return;
            }
            // With no node selected the first context-menu entry is disabled.
            Сделать_неактивным_первый_пункт_контекстного_меню(source);
        }

        /// <summary>
        /// "На Пульт" в контекстном меню на дереве параметров
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Контекст_кнопка_на_пульт_Click(object sender, RoutedEventArgs e) => Добавить_выделенный_параметр_на_пульт((Дерево_параметров_главного_окна?.SelectedItem as Классы.Дерево.Node)?.Параметр, sender);

        /// <summary>
        /// На пульте кнопка "На Пульт" активна или неактивна 
        /// в зависимости от типа контрола
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private static bool На_пульт_активна_от_типа_контрола(object sender)
        {
            // Without a selected control nothing can be added, so the "На пульт" entry stays
            // inactive.
            if (Данные.Текущий_контрол == null) return false;
            switch (Данные.Текущий_контрол.Тип)
            {
                // These types accept any number of parameters, so adding is allowed regardless of
                // how many they already hold.
                case Тип_контрола.Кнопка:
                case Тип_контрола.Число:
                case Тип_контрола.Тумблер:
                case Тип_контрола.Слайдер:
                case Тип_контрола.Фазовый_портрет:
                case Тип_контрола.График:
                case Тип_контрола.Таблица:
                case Тип_контрола.Ключи_Excel: // Для Excel контрола добавление всегда разрешено
                    return true;
                // These types hold a single parameter. They accept one only while their list is
                // empty and, when the request comes from a DataGrid, only when exactly one row is
                // selected.
                case Тип_контрола.Лампочка:
                case Тип_контрола.Лампочка_1:
                case Тип_контрола.Стрелочный:
                case Тип_контрола.Битовая_группа:
                case Тип_контрола.Выпадающий_список:
                case Тип_контрола.Список_UNION:
                case Тип_контрола.Прогрессбар:
                case Тип_контрола.Анимация:
                case Тип_контрола.Системная_команда:
                case Тип_контрола.Строка:
                    // For example, with three table rows selected the count is 3 and the result is
                    // false; from a tree the sender is not a DataGrid, the count is null and the
                    // test passes.
                    if (Данные.Текущий_контрол.Параметры_контрола is { Count: 0 } && (sender as DataGrid)?.SelectedItems.Count is null or 1) return true;
                    break;
                case Тип_контрола.Текстовый_индикатор:
                    // A text indicator takes a parameter only in its Параметр mode, under the same
                    // single-parameter rules as above.
                    if (Данные.Текущий_контрол.Текстовый_индикатор == Тип_текстового_индикатора.Параметр && Данные.Текущий_контрол.Параметры_контрола is { Count: 0 } && (sender as DataGrid)?.SelectedItems.Count is null or 1) return true;
                    break;
                // Types not listed above never enable the entry.
                default: return false;
            }
            return false;
        }

        /// <summary>
        /// Sets the flags that drive the device's own context-menu entries from one validity value.
        /// Graph, log and panel entries follow a valid parameter, while insert and add follow the
        /// opposite case.
        /// </summary>
        private static void На_график_на_пульт_добавить_вставить_активны(object sender, bool активна, Классы.Устройство.Устройство устройство)
        {
            if (устройство == null) return;
            // The per-device menu object is created on first use so the flags below always have a
            // target.
            устройство.ЛичноеМеню ??= new();
            устройство.ЛичноеМеню.На_график_активна = активна;
            // Insert and add are enabled only for the project-menu device and only when the
            // selection is not a full parameter, so they never appear together with "На график".
            устройство.ЛичноеМеню.Вставить_активна = !активна && устройство == Данные.Меню_проекта;
            устройство.ЛичноеМеню.Добавить_активна = !активна && устройство == Данные.Меню_проекта;
            // The log entry also needs the device to have an event journal that reports itself
            // present.
            устройство.ЛичноеМеню.В_журнал_активна = активна && устройство.ЖурналСобытий != null && устройство.ЖурналСобытий.Журнал_присутствует;
            // The panel entry combines parameter validity with the control-type rules, so a full
            // parameter still stays disabled for a single-parameter control that is already
            // filled.
            устройство.ЛичноеМеню.На_пульт_активна = активна && На_пульт_активна_от_типа_контрола(sender);
        }

        /// <summary>
        /// Создание нового параметра пульта на основании копируемого параметра
        /// </summary>
        /// <param name="Копируемый_параметр"></param>
        /// <returns></returns>
        private static Класс_параметра_пульта Новый_параметр_пульта(Parameter Копируемый_параметр)
        {
            // A null source gives null, which Добавить_свойства_текущему_контролу treats as
            // "nothing to add".
            if (Копируемый_параметр == null) return null;
            // The write value and the reset value both start at the parameter's minimum, and
            // writing follows the parameter's Запись flag. Reading starts off and is switched on
            // later by Разрешить_чтение_определённому_контролу. The indicator state list starts
            // empty with index -1, and the five states are added afterwards.
            return new Класс_параметра_пульта
            {
                Записываемое_значение = Копируемый_параметр.Мин,
                Осуществлять_сброс = false,
                Осуществлять_сброс_2 = false,
                Значение_сброса = Копируемый_параметр.Мин,
                Разрешена_запись = Копируемый_параметр.Запись,
                Инкремент = 1,
                Разрешено_чтение = false,
                Бит = false,
                Состояния_индикатора = [],
                Текущее_состояние_индикатора = -1,
                Параметр_устройства = Копируемый_параметр,
            };
        }

        /// <summary>
        /// Натсройка состояний индикатора: 5 штук со значением параметра и вклчючением контрола, далее их можно менять
        /// </summary>
        private static void Добавить_текущему_контролу_5_состояний_индикатора()
        {
            // Works on the last panel parameter of the current control, which is the one
            // Добавить_свойства_текущему_контролу has just appended.
            var parameters = Данные.Текущий_контрол?.Параметры_контрола;
            var states     = parameters is { Count: > 0 } ? parameters?.LastOrDefault()?.Состояния_индикатора : null;
            // No control, an empty parameter list or a missing state list adds nothing.
            if (states == null) return;
            for (int i = 0; i < 5; i++)
                states.Add(Новое_состояние_индикатора());
        }

        /// <summary>
        /// Добавление битов битовой группе на окне пульта
        /// </summary>
        /// <param name="Копируемый_параметр"></param>
        private static void Добавить_текущему_контролу_битовую_группу(Parameter Копируемый_параметр)
        {
            // The parameter's size must parse as a positive integer; otherwise the existing bits
            // are kept unchanged.
            if (Копируемый_параметр?.Размер == null ||
                string.IsNullOrWhiteSpace(Копируемый_параметр.Размер.Текущий_элемент) ||
                !int.TryParse(Копируемый_параметр.Размер.Текущий_элемент, out var count) ||
                count <= 0 ||
                Данные.Текущий_контрол?.Элементы_битовой_группы is not
                    { } bits)
                return;
            // Old bits are removed first, so repeated additions replace the group instead of
            // appending to it.
            ClearCollection(bits);
            // The size is read in bytes, giving eight bits per byte; a size of "2" produces 16
            // entries named "0 бит" to "15 бит" with indices 0 to 15.
            for (int i = 0; i < count * 8; i++)
                bits.Add(new Элемент_битовой_группы { В_группе = true, Имя = i + " " + "бит", Индекс = i });
        }

        private void Устновить_свойства_текущей_битовой_группе(Parameter Копируемый_параметр)
        {
            // Both the control and the panel window are needed, because the last step binds the
            // bits in that window.
            if (Данные.Текущий_контрол == null || Окно_пульта == null)
                return;

            // Добавляем текущему контролу битовую группу
            Данные.Текущий_контрол.Элементы_битовой_группы ??= [];
            // The collection was created just above if it was null, so the generator always has a
            // list to fill.
            Добавить_текущему_контролу_битовую_группу(Копируемый_параметр);

            // Добавляем текущему параметру биты битовой группы
            if (Данные.Текущий_контрол.Элементы_битовой_группы.Count <= 0) return;

            // Выбираем текущий элемент битов
            Данные.Текущий_контрол.Текущий_элемент_битовой_группы = Данные.Текущий_контрол.Элементы_битовой_группы[0];

            // Создаем связь
            Окно_пульта.Привязка_битов_битовой_группы();
        }

        /// <summary>
        /// Границы и цена деления
        /// </summary>
        private static void Установить_текущему_контролу_цену_деления_и_шаг_кнопок(double максимум, double минимум)
        {
            // NaN bounds would spread NaN into both values, so the previous division and step are
            // kept instead.
            if (double.IsNaN(максимум) || double.IsNaN(минимум) || Данные.Текущий_контрол == null) return;
            // Divisions are a hundredth and button steps a tenth of the range; for a minimum of 0
            // and a maximum of 200 that gives 2 and 20.
            Данные.Текущий_контрол.Цена_деления = (максимум - минимум) / 100;
            Данные.Текущий_контрол.Шаг_кнопок = (максимум - минимум) / 10;
        }

        /// <summary>
        /// Добавляем текущему контролу свойства, определяющие поведение
        /// </summary>
        /// <param name="Копируемый_параметр"></param>
        private void Добавить_свойства_текущему_контролу(Parameter Копируемый_параметр)
        {
            // Requires a parameter list on the current control and a successfully built panel
            // parameter; otherwise the control is left untouched.
            if (Данные.Текущий_контрол?.Параметры_контрола is not { } параметры || Копируемый_параметр == null ||
                Новый_параметр_пульта(Копируемый_параметр) is not { } новый_параметр)
                return;

            Logger.Info($"Параметр \"{Копируемый_параметр.Название}\" добавлен на пульт ({Данные.Текущий_контрол.Кнопка})");
            // The parameter is appended and then linked back to its control, so the last list
            // entry is always the newest parameter.
            параметры.Add(новый_параметр);
            новый_параметр.Текущий_контрол = Данные.Текущий_контрол;

            // Устанавливаем текущему контролу границы (максимум, минимум)
            Данные.Текущий_контрол.Максимум = Копируемый_параметр.Макс;
            // Each added parameter overwrites the control's bounds, so a multi-parameter control
            // takes the range of the parameter added last.
            Данные.Текущий_контрол.Минимум = Копируемый_параметр.Мин;

            // Устанавливаем текущему контролу цену деления и шаг кнопок
            Установить_текущему_контролу_цену_деления_и_шаг_кнопок(Данные.Текущий_контрол.Максимум, Данные.Текущий_контрол.Минимум);

            // Настройка состояний индикатора
            Добавить_текущему_контролу_5_состояний_индикатора();

            // Only bit-group controls that have an open panel window need their bits generated.
            if (Данные.Текущий_контрол.Тип != Тип_контрола.Битовая_группа || Окно_пульта == null) return;

            Устновить_свойства_текущей_битовой_группе(Копируемый_параметр);
        }

        /// <summary>
        /// Control types whose newly added parameter gets reading switched on; the others only have
        /// their reading state bound.
        /// </summary>
        private static List<Тип_контрола> Читаемые_контролы() =>
            [
                Тип_контрола.Число, Тип_контрола.Строка, Тип_контрола.Лампочка, Тип_контрола.Лампочка_1, Тип_контрола.Стрелочный, Тип_контрола.Прогрессбар,
                Тип_контрола.Слайдер, Тип_контрола.Текстовый_индикатор, Тип_контрола.Выпадающий_список, Тип_контрола.Список_UNION,
                Тип_контрола.Анимация, Тип_контрола.Битовая_группа, Тип_контрола.Системная_команда
            ];

        /// <summary>
        /// Разрешаем чтение определённому контролу
        /// </summary>
        private void Разрешить_чтение_определённому_контролу()
        {
            // Nothing happens without a current control or the window's read checkbox.
            if (Данные.Текущий_контрол == null || Окно_пульта?.Разрешено_чтение == null || Читаемые_контролы() is not { } список_типов) return;
            if (список_типов.Contains(Данные.Текущий_контрол.Тип))
            {
                // The newest parameter, the last in the list, is the one marked for reading.
                if (Данные.Текущий_контрол.Параметры_контрола is { Count: > 0 } && Данные.Текущий_контрол.Параметры_контрола.LastOrDefault() is { } Параметр_чтения)
                {
                    Параметр_чтения.Разрешено_чтение = true;
                    Окно_пульта.Разрешено_чтение.IsChecked = true;
                    // Setting IsChecked from code does not raise Click in WPF, so the event is
                    // raised by hand to run the checkbox's click handlers as if the user had
                    // clicked.
                    Окно_пульта.Разрешено_чтение.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }
            else  Окно_пульта.Привязка_чтения_состояния_контрола(Данные.Текущий_контрол);
        }

        /// <summary>
        /// Releases the parameter that a phase-portrait point held before it is replaced.
        /// </summary>
        private void Удалить_прежний_параметр_точки(Parameter? параметр_точки)
        {
            // The parameter is first taken off the panel, and then На_пульте tells whether it is
            // still used elsewhere on the panel.
            параметр_точки?.Удалить_с_пульта();
            
            // Чтение параметра прекращаем, если он не используется на пульте
            if (параметр_точки == null || параметр_точки.На_пульте || Окно_пульта == null) return;

            // Reading stops only when no panel control uses the parameter any more.
            Окно_пульта.Прекратить_чтение_параметра(параметр_точки);
        }

        /// <summary>
        /// Marks the new parameter as used on the panel and stores it in the X or Y slot passed in;
        /// XY is only used for the log text.
        /// </summary>
        private static void Добавить_на_пульт_новый_параметр_точки(Parameter Копируемый_параметр, Классы.Пульт.Контролы.Фазовый_портрет.Параметр_фазового_портрета параметр, string XY)
        {
            if (Копируемый_параметр == null || параметр == null) return;
            Копируемый_параметр.Добавить_на_пульт();
            Logger.Debug($"На пульт добавлен параметр \"{Копируемый_параметр.Название}\" (параметр {XY} фазового портрета)");
            параметр.Параметр_точки = Копируемый_параметр;
        }

        /// <summary>
        /// Replacing a point parameter is a two-step swap: release the previous one, if any, then
        /// attach the new one.
        /// </summary>
        private void Добавить_параметр_точки(Классы.Пульт.Контролы.Фазовый_портрет.Параметр_фазового_портрета параметр, Parameter Копируемый_параметр, string XY)
        {
            if (параметр == null) return;
            var параметр_точки = параметр.Параметр_точки;
            if (параметр_точки != null)
                Удалить_прежний_параметр_точки(параметр_точки);
            Добавить_на_пульт_новый_параметр_точки(Копируемый_параметр, параметр, XY);
        }

        private void Добавить_на_пульт_параметр_фазового_портрета(Классы.Пульт.Контролы.Фазовый_портрет.Класс_фазового_портрета фазовый_портрет, Классы.Пульт.Контролы.Фазовый_портрет.Параметр_фазового_портрета параметр, Parameter Копируемый_параметр, string XY)
        {
            // The panel window is required because reading of the new parameter is started there.
            if (Окно_пульта == null || Копируемый_параметр == null || фазовый_портрет == null) return;
            Добавить_параметр_точки(параметр, Копируемый_параметр, XY);
            Окно_пульта?.Запуск_чтения_параметра(Копируемый_параметр);
            // The current parameter is assigned to itself, which sends it through the property
            // setter again after its point parameter has changed.
            фазовый_портрет.Текущий_параметр = фазовый_портрет.Текущий_параметр;
            Logger.Info($"Параметр \"{Копируемый_параметр.Название}\" добавлен на пульт");
        }

        private void Добавить_на_пульт_параметр(Parameter Копируемый_параметр)
        {
            if (Копируемый_параметр == null || Данные.Текущий_контрол?.Параметры_контрола is not { } лист_параметров) return;
            Добавить_свойства_текущему_контролу(Копируемый_параметр);
            Копируемый_параметр.Добавить_на_пульт();
            Данные.Текущий_контрол.Индекс_текущего_параметра = лист_параметров.Count - 1;
            if (Данные.Текущий_контрол.Тип != Тип_контрола.График) Разрешить_чтение_определённому_контролу();
            else
                Окно_пульта?.Запуск_чтения_параметра(Копируемый_параметр);
        }

        /// <summary>
        /// Добавляем параметр в контрол
        /// </summary>
        private void Присвоение_копируемого_параметра_текущему_контролу(Parameter Копируемый_параметр)
        {
            // Every route that adds a parameter to the panel ends in this method.
            if (Копируемый_параметр == null || Данные.Текущий_контрол == null) return;
            Logger.Debug($"Попытка добавить параметр \"{Копируемый_параметр.Название}\" на пульт");
            // Привязка по-особому для фазового портрета
            if (Данные.Текущий_контрол.Тип == Тип_контрола.Фазовый_портрет)
            {
                // The phase-portrait path runs only when the current X/Y pair has a slot for the
                // chosen axis and the point and parameter lists are equal in length. Otherwise
                // control falls through to the ordinary path below.
                if (Данные.Текущий_контрол.Данные_фазового_портрета is {} фазовый_портрет && фазовый_портрет.Текущий_параметр is {} текущий_параметр &&
                    ((текущий_параметр.Y && текущий_параметр.Параметр_y != null) || (!текущий_параметр.Y && текущий_параметр.Параметр_x != null)) && 
                    фазовый_портрет.Точки != null && фазовый_портрет.Лист_параметров != null && фазовый_портрет.Точки.Count == фазовый_портрет.Лист_параметров.Count)
                {
                    // The pair's Y flag picks the slot: true targets Параметр_y and "Y", false
                    // targets Параметр_x and "X".
                    Добавить_на_пульт_параметр_фазового_портрета(фазовый_портрет, текущий_параметр.Y ? текущий_параметр.Параметр_y : текущий_параметр.Параметр_x, Копируемый_параметр, текущий_параметр.Y ? "Y" : "X");
                    Активировать_свойства_контрола();
                    return;
                }
            }

            // A control without a parameter list receives nothing, but the properties tab is still
            // shown.
            if (Данные.Текущий_контрол.Параметры_контрола != null)
                Добавить_на_пульт_параметр(Копируемый_параметр);

            Активировать_свойства_контрола();
        }

        /// <summary>
        /// Проверяем параметр и, если все ок, то добавляем на пульт
        /// </summary>
        private void Добавить_выделенный_параметр_на_пульт(Parameter параметр, object sender)
        {
            // Each route from the tree and the tables goes through this check, so eligibility
            // rules are kept in one place.
            if (Параметр_подходит_для_добавления_на_пульт(параметр, sender))
                Присвоение_копируемого_параметра_текущему_контролу(параметр);
        }

        /// <summary>
        /// "На пульт" вызванный из контекстного меню в окне "Таблица устройства"
        /// </summary>
        private void Контекст_таблицы_пульт_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection there is nothing to add.
            var selected = Таблица_устройства_главного_окна?.SelectedItems;
            if (selected == null || selected.Count == 0) return;
            // Чтобы кнопка не конфликтовала с "кнопкой" Вставить
            ClearCollection(Данные.Меню_проекта?.ЛичноеМеню?.Скопированные_ветви);
            // Each selected row is checked separately with the table as sender. Single-parameter
            // controls therefore reject all rows when more than one is selected, and once the
            // first row fills such a control the later rows are rejected as well.
            foreach (var item in selected)
                Добавить_выделенный_параметр_на_пульт(item as Parameter, Таблица_устройства_главного_окна);
        }

        /// <summary>
        /// "Копировать" из контекстного меню таблицы: выделенные ячейки в буфер обмена, как по Ctrl+C
        /// </summary>
        private void Контекст_таблицы_копировать_Click(object sender, RoutedEventArgs e) =>
            ApplicationCommands.Copy.Execute(null, Таблица_устройства_главного_окна);
        #endregion

        #region Сохранение пульта
        /// <summary>
        /// Copies the live panel state into the object that gets saved; nothing is written unless
        /// that object exists.
        /// </summary>
        private void Сохранить_данные_пульта()
        {
            if (Данные.Сохраняемые_данные == null) return;
            // The saved object receives the live controls collection itself, not a copy.
            Данные.Сохраняемые_данные.Контролы_пульта = Данные.Контролы_пульта;
            Окно_пульта?.Сохранить_вкладки_пульта();
            // This assignment comes after Сохранить_вкладки_пульта, so the object stored here is
            // the one left in Данные after that call.
            Данные.Сохраняемые_данные.Данные_для_пульта = Данные.Данные_для_пульта;
            // Window sizes are saved together with the panel data.
            Сохранить_размеры_окна();
        }
        #endregion

        #region Очищение пульта
        /// <summary>
        /// Очищение содержимого пульта, удаление контролов, их настроек, состояний
        /// </summary>
        private void Очистить_состояние_пульта()
        {
            // The current control is cleared first and the file data gets a new empty instance, so
            // no reference to the previous project's panel remains.
            Данные.Текущий_контрол = null;
            Данные.Данные_для_пульта = new Классы.Сохраняемые_данные.Класс_файла();

            // Очистка коллекции контролов
            ClearCollection(Данные.Контролы_пульта);
            // Without a panel window only the data-level reset above applies.
            if (Окно_пульта == null) return;

            // Убираем название контрола пульта
            Окно_пульта.Название_текущего_контрола = "";
            // The properties field is disabled because there is no current control to edit.
            if (Окно_пульта.Поле_свойств_пульта != null)
                Окно_пульта.Поле_свойств_пульта.IsEnabled = false;

            // Оставляем только 1 вкладку - Вкладка_общая (контролы, добавленные в эту вкладку, удаляются из коллекции "Контролы")
            if (Окно_пульта.Область_пульта?.Children != null && Окно_пульта.Область_пульта.Children.Count > 1)
                Окно_пульта.Область_пульта.Children.RemoveRange(1, Окно_пульта.Область_пульта.Children.Count - 1);

            // Привязываем к источнику левой панели
            ClearCollection(Окно_пульта.Дерево_параметров);
            // The panel tree is detached from its source after its collection is emptied.
            if (Окно_пульта.Панель_дерево_параметров != null)
                Окно_пульта.Панель_дерево_параметров.ItemsSource = null;

            // Оставляем 1 вкладку "Пульт"
            if (Окно_пульта.Вкладки_пульта?.Items != null)
                ClearCollection(Окно_пульта.Вкладки_пульта.Items);
            // Clearing the tab items is followed by the window's own tab reset.
            Окно_пульта.ClearTab();
        }
        #endregion

        /// <summary>
        /// Builds the panel's parameter tree from a device, and the log window shows the same tree.
        /// </summary>
        public void Скопировать_дерево_на_пульт(Классы.Устройство.Устройство Исходное_устройство)
        {
            // All prerequisites are checked in one condition: a device, the panel's tree
            // collection and its panel, at least one loaded device, and an empty root copy from
            // Заготовка_копии_дерева_параметров. Failing any of them only logs an error.
            if (Исходное_устройство is { } устройство &&  Окно_пульта?.Дерево_параметров is { } дерево_параметров &&  Окно_пульта.Панель_дерево_параметров is { } панель_дерева_параметров &&
                Данные.Устройства != null && Данные.Устройства.Count > 0 &&
                Заготовка_копии_дерева_параметров(устройство) is { } пустая_копия_дерева)
            {
                // Скопировали пустое дерево
                дерево_параметров.Add(пустая_копия_дерева);
                // Скопировали содержимое
                Скопировать_ветви_в_дерево_параметров(устройство.Ветви, дерево_параметров.Last()?.Nodes);
                // Присоединили дерево к пульту
                панель_дерева_параметров.ItemsSource = дерево_параметров;
                // The log window's tree is bound to the same collection, so both windows show the
                // same nodes.
                if (Данные.Окно_лог?.Панель_дерево_лога is { } панель_дерева_лога)
                    панель_дерева_лога.ItemsSource = дерево_параметров;
            }
            else
                Logger.Error($"Не удалось скопировать дерево параметров на пульт");
        }

        #region НАЗВАНИЯ КОНТРОЛОВ
        /// <summary>
        /// Уникальное название контрола
        /// </summary>
        /// <param name="контролы">Коллекция контролов на пульте</param>
        /// <param name="название">Сформированное название контрола, чтобы в коллекции не оказалось двух одинаковых названий</param>
        /// <returns></returns>
        public static string Уникальное_название_контрола(System.Collections.ObjectModel.ObservableCollection<Класс_контрола> контролы, string название)
        {
            // With no existing controls every name is already unique and is returned unchanged.
            if (контролы == null || контролы.Count == 0) 
                return название;

            var новое_название = название;
            // Suffixes start at 1 and grow until no control carries the name. With "Кнопка" and
            // "Кнопка_1" taken, the loop tests "Кнопка", then "Кнопка_1", and returns "Кнопка_2".
            int i = 1;
            // Null entries in the collection are skipped by the null-conditional access instead of
            // throwing.
            while (контролы.Any(контрол => контрол?.Наименование == новое_название))
                новое_название = название + "_" + i++;
            return новое_название;
        }

        /// <summary>
        /// Новое название контрола
        /// </summary>
        /// <param name="кнопка">"Кнопка", что добавлен на пульт</param>
        /// <param name="контролы">Коллекция контролов, для проверки на уникальность</param>
        /// <returns>Уникальное название контрола</returns>
        public static string Новое_название_контрола(string кнопка, System.Collections.ObjectModel.ObservableCollection<Класс_контрола> контролы)
        {
            /* Из названия кнопки удаляем цифры и дефисы, пробел заменяем на нижнее подчеркивание */
            return !string.IsNullOrWhiteSpace(кнопка) ? Уникальное_название_контрола(контролы, System.Text.RegularExpressions.Regex.Replace(кнопка, @"[\d-]", string.Empty).Trim().Replace(" ", "_")) : "Новый_контрол";
        }

        /// <summary>
        /// Only controls loaded with a blank name are renamed; named controls keep their saved
        /// names.
        /// </summary>
        private void Восстановить_названия_контролов()
        {
            if (Данные.Сохраняемые_данные?.Контролы_пульта is { Count: > 0 } контролы_пульта)
            {
                // Присваиваем названия контролам, чьи имена не сохранились по какой-то причине
                foreach (var контрол in контролы_пульта)
                {
                    if (контрол != null && string.IsNullOrWhiteSpace(контрол.Наименование))
                    {
                        // The name is checked against the same saved collection, so names given
                        // earlier in this loop count as taken. Two blank controls with the same
                        // button text get different names, such as a base name and the same name
                        // with "_1".
                        контрол.Наименование = Новое_название_контрола(контрол.Кнопка, Данные.Сохраняемые_данные?.Контролы_пульта);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Создание контролов, битовых групп, задание состояний индикатора
        /// </summary>
        /// <param name="имя_файла"></param>
        /// <param name="ход"></param>
        /// <returns></returns>
        private async Task Восстановить_окно_настроек_пульта_и_графика(string имя_файла, ProjectLoadProgress ход)
        {
            // Restore is set before any transfer begins, so the progress object is flagged for the
            // whole restore.
            ход.Restore = true;
            // Восстановление графика и пульта
            // Фазовый портрет добавляется последним, т.к. избавляет от исключений, связанных с добавлением на график параметра точки фазового портрета.
            Перенос_данных_графика();
            // The panel transfer is awaited, so the progress value below is set only after it
            // completes.
            await Перенос_данных_пульта(ход);
            // Progress is set to step 2 once both transfers have run.
            ход.Выполнено = 2;
        }
    }
}
