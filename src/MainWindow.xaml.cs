/*
 * Wires up the main device table's column-visibility menu, the signal generator window with its
 * device subscriptions, and the window's startup sequence. Hidden column headers are saved in
 * application settings as one pipe-separated string and applied again once the XAML columns exist.
 * The signal generator window is created on demand and reused while it is still among the
 * application's open windows. Its scheduler and validation service are kept here, so device-list
 * changes and main-window closing can stop generators. The constructor shows the preloader, hooks
 * SourceInitialized for the size-limit message hook and the CPU loader, and then runs application
 * initialization.
 */
using MViewer.Connection.Views;
using MViewer.LogService;
using MViewer.SignalGenerator.Generators;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;
using MViewer.SignalGenerator.ViewModels;
using MViewer.SignalGenerator.Views;
using MViewer.Классы.Приложение;
using MViewer.Классы.Сервер;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Личное_меню;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Core.Classes;
using MViewer.Core.Helpers;
using MViewer.Settings.Views;
using MViewer.Окно_заставка.Viev;
using MViewer.О_программе.Viev;
using MViewer.Properties;
using MViewer.Services;
using Microsoft.Win32;
using NPOI.HSSF.Record;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Microsoft.Extensions.DependencyInjection;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Screen = System.Windows.Forms.Screen;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using MViewer.Классы.График;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
  {
        /// <summary>
        /// Field initializers run before the constructor body, so these three windows are created
        /// before the preloader is shown.
        /// </summary>
        public Окно_заставка.Viev.PreloaderWindow preloaderWindow = new PreloaderWindow();
    public О_программе.Viev.AboutProgramWindow aboutProgramWindow = new О_программе.Viev.AboutProgramWindow();
    public Connection.Views.SettingsWindow ConnectionSettingsWindow = new Connection.Views.SettingsWindow();
    private readonly List<string> цвета = new List<string>
    {
      "#0085ad", "#84bd00", "#ffd616", "#ff006f",
      "#ef9020", "#96cbb3", "#ffe17d", "#9c6bff",
      "#a51890", "#fc3205", "#00d9ff", "#009f4d",
      "#e990ab", "#949483", "#f47b7b", "#ff0000",
      "#00ff00", "#ffff00"
    };

    /// <summary>
    /// Builds a context menu at the mouse pointer with one checkable item per table column,
    /// followed by a separator and a "Показать все" item, then opens it.
    /// </summary>
    private void Показать_меню_столбцов_таблицы()
    {
      ContextMenu menu = new ContextMenu
      {
        PlacementTarget = Таблица_устройства_главного_окна,
        Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint
      };

      // Ordering by DisplayIndex makes the menu follow the on-screen column order after the user
      // drags columns, not the declaration order.
      foreach (DataGridColumn column in Таблица_устройства_главного_окна.Columns.OrderBy(c => c.DisplayIndex))
      {
        // A null header becomes the empty string, the same key that the restore and save methods
        // use, so all three agree on a column's identity.
        string header = column.Header?.ToString() ?? string.Empty;
        // The column named by Нескрываемый_столбец gets a disabled item, so it cannot be unchecked
        // here. StaysOpenOnClick lets several columns be toggled without reopening the menu.
        MenuItem item = new MenuItem
        {
          Header = header,
          Foreground = Brushes.White,
          IsCheckable = true,
          IsChecked = column.Visibility == Visibility.Visible,
          IsEnabled = header != Нескрываемый_столбец,
          StaysOpenOnClick = true
        };

        // Each lambda captures its own column and item, because the foreach variable is fresh on
        // every pass. Settings are saved after every single toggle.
        item.Click += (_, _) =>
        {
          column.Visibility = item.IsChecked ? Visibility.Visible : Visibility.Collapsed;
          Сохранить_видимость_столбцов_таблицы();
        };

        menu.Items.Add(item);
      }

      menu.Items.Add(new Separator());

      MenuItem showAll = new MenuItem
      {
        Header = "Показать все",
        Foreground = Brushes.White
      };

      // Makes every column visible again. The save that follows writes an empty string, so nothing
      // is hidden on the next start.
      showAll.Click += (_, _) =>
      {
        foreach (DataGridColumn column in Таблица_устройства_главного_окна.Columns)
        {
          column.Visibility = Visibility.Visible;
        }

        Сохранить_видимость_столбцов_таблицы();
      };

      menu.Items.Add(showAll);
      // Setting IsOpen shows the menu at once. No ContextMenu property is assigned, so the menu
      // exists only until it closes.
      menu.IsOpen = true;
    }

    /// <summary>
    /// Applies the saved hidden-column list to the table. If the table field is still null, nothing
    /// happens.
    /// </summary>
    private void Восстановить_видимость_столбцов_таблицы()
    {
      if (Таблица_устройства_главного_окна == null)
      {
        return;
      }

      // Splits a value such as "Код|Запись" into two headers. A null or empty setting yields no
      // entries, and RemoveEmptyEntries drops the blanks in a value like "A||B".
      string[] hiddenColumns = (Properties.Settings.Default.HiddenMainTableColumns ?? string.Empty)
        .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

      foreach (DataGridColumn column in Таблица_устройства_главного_окна.Columns)
      {
        string header = column.Header?.ToString() ?? string.Empty;
        // Every column is set explicitly, so columns not in the list become visible. The
        // unhideable column stays visible even if the saved string names it.
        column.Visibility = header != Нескрываемый_столбец && hiddenColumns.Contains(header)
          ? Visibility.Collapsed
          : Visibility.Visible;
      }
    }

    private void Сохранить_видимость_столбцов_таблицы()
    {
      // Stores the headers of every column that is not Visible, whether Collapsed or Hidden,
      // joined with "|". For example, hiding "Код" and "Запись" stores "Код|Запись".
      Properties.Settings.Default.HiddenMainTableColumns = string.Join(
        "|",
        Таблица_устройства_главного_окна.Columns
          .Where(c => c.Visibility != Visibility.Visible)
          .Select(c => c.Header?.ToString() ?? string.Empty));
      // Save() writes the user settings immediately, so a crash after a toggle still keeps the
      // choice.
      Properties.Settings.Default.Save();
    }
    #region (панель. выбора) ВСЕ_ФОРМЫ

    /// <summary>
    /// The Closed handler clears _headerSelectionWindow, so the field does not keep pointing at a
    /// window that has already closed.
    /// </summary>
    private Constructor.View.ConstructorWindow Создать_окно_конструктора()
    {
      Constructor.View.ConstructorWindow constructorWindow = new Constructor.View.ConstructorWindow();
      constructorWindow.Closed += (_, _) => _headerSelectionWindow = null;
      return constructorWindow;
    }
    /// <summary>
    /// Returns the existing generator window while it is still open, after re-pointing
    /// subscriptions and refreshing its device list. Otherwise it builds a new window with a new
    /// scheduler, view model and services.
    /// </summary>
    private SignalGenerator.Views.SignalGeneratorWindow Получить_окно_генератора_сигналов()
    {
      // A closed WPF window drops out of Application.Current.Windows, so a stale reference fails
      // this check and a fresh window is built.
      if (Окно_генератор_сигналов != null && Application.Current.Windows.OfType<SignalGenerator.Views.SignalGeneratorWindow>().Contains(Окно_генератор_сигналов))
      {
        Обновить_подписки_генератора_сигналов();
        if (((FrameworkElement)Окно_генератор_сигналов).DataContext is SignalGenerator.ViewModels.SignalGeneratorWindowViewModel currentViewModel)
        {
          currentViewModel.RefreshDevices();
        }
        return Окно_генератор_сигналов;
      }

      // The scheduler and the view model get the same validation, log and generator instances, so
      // both see one consistent set of ten generators.
      SignalValidationService signalValidation = new SignalValidationService();
      SignalLogService signalLog = new SignalLogService();
      DeviceParameterWriter deviceParameterWriter = new DeviceParameterWriter();
      ISignalGenerator[] generators = new ISignalGenerator[]
      {
        new ConstantSignalGenerator(),
        new RampSignalGenerator(),
        new SineSignalGenerator(),
        new StepSignalGenerator(),
        new TriangleSignalGenerator(),
        new SawSignalGenerator(),
        new RandomSignalGenerator(),
        new NoiseSignalGenerator(),
        new SquareWaveSignalGenerator(),
        new CyclogramSignalGenerator()
      };
      SignalScheduler scheduler = new SignalScheduler(generators, deviceParameterWriter, signalValidation, signalLog);
      SignalGeneratorWindowViewModel viewModel = new SignalGeneratorWindowViewModel(scheduler, signalValidation, signalLog, generators);

      Окно_генератор_сигналов = new SignalGenerator.Views.SignalGeneratorWindow(viewModel);
      // These are kept so the stop helpers and the table context-menu check work through the same
      // scheduler and validator as the visible window.
      _signalGeneratorScheduler = scheduler;
      _signalGeneratorValidation = signalValidation;
      // Removing before adding keeps exactly one Closing handler, even when the generator window
      // is rebuilt several times.
      Closing -= MainWindowSignalGeneratorClosing;
      Closing += MainWindowSignalGeneratorClosing;
      Обновить_подписки_генератора_сигналов();
      return Окно_генератор_сигналов;
    }

    /// <summary>
    /// Keeps the CollectionChanged subscription on whatever collection Данные.Устройства currently
    /// holds. It detaches from a replaced collection so that collection no longer reaches the
    /// handler. It also re-adds the table's context-menu handler without doubling it.
    /// </summary>
    private void Обновить_подписки_генератора_сигналов()
    {
      // The ReferenceEquals check skips resubscribing when the collection object has not changed,
      // which avoids a second handler on the same collection.
      if (!ReferenceEquals(_signalGeneratorDevicesCollection, Данные.Устройства))
      {
        if (_signalGeneratorDevicesCollection != null)
        {
          _signalGeneratorDevicesCollection.CollectionChanged -= DevicesOnCollectionChangedForSignalGenerator;
        }

        _signalGeneratorDevicesCollection = Данные.Устройства;

        if (_signalGeneratorDevicesCollection != null)
        {
          _signalGeneratorDevicesCollection.CollectionChanged += DevicesOnCollectionChangedForSignalGenerator;
        }
      }

      if (Таблица_устройства_главного_окна != null)
      {
        Таблица_устройства_главного_окна.ContextMenuOpening -= ТаблицаПараметровOnContextMenuOpeningForSignalGenerator;
        Таблица_устройства_главного_окна.ContextMenuOpening += ТаблицаПараметровOnContextMenuOpeningForSignalGenerator;
      }
    }

    /// <summary>
    /// Builds the generator window eagerly at startup, so the scheduler and validator exist before
    /// the first table context menu opens.
    /// </summary>
    private void Инициализация_окна_Генератор_сигналов()
    {
      Получить_окно_генератора_сигналов();
    }

    private void Кнопка_генератор_сигналов_Click(object sender, RoutedEventArgs e)
    {
      SignalGenerator.Views.SignalGeneratorWindow window = Получить_окно_генератора_сигналов();
      Выбор_окна_в_меню(window, window, "Генератор сигналов");
    }

    /// <summary>
    /// Returns a parameter only when exactly one row is selected and that row is a Parameter. No
    /// selection, several rows or a non-Parameter row all give null.
    /// </summary>
    private Parameter Выбранный_параметр_таблицы_для_генератора()
    {
      if (Таблица_устройства_главного_окна?.SelectedItems is not IList selectedItems ||
        selectedItems.Count != 1 ||
        selectedItems[0] is not Parameter parameter)
      {
        return null;
      }

      return parameter;
    }

    private void Контекст_таблица_генератор_сигналов_Click(object sender, RoutedEventArgs e)
    {
      Parameter parameter = Выбранный_параметр_таблицы_для_генератора();
      // The IsSupportedParameter comparison with true also rejects the case where no validator
      // exists yet (null). All four checks match the ones that enable the context-menu item.
      if (parameter == null ||
        parameter.Полный_параметр != Visibility.Visible ||
        _signalGeneratorValidation?.IsSupportedParameter(parameter) != true ||
        Устройство_параметра_генератора(parameter) is not Классы.Устройство.Устройство device)
      {
        Logger.Warn("Не удалось открыть генератор сигналов: не выбран корректный параметр.");
        return;
      }

      SignalGenerator.Views.SignalGeneratorWindow window = Получить_окно_генератора_сигналов();
      // The target is set before the window is brought up, so it opens already pointed at this
      // device and parameter.
      window.SelectTarget(device, parameter);
      Выбор_окна_в_меню(window, window, "Генератор сигналов");
    }

    private void Остановить_все_генераторы_сигналов(string reason)
    {
      // The null-conditional makes this a no-op until a scheduler has been created.
      _signalGeneratorScheduler?.StopAll(reason);
    }

    private void Остановить_генераторы_устройства(Классы.Устройство.Устройство устройство, string reason = "")
    {
      // Stops only the generators bound to this device. The default reason is an empty string.
      _signalGeneratorScheduler?.StopByDevice(устройство, reason);
    }

    /// <summary>
    /// Stops all generators before force-closing their window. Clearing the field means nothing
    /// refers to the window after the main window closes.
    /// </summary>
    private void MainWindowSignalGeneratorClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      Остановить_все_генераторы_сигналов("закрытие приложения");
      Окно_генератор_сигналов?.ForceClose();
      Окно_генератор_сигналов = null;
    }

    private void DevicesOnCollectionChangedForSignalGenerator(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Remove and Replace carry the departing devices in OldItems, so only their generators are
      // stopped. A null OldItems is treated as empty.
      if (e.Action is NotifyCollectionChangedAction.Remove or NotifyCollectionChangedAction.Replace)
      {
        foreach (Классы.Устройство.Устройство device in e.OldItems?.OfType<Классы.Устройство.Устройство>() ?? Enumerable.Empty<Классы.Устройство.Устройство>())
        {
          Остановить_генераторы_устройства(device);
        }
      }

      // Parameters find their device by index in Данные.Устройства, and a Move changes indices. A
      // Reset carries no OldItems. In both cases every generator is stopped.
      if (e.Action is NotifyCollectionChangedAction.Move or NotifyCollectionChangedAction.Reset)
      {
        Остановить_все_генераторы_сигналов("изменение списка устройств");
      }

      // If there is no generator window, or its DataContext is not the expected view model, there
      // is no device list to refresh.
      if (Окно_генератор_сигналов?.DataContext is not SignalGeneratorWindowViewModel viewModel)
      {
        return;
      }

      // CollectionChanged can be raised from a non-UI thread. Off the window's thread, the refresh
      // is queued with BeginInvoke instead of being called directly.
      if (Окно_генератор_сигналов.Dispatcher.CheckAccess())
      {
        viewModel.RefreshDevices();
      }
      else
      {
        Окно_генератор_сигналов.Dispatcher.BeginInvoke(new Action(viewModel.RefreshDevices));
      }
    }

    /// <summary>
    /// Enables the table's "to signal generator" item under the same conditions that the click
    /// handler checks, so the item is active only when the click will succeed.
    /// </summary>
    private void ТаблицаПараметровOnContextMenuOpeningForSignalGenerator(object sender, ContextMenuEventArgs e)
    {
      Parameter parameter = Выбранный_параметр_таблицы_для_генератора();
      Классы.Устройство.Устройство device = parameter == null ? null : Устройство_параметра_генератора(parameter);
      if (Контекст_таблицы_в_генератор_сигналов == null)
      {
        return;
      }

      Контекст_таблицы_в_генератор_сигналов.IsEnabled = parameter != null &&
        device != null &&
        parameter.Полный_параметр == Visibility.Visible &&
        _signalGeneratorValidation?.IsSupportedParameter(parameter) == true;
    }

    /// <summary>
    /// Resolves a parameter's device by using Номер_устройства as an index into Данные.Устройства.
    /// With three devices, numbers 0 to 2 resolve, while 3 or -1 give null, as does a null
    /// parameter or collection.
    /// </summary>
    private static Классы.Устройство.Устройство Устройство_параметра_генератора(Parameter parameter)
    {
      if (parameter == null ||
        Данные.Устройства == null ||
        parameter.Номер_устройства < 0 ||
        parameter.Номер_устройства >= Данные.Устройства.Count)
      {
        return null;
      }

      return Данные.Устройства[parameter.Номер_устройства];
    }
    #endregion

    #region (панель. выбора) Устройство окна Работа с устройством

    private Классы.Устройство.Устройство _выделенноеУстройство;

    public Классы.Устройство.Устройство Выделенное_устройство
    {
      get => _выделенноеУстройство;
      // The setter always raises PropertyChanged, even when the same device is assigned again.
      set
      {
        _выделенноеУстройство = value;
        NotifyPropertyChanged("Выделенное_устройство");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged(string info)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }

    /// <summary>
    /// Twenty-five fixed header labels in a set order, from "Код" to "Eeprom".
    /// </summary>
    private readonly List<string> deviceHeaderCells = new List<string>
    {
      "Код",
      "Название параметра",
      "Значение параметра",
      "Единица измерения",
      "Тип параметра",
      "Вид параметра",
      "Адрес параметра",
      "Запись",
      "Минимальное значение",
      "Максимальное значение",
      "Заводское значение",
      "Коэффициент",
      "Размер параметра",
      "Строковые значения параметра",
      "Описание строковых значений/битов",
      "Скрытый",
      "Описание параметра",
      "Комментарии для пользователя",
      "Методика проверки",
      "Комментарии для разработчика",
      "Рекомендации (если что-то не работает)",
      "Дополнительно",
      "Дата изменения",
      "Автор проекта",
      "Eeprom"
    };
    #endregion

    public MainWindow()
    {
      // The preloader is shown first so it stays visible during the long initialization below.
      // SourceInitialized is subscribed before the handle exists, so the hook attaches when the
      // window source is created.
      preloaderWindow.Show();    
      SourceInitialized += Window_SourceInitialized;
      Инициализация_приложения();

      string programFilesX86Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
      string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
      // Looks in both Program Files folders for "MViewer <current numeric version>\MViewer.exe".
      bool appVersionEx =
        File.Exists(@$"{programFilesX86Path}\MViewer {ProjectInformationHelper.CurrentNumericVersion}\MViewer.exe") ||
        File.Exists(@$"{programFilesPath}\MViewer {ProjectInformationHelper.CurrentNumericVersion}\MViewer.exe");

      // The update button is shown only when the detected number is greater than the current
      // version and no install folder for the current version exists.
      if (Данные.Обновление_программы.Обнаруженное_число > Данные.Обновление_программы.Текущая_версия && appVersionEx != true)
      {
        NewAppVersionButton.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Runs the parameterless constructor first, then accepts only an existing file whose extension
    /// is exactly ".mv". The comparison is case-sensitive, so ".MV" is ignored.
    /// </summary>
    public MainWindow(string fileName) : this()
    {
      if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName) || System.IO.Path.GetExtension(fileName) != ".mv")
      {
        return;
      }

      Название_открываемого_проекта = fileName;
      SetLastProjectPath(fileName);
    }

    /// <summary>
    /// Each CPU-load callback stores the value, derives packet timing and success percentage, and
    /// then runs the log file work. The two try blocks keep a failure in one step from skipping the
    /// other.
    /// </summary>
    private void Инициализация_таймера_загруженности_цп()
    {
      CpuLoader.ValueChanged += value =>
      {
        try
        {
          Состояние состояние_приложения = Данные.Состояние_приложения;
          if (состояние_приложения == null)
          {
            // This return exits the whole callback, so the log file step is also skipped while no
            // application state exists.
            return;
          }
          состояние_приложения.CPLoadValue = value;
          Определить_время_пакета(состояние_приложения);
          Определить_процент_удачных_посылок(состояние_приложения);
        }
        catch (Exception ex)
        {
          Logger.Error($"Не удалось определить загруженность ЦП. Ошибка: {ex}");
        }

        try
        {
          Данные.Модель_лога?.Работа_с_файлами();
        }
        catch (Exception ex)
        {
          Logger.Error($"Не удалось выполнить операции с файлами лога. Ошибка: {ex}");
        }
      };
    }

    private void Инициализация_таймера_клиента()
    {
      // A 100 ms System.Timers timer starts disabled. Its Elapsed event runs on a thread-pool
      // thread, not the UI thread.
      Таймер_Клиент = new System.Timers.Timer(100);
      Таймер_Клиент.Elapsed += Таймер_Клиент_Tick;
      Таймер_Клиент.Enabled = false;
    }

    private void Инициализация_таймеров()
    {
      Инициализация_таймера_загруженности_цп();
      Инициализация_таймера_клиента();
      Инициализация_таймера_сохранения_проекта();
    }

    private void Инициализация_окна_Добавить_группу()
    {
      Новая_группа = new Добавить_группу();
    }

    private void Инициализация_окна_Переименовать_группу()
    {
      Окно_переименовать = new Переименовать_группу();
    }

    private void Инициализация_окна_Конструктор()
    {
      _headerSelectionWindow = Создать_окно_конструктора();
    }

    private void InitializingHelpWindows()
    {
      AppVersion = new AppVersionWindow();
      HotKey = new HotKeyWindow();
    }

    private void InitializingSettingsWindow()
    {
      settingsWindow = new MViewer.Settings.Views.SettingsWindow();
    }

    private void Инициализация_окон()
    {
      Logger.Debug("Инициализация окон");
      Инициализация_окна_Лога();
      Инициализация_окна_Добавить_группу();
      Инициализация_окна_Переименовать_группу();
      Инициализация_окна_карта_сети();
      Инициализация_окна_График();
      Инициализация_окна_Конструктор();
      Инициализация_окна_Осциллограф();
      Инициализация_окна_Пульт();
      Инициализация_окна_Генератор_сигналов();
      InitializingHelpWindows();
      InitializingSettingsWindow();
      Инициализация_окна_Редактор_кода();
    }

    #region (панель. выбора) Сервер


    private static void Инициализация_данных_сервера()
    {
      // Starts the client disconnected, with a new HttpClient, no MV_ID, every wait and ready flag
      // false, and empty lists.
      Данные.Шаблоны_для_сервера = new List<Шаблон_устройства_для_сервера>();
      Данные.Данные_клиента = new Класс_клиента
      {
        Клиент = new HttpClient(),
        Клиент_подключен = false,
        Ждём_поток_записи = false,
        Ждём_поток_чтения = false,
        MV_ID = null,
        Запрос_пользователя = "",
        Лист_считанных_значений = new List<Значение_по_адресу>(),
        Ответ_чтения_готов = false,
        Список_адресов = new List<string>()
      };
    }

    #endregion (панель. выбора) Сервер

    #region (панель. выбора) Ширина_дерева_и_таблицы

    private static void Инициализация_размеров_элементов_главного_окна()
    {
      // Starting widths for the tree, table, splitter and device-selection panel.
      Данные.Размеры_элементов = new Размер
      {
        Ширина_дерева = 250,
        Ширина_таблицы = 1300,
        Ширина_сплиттера = 6,
        Окно_выбора_устройств = 200
      };
    }

    #endregion (панель. выбора) Ширина_дерева_и_таблицы

    private void Инициализация_цветов_значений()
    {
      Белый_цвет = Замороженная_кисть(Colors.White);
      Оранжевый_цвет = Замороженная_кисть(Colors.OrangeRed);
    }

    private void Инициализация_потоков()
    {
      // FindResource throws if the key is missing. The as-cast yields null if the resource exists
      // but is not a BackgroundWorker.
      Поток_чтения = FindResource("Поток_чтения") as BackgroundWorker;
      Поток_записи = FindResource("Поток_записи") as BackgroundWorker;
    }

    private static void Инициализация_приоритета_процесса_программы()
    {
      WinApi.TimeBeginPeriod(1);
      // RealTime is the highest Windows priority class. DoEvents then processes any Windows Forms
      // messages that are waiting.
      Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.RealTime;
      System.Windows.Forms.Application.DoEvents();
    }
    private void Инициализация_размеров_главного_окна()
    {
    }

    private void Инициализация_графических_элементов_главного_окна()
    {
      // InitializeComponent must come first, because every following line uses named XAML elements
      // or the table's columns.
      InitializeComponent();
      WindowDragRestoreBehavior.Attach(this, 40);
      if (Таблица_устройства_главного_окна != null)
      {
        // Caps the table height at the primary screen's height.
        Таблица_устройства_главного_окна.MaxHeight = SystemParameters.PrimaryScreenHeight;
      }
      Восстановить_видимость_столбцов_таблицы();
      // Attaches the table's context-menu handler now that the table exists. The earlier call from
      // window creation may have run before the table was built.
      Обновить_подписки_генератора_сигналов();
    }

    /// <summary>
    /// Server data and sizes are set before the XAML is loaded, and the worker threads are looked
    /// up only after it has loaded.
    /// </summary>
    private void Инициализация_экземпляров()
    {
      Logger.Debug("Initialization экземпляров");
      Инициализация_данных_сервера();
      Инициализация_размеров_элементов_главного_окна();
      Инициализация_шаблонов_ячеек();
      Инициализация_графических_элементов_главного_окна();
      Инициализация_приоритета_процесса_программы();
      Инициализация_размеров_главного_окна();
      Инициализация_потоков();
      Инициализация_цветов_значений();
    }

    private static void Инициализация_статических_свойств()
    {
      Logger.Debug("Initialization статических свойств");
      Данные.Индекс_обновляемого_устройства = -1;
      // Assigning a new collection here is the case that Обновить_подписки_генератора_сигналов
      // handles by reference comparison, moving the generator subscription to it.
      Данные.Устройства = new System.Collections.ObjectModel.ObservableCollection<Классы.Устройство.Устройство>();
      Данные.Считываемые_параметры = new List<Читаемый_Записываемый_параметр>();
      Данные.Записываемые_параметры = new List<Читаемый_Записываемый_параметр>();
      Данные.Состояние_приложения = new Состояние();

      Данные.Меню_проекта = Новое_меню_проекта();
    }


    #region Методы WndProc для ограничения максимального развернутого окна размерами десктопа

    private void Window_SourceInitialized(object sender, EventArgs e)
    {
      // The window handle exists at SourceInitialized, so the message hook can be attached here
      // and not earlier.
      var mainWindowSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
      mainWindowSource?.AddHook(WindowProc);
      CpuLoader.Start(2000);
    }

    private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      const int WM_GETMINMAXINFO = 0x0024;

      // Windows sends WM_GETMINMAXINFO when it queries size limits, for example on maximize.
      // Setting handled stops WPF's default processing of this message.
      if (msg == WM_GETMINMAXINFO)
      {
        Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
        handled = true;
      }

            return IntPtr.Zero;
    }

    #endregion    
    /// <summary>
    /// Pairs each tree context-menu item with its IsEnabled binding. The "Вырезать" and "Добавить"
    /// bindings are each shared by several items, and the others are built per item.
    /// </summary>
    private IEnumerable<(MenuItem контекст, Binding привязка)> Массив_привязок_контекстного_меню_дерева(Класс_личного_меню личное_меню)
    {
      Binding enableWhenDeviceOrGroupSelected = Биндинг_активности_пункта_контекстного_меню(
        "Вырезать",
        личное_меню);
      Binding enableForAnySelection = Биндинг_активности_пункта_контекстного_меню(
        "Добавить",
        личное_меню);

      return new[]
      {
        (Контекст_дерева_вырезать, enableWhenDeviceOrGroupSelected),
        (Контекст_дерева_копировать, Привязка_активности_пункта_контекстного_меню(
          "Копировать",
          личное_меню)),
        (Контекст_дерева_вставить, Привязка_активности_пункта_контекстного_меню(
          "Вставить",
          личное_меню)),
        (Контекст_дерева_удалить, enableWhenDeviceOrGroupSelected),
        (Контекст_дерева_удалить_всё, enableForAnySelection),
        (Контекст_дерева_переименовать, enableWhenDeviceOrGroupSelected),
        (Контекст_дерева_добавить_группу, enableForAnySelection),
        (Контекст_дерева_на_график, Привязка_активности_пункта_контекстного_меню(
          "Добавить на график",
          личное_меню)),
        (Контекст_дерева_на_пульт, Привязка_активности_пункта_контекстного_меню(
          "Добавить на пульт",
          личное_меню)),
        (Контекст_дерева_в_журнал, Привязка_активности_пункта_контекстного_меню(
          "Добавить в журнал устройства",
          личное_меню)),
        (Контекст_дерева_в_лог, Привязка_активности_пункта_контекстного_меню(
          "Добавить в журнал параметров",
          личное_меню))
      };
    }

    private void Привязать_активность_пунктов_контекстного_меню(Класс_личного_меню личное_меню)
    {
      // A null menu leaves every binding as it is.
      if (личное_меню == null) return;

      Привязка_контекстного_меню_таблицы(личное_меню);
      foreach (var (контекст, привязка) in Массив_привязок_контекстного_меню_дерева(личное_меню))
      {
        // Items whose binding could not be built keep their current IsEnabled state.
        if (привязка == null) continue;
        Класс_графика.Установить_привязку_после_удаления(контекст, IsEnabledProperty, привязка);
      }
    }
  }
}
