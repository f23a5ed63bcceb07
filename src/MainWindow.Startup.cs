/*
 * Startup code for the main window. Инициализация_приложения runs setup in a fixed order, creates
 * the project table and enables file drop. It also subscribes to "OnSettingsChanged", whose
 * handler reconciles Данные.Устройства with each incoming device array: it removes missing
 * devices, adds and sets up new ones, reorders to match the array and refreshes the device-log
 * list. A dropped .mv file and the project name chosen at load both end in Открыть_проект. The
 * remaining members build WPF bindings, table cell templates registered as window resources, and
 * per-device buttons placed in rows of the grid inside Выбор_окна.
 */
using MViewer.Core.Classes;
using MViewer.Core.Helpers;
using MViewer.Services;
using MViewer.Окно_заставка.Viev;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Converter;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Design.CustomControls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using UIElement = System.Windows.UIElement;
using FontWeights = System.Windows.FontWeights;
using ReactiveUI;
using MViewer.LogService;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using Color2 = System.Windows.Media.Color;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;
using DataTable = System.Data.DataTable;
using Encoding = System.Text.Encoding;
using IDataObject = System.Windows.IDataObject;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Point = System.Windows.Point;
using STextBox = System.Windows.Controls.TextBox;

namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Rebinds the progress bar and its text label to the given progress object, and does
        /// nothing if either control does not exist yet. Because clearing comes before the null
        /// check, a null прогресс leaves both controls with no bindings at all. Both controls share
        /// one visibility binding instance.
        /// </summary>
        private void Привязка_прогресса(Прогресс_класс прогресс)
        {
            if (Прогресс_проценты == null || Прогресс_текст == null)
                return;

            // Clear existing bindings first to avoid conflicts
            BindingOperations.ClearAllBindings(Прогресс_проценты);
            BindingOperations.ClearAllBindings(Прогресс_текст);

            // A null argument still counts as a valid call: the controls are simply left detached
            // from any earlier progress object.
            if (прогресс == null)
                return;

            // Create bindings
            var visibilityBinding = Привязка_видимости_прогресса(прогресс);
            // If no visibility binding is produced, the controls stay unbound rather than getting
            // value bindings without visibility control.
            if (visibilityBinding == null)
                return;

            // The bar's value follows Значение one way, through Привязка_значения_прогресса.
            Прогресс_проценты.SetBinding(RangeBase.ValueProperty, Привязка_значения_прогресса(прогресс));
            Прогресс_проценты.SetBinding(VisibilityProperty, visibilityBinding);

            // The label is bound through BindingOperations.SetBinding, with its Content taken from
            // the text binding and its visibility from the same binding object as the bar.
            BindingOperations.SetBinding(Прогресс_текст, ContentProperty, Привязка_текста_прогресса(прогресс));
            BindingOperations.SetBinding(Прогресс_текст, VisibilityProperty, visibilityBinding);

            // The progress object's Видимость is reset to Hidden only after all the bindings are
            // in place.
            прогресс.Видимость = Visibility.Hidden;
        }

        /// <summary>
        /// Runs each binding setup step in sequence. It is called from Инициализация_приложения
        /// after Инициализация_окон and Инициализация_экземпляров and before
        /// Инициализация_таймеров.
        /// </summary>
        private void Инициализация_привязок()
        {
            Logger.Debug("Initialization привязок");
            MViewerVersionBinding();
            Привязка_кнопки_проекта_главного_окна();
            Привязка_строки_состояния();
            Привязка_кнопки_сохранить_проект();
            Привязка_дерева_параметров_пульта();
            Привязка_дерева_параметров_лога();
            Привязка_дерева_параметров_редактора();
            Привязка_таблицы_и_дерева_параметров();
        }

        /// <summary>
        /// The order matters here. Bindings are set up only after static properties, windows and
        /// instances are initialized, and the project table is added after all five steps.
        /// </summary>
        private void Инициализация_приложения()
        {
            Инициализация_статических_свойств();
            Инициализация_окон();
            Инициализация_экземпляров();
            Инициализация_привязок();
            Инициализация_таймеров();

            // Создаётся таблица для проекта
            Добавить_таблицу(Данные.Меню_проекта);

            // Drop is enabled for the whole window. MainWindow_Drop then filters out everything
            // except .mv files.
            AllowDrop = true;
            Drop += MainWindow_Drop;

            // Добавление устройства
            MessageBus.Current.Listen<Устройство[]>("OnSettingsChanged").Subscribe(devices =>
            {
                // Ensure Устройства is initialized
                if (Данные.Устройства == null)
                {
                    // The collection is created on demand so that the removal, addition and
                    // reordering below can run even if nothing has filled it yet.
                    Данные.Устройства = new ObservableCollection<Устройство>();
                }

                // Удалить устройства, которых нет в полученном массиве
                foreach (var device in Данные.Устройства.ToArray())
                {
                    // The loop walks a ToArray snapshot so that Удаление_устройства can change the
                    // collection while it runs. IndexOf is read from the live collection, so the
                    // index reflects positions after any earlier removal in this loop.
                    var i = Данные.Устройства.IndexOf(device);
                    if (!devices.Contains(device))
                    {
                        Удаление_устройства(device, i);
                    }
                }
                
                // Добавить новые устройства
                foreach (var device in devices)
                {
                    // Обновляем название устройства с помощью конвертера при добавлении
                    if (DeviceNameConverters.DeviceToName.Convert(device, typeof(Устройство), null, System.Globalization.CultureInfo.InvariantCulture) is string newDeviceName)
                    {
                        // ViewName is refreshed for every device in the message, including ones
                        // already in the collection, but only when the converter returns a string.
                        device.ViewName = newDeviceName;
                    }

                    // A connection attempt is made for every device with HasCheckedConnect set,
                    // including devices already present. A failure is only logged, and the device
                    // is still processed and added.
                    if (device.Connection.HasCheckedConnect)
                    {
                        try
                        {
                            device.Connection.Connect();
                        }
                        catch (Exception connectionException)
                        {
                            Logger.Warn($"Ошибка подключения устройства {device}: {connectionException.Message}");
                        }
                    }

                    // Only devices not already in the collection go through this setup. The index
                    // passed on is Count - 1, the position just appended.
                    // Данные.Текущее_устройство ends up as the last new device in the array, and
                    // the two oscilloscope calls rerun once for each new device.
                    if (!Данные.Устройства.Contains(device))
                    {
                        Данные.Устройства.Add(device);
                        var i = Данные.Устройства.Count - 1;
                        Перенос_параметров_из_ветвей(device.Ветви, device.Параметры, i);
                        Коррекция_нового_номера_устройства(device);
                        Скопировать_дерево_на_пульт(device);
                        Создать_шаблон_для_сервера(i);
                        Добавить_таблицу(device);
                        Данные.Текущее_устройство = device;
                        Осциллограф.DfiAndOscilloscopeParsing();
                        Осциллограф.OscilloscopeBinding();
                    }
                }

                // Синхронизировать порядок вкладок с порядком в списке Устройства

                var oldSelectedDevice = Выделенное_устройство;
                
                // Each device is sorted by its position in the incoming array. A device missing
                // from the array gets -1 and sorts first. OrderBy is stable, so ties keep their
                // current order. Example: collection [A,B,C] with array [C,A,B] gives keys 1,2,0
                // and the order [C,A,B].
                var sortedDevices = Данные.Устройства
                    .OrderBy(device => Array.IndexOf(devices, device))
                    .ToList();

                // Проверяем, изменился ли порядок устройств
                if (!Данные.Устройства.SequenceEqual(sortedDevices))
                {
                    // Обновляем порядок устройств в основной коллекции
                    Данные.Устройства.Clear();
                    // Clear plus re-adding rewrites the collection in sorted order. The selection
                    // was captured before this step and is handed to
                    // SynchronizeDeviceTablesAfterSorting.
                    foreach (var device in sortedDevices)
                    {
                        Данные.Устройства.Add(device);
                    }

                    // Синхронизируем порядок вкладок с порядком в списке Устройства
                    SynchronizeDeviceTablesAfterSorting(oldSelectedDevice);
                }

                // The device-log view model's list is rebuilt from scratch on every message, so it
                // matches the final contents and order of Данные.Устройства.
                Данные.DeviceLog_VM.Devices.Clear();
                Данные.DeviceLog_VM.Devices.AddRange(Данные.Устройства);
                // The log's current device is set only when it has none and the main window's
                // selection is not the project menu entry. An existing log selection is never
                // overwritten here.
                if (Данные.Главное_окно?.Выделенное_устройство != Данные.Меню_проекта && Данные.DeviceLog_VM.Текущее_устройство == null)
                {
                    Данные.DeviceLog_VM.Текущее_устройство = Данные.Главное_окно?.Выделенное_устройство;
                }
            });
        }

        /// <summary>
        /// Only the first dropped path is used, and only if its extension is .mv in any letter
        /// case. Any other drop is ignored.
        /// </summary>
        private async void MainWindow_Drop(object sender, DragEventArgs e)
        {
            // If the drop carries no file list, the cast yields null and the next check returns.
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files == null || files.Length == 0)
                return;

            var filePath = files[0];
            var ext = Path.GetExtension(filePath);
            // invalid extension
            if (!ext.Equals(".mv", StringComparison.OrdinalIgnoreCase))
                return;

            // The save prompt and the stop step run only when a project with a non-empty file path
            // is already loaded. Otherwise the dropped file opens directly.
            if (Данные.Состояние_приложения != null && Данные.Состояние_приложения.Путь_к_файлу != null && Данные.Состояние_приложения.Путь_к_файлу != "")
            {
                // If the user cancels the save prompt, the running project goes on and the new
                // file is not opened.
                var saveResult = Сохранение_проекта_перед_открытием();

                if (!saveResult)
                    return;
                // The current project is stopped only after the save prompt returns true, so a
                // cancelled prompt leaves it untouched.
                Остановить_работу_проекта();
            }

            await Открыть_проект(filePath);
            
            // Обновить путь к файлу проекта в состоянии приложения
            if (Данные.Состояние_приложения != null)
            {
                // The stored path is updated only after Открыть_проект has finished awaiting.
                Данные.Состояние_приложения.Путь_к_файлу = filePath;
            }
        }
        /// <summary>
        /// Tree items get their children from a "Nodes" property on each item, and their visuals
        /// from the factory returned by Текст_названия_ветки_дерева.
        /// </summary>
        private static HierarchicalDataTemplate Структура_дерева()
        {
            return new HierarchicalDataTemplate
            {
                ItemsSource = new Binding("Nodes"),

                VisualTree = Текст_названия_ветки_дерева()
            };
        }

        /// <summary>
        /// Disables the first context-menu item. A null tree, a missing menu, an empty menu, or a
        /// first item that is not a MenuItem leaves everything unchanged.
        /// </summary>
        private static void Сделать_неактивным_первый_пункт_контекстного_меню(TreeView дерево)
        {
            if (дерево?.ContextMenu is { } контекстное_меню &&
                контекстное_меню.Items.Count > 0 &&
                контекстное_меню.Items[0] is MenuItem item)
            {
                item.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds the factory for editable text cells. The text is two-way bound to Текущий_элемент
        /// and writes back on every keystroke. IsReadOnly is the inverse of Запись, read once
        /// (OneTime), so a later change to Запись does not change the cell's read-only state.
        /// </summary>
        private FrameworkElementFactory Текстовое_поле_ячейки_Значение()
        {
            var текст_поля = new FrameworkElementFactory(typeof(STextBox));
            текст_поля.SetBinding(TextBox.TextProperty, new Binding("Значение_и_формат.Значение.Текущий_элемент")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            // The caret is white because the background is transparent.
            текст_поля.SetValue(TextBoxBase.CaretBrushProperty, new SolidColorBrush(Colors.White));
            текст_поля.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding("Запись")
            {
                Mode = BindingMode.OneTime,
                Converter = new InversConverter()
            });
            текст_поля.SetValue(TagProperty, "Таблица");
            текст_поля.SetValue(BackgroundProperty, new SolidColorBrush(Colors.Transparent));
            текст_поля.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            текст_поля.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            // Key presses go to Изменение_текстовой_ячейки in addition to the two-way binding.
            текст_поля.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(Изменение_текстовой_ячейки));

            // Adds the foreground, tooltip and focus handlers shared with the other value cells.
            Вставить_общие_свойства_ячейке_значение(текст_поля);

            return текст_поля;
        }

        /// <summary>
        /// Shared setup for value cells. The foreground follows Шрифт.Цвет, the tooltip shows
        /// Ошибка_связи, and focus enter and leave call Начало_ввода_в_ячейку and
        /// Конец_ввода_в_ячейку. A null factory is ignored.
        /// </summary>
        private void Вставить_общие_свойства_ячейке_значение(FrameworkElementFactory ячейка)
        {
            if (ячейка == null)
                return;

            ячейка.SetBinding(ForegroundProperty, new Binding("Шрифт.Цвет")
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            ячейка.SetBinding(ToolTipProperty, new Binding("Ошибка_связи")
            {
                Mode = BindingMode.OneWay
            });
            ячейка.AddHandler(GotFocusEvent, new RoutedEventHandler(Начало_ввода_в_ячейку));
            ячейка.AddHandler(LostFocusEvent, new RoutedEventHandler(Конец_ввода_в_ячейку));
        }

        /// <summary>
        /// Visibility is bound to Полный_параметр once, so later changes to that property do not
        /// show or hide the cell.
        /// </summary>
        private static void Вставить_общее_свойство_отображение_ячейке_значение(FrameworkElementFactory ячейка)
        {
            ячейка?.SetBinding(VisibilityProperty, new Binding("Полный_параметр")
            {
                Mode = BindingMode.OneTime
            });
        }

        /// <summary>
        /// The item list is read once when the cell is created, so replacing Элементы afterwards
        /// does not update the cell.
        /// </summary>
        private static void Вставить_общее_свойство_источник_данных_ячейке_значение(FrameworkElementFactory ячейка)
        {
            ячейка?.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Значение_и_формат.Значение.Элементы")
            {
                Mode = BindingMode.OneTime
            });
        }
        /// <summary>
        /// Uses the same Текущий_элемент path as the text cell, two way and updated on every
        /// change, so the BinComboBox edits the same value.
        /// </summary>
        private static void Вставить_общее_свойство_выделенная_строчка_ячейке_значение(FrameworkElementFactory ячейка)
        {
            ячейка?.SetBinding(BinComboBox.SelectedItemsTextProperty, new Binding("Значение_и_формат.Значение.Текущий_элемент")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        /// <summary>
        /// Pairs each resource key with a freshly built cell factory. The "Отсутствует" entry
        /// deliberately carries a null template. Each call builds new factory objects.
        /// </summary>
        private Класс_шаблона[] Массив_шаблонов_ячеек_Значение()
        {
            return new Класс_шаблона[]
            {
                new Класс_шаблона("Ресурс_Значение_Отсутствует", null),
                new Класс_шаблона("Ресурс_Значение_Текст", Текстовое_поле_ячейки_Значение()),
                new Класс_шаблона("Ресурс_Значение_Массив", Поле_массива_ячейки_значение()),
                new Класс_шаблона("Ресурс_Значение_Комбо", Комбобокс_ячейки_значение()),

                new Класс_шаблона("Ресурс_Значение_Чек", ЧекКомбобокс_ячейки_значение()),
                new Класс_шаблона("Ресурс_Значение_Бин", БинКомбобокс_ячейки_значение())
            };
        }

        /// <summary>
        /// Adds each template to the window's Resources under its key. Keys that already exist are
        /// skipped, so a repeated call adds nothing and does not hit a duplicate-key Add. Null
        /// entries and null names are skipped.
        /// </summary>
        private void Инициализация_шаблонов_ячеек()
        {
            Logger.Debug("Создание шаблона ячеек");
            var шаблоны_ячеек = Массив_шаблонов_ячеек_Значение();
            if (шаблоны_ячеек == null)
                return;

            foreach (var шаблон in шаблоны_ячеек)
            {
                var название_ресурса = шаблон?.Название_ресурса;
                if (название_ресурса != null && Resources.Contains(название_ресурса) == false)
                {
                    Resources.Add(название_ресурса, шаблон.Шаблон);
                }
            }
        }

        private void Закрыть_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Закрыть главное окно");
            Close();
        }

        private void Свернуть_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Свернуть главное окно");
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Any exception from Process.Start is swallowed, so nothing is reported if the folder
        /// cannot be opened.
        /// </summary>
        private void ShowMViewerDirectory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(ProjectInformationHelper.MyDocumentsDirectory);
            }
            catch { }
        }

        private void Развернуть_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Развернуть главное окно");
            // Toggles between maximized and normal. A minimized window also goes to maximized.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Runs once the window has loaded. When the LastProjectLoad setting is on,
        /// SetNewOpensProjectName runs first. The recent-projects menu is always refreshed. An
        /// empty project name ends here, but the finally block still closes the preloader. An open
        /// failure is logged and shown in a message box, and the preloader is closed on every path.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Properties.Settings.Default.LastProjectLoad)
                    SetNewOpensProjectName();

                Обновить_меню_последних_проектов();

                if (string.IsNullOrWhiteSpace(Название_открываемого_проекта))
                    return;

                Logger.Info($"Window_Loaded: Запуск проекта \"{Название_открываемого_проекта}\"");
                // The preloader is hidden before the await so it is not shown during opening; it
                // is closed later in finally.
                preloaderWindow.Hide();

                await Открыть_проект(Название_открываемого_проекта);
            }
            catch (Exception ex)
            {
                Logger.Error($"Window_Loaded: Не удалось открыть проект \"{Название_открываемого_проекта}\". Исключение: {ex}");
                MessageBox.Show("Не удалось открыть проект", "Проект", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                preloaderWindow.Close();
                Logger.Info("Приложение инициализировано");
            }
        }
        
        /// <summary>
        /// The binding path is the menu title plus "_активна". For example, the title "Копировать"
        /// gives the path "Копировать_активна" on the given menu object.
        /// </summary>
        private static Binding Биндинг_активности_пункта_контекстного_меню(string Заголовок, Личное_меню.Класс_личного_меню личное_меню)
        {
            return new Binding
            {
                Source = личное_меню,
                Path = new PropertyPath(Заголовок + "_активна"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        private static Binding Привязка_активности_пункта_контекстного_меню(string Заголовок, Личное_меню.Класс_личного_меню личное_меню)
        {
            var binding = Биндинг_активности_пункта_контекстного_меню(Заголовок, личное_меню);
            if (binding == null)
                return null;

            // Four titles whose derived property names would not match are remapped to fixed
            // paths. For example, "Добавить в журнал параметров" maps to Копировать_активна. Every
            // other title keeps the concatenated path.
            switch (Заголовок)
            {
                case "Добавить на график":
                    binding.Path = new PropertyPath("На_график_активна");
                    break;
                case "Добавить на пульт":
                    binding.Path = new PropertyPath("На_пульт_активна");
                    break;
                case "Добавить в журнал устройства":
                    binding.Path = new PropertyPath("В_журнал_активна");
                    break;
                case "Добавить в журнал параметров":
                    binding.Path = new PropertyPath("Копировать_активна");
                    break;
            }

            return binding;
        }

        /// <summary>
        /// The tooltip binding uses the device's Подсказка with the default binding mode.
        /// </summary>
        public static Binding Привязка_подсказки_устройства(Устройство устройство)
        {
            return new Binding
            {
                Source = устройство,
                Path = new PropertyPath("Подсказка"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// The device is stored as DataContext because Обновить_выделение_кнопок_устройств matches
        /// buttons to the selected device by that value. The text and the tooltip each get their
        /// own binding from Привязка_текста_кнопки_Название, and long names are trimmed with an
        /// ellipsis.
        /// </summary>
        private Button Кнопка_растянуть(Устройство устройство)
        {
            var button = new Button()
            {
                Padding = new Thickness(5, 0, 5, 0),
                Height = 30,
                Margin = new Thickness(0, 0, 0, 5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                DataContext = устройство
            };

            var textBlock = new TextBlock()
            {
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, Привязка_текста_кнопки_Название(устройство));
            BindingOperations.SetBinding(button, ToolTipProperty, Привязка_текста_кнопки_Название(устройство));
            button.Content = textBlock;
            button.Click += Растянуть_Click;

            return button;
        }

        /// <summary>
        /// Only buttons in column 1 and below row 0 are treated as device buttons. The button whose
        /// DataContext is the same reference as selectedDevice is highlighted. All others have
        /// their local values cleared so they fall back to style or default values, and this
        /// includes BorderThickness even though it is not set here.
        /// </summary>
        private void Обновить_выделение_кнопок_устройств(Устройство selectedDevice)
        {
            var grid = (Выбор_окна as Decorator)?.Child as Grid;
            if (grid == null)
                return;

            foreach (var child in grid.Children)
            {
                if (child is Button button &&
                    Grid.GetColumn(button) == 1 &&
                    Grid.GetRow(button) > 0)
                {
                    // Проверяем, является ли кнопка выделенной
                    if (button.DataContext == selectedDevice)
                    {
                        // Alpha 0x33 is 51 of 255, which makes the blue fill about 20% opaque.
                        button.Background = new SolidColorBrush(Color.FromArgb(0x33, 0x26, 0xA0, 0xDA));
                        button.BorderBrush = new SolidColorBrush(Colors.DeepSkyBlue);
                        button.FontWeight = FontWeights.SemiBold;
                    }
                    else
                    {
                        button.ClearValue(Control.BackgroundProperty);
                        button.ClearValue(Control.BorderBrushProperty);
                        button.ClearValue(Control.BorderThicknessProperty);
                        button.ClearValue(Control.FontWeightProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a fixed 35-pixel row and puts the device button in column 1 of that new last
        /// row. If the grid starts with one row, the first device button lands in row 1, which
        /// matches both the row &gt; 0 filter and the row − 1 device-index mapping used by the
        /// rename handler.
        /// </summary>
        private void Добавить_Кнопку_Растянуть(Устройство device)
        {
            var button = Кнопка_растянуть(device);
            if (button == null)
                return;
            if ((Выбор_окна as Decorator)?.Child is not Grid grid)
                return;
            var rowDefinition = new RowDefinition
            {
                Height = new GridLength(35, GridUnitType.Pixel),
                MinHeight = 35,
                MaxHeight = 35
            };
            grid.RowDefinitions.Add(rowDefinition);
            grid.Children.Add(button);
            Grid.SetRow(button, grid.RowDefinitions.Count - 1); // Новая строка
            Grid.SetColumn(button, 1); // Кнопка внутри Border
        }

        /// <summary>
        /// Attaches a click handler chosen by the item title. Записать заводские, Записать всё,
        /// Считать всё and Об устройстве also get IsEnabled bound to the connection binding from
        /// Привязка_кнопки_Подключено. A null item returns early, and an unknown title gets neither
        /// a handler nor a binding.
        /// </summary>
        private void Добавить_событие_кнопке_меню_устройства(MenuItem Кнопка_контекст_Меню_Устройства, string Название, ConnectionViewModel настройки)
        {
            if (Кнопка_контекст_Меню_Устройства == null)
                return;

            var подключение_привязка = Привязка_кнопки_Подключено(настройки);

            switch (Название)
            {
                case "Открыть":
                    Кнопка_контекст_Меню_Устройства.Click += Кнопка_Открыть_Click;
                    break;
                case "Сохранить":
                    Кнопка_контекст_Меню_Устройства.Click += Кнопка_Сохранить_таблицу_Click;
                    break;

                case "Записать заводские":
                    Кнопка_контекст_Меню_Устройства.SetBinding(IsEnabledProperty, подключение_привязка);
                    Кнопка_контекст_Меню_Устройства.Click += Кнопка_Записать_заводские_Click;
                    break;

                case "Записать всё":
                    Кнопка_контекст_Меню_Устройства.SetBinding(IsEnabledProperty, подключение_привязка);
                    Кнопка_контекст_Меню_Устройства.Click += Кнопка_Записать_Всё_Click;
                    break;

                case "Считать всё":
                    Кнопка_контекст_Меню_Устройства.SetBinding(IsEnabledProperty, подключение_привязка);
                    Кнопка_контекст_Меню_Устройства.Click += Кнопка_Считать_Всё_Click;
                    break;

                case "Редактировать":
                    Кнопка_контекст_Меню_Устройства.Click += OpenParametersTableEditorWindow_Click;
                    break;

                case "Переименовать":
                    Кнопка_контекст_Меню_Устройства.Click += Переименовать_устройство_главного_окна_Click;
                    break;

                case "Об устройстве":
                    Кнопка_контекст_Меню_Устройства.SetBinding(IsEnabledProperty, подключение_привязка);
                    Кнопка_контекст_Меню_Устройства.Click += Кнопка_Об_устройстве_Click;
                    break;
            }
        }

        /// <summary>
        /// Walks from the clicked item to its parent MenuItem, then to the Menu, and takes the
        /// Menu's grid row minus one as the device index. For example, row 3 gives index 2, the
        /// third device. Any unexpected parent type or out-of-range index returns silently.
        /// </summary>
        private void Переименовать_устройство_главного_окна_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menuItem))
                return;
            if (!(menuItem.Parent is MenuItem innerMenuItem))
                return;
            if (!(innerMenuItem.Parent is Menu menu))
                return;

            var row = Grid.GetRow(menu);
            var deviceIndex = row - 1;
            if (deviceIndex < 0 || Данные.Устройства == null || Данные.Устройства.Count <= deviceIndex)
                return;
            var device = Данные.Устройства[deviceIndex];
            if (device == null)
                return;
            Открыть_окно_переименования_устройства_главного_окна(device);
        }

        /// <summary>
        /// The name, the device and the kind of object being renamed are stored on
        /// Группа_личного_меню before the window opens. Activate after Show brings an already open
        /// window to the front.
        /// </summary>
        private void Открыть_окно_переименования_устройства_главного_окна(Устройство устройство)
        {
            if (Окно_переименовать == null || Данные.Группа_личного_меню == null || устройство == null)
                return;
            Данные.Группа_личного_меню.Название = устройство.Название;
            Данные.Группа_личного_меню.Переименовываемое_устройство = устройство;
            Данные.Группа_личного_меню.Переименовываемый_объект = Переименовываемые_объекты.Устройство_главного_окна;
            Окно_переименовать.Show();
            Окно_переименовать.Activate();
        }

        /// <summary>
        /// Builds an 18 by 18 image from the "Settings" application resource. FindResource throws
        /// if that key is missing.
        /// </summary>
        private static Image Новая_иконка()
        {
            return new Image
            {
                Width = 18,
                Height = 18,
                Source = (ImageSource)Application.Current.FindResource("Settings"),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
        }

        /// <summary>
        /// A one-way binding to the progress object's Значение, named through nameof so a rename of
        /// that property stays in step.
        /// </summary>
        private static Binding Привязка_значения_прогресса(Прогресс_класс прогресс)
        {
            return new Binding()
            {
                Source = прогресс,
                Path = new PropertyPath(nameof(Прогресс_класс.Значение)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }


    }
}
