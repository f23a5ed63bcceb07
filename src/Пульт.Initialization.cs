/*
 * Builds the WPF bindings, initial state and editing behaviour of the dashboard window, sharing
 * state with the rest of the program through the static `Данные` object. `Инициализация` fills in
 * this state in order: it maps property-panel rows to their containers and subscribes to
 * parameter-list changes. It then creates the clock timer, an empty control list and one default
 * tab, and binds the edit-mode toggles, column widths and selection rectangle. The
 * `Активировать_*` helpers choose which property-panel rows to show for each control type.
 * Mouse-down starts an area selection, and `Выделить_контролы` turns that area into the current
 * control. `CompileProject` builds the dashboard as a standalone program: it writes a new
 * application id and the window code into the project, then runs MSBuild and copies the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using MViewer.Core.Helpers;
using MViewer.LogService;
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Устройство.Личное_меню;
using Xceed.Wpf.Toolkit;

namespace MViewer
{
    public partial class Пульт : Window, INotifyPropertyChanged
    {
        #region - Привязки -

        /// <summary>
        /// Returns null for a blank property name or a missing group. Otherwise the binding is
        /// two-way with a PropertyChanged trigger, so each edit in the target is written into the
        /// bit-group element at once rather than on focus loss.
        /// </summary>
        private Binding Биндинг_элементов_битовой_группы(string? Свойство, Элемент_битовой_группы? текущая_группа)
        {
            if (string.IsNullOrWhiteSpace(Свойство) || текущая_группа is null) return null;
            return new()
            {
                Source = текущая_группа,
                Path = new(Свойство),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Only .exe files are offered. With AddExtension set, a name typed without an extension
        /// gets .exe appended. The file name starts empty so no earlier choice is suggested.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog Новый_диалог_сохранения_пульта()
        {
            var диалог_сохранения = new System.Windows.Forms.SaveFileDialog()
            {
                Title = "Сохранить пульт",
                Filter = "*.exe|*.exe",
                AddExtension = true,
                FileName = "",
            };
            return диалог_сохранения;
        }

        #region MSBuild
        
        /// <summary>
        /// Устанавливает новый Guid приложению в файлах конфигурации проекта
        /// </summary>
        private void SetApplicationId()
        {
            // A fresh GUID is made on every call, so each compiled dashboard gets its own
            // application id in all three project files.
            var appId = Guid.NewGuid().ToString();
            var appConfigPath = ProjectInformationHelper.MVGUIProjectDirectory + @"\App.config";
            var settingsDesignerPath = ProjectInformationHelper.MVGUIProjectDirectory + @"\Properties\Settings.Designer.cs";
            var settingsPath = ProjectInformationHelper.MVGUIProjectDirectory + @"\Properties\Settings.settings";

            // Each helper receives the file path and the new id and returns the full new file
            // text. A blank result means that file is not rewritten.
            var modifiedConfigText = ModifiedConfigText(appConfigPath, appId);
            var modifiedDesignerText = ModifiedDesignerText(settingsDesignerPath, appId);
            var modifiedSettingsText = ModifiedSettingsText(settingsPath, appId);

            // The three writes are independent: a blank text for one file skips only that file,
            // and the other two are still updated.
            if (!string.IsNullOrWhiteSpace(appConfigPath) && !string.IsNullOrWhiteSpace(modifiedConfigText))
                File.WriteAllText(appConfigPath, modifiedConfigText);
            if (!string.IsNullOrWhiteSpace(settingsDesignerPath) && !string.IsNullOrWhiteSpace(modifiedDesignerText))
                File.WriteAllText(settingsDesignerPath, modifiedDesignerText);
            if (!string.IsNullOrWhiteSpace(settingsPath) && !string.IsNullOrWhiteSpace(modifiedSettingsText))
                File.WriteAllText(settingsPath, modifiedSettingsText);
        }

        /// <summary>
        /// The steps must run in this order. The id is written first, then MainWindow.xaml is
        /// overwritten with the dashboard code, then MSBuild runs Clean;Rebuild, and only a
        /// successful build is copied out. Returns false without building when no window text was
        /// produced.
        /// </summary>
        private bool CompileProject(string? filePath, string? msBuildPath)
        {
            //Устанавливаем Guid
            SetApplicationId();
            
            //Получаем путь к файлу MainWindow
            var mainWindowPath = ProjectInformationHelper.MVGUIProjectDirectory + @"\MainWindow.xaml";

            //Получаем текст файла со вставленным кодом из пульта
            var mainWindowCode = GetMVGUIWindowActualCode(mainWindowPath, filePath);

            // A blank window text stops the process before MainWindow.xaml is touched, so the
            // project file keeps its previous content.
            if (string.IsNullOrWhiteSpace(mainWindowPath) || string.IsNullOrWhiteSpace(mainWindowCode))
            {
                Logger.Warn("Не получен текст файла");
                Logger.Warn("Не удалось скомпилировать пульт");
                return false;
            }

            //Записываем его в файл
            File.WriteAllText(mainWindowPath, mainWindowCode);

            //Компилируем проект и получаем код
            var resultCode = CompileToMSBuild("Clean;Rebuild", msBuildPath);

            //Если успешно - то копируем его на рабочий стол
            if (resultCode)
            {
                // The copy uses the path the user chose and the current working directory.
                CopyExeToDesctop(filePath, Environment.CurrentDirectory);
                Logger.Debug("Пульт скомпилирован");
                return true;
            }

            Logger.Warn("Не удалось скомпилировать пульт");
            return false;
        }

        #endregion

        /// <summary>
        /// Привязки для лампочек по выбранному параметру пульта
        /// </summary>
        private void Прочие_привязки_лампочек(Класс_параметра_пульта? Выбранный_параметр_пульта)
        {
            // With no selected parameter nothing is bound. Otherwise the bit and value selection
            // are bound first, then the four bindings over the parameter's indicator states.
            if (Выбранный_параметр_пульта == null) return;
            Привязки_выбран_бит_выбрано_значение(Выбранный_параметр_пульта);
            Привязка_бит(Выбранный_параметр_пульта);
            Привязка_Активно(Выбранный_параметр_пульта.Состояния_индикатора);
            Привязка_Текст(Выбранный_параметр_пульта.Состояния_индикатора);
            Привязка_Цвет(Выбранный_параметр_пульта.Состояния_индикатора);
            Привязка_Повтор(Выбранный_параметр_пульта.Состояния_индикатора);
        }

        /// <summary>
        /// The source is the size object held in `Данные` at the moment of the call. The binding is
        /// two-way, so a width change on the bound column is written back to the stored size
        /// through `Отображение_Converter`.
        /// </summary>
        private static Binding? Привязка_размеров_элементов(string свойство)
        {
            return new()
            {
                Source = Данные.Размеры_элементов,
                Path = new(свойство),
                Converter = new Отображение_Converter(),
                Mode = BindingMode.TwoWay, 
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// The source is this window's own Topmost, so a toggle bound to it pins or unpins the
        /// window, and setting Topmost in code updates the toggle.
        /// </summary>
        private Binding? Привязка_поверх_всех_окон()
        {
            return new()
            {
                Source = this,
                Path = new(nameof(Topmost)),
                Mode = BindingMode.TwoWay, 
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Устанавливает привязки ширины колонок редактирования и свойств контрола для пульта
        /// </summary>
        private void Привязка_ширины_колонок_редактирования_и_свойств()
        {
            // Without stored sizes there is no source to bind to. The GetBinding checks keep an
            // existing binding in place, so calling this again does not replace the column
            // bindings.
            if(Данные.Размеры_элементов == null) return;
            if (Колонка_редактирования is not null && BindingOperations.GetBinding(Колонка_редактирования, ColumnDefinition.WidthProperty) == null)
            {
                BindingOperations.SetBinding(Колонка_редактирования, ColumnDefinition.WidthProperty, Привязка_размеров_элементов("Ширина_колонки_редактирования_пульта"));
            }

            if (Колонка_свойств is not null && BindingOperations.GetBinding(Колонка_свойств, ColumnDefinition.WidthProperty) == null)
            {
                BindingOperations.SetBinding(Колонка_свойств, ColumnDefinition.WidthProperty, Привязка_размеров_элементов("Ширина_колонки_свойств_контрола"));
            }
        }

        /// <summary>
        /// Устанавливает привязки режима редактирования пульта, видимости кнопки новой вкладки и закрепления поверх всех окон
        /// </summary>
        private void Привязка_режима_редактирования_пульта()
        {
            // Both edit-mode bindings need the application state. The new-tab button is one-way
            // from the same `Редактирование_пульта` flag, turned into a Visibility by
            // `Отображение_элемента_Converter`.
            if (Данные.Состояние_приложения is not null)
            {
                if(Кнопка_режим_редактирования is not null)
                    BindingOperations.SetBinding(Кнопка_режим_редактирования, ToggleButton.IsCheckedProperty, Привязка_состояния_приложения("Редактирование_пульта"));
                
                if(Кнопка_новая_вкладка is not null)
                BindingOperations.SetBinding(Кнопка_новая_вкладка, VisibilityProperty, Привязка_состояния_приложения("Редактирование_пульта", BindingMode.OneWay, 
                    new Отображение_элемента_Converter()));
            }

            // Column widths are bound here as well; already bound columns are left as they are.
            Привязка_ширины_колонок_редактирования_и_свойств();

            //Привязка Закрепления поверх всех окон
            if (Поверх_всех_окон is not null)
                BindingOperations.SetBinding(Поверх_всех_окон, ToggleButton.IsCheckedProperty, Привязка_поверх_всех_окон());
        }

        /// <summary>
        /// Привязка для выделенной области, которую мы создаем при клике на пульте
        /// </summary>
        /// <param name="свойство"></param>
        /// <returns></returns>
        private static Binding Привязка_выделенной_области(string свойство)
        {
            // One-way: the selection object moves and sizes the rectangle, and the rectangle never
            // writes back into it.
            return new()
            {
                Source = Данные.Выделенная_область_пульта,
                Path = new(свойство),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Pairs each rectangle property with the selection-area property that drives it: width,
        /// height, Canvas left and top, and visibility.
        /// </summary>
        private (DependencyProperty, string)[] Массив_свойств_и_привязок()
        {
            return new[]
            {
                new ValueTuple<DependencyProperty, string>(FrameworkElement.WidthProperty, nameof(Класс_выделенной_области.Ширина_выделенной_области)),
                new ValueTuple<DependencyProperty, string>(FrameworkElement.HeightProperty, nameof(Класс_выделенной_области.Высота_выделенной_области)),
                new ValueTuple<DependencyProperty, string>(Canvas.LeftProperty, nameof(Класс_выделенной_области.Позиция_X_выделенной_области)),
                new ValueTuple<DependencyProperty, string>(Canvas.TopProperty, nameof(Класс_выделенной_области.Позиция_Y_выделенной_области)),
                new ValueTuple<DependencyProperty, string>(UIElement.VisibilityProperty, nameof(Класс_выделенной_области.Отображение_области_выделения))
            };
        }

        /// <summary>
        /// Привязка выделенной области пульта
        /// </summary>
        private void Привязка_области_выделения_пульта()
        {
            // The new selection object must exist before the loop, because each binding takes the
            // instance current at its creation. Assigning another object to
            // `Выделенная_область_пульта` later would not move these bindings.
            Данные.Выделенная_область_пульта = new Класс_выделенной_области();
            var массив_свойств_и_привязок = Массив_свойств_и_привязок();
            foreach (var (свойство, привязка) in массив_свойств_и_привязок)
            {
                BindingOperations.SetBinding(Выделенная_область, свойство, Привязка_выделенной_области(привязка));
            }
        }

        #endregion

        private void Инициализация_таймера_системного_времени()
        {
            // Interval of 1000 ms, so the system time in the application state refreshes about
            // once a second.
            Таймер_системного_времени = new(1000);
            Таймер_системного_времени.Elapsed += Таймер_системного_времени_Elapsed;
            // The timer is left stopped after wiring, so no ticks arrive until it is started
            // elsewhere.
            Таймер_системного_времени.Stop();
        }

        /// <summary>
        /// Привязывает поле с текстом выделенного контрола для более комфортной работы.
        /// </summary>
        private void Привязка_названия_текущего_контрола()
        {
            // The name is reset before binding so the field starts blank. The binding has no
            // Source and resolves against the text box's DataContext.
            Название_текущего_контрола = "";
            if (Название_контрола_поле is not null)
                BindingOperations.SetBinding(Название_контрола_поле, TextBox.TextProperty, new Binding(nameof(Название_текущего_контрола))
                {
                    Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
        }
        
        /// <summary>
        /// Order matters here. The controls list, the selection object and the default tab are
        /// created before `Инициализация_дерева_контролов`, which runs last.
        /// </summary>
        private void Инициализация()
        {
            // One container per property-panel row. The `Активировать_*` helpers below refer to
            // rows only by these keys.
            _propertyPanelService = new(new()
            {
                [PropertyPanelRow.RecordableAndResettableValue] = RecordableAndResettableValue_WidgetContainer,
                [PropertyPanelRow.ControlColor] = ControlColor_WidgetContainer,
                [PropertyPanelRow.Increment] = Increment_WidgetContainer,
                [PropertyPanelRow.OscilloscopePoint] = OscilloscopePoint_WidgetContainer,
                [PropertyPanelRow.WriteableProperty] = WriteableProperty_WidgetContainer,
                [PropertyPanelRow.Indicator] = Indicator_WidgetContainer,
                [PropertyPanelRow.ControlDefaultState] = ControlDefaultState_WidgetContainer,
                [PropertyPanelRow.ControlText] = ControlText_WidgetContainer,
                [PropertyPanelRow.ReadableProperty] = ReadableProperty_WidgetContainer,
                [PropertyPanelRow.MinimumAndMaximum] = MinimumAndMaximum_WidgetContainer,
                [PropertyPanelRow.BitNames] = BitNames_WidgetContainer,
                [PropertyPanelRow.SliderProperties] = SliderProperties_WidgetContainer,
                [PropertyPanelRow.ImageSelection] = ImageSelection_WidgetContainer,
                [PropertyPanelRow.ChartLineProperties] = ChartLineProperties_WidgetContainer,
                [PropertyPanelRow.ChartGridProperties] = ChartGridProperties_WidgetContainer,
                [PropertyPanelRow.LabelProperties] = LabelProperties_WidgetContainer,
                [PropertyPanelRow.TimeLine] = TimeLine_WidgetContainer,
                [PropertyPanelRow.SystemTime] = SystemTime_WidgetContainer,
                [PropertyPanelRow.Progress] = Progress_WidgetContainer,
                [PropertyPanelRow.Animation] = Animation_WidgetContainer,
                [PropertyPanelRow.SystemCommand] = SystemCommand_WidgetContainer,
                [PropertyPanelRow.Precision] = Precision_WidgetContainer,
                [PropertyPanelRow.KeyPicker] = KeyPicker_WidgetContainer
            });

            //Подписываемся на изменение параметров контрола для того, чтобы установить привязки, Maximum и Minimum у DoubleUpDown
            if (Список_параметров is not null)
                ((System.Collections.Specialized.INotifyCollectionChanged)Список_параметров.Items).CollectionChanged += Список_параметров_CollectionChanged;
            
            // Attaches the tick handler without starting the timer.
            Инициализация_таймера_системного_времени();
            
            // Starts with an empty control list, replacing any earlier one.
            Данные.Контролы_пульта = new();
            Сброс_высоты_строк();
            if (Название_параметра is not null)
                Название_параметра.Text = "";
            Привязка_названия_текущего_контрола();
            Привязка_режима_редактирования_пульта();

            Привязка_области_выделения_пульта();

            // Offers every value of the WPF Key enumeration in the key picker.
            if (Keypicker_ItemSource is not null)
                Keypicker_ItemSource.ItemsSource = Enum.GetValues(typeof(Key));
            // A single unprotected tab numbered 0, with a new Guid and an empty group Guid. It
            // also becomes the selected tab, so area selection has a tab Guid to filter by from
            // the start.
            _tabs = new();
            var вкладка = new TabClass()
            {
                Название_вкладки = "Новая вкладка",
                Защищена = false,
                Режим_просмотра = false,
                Number = 0,
                Guid = Guid.NewGuid(),
                GroupGuid = Guid.Empty
            };
            _tabs.Add(вкладка);
            _selectTab = вкладка;

            // Runs after the control list and the default tab exist.
            Инициализация_дерева_контролов();
        }

        /// <summary>
        /// With no SynchronizingObject set, System.Timers.Timer raises Elapsed on a thread-pool
        /// thread. Each tick stores DateTime.Now in the application state, and nothing happens
        /// while that state is null.
        /// </summary>
        private static void Таймер_системного_времени_Elapsed(object? sender, ElapsedEventArgs e)
        {
            if (Данные.Состояние_приложения is not null)
                Данные.Состояние_приложения.Системное_время = DateTime.Now;
        }

        /// <summary>
        /// Привязка ветви меню к ContextMenu элемента
        /// </summary>
        /// <param name="свойство"></param>
        /// <param name="личное_меню"></param>
        /// <returns></returns>
        private static Binding? Привязка_ветви_личного_меню(string свойство, Класс_личного_меню личное_меню)
        {
            // One-way: the device's menu object drives the target, and the target never changes
            // the menu.
            return new Binding
            {
                Source = личное_меню,
                Path = new(свойство),
                Mode = BindingMode.OneWay, 
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        #region - При выборе элемента в панели дерева устройств пульта -

        /// <summary>
        /// Binds IsEnabled of the first context-menu item of the parameter tree to the selected
        /// device's `На_пульт_активна`. The node's `Номер` is used directly as an index into
        /// `Данные.Устройства`.
        /// </summary>
        public void Панель_дерево_параметров_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender is null) return;
            if (sender is not TreeView дерево) return;
            if (дерево.SelectedItem == null) return;

            var ContextMenuItem = Панель_дерево_параметров?.ContextMenu?.Items;
            if (ContextMenuItem == null || ContextMenuItem.Count <= 0) return;
            if (ContextMenuItem[0] is not MenuItem EnableItem) return;
            if (e?.NewValue is not Node новый_элемент) return;
            // Bounds check on the index: with two devices, `Номер` 2 gives 2 >= Count and returns,
            // and a negative number also returns.
            if (новый_элемент.Номер < 0 || Данные.Устройства is null || Данные.Устройства.Count <= новый_элемент.Номер) return;
            var родительский_элемент = Данные.Устройства[новый_элемент.Номер];

            var личное_меню = родительский_элемент?.ЛичноеМеню;
            if (личное_меню is null) return;
            // The binding is replaced on every selection change, so the item follows whichever
            // device was selected last.
            BindingOperations.SetBinding(EnableItem, UIElement.IsEnabledProperty, Привязка_ветви_личного_меню("На_пульт_активна", личное_меню));
        }

        #endregion

        #region - Вспомогательные -

        /// <summary>
        /// Создает привязку к свойству параметра пульта с указанным конвертером.
        /// </summary>
        private static Binding? Привязка_параметра_пульта_с_конвертером(string Свойство, IValueConverter Конвертер, Класс_параметра_пульта? выбранный_параметр_пульта)
        {
            // Returns null for a missing parameter or a blank name. Otherwise it is the plain
            // parameter binding with the converter added.
            if (выбранный_параметр_пульта == null || string.IsNullOrWhiteSpace(Свойство)) return null;
            var привязка_параметра_с_конвертером = Привязка_параметра_пульта(Свойство, выбранный_параметр_пульта);
            привязка_параметра_с_конвертером.Converter = Конвертер;
            return привязка_параметра_с_конвертером;
        }

        /// <summary>
        /// Привязывает свойства DoubleUpDown к последнему параметру текущего контрола
        /// </summary>
        /// <param name="кнопка"></param>
        /// <param name="последний_параметр"></param>
        private void Привязки_кнопки_DoubleUpDown(DoubleUpDown? кнопка, Класс_параметра_пульта? последний_параметр)
        {
            // Bindings without a parameter are skipped one by one, so a null result leaves that
            // property of the spinner as it was.
            if (кнопка is null) return;
            //Привязываем отображение для значения кнопки
            var привязка_текста =
                Привязка_настроек_чтения_текста(последний_параметр, Данные.Текущий_контрол);
            if (привязка_текста is not null)
                BindingOperations.SetBinding(кнопка, DoubleUpDown.ValueProperty, привязка_текста);
            //Устанавливаем привязку чтения
            var привязка_чтения_NudDouble =
                Привязка_параметра_пульта_с_конвертером("Разрешена_запись",
                    new InversConverter(), последний_параметр);
            if (привязка_чтения_NudDouble is not null)
                BindingOperations.SetBinding(кнопка, DoubleUpDown.IsReadOnlyProperty, привязка_чтения_NudDouble);

            //Устанавливаем инкремент
            var привязка_инкремента =
                Привязка_параметра_пульта("Инкремент", последний_параметр);
            if (привязка_инкремента is not null)
                BindingOperations.SetBinding(кнопка, DoubleUpDown.IncrementProperty, привязка_инкремента);
        }

        /// <summary>
        /// Устанавливает максимум и минимум в DoubleUpDown по параметру устройства
        /// </summary>
        /// <param name="кнопка"></param>
        /// <param name="последний_параметр"></param>
        private static void Установить_максимум_минимум_DoubleUpDown(DoubleUpDown? кнопка, Класс_параметра_пульта? последний_параметр)
        {
            // The range is copied once, not bound, so a later change to the device's `Макс` or
            // `Мин` does not reach the spinner until this runs again.
            var параметр = последний_параметр?.Параметр_устройства;
            if (параметр == null || кнопка is null) return;
            кнопка.Maximum = параметр.Макс;
            кнопка.Minimum = параметр.Мин;
        }

        /// <summary>
        /// Устанавливает доп свойства для DoubleUpDown по последнему параметру текущего контрола
        /// </summary>
        /// <param name="контрол"></param>
        private void Установка_свойств_DoubleUpDown(FrameworkElement? контрол)
        {
            // Only a DoubleUpDown is handled. The last parameter of the current control supplies
            // every setting: with parameters [A, B], B drives the value, read-only state,
            // increment and range.
            if (контрол is not DoubleUpDown кнопка) return;
            if (Данные.Текущий_контрол?.Параметры_контрола is not { Count: > 0 } параметры_контрола) return;
            var последний_параметр = параметры_контрола.Last();
            if (последний_параметр is null) return;

            Привязки_кнопки_DoubleUpDown(кнопка, последний_параметр);
            Установить_максимум_минимум_DoubleUpDown(кнопка, последний_параметр);
        }

        /// <summary>
        /// Событие, вызываемое при добавлении параметров в список текущего контрола. Обновляет привязки, максимум и минимум
        /// у кнопки DoubleUpDown, если такая используется.
        /// </summary>
        private void Список_параметров_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs? e)
        {
            //Проверка - выполняется только если параметр добавили в список (не удалили/переместили и тд)
            if (e is null || e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add) return;

            //Проверка - только для текущего числового контрола
            if (Данные.Текущий_контрол == null || string.IsNullOrWhiteSpace(Данные.Текущий_контрол.Тэг) || Данные.Текущий_контрол.Тип != Тип_контрола.Число) return;

            //Поиск контрола
            var контрол = Найденный_контрол_по_тэгу(Данные.Текущий_контрол.Тэг);

            //Установка свойств по новым параметрам
            Установка_свойств_DoubleUpDown(контрол);
        }

        /// <summary>
        /// Создает привязку к свойству текущего контрола.
        /// </summary>
        private Binding? Биндинг_текущего_контрола(string Свойство, BindingMode режим, IValueConverter Конвертер = null)
        {
            // Null when the name is blank or there is no current control. The source is the
            // control current at the call, so a later change of current control is not followed.
            if (string.IsNullOrWhiteSpace(Свойство) || Данные.Текущий_контрол == null) return null;
            var привязка_чтения_или_записи_в_текущем_контроле = new Binding()
            {
                Source = Данные.Текущий_контрол,
                Path = new(Свойство),
                Converter = Конвертер,
                Mode = режим,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            return привязка_чтения_или_записи_в_текущем_контроле;
        }
        
        #region - Установка видимости строк -

        private void Активировать_строки_чтения_и_записи()
        {
            // Number-like fields need both the write and read parameter rows.
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.WriteableProperty,
                PropertyPanelRow.ReadableProperty);
        }

        private void Активировать_строки_кнопки()
        {
            // Buttons and toggles share `Настроить_доступность_полей_сброса` and differ only in
            // the control type passed.
            Настроить_доступность_полей_сброса(Тип_контрола.Кнопка);
        }

        private void Активировать_строки_тумблера()
        {
            Настроить_доступность_полей_сброса(Тип_контрола.Тумблер);
        }

        private void Активировать_строку_текста_подписи()
        {
            _propertyPanelService?.ShowRow(PropertyPanelRow.ControlText);
        }

        private void Активировать_строки_лампочек()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.Indicator,
                PropertyPanelRow.ControlText,
                PropertyPanelRow.WriteableProperty);
        }

        private void Активировать_строки_числа()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.WriteableProperty,
                PropertyPanelRow.ReadableProperty,
                PropertyPanelRow.MinimumAndMaximum,
                PropertyPanelRow.Increment,
                PropertyPanelRow.Precision);
        }

        private void Активировать_строки_диапазонов()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.ControlColor,
                PropertyPanelRow.MinimumAndMaximum);
        }

        private void Активировать_строки_прогресса()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.ControlColor,
                PropertyPanelRow.MinimumAndMaximum,
                PropertyPanelRow.Progress);
        }

        private void Активировать_строки_битовой_группы()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.BitNames,
                PropertyPanelRow.WriteableProperty);
        }

        private void Активировать_строки_слайдера()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.ControlColor,
                PropertyPanelRow.MinimumAndMaximum,
                PropertyPanelRow.WriteableProperty,
                PropertyPanelRow.ReadableProperty,
                PropertyPanelRow.SliderProperties,
                PropertyPanelRow.Precision);
        }

        private void Активировать_строки_изображения()
        {
            _propertyPanelService?.ShowRow(PropertyPanelRow.ImageSelection);
        }

        private void Активировать_строку_записи()
        {
            _propertyPanelService?.ShowRow(PropertyPanelRow.WriteableProperty);
        }

        private void Активировать_строки_фазового_портрета()
        {
            // The oscilloscope point row is added only when the phase portrait has a current
            // parameter, so its fields always have something to edit.
            var rows = new List<PropertyPanelRow>
            {
                PropertyPanelRow.LabelProperties,
                PropertyPanelRow.ChartLineProperties,
                PropertyPanelRow.ChartGridProperties
            };
            if (Данные.Текущий_контрол?.Данные_фазового_портрета?.Текущий_параметр != null)
                rows.Add(PropertyPanelRow.OscilloscopePoint);
            _propertyPanelService?.ShowRows(rows);
        }

        private void Активировать_строки_текстового_индикатора()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.ControlColor,
                PropertyPanelRow.SystemTime,
                PropertyPanelRow.Precision);
        }

        private void Активировать_строки_линии_и_сетки()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.ChartLineProperties,
                PropertyPanelRow.ChartGridProperties);
        }

        private void Активировать_строки_графика()
        {
            _propertyPanelService?.ShowRows(
                PropertyPanelRow.ChartLineProperties,
                PropertyPanelRow.ChartGridProperties,
                PropertyPanelRow.TimeLine);
        }

        private void Активировать_строки_анимации()
        {
            _propertyPanelService?.ShowRow(PropertyPanelRow.Animation);
        }

        private void Активировать_строку_цвета()
        {
            _propertyPanelService?.ShowRow(PropertyPanelRow.ControlColor);
        }

        private void Активировать_строку_системной_команды()
        {
            _propertyPanelService?.ShowRow(PropertyPanelRow.SystemCommand);
        }
        
        #endregion

        #endregion
        
        #region - Выделения контролов поинтером -
        
        //------------ При нажатии в окне пульта -------------------------
        
        /// <summary>
        /// Проверяет активна ли область выделения
        /// </summary>
        /// <returns></returns>
        private bool Область_выделения_активна()
        {
            // A missing selection object counts as inactive, as does any visibility other than
            // Visible.
            var IsActive = Данные.Выделенная_область_пульта is { Отображение_области_выделения: Visibility.Visible };
            return IsActive;
        }
        
        /// <summary>
        /// Событие нажатия мыши по области пульта.
        /// </summary>
        private void Область_пульта_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                //Зум с Ctrl
                return;
            }

            // Only a press directly on the canvas or on the rectangle itself starts a selection. A
            // press whose OriginalSource is some other element, such as a placed control, returns
            // here.
            if (e?.OriginalSource is DependencyObject source && Область_пульта != null)
            {
                //Если нажатие пришло не от канваса и не от области выделения
                if(source != Область_пульта && source != Выделенная_область)
                    return;
            }
            
            var позиция = e?.GetPosition(Область_пульта);
            if (позиция is null) return;
            // The previous selection is cleared only when the area service accepts the start
            // point.
            if (_dashboardSelectionAreaService.BeginSelection(позиция.Value))
                _dashboardSelectionService.ClearSelection(false);
        }
        
        private void Выделить_контролы()
        {
            //Выделение возможно только в режиме редактирования пульта при наличии контролов
            if ((Данные.Контролы_пульта == null || Данные.Контролы_пульта.Count <= 0)
                || Данные.Выделенная_область_пульта is not { Работа_с_текущим_контролом: false }
                || Данные.Состояние_приложения is not { Редактирование_пульта: true })
                return;

            // Only controls on the selected tab are considered. With no selected tab, a null Guid
            // is passed.
            var контролы_в_области_выделения = _dashboardSelectionService.GetControlsInSelectionArea(Данные.Выделенная_область_пульта, _selectTab?.Guid);
            _dashboardSelectionService.SelectControls(контролы_в_области_выделения);

            //Если среди них есть один или больше - выделяем первый
            if (контролы_в_области_выделения.Count > 0)
            {
                // The first control found becomes current before the steps below, since the name,
                // the property panel and the tree sync all read `Данные.Текущий_контрол`.
                Данные.Текущий_контрол = контролы_в_области_выделения[0];
                Название_текущего_контрола = Данные.Текущий_контрол.Наименование;
                Сброс_высоты_строк();
                Задать_свойства_текущего_контрола();
                Синхронизировать_выделение_дерева_контролов();
                if(Поле_свойств_пульта is not null)
                    Поле_свойств_пульта.IsEnabled = true;
                return;
            }
            //Иначе - сбрасываем все изменения в области свойств контрола
            Сбросить_настройки_текущего_контрола();
            Сбросить_выделение_дерева_контролов();
        }

        #endregion
    }
}
