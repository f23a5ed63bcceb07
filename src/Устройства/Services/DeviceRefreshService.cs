/*
 * Refreshes a device that is already in the project from a newly loaded description. The same
 * Устройство object is kept, and its parameter list is rebuilt. RefreshExistingDevice flattens the
 * new branches into a numbered parameter list, then pairs each old parameter with at most one new
 * one by a scored comparison. The resulting old-to-new map drives every consumer held in the
 * shared Данные state: personal menus, dashboard controls, phase portraits, graph buttons and
 * lines, log events and read/write lists. Each entry either switches to its replacement or is
 * dropped or disabled when it belongs to this device and found no match. Only after all references
 * are rewritten are the target's fields overwritten, the parameter trees rebuilt and the selection
 * refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using MViewer.Классы.График;
using MViewer.Классы.Дерево;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Устройство.Личное_меню;

namespace MViewer.Устройства.Services
{
    /// <summary>
    /// Существующее устройство сохраняется как объект окна, а список адресов и поля устройства проекта обновляются.
    /// </summary>
    public static class DeviceRefreshService
    {
        /// <summary>
        /// Does nothing when either argument is null. The order is fixed: the old parameter list is
        /// snapshotted before the target's Параметры is replaced further down, so every update step
        /// compares against the instances that views and lists still hold.
        /// </summary>
        public static void RefreshExistingDevice(Устройство target, Устройство source)
        {
            if (target == null || source == null) return;

            // The index is resolved before any state changes. It is -1 when the device cannot be
            // located, and every later "this device" check then compares against -1.
            int deviceIndex = ResolveDeviceIndex(target);
            // A separate List is taken so the snapshot is not affected by the later reassignment
            // of target.Параметры. Null entries are dropped here.
            List<Parameter> oldParameters = target.Параметры?.Where(parameter => parameter != null).ToList() ?? new List<Parameter>();
            // Besides returning the new list, this stamps every new parameter with deviceIndex and
            // writes the list back to source.Параметры.
            ObservableCollection<Parameter> newParameters = NormalizeParameters(source, deviceIndex);
            // Only matched pairs are in the map. An old parameter missing from it is treated by
            // the update steps below as removed from this device.
            Dictionary<Parameter, Parameter> parameterMap = BuildParameterMap(oldParameters, newParameters);

            // State is copied onto matched parameters first. Parameters that received no state
            // then get a default font in the next step.
            TransferParameterState(parameterMap);
            InitializeAddedParameters(newParameters, parameterMap);
            // Both the device's own menu and the project-wide menu can reference this device's
            // parameters, so both are rewritten.
            UpdatePersonalMenuParameters(target.ЛичноеМеню?.Пункты, parameterMap, deviceIndex);
            UpdatePersonalMenuParameters(Данные.Меню_проекта?.ЛичноеМеню?.Пункты, parameterMap, deviceIndex);
            UpdateDashboardParameters(parameterMap, deviceIndex);
            // Graph buttons are identified through Индекс_на_графике of the old parameters, so the
            // old snapshot is passed in as well as the map.
            UpdateGraphParameters(parameterMap, oldParameters, deviceIndex);
            UpdateDeviceLogParameters(parameterMap, deviceIndex);
            UpdateReadWriteParameters(parameterMap, Данные.Считываемые_параметры, deviceIndex);
            UpdateReadWriteParameters(parameterMap, Данные.Записываемые_параметры, deviceIndex);
            UpdateReadWriteParameters(parameterMap, Данные.DeviceLog_VM?.Считываемые_параметры_лога, deviceIndex);
            UpdateReadWriteParameters(parameterMap, Данные.Модель_лога?.Считываемые_параметры_лога, deviceIndex);

            // The source's connection is preferred, and the target's current one is kept when the
            // source has none.
            ConnectionViewModel connection = source.Connection ?? target.Connection;
            // Progress, displayed list and personal menu are taken from the target, so the
            // assignments below leave the target's own instances in place instead of the source's.
            Прогресс_класс progress = target.Прогресс;
            ObservableCollection<Parameter> displayedParameters = target.ОтображаемыеПараметры;
            Класс_личного_меню personalMenu = target.ЛичноеМеню;
            // The displayed collection is edited in place, so anything bound to it keeps the same
            // collection object.
            UpdateDisplayedParameters(displayedParameters, parameterMap, deviceIndex);

            target.Название = source.Название;
            // A blank ViewName on the source falls back to its Название.
            target.ViewName = string.IsNullOrWhiteSpace(source.ViewName) ? source.Название : source.ViewName;
            target.FullName = source.FullName;
            target.Ветви = source.Ветви;
            target.Параметры = newParameters;
            target.Осцилл = source.Осцилл;
            target.ЖурналСобытий = source.ЖурналСобытий;
            target.ЛичноеМеню = personalMenu;
            target.Information = source.Information;
            target.Connection = connection;
            target.Прогресс = progress;
            // A null displayed list becomes an empty collection, so the target never ends up with
            // null here.
            target.ОтображаемыеПараметры = displayedParameters ?? new ObservableCollection<Parameter>();
            target.СчитатьЗаписатьВсё = source.СчитатьЗаписатьВсё;

            // This runs after Ветви has been replaced, so the rebuilt trees show the new branches.
            RebuildParameterTrees();
            RefreshSelectedDevice(target);

            // The server template is created only for a resolved index; -1 skips it.
            if (deviceIndex >= 0)
                MainWindow.Создать_шаблон_для_сервера(deviceIndex);
        }

        /// <summary>
        /// Uses the position in Данные.Устройства when the device is listed there. Otherwise it
        /// uses the Номер_устройства of the first parameter. It returns -1 when neither is
        /// available, and always returns -1 when the device list itself is null.
        /// </summary>
        private static int ResolveDeviceIndex(Устройство target)
        {
            if (Данные.Устройства == null)
                return -1;

            int currentIndex = Данные.Устройства.IndexOf(target);
            if (currentIndex >= 0)
                return currentIndex;

            return target.Параметры?.FirstOrDefault()?.Номер_устройства ?? -1;
        }

        private static ObservableCollection<Parameter> NormalizeParameters(Устройство source, int deviceIndex)
        {
            // Parameters found by walking the tree take precedence. The flat source.Параметры list
            // is used only when the tree yields none.
            ObservableCollection<Parameter> parameters = CollectParameters(source.Ветви, deviceIndex);
            if (parameters.Count == 0 && source.Параметры != null)
            {
                parameters = new ObservableCollection<Parameter>(source.Параметры.Where(parameter => parameter != null));
            }

            // Renumbering makes numbers match list positions; for example, the third parameter
            // gets Индекс_среди_всех_параметров 2, and every parameter gets Номер_устройства set
            // to deviceIndex.
            for (int i = 0; i < parameters.Count; i++)
            {
                parameters[i].Номер_устройства = deviceIndex;
                parameters[i].Индекс_среди_всех_параметров = i;
            }

            source.Параметры = parameters;
            return parameters;
        }

        private static ObservableCollection<Parameter> CollectParameters(Нод_коллекция nodes, int deviceIndex)
        {
            ObservableCollection<Parameter> parameters = new ObservableCollection<Parameter>();
            CollectParameters(nodes, parameters, deviceIndex);
            return parameters;
        }

        /// <summary>
        /// Depth-first, parent before children. Every non-null node gets Номер set, even nodes
        /// without a parameter.
        /// </summary>
        private static void CollectParameters(Нод_коллекция nodes, ObservableCollection<Parameter> parameters, int deviceIndex)
        {
            if (nodes == null) return;

            foreach (Node node in nodes)
            {
                if (node == null) continue;

                node.Номер = deviceIndex;
                // A parameter reachable from several nodes is added only once, at its first
                // position in the walk. Contains is a linear scan of the list built so far.
                if (node.Параметр != null && !parameters.Contains(node.Параметр))
                {
                    node.Параметр.Номер_устройства = deviceIndex;
                    parameters.Add(node.Параметр);
                }

                CollectParameters(node.Nodes, parameters, deviceIndex);
            }
        }

        /// <summary>
        /// Greedy matching in the order of the old list. A new parameter taken by an earlier old
        /// one is removed from the pool, so each new parameter is the replacement for at most one
        /// old parameter. For example, if two old parameters both best-match the same new one, the
        /// first in old order gets it and the second is searched among the rest.
        /// </summary>
        private static Dictionary<Parameter, Parameter> BuildParameterMap(IEnumerable<Parameter> oldParameters, IReadOnlyCollection<Parameter> newParameters)
        {
            Dictionary<Parameter, Parameter> result = new Dictionary<Parameter, Parameter>();
            HashSet<Parameter> availableNewParameters = new HashSet<Parameter>(newParameters.Where(parameter => parameter != null));

            foreach (Parameter oldParameter in oldParameters.Where(parameter => parameter != null))
            {
                Parameter replacement = FindReplacement(oldParameter, availableNewParameters);
                if (replacement != null)
                {
                    result[oldParameter] = replacement;
                    availableNewParameters.Remove(replacement);
                }
            }

            return result;
        }

        private static Parameter FindReplacement(Parameter oldParameter, IReadOnlyCollection<Parameter> newParameters)
        {
            if (oldParameter == null || newParameters == null || newParameters.Count == 0)
                return null;

            // Candidates must have the same Полный_параметр value as the old parameter. As a
            // result, MatchScore's +5 for that field is always granted here. With a threshold of
            // 70, a tag match alone (105) or a name match alone (75) qualifies. An address match
            // plus all minor points reaches only 65 and never qualifies.
            var ranked = newParameters.Where(parameter => parameter != null && parameter.Полный_параметр == oldParameter.Полный_параметр)
                .Select(parameter => new { Parameter = parameter, Score = MatchScore(oldParameter, parameter) })
                .Where(match => match.Score >= 70)
                .OrderByDescending(match => match.Score)
                .ToList();

            // No candidate reached the threshold, so the old parameter stays unmatched and is
            // treated as removed.
            if (ranked.Count == 0)
                return null;

            // При равном счете нельзя выбирать «первый»: это создает недетерминизм порядка дерева.
            if (ranked.Count > 1 && ranked[0].Score == ranked[1].Score)
                return null;

            // A strict best is accepted; for example, tag plus name (175) beats tag only (105).
            return ranked[0].Parameter;
        }

        /// <summary>
        /// Additive weights: tag 100, name 70, address 50, and 5 each for Полный_параметр, unit and
        /// current format element. The maximum score is 235.
        /// </summary>
        private static int MatchScore(Parameter oldParameter, Parameter newParameter)
        {
            int score = 0;
            if (Same(oldParameter.Тэг, newParameter.Тэг)) score += 100;
            if (Same(oldParameter.Название, newParameter.Название)) score += 70;
            if (Same(oldParameter.Адрес, newParameter.Адрес)) score += 50;
            if (oldParameter.Полный_параметр == newParameter.Полный_параметр) score += 5;
            if (Same(oldParameter.Единица_измерения, newParameter.Единица_измерения)) score += 5;
            if (Same(oldParameter.Значение_и_формат?.Формат?.Текущий_элемент, newParameter.Значение_и_формат?.Формат?.Текущий_элемент)) score += 5;
            return score;
        }

        /// <summary>
        /// A blank value on either side never counts as equal, so two empty tags add nothing.
        /// Otherwise the comparison is ordinal, ignores case, and trims whitespace at both ends.
        /// </summary>
        private static bool Same(string left, string right)
        {
            return !string.IsNullOrWhiteSpace(left) &&
                   !string.IsNullOrWhiteSpace(right) &&
                   string.Equals(left.Trim(), right.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Carries over the dashboard, logging, graph, freeze and font state from each old
        /// parameter to its replacement, so a refreshed device keeps what the user had set up.
        /// </summary>
        private static void TransferParameterState(Dictionary<Parameter, Parameter> parameterMap)
        {
            foreach (KeyValuePair<Parameter, Parameter> pair in parameterMap)
            {
                pair.Value.Количество_на_пульте = pair.Key.Количество_на_пульте;
                pair.Value.На_пульте = pair.Key.На_пульте;
                pair.Value.Логируемый = pair.Key.Логируемый;
                pair.Value.На_графике = pair.Key.На_графике;
                pair.Value.Индекс_на_графике = pair.Key.Индекс_на_графике;
                pair.Value.Заморожена = pair.Key.Заморожена;
                pair.Value.Шрифт = pair.Key.Шрифт;
            }
        }

        /// <summary>
        /// Every new parameter that did not receive transferred state gets a fresh default font.
        /// The flag passed is true when its Полный_параметр is Hidden.
        /// </summary>
        private static void InitializeAddedParameters(IEnumerable<Parameter> newParameters, IReadOnlyDictionary<Parameter, Parameter> parameterMap)
        {
            HashSet<Parameter> transferred = new HashSet<Parameter>(parameterMap.Values);
            foreach (Parameter parameter in newParameters.Where(parameter => !transferred.Contains(parameter)))
            {
                parameter.Шрифт = Шрифт.CreateDefault(parameter.Полный_параметр == Visibility.Hidden);
            }
        }

        private static void UpdateDisplayedParameters(ObservableCollection<Parameter> displayedParameters, IReadOnlyDictionary<Parameter, Parameter> parameterMap, int deviceIndex)
        {
            if (displayedParameters == null) return;

            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = displayedParameters.Count - 1; i >= 0; i--)
            {
                Parameter old = displayedParameters[i];
                if (old == null)
                {
                    displayedParameters.RemoveAt(i);
                    continue;
                }

                // A matched parameter is swapped at the same position, which keeps the display
                // order.
                if (parameterMap.TryGetValue(old, out Parameter replacement))
                {
                    displayedParameters[i] = replacement;
                    continue;
                }

                // Unmatched entries of this device are dropped. Entries of other devices are left
                // untouched.
                if (old.Номер_устройства == deviceIndex)
                {
                    displayedParameters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Re-selects the target only when it is the currently selected device, so the main window
        /// refreshes its views for the changed object.
        /// </summary>
        private static void RefreshSelectedDevice(Устройство target)
        {
            if (target == null || Данные.Главное_окно == null) return;

            if (Данные.Главное_окно.Выделенное_устройство == target)
            {
                Данные.Главное_окно.Выделить_устройство(target);
            }
        }

        /// <summary>
        /// Every dashboard control is updated first, and only then are the controls rebound once,
        /// so the rebinding sees the final references.
        /// </summary>
        private static void UpdateDashboardParameters(Dictionary<Parameter, Parameter> parameterMap, int deviceIndex)
        {
            if (Данные.Контролы_пульта == null) return;

            foreach (Класс_контрола control in Данные.Контролы_пульта)
            {
                if (control == null) continue;

                UpdateControlParameters(control, parameterMap, deviceIndex);
                UpdatePhasePortraitParameters(control.Данные_фазового_портрета, parameterMap, deviceIndex);
            }

            MainWindow.Окно_пульта?.RebindControls();
        }

        /// <summary>
        /// Forward walk with i-- after RemoveAt, so the node moved into slot i is still visited.
        /// </summary>
        private static void UpdatePersonalMenuParameters(Нод_коллекция nodes, IReadOnlyDictionary<Parameter, Parameter> parameterMap, int deviceIndex)
        {
            if (nodes == null) return;

            for (int i = 0; i < nodes.Count; i++)
            {
                Node node = nodes[i];
                if (node?.Параметр != null)
                {
                    // A matched node takes the replacement's tag and name as well as the parameter
                    // itself.
                    if (parameterMap.TryGetValue(node.Параметр, out Parameter replacement))
                    {
                        node.Параметр = replacement;
                        node.Тэг = replacement.Тэг;
                        node.Имя = replacement.Название;
                    }
                    else if (node.Параметр.Номер_устройства == deviceIndex && node.Параметр.Полный_параметр == Visibility.Visible)
                    {
                        // An unmatched Visible node of this device is removed together with its
                        // subtree. The continue skips recursing into nodes that are already gone.
                        nodes.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                // Nodes that are not Visible are kept here and their children are updated. Emptied
                // ones are cleaned up just below.
                UpdatePersonalMenuParameters(node?.Nodes, parameterMap, deviceIndex);
            }

            // Runs after the loop, so groups whose children were all removed above are pruned too.
            RemoveEmptyPersonalMenuGroups(nodes);
        }

        /// <summary>
        /// Nodes without a parameter are skipped entirely, and their children are not examined.
        /// </summary>
        private static void RemoveEmptyPersonalMenuGroups(Нод_коллекция nodes)
        {
            if (nodes == null) return;

            for (int i = 0; i < nodes.Count; i++)
            {
                Node node = nodes[i];
                if (node?.Параметр == null) continue;

                // Children are pruned first, so a group emptied by that pruning is removed in the
                // same pass.
                RemoveEmptyPersonalMenuGroups(node.Nodes);
                if (node.Параметр.Полный_параметр != Visibility.Visible &&
                    (node.Nodes == null || node.Nodes.Count == 0))
                {
                    nodes.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Unmatched entries of this device stay on the control but have both reading and writing
        /// switched off, rather than being removed.
        /// </summary>
        private static void UpdateControlParameters(Класс_контрола control, IReadOnlyDictionary<Parameter, Parameter> parameterMap, int deviceIndex)
        {
            if (control.Параметры_контрола == null) return;

            foreach (var item in control.Параметры_контрола)
            {
                if (item?.Параметр_устройства == null) continue;

                if (parameterMap.TryGetValue(item.Параметр_устройства, out Parameter replacement))
                {
                    item.Параметр_устройства = replacement;
                }
                else if (item.Параметр_устройства.Номер_устройства == deviceIndex)
                {
                    item.Разрешено_чтение = false;
                    item.Разрешена_запись = false;
                }
            }
        }

        private static void UpdatePhasePortraitParameters(Класс_фазового_портрета phasePortrait, IReadOnlyDictionary<Parameter, Parameter> parameterMap, int deviceIndex)
        {
            if (phasePortrait?.Лист_параметров == null) return;

            foreach (Точка_фазового_портрета point in phasePortrait.Лист_параметров)
            {
                UpdatePhasePortraitParameter(point?.Параметр_x, parameterMap, deviceIndex);
                UpdatePhasePortraitParameter(point?.Параметр_y, parameterMap, deviceIndex);
            }
        }

        /// <summary>
        /// Same rule as for control parameters: switch to the replacement, or disable reading and
        /// writing when the parameter is unmatched and belongs to this device.
        /// </summary>
        private static void UpdatePhasePortraitParameter(Параметр_фазового_портрета phaseParameter, IReadOnlyDictionary<Parameter, Parameter> parameterMap, int deviceIndex)
        {
            if (phaseParameter?.Параметр_точки == null) return;

            if (parameterMap.TryGetValue(phaseParameter.Параметр_точки, out Parameter replacement))
            {
                phaseParameter.Параметр_точки = replacement;
            }
            else if (phaseParameter.Параметр_точки.Номер_устройства == deviceIndex)
            {
                phaseParameter.Чтение_разрешено = false;
                phaseParameter.Запись_разрешена = false;
            }
        }

        /// <summary>
        /// Called for each read or write list. Backward iteration keeps removals safe.
        /// </summary>
        private static void UpdateReadWriteParameters(IReadOnlyDictionary<Parameter, Parameter> parameterMap, List<Читаемый_Записываемый_параметр> parameters, int deviceIndex)
        {
            if (parameters == null) return;

            for (int i = parameters.Count - 1; i >= 0; i--)
            {
                Читаемый_Записываемый_параметр item = parameters[i];
                Parameter parameter = item?.Параметр;
                // Entries with no parameter are removed whatever device they belong to.
                if (parameter == null)
                {
                    parameters.RemoveAt(i);
                    continue;
                }

                if (parameterMap.TryGetValue(parameter, out Parameter replacement))
                {
                    item.Параметр = replacement;
                }
                else if (parameter.Номер_устройства == deviceIndex)
                {
                    parameters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Both event lists are rewritten. The saved data is then pointed at the view model's list,
        /// so what gets saved reflects the updated events.
        /// </summary>
        private static void UpdateDeviceLogParameters(IReadOnlyDictionary<Parameter, Parameter> parameterMap, int deviceIndex)
        {
            UpdateDeviceLogEvents(Данные.DeviceLog_VM?.Список_событий, parameterMap, deviceIndex);
            UpdateDeviceLogEvents(Данные.Модель_лога?.Список_событий, parameterMap, deviceIndex);

            if (Данные.Сохраняемые_данные != null && Данные.DeviceLog_VM?.Список_событий != null)
            {
                Данные.Сохраняемые_данные.События_журнала = Данные.DeviceLog_VM.Список_событий;
            }
        }

        private static void UpdateDeviceLogEvents(ObservableCollection<Класс_события> events, IReadOnlyDictionary<Parameter, Parameter> parameterMap, int deviceIndex)
        {
            if (events == null) return;

            for (int i = events.Count - 1; i >= 0; i--)
            {
                Класс_события logEvent = events[i];
                Parameter eventParameter = logEvent?.Параметр_события;
                // Unlike the read/write lists, events without a parameter are kept.
                if (eventParameter == null) continue;

                // A matched event is also re-stamped with the current device index.
                if (parameterMap.TryGetValue(eventParameter, out Parameter replacement))
                {
                    logEvent.Параметр_события = replacement;
                    logEvent.Номер_устройства = deviceIndex;
                }
                else if (logEvent.Номер_устройства == deviceIndex || eventParameter.Номер_устройства == deviceIndex)
                {
                    events.RemoveAt(i);
                }
            }

            // Row numbers are reassigned after the removals so they stay consecutive.
            UpdateDeviceLogEventRows(events);
        }

        /// <summary>
        /// Rows are numbered from zero as strings; for example, after the middle one of three
        /// events is removed, the remaining rows read "0" and "1".
        /// </summary>
        private static void UpdateDeviceLogEventRows(ObservableCollection<Класс_события> events)
        {
            if (events == null) return;

            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null)
                    events[i].Номер_строки = i.ToString();
            }
        }

        /// <summary>
        /// A graph button is handled only when its name yields an index and an old parameter of
        /// this device has that Индекс_на_графике. Other buttons are left alone. The loop goes
        /// backwards because removal is by position.
        /// </summary>
        private static void UpdateGraphParameters(IReadOnlyDictionary<Parameter, Parameter> parameterMap, IReadOnlyCollection<Parameter> oldParameters, int deviceIndex)
        {
            ObservableCollection<ToggleButton> buttons = Данные.Данные_графика?.Кнопки_графика;
            List<Класс_линии_графика> lines = Данные.Данные_графика?.Линии_графика;
            if (buttons == null || lines == null) return;

            for (int i = buttons.Count - 1; i >= 0; i--)
            {
                ToggleButton button = buttons[i];
                if (!TryGetGraphIndex(button, out double graphIndex)) continue;

                Parameter oldGraphParameter = oldParameters.FirstOrDefault(parameter =>
                    parameter != null &&
                    parameter.Номер_устройства == deviceIndex &&
                    parameter.Индекс_на_графике == graphIndex);

                if (oldGraphParameter == null) continue;

                if (parameterMap.TryGetValue(oldGraphParameter, out Parameter replacement))
                {
                    UpdateGraphButtonBinding(button, replacement);
                }
                else
                {
                    RemoveGraphButtonAndLine(buttons, lines, i, graphIndex);
                }
            }
        }

        private static bool TryGetGraphIndex(ToggleButton button, out double graphIndex)
        {
            // Parsing uses the current culture. "Линия_3" gives 3, and any name with extra text
            // that does not parse makes the method return false.
            graphIndex = double.NaN;
            return button != null &&
                   !string.IsNullOrWhiteSpace(button.Name) &&
                   button.Name.Contains("Линия_") &&
                   double.TryParse(button.Name.Replace("Линия_", ""), out graphIndex);
        }

        private static void UpdateGraphButtonBinding(ToggleButton button, Parameter replacement)
        {
            if (button == null || replacement == null) return;

            // The checked state is read before the binding is cleared, because ClearBinding drops
            // the bound value from the button.
            bool isChecked = button.IsChecked ?? false;
            if (BindingOperations.GetBinding(button, ToggleButton.IsCheckedProperty) != null)
            {
                BindingOperations.ClearBinding(button, ToggleButton.IsCheckedProperty);
            }

            // The button's current state is pushed onto the replacement parameter before the new
            // two-way binding attaches, so the visible state does not change.
            replacement.На_графике = isChecked;
            button.Tag = replacement.Адрес;
            BindingOperations.SetBinding(button, ToggleButton.IsCheckedProperty, new Binding
            {
                Source = replacement,
                Path = new PropertyPath(nameof(Parameter.На_графике)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        private static void RemoveGraphButtonAndLine(ObservableCollection<ToggleButton> buttons, List<Класс_линии_графика> lines, int index, double graphIndex)
        {
            if (index < 0) return;

            // The line is found by ID equal to the index parsed from the button name.
            Класс_линии_графика line = lines?.FirstOrDefault(item => item != null && item.ID == graphIndex);
            if (line != null)
            {
                Данные.Главное_окно?.Удалить_ось_и_серию_линии(line);
                // The list is changed only under the graph's shared lock object, after the main
                // window has removed the axis and series.
                lock (Данные.Данные_графика.Синхронизация_линий)
                {
                    lines.Remove(line);
                }
            }

            // The button is removed only if the index is still in range.
            if (buttons != null && buttons.Count > index)
            {
                buttons.RemoveAt(index);
            }
        }

        private static void RebuildParameterTrees()
        {
            Нод_коллекция targetTree = MainWindow.Окно_пульта?.Дерево_параметров;
            TreeView parametersPanel = MainWindow.Окно_пульта?.Панель_дерево_параметров;
            if (targetTree == null || parametersPanel == null) return;

            // The shared tree is cleared and rebuilt from every device in order. Nothing happens
            // when the dashboard window or its tree is missing.
            MainWindow.ClearCollection(targetTree);
            if (Данные.Устройства != null)
            {
                foreach (Устройство device in Данные.Устройства)
                {
                    // Devices for which no copy is produced are skipped and do not appear in the
                    // tree.
                    Node copy = MainWindow.Заготовка_копии_дерева_параметров(device);
                    if (copy == null) continue;

                    targetTree.Add(copy);
                    // Last() is the copy just added, so the device's branches are copied under its
                    // own node.
                    MainWindow.Скопировать_ветви_в_дерево_параметров(device?.Ветви, targetTree.Last()?.Nodes);
                }
            }

            // The parameter panel and the log tree are given the same collection object.
            parametersPanel.ItemsSource = targetTree;

            TreeView logTree = Данные.Окно_лог?.Панель_дерево_лога;
            if (logTree != null)
            {
                logTree.ItemsSource = targetTree;
            }
        }
    }
}
