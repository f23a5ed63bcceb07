/*
 * Sets up and runs the device-journal side of the view model: chart settings, the device and event
 * lists, background workers, the row table and progress fields, which Инициализация resets one
 * after another. The journal worker's DoWork works out the record range and then either calls
 * Сохранить_журнал or Заполнить_строки_журнала. ProgressChanged turns each reported object array
 * into a JournalRow and updates the counters. RunWorkerCompleted highlights changed cells, plots
 * the rows, shows the outcome and clears the read and save flags. The event list's
 * CollectionChanged keeps ActualConfigurationSize in step with its non-timer events, and the
 * static helpers build WPF element factories for time, value and combo editors.
 */
using MoreLinq;
using OxyPlot.Wpf;
using MViewer.Base;
using MViewer.Converters;
using MViewer.DeviceLogs.Models;
using MViewer.DeviceLogs.Services;
using MViewer.LogService;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Устройство;
using MViewer.Классы.График;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Design.CustomControls;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace MViewer.DeviceLogs.ViewModels;


public partial class DeviceLogs_ViewModel : ViewModelBase
{
    /// <summary>
    /// The setter recomputes Прогресс_активен as the OR of the save, read and configuration flags,
    /// so the progress indicator stays on while a journal read or save is still running after the
    /// configuration read ends.
    /// </summary>
    public bool Конфигурация_читается
    {
        get => isConfigurationReading;
        private set
        {
            isConfigurationReading = value;
            Прогресс_активен = сохранение_журнала || чтение_журнала || isConfigurationReading;
            this.RaisePropertyChanged(nameof(Конфигурация_читается));
        }
    }

    #region Методы

    /// <summary>
    /// Builds the default timer event with no device (empty ID and name, number -1) and zero time.
    /// Because its type is Таймер, the CollectionChanged handler never adds its size to
    /// ActualConfigurationSize.
    /// </summary>
    private static Класс_события Новое_событие_время()
    {
        return new Класс_события()
        {
            Совместно = false,
            Первая_строка = Visibility.Visible,
            Параметр_события = Новый_параметр(),
            Значение = new Класс_Комбо(),
            Тип_события = Типы_событий.Таймер,
            Миллисекунды = 0,
            Время = new TimeSpan(),
            Редактирование_уровня = false,
            ID_устройства = "",
            Название_устройства = "",
            Номер_устройства = -1
        };
    }

    /// <summary>
    /// The tuple captures the current value of Поток_журнала, so this must run after
    /// Объявить_потоки; called earlier it would hold null, and Добавить_события_потокам skips null
    /// workers.
    /// </summary>
    private (BackgroundWorker, DoWorkEventHandler, ProgressChangedEventHandler, RunWorkerCompletedEventHandler)[] Массив_потоков()
    {
        return new (BackgroundWorker, DoWorkEventHandler, ProgressChangedEventHandler, RunWorkerCompletedEventHandler)[] { (Поток_журнала, Поток_журнала_DoWork, Поток_журнала_ProgressChanged, Поток_журнала_RunWorkerCompleted) };
    }

    /// <summary>
    /// BackgroundWorker raises this through the synchronization context it started on, so when
    /// started from the UI thread it can touch bound collections directly.
    /// </summary>
    private void Поток_журнала_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        // A null UserState is a timer-only tick: just the elapsed time is refreshed, rows and
        // progress stay as they are.
        if (e.UserState == null)
        {
            Пройденное_время = Секундомер.Elapsed.ToString(@"hh\:mm\:ss\.fff");
            return;
        }
        // UserState is an object array: [0] uint counters {row number, rows read, total}, [1] cell
        // texts, [2] numeric values, [3] numeric-for-export flags.
        uint[] загружено = ((object[])e.UserState)[0] as uint[];
        if (Чтение_журнала)
        {
            ObservableCollection<string> данные_для_журнала = ((object[])e.UserState)[1] as ObservableCollection<string>;
            ObservableCollection<double> числовые_данные_для_журнала = ((object[])e.UserState)[2] as ObservableCollection<double>;
            ObservableCollection<bool> числовые_данные_для_журнала_флаг = ((object[])e.UserState)[3] as ObservableCollection<bool>;

            var event_row = new ObservableCollection<JournalRowCell>();
            // A row is added only when both the text and numeric lists are present; the first
            // report from DoWork passes nulls, so it only updates the counters.
            if (данные_для_журнала != null && числовые_данные_для_журнала != null)
            {
                for (int i = 0; i < данные_для_журнала.Count; i++)
                {
                    // The numeric list may be shorter than the text list: with 5 texts and 3
                    // numbers, cells 3 and 4 get text only.
                    JournalRowCell event_row_cell = i < числовые_данные_для_журнала.Count
                        ? new JournalRowCell(данные_для_журнала[i], числовые_данные_для_журнала[i])
                        : new JournalRowCell(данные_для_журнала[i]);
                    // A missing or shorter flag list leaves the cell marked as non-numeric for
                    // export.
                    event_row_cell.IsNumericForExport = числовые_данные_для_журнала_флаг != null
                                                        && i < числовые_данные_для_журнала_флаг.Count
                                                        && числовые_данные_для_журнала_флаг[i];
                    event_row.Add(event_row_cell);
                }

                journalRowCollection.Add(new JournalRow { Cells = event_row, RowNumber = загружено[0] });
            }
        }

        DownloadProgressSignature = $"Считано строк: {загружено[1]} / {загружено[2]}";
        Пройденное_время = Секундомер.Elapsed.ToString(@"hh\:mm\:ss\.fff");
        // The reported value is divided by ten, so a percentage of 455 shows as 45.5.
        Прогресс = e.ProgressPercentage / 10.0;
    }

    /// <summary>
    /// Both journal workers support cancellation but get no handlers here; the configuration worker
    /// is wired directly with progress reporting and cannot be cancelled.
    /// </summary>
    private void Объявить_потоки()
    {
        Поток_журнала = new BackgroundWorker { WorkerSupportsCancellation = true };
        Поток_сохранения_лога = new BackgroundWorker { WorkerSupportsCancellation = true };
        configurationReadWorker = new BackgroundWorker { WorkerReportsProgress = true };
        configurationReadWorker.DoWork += ConfigurationReadWorker_DoWork;
        configurationReadWorker.ProgressChanged += ConfigurationReadWorker_ProgressChanged;
        configurationReadWorker.RunWorkerCompleted += ConfigurationReadWorker_RunWorkerCompleted;
    }

    /// <summary>
    /// Workers are created before handlers are attached, since Массив_потоков reads the worker
    /// fields at the moment it is called.
    /// </summary>
    private void Инициализация_потоков()
    {
        Чтение_журнала = false;
        Объявить_потоки();
        Добавить_события_потокам(Массив_потоков());
    }

    /// <summary>
    /// A null array does nothing and null workers are skipped. Each worker gets progress reporting
    /// enabled; calling this twice on the same workers subscribes every handler twice, so each
    /// event would run twice.
    /// </summary>
    public static void Добавить_события_потокам((BackgroundWorker, DoWorkEventHandler, ProgressChangedEventHandler, RunWorkerCompletedEventHandler)[] массив_потоков)
    {
        if (массив_потоков == null) return;
        for (int i = 0; i < массив_потоков.Length; i++)
            if (массив_потоков[i].Item1 != null)
            {
                массив_потоков[i].Item1.WorkerReportsProgress = true;
                массив_потоков[i].Item1.DoWork += массив_потоков[i].Item2;
                массив_потоков[i].Item1.ProgressChanged += массив_потоков[i].Item3;
                массив_потоков[i].Item1.RunWorkerCompleted += массив_потоков[i].Item4;
            }
    }

    /// <summary>
    /// Both zoom flags start on, and the chart collections are replaced with new empty ones.
    /// </summary>
    private void Инициализация_настроек_графика()
    {
        Масштабирование_X = true;
        Масштабирование_Y = true;
        Кнопки_графика = new ObservableCollection<ToggleButton>();
        Цвета_графика = new ObservableCollection<ColorPicker>();
        Линии_графика = new List<Класс_линии_графика>();
        Аннотации_графика = new ObservableCollection<LineAnnotation>();
    }

    /// <summary>
    /// Restarts the stopwatch so the elapsed time shown by ProgressChanged counts from this moment.
    /// </summary>
    private void Сброс_времени_прогресса()
    {
        Пройденное_время = "00:00:00.000";
        Начальное_время = DateTime.Now;
        Секундомер.Restart();
    }

    /// <summary>
    /// Прогресс_активен is set to false directly rather than recomputed from the read and save
    /// flags.
    /// </summary>
    private void Инициализация_прогресса()
    {
        Процент = "";
        Прогресс = 0;
        Сброс_времени_прогресса();
        Прогресс_активен = false;
    }

    /// <summary>
    /// Replaces the row collection with an empty one and sets both record numbers back to 1.
    /// </summary>
    private void Инициализация_таблицы()
    {
        journalRowCollection = new JournalRowCollection();
        
        номер_второй_записи = 1;
        Номер_первой_записи = 1;
        Заголовки_колонок = new List<string>();
    }

    /// <summary>
    /// The placeholder device has an empty name. The first timer event is added before the handler
    /// is attached, and the handler is attached only to this list instance.
    /// </summary>
    private void Инициализация_устройств_и_событий()
    {
        Devices.Clear();

        Текущее_устройство = new Устройство
        {
            Название = ""
        };

        ObservableCollection<Класс_события> списка_событий = new ObservableCollection<Класс_события>();
        списка_событий.Add(Новое_событие_время());
        Список_событий = списка_событий;

        Список_событий.CollectionChanged += Список_событий_CollectionChanged;
    }

    /// <summary>
    /// Rebuilds Devices from the service. The preferred device is kept only if the list contains
    /// it, otherwise the first device is chosen; an empty list leaves Текущее_устройство null.
    /// </summary>
    public void Обновить_устройства_журнала(Устройство предпочтительное_устройство)
    {
        IReadOnlyList<Устройство> списка_устройств = DeviceJournalDeviceService.GetDevices(Данные.Устройства);

        Devices.Clear();
        foreach (Устройство устройство in списка_устройств)
        {
            Devices.Add(устройство);
        }

        Текущее_устройство = предпочтительное_устройство != null && списка_устройств.Contains(предпочтительное_устройство)
            ? предпочтительное_устройство
            : списка_устройств.FirstOrDefault();
    }

    /// <summary>
    /// Returns true only when the current device's connection reports HasCheckedConnect. Otherwise
    /// it logs a warning and shows a modal error owned by the log window, titled "not selected"
    /// when the device or its name is missing or blank.
    /// </summary>
    private bool Проверить_подключение_выбранного_устройства()
    {
        if (Текущее_устройство?.Connection?.HasCheckedConnect == true)
        {
            return true;
        }

        string название_устройства = Текущее_устройство?.Название;
        string заголовок = string.IsNullOrWhiteSpace(название_устройства)
            ? "Устройство не выбрано"
            : $"Устройство \"{название_устройства}\" не подключено";

        Logger.Warn("Попытка чтения журнала или конфигурации без подключения выбранного устройства");
        System.Windows.MessageBox.Show(Данные.DeviceLogWindow,
            "Подключите выбранное устройство на главном окне приложения или выберите другое в выпадающем списке.",
            заголовок,
            MessageBoxButton.OK,
            MessageBoxImage.Error);
        return false;
    }

    /// <summary>
    /// Stops continuous parameter updates for the journal device only when one is set and the main
    /// window's toggle is checked; RunWorkerCompleted turns them back on while the toggle is still
    /// checked.
    /// </summary>
    private void Остановить_обновление_параметров_для_журнала()
    {
        if (текущее_устройство != null && Данные.Главное_окно?.Кнопка_непрерывное_обновление.IsChecked == true)
        {
            Данные.Главное_окно.Отключить_непрерывное_обновление(текущее_устройство);
        }
    }
    
    /// <summary>
    /// Adds or subtracts Размер_параметра for each non-timer event. For example, adding a timer
    /// plus events of sizes 2 and 4 raises the total by 6. Replace and Move actions are not
    /// handled.
    /// </summary>
    private void Список_событий_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems == null) return;

                // Copying into a typed array lets the items be filtered by event type without
                // casting each one.
                var new_items = new Класс_события[e.NewItems.Count];
                e.NewItems?.CopyTo(new_items, 0);

                new_items.Where(item => item.Тип_события != Типы_событий.Таймер).ForEach(item =>
                {
                    ActualConfigurationSize += item.Размер_параметра;
                });
                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems == null) return;

                var old_items = new Класс_события[e.OldItems.Count];
                e.OldItems?.CopyTo(old_items, 0);

                old_items.Where(item => item.Тип_события != Типы_событий.Таймер).ForEach(item =>
                {
                    ActualConfigurationSize -= item.Размер_параметра;
                });
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset (as raised by Clear) carries no old items, so the total is zeroed instead
                // of subtracted.
                ActualConfigurationSize = 0;
                break;
        }
    }

    /// <summary>
    /// Puts the view model in its starting state: chart, devices and events, workers, table, then
    /// progress.
    /// </summary>
    private void Инициализация()
    {
        Инициализация_настроек_графика();
        Инициализация_устройств_и_событий();
        Инициализация_потоков();
        Инициализация_таблицы();
        Инициализация_прогресса();
    }

    /// <summary>
    /// Only axis 0 is treated as the X axis; a missing window, chart or axis list makes this a
    /// no-op.
    /// </summary>
    private void ВКЛ_ВЫКЛ_Масштабирование_X(bool Включить)
    {
        var axes = MViewer.Классы.Приложение.Данные.DeviceLogWindow?.Чарт_график?.Axes;
        if (axes != null && axes.Count > 0 && axes[0] != null)
            axes[0].IsZoomEnabled = Включить;
    }

    /// <summary>
    /// Every axis after index 0 is treated as a Y axis; with fewer than two axes nothing changes.
    /// </summary>
    private void ВКЛ_ВЫКЛ_Масштабирование_Y(bool Включить)
    {
        var axes = MViewer.Классы.Приложение.Данные.DeviceLogWindow?.Чарт_график?.Axes;
        if (axes == null || axes.Count <= 1) return;

        for (int i = 1; i < axes.Count; ++i)
            if (axes[i] != null)
                axes[i].IsZoomEnabled = Включить;
    }

    /// <summary>
    /// Runs after DoWork ends, whether it succeeded, threw or was cancelled; highlighting and
    /// plotting therefore also run on whatever rows arrived before an error or cancellation. All
    /// three branches clear both flags.
    /// </summary>
    private void Поток_журнала_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        if (Данные.Главное_окно?.Кнопка_непрерывное_обновление.IsChecked == true)
        {
            // Resumes updates for the main window's selected device, which need not be the device
            // the journal was read from.
            Данные.Главное_окно?.Включить_непрерывное_обновление(Данные.Главное_окно?.Выделенное_устройство);
        }

        Logger.Debug("Поток журнала завершён");

        Выделить_изменившиеся_значения();

        // Plotting is skipped after an export and when no rows were read.
        if (!Сохранение_журнала && journalRowCollection.Count > 0)
        {
            Добавить_параметры_журнала_на_график();
        }

        // e.Error holds the exception thrown inside DoWork, for example from a null
        // Текущее_устройство.
        if (e.Error != null)
        {
            Logger.Error($"Фоновая операция журнала завершилась с ошибкой: {e.Error}");
            System.Windows.MessageBox.Show(Данные.DeviceLogWindow, "Не удалось завершить операцию с журналом", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            Сохранение_журнала = false;
            Чтение_журнала = false;
        }
        else if (e.Cancelled)
        {
            Logger.Info("Операция с журналом отменена");
            Сохранение_журнала = false;
            Чтение_журнала = false;
        }
        else
        {
            // Saving is checked first, so if both flags are set only the export message is shown.
            if (Сохранение_журнала)
            {
                Logger.Info("Журнал успешно сохранён");
                if (System.Windows.MessageBox.Show("Журнал успешно экспортирован.\nОткрыть папку с файлом журнала?", "Журнал устройств",
                        MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    // The folder is found by removing the last path segment: "C:\logs\a.csv"
                    // becomes "C:\logs\".
                    Process.Start("explorer.exe",
                        Путь_к_файлу.Replace(Путь_к_файлу.Split('\\').Last(), ""));
                }
            }
            else if (Чтение_журнала)
            {
                Logger.Info("Журнал успешно считан");
                System.Windows.MessageBox.Show(Данные.DeviceLogWindow, "Журнал успешно считан", "Журнал устройств",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }

            Сохранение_журнала = false;
            Чтение_журнала = false;
        }
    }

    /// <summary>
    /// Walks from the last row up to the second, comparing each common column with the row above; a
    /// differing value paints the upper row's cell OrangeRed. With column values 5, 7, 7, only row
    /// 0 is painted, and the last row is never painted.
    /// </summary>
    private void Выделить_изменившиеся_значения()
    {
        for (int i = journalRowCollection.Count - 1; i > 0; i--)
        {
            for (int j = 0, j_max = Math.Min(journalRowCollection[i].Cells.Count, journalRowCollection[i-1].Cells.Count); j < j_max; j++)
            {
                if (journalRowCollection[i].Cells[j].Value != journalRowCollection[i - 1].Cells[j].Value)
                {
                    journalRowCollection[i - 1].Cells[j].Foreground = new SolidColorBrush(System.Windows.Media.Colors.OrangeRed);
                }
            }
        }
    }

    /// <summary>
    /// Runs on the worker thread. Reading the whole journal covers 1 to count + 1 exclusive, so 250
    /// records give a total of 250; otherwise it runs from the second number to the first number +
    /// 1, so 10 and 20 give 11. The values are uint, so a start above the end wraps around instead
    /// of going negative.
    /// </summary>
    private void Поток_журнала_DoWork(object sender, DoWorkEventArgs e)
    {
        // Проверяем, не был ли отменён фоновый поток
        if (sender is not BackgroundWorker worker || worker.CancellationPending)
        {
            e.Cancel = true;
            return;
        }

        Logger.Debug("Поток журнала запущен");

        uint началоЧтения = Чтение_всего_журнала ? 1 : Номер_второй_записи;
        uint конецЧтения = Чтение_всего_журнала ? Текущее_устройство.ЖурналСобытий.Количество_записей_журнала + 1 : Номер_первой_записи + 1;
        uint[] загружено = { 0, 0, конецЧтения - началоЧтения };

        // The first report carries null data, so ProgressChanged only shows "0 / total" and sets
        // progress to 0.
        object[] данные_для_ui_журнала = { загружено, null, null, null };
        worker.ReportProgress(0, данные_для_ui_журнала);

        // Saving takes precedence over reading when both flags are set.
        if (Сохранение_журнала)
        {
            Сохранить_журнал();
        }
        else if (Чтение_журнала)
        {
            Заполнить_строки_журнала();
        }
        
        // A cancel requested while saving or filling rows makes RunWorkerCompleted see Cancelled.
        if (worker.CancellationPending)
            e.Cancel = true;
    }

    /// <summary>
    /// Produces one ColumnDefinition factory, for example a width of 2 star.
    /// </summary>
    private static FrameworkElementFactory Колонка_время_значение(double ширина, GridUnitType тип_ширины)
    {
        var col = new FrameworkElementFactory(typeof(ColumnDefinition));
        col.SetValue(ColumnDefinition.WidthProperty, new GridLength(ширина, тип_ширины));

        return col;
    }

    /// <summary>
    /// The time editor gets two of three star parts, the value editor one, and the "мс" label a
    /// fixed 30 pixels, matching Grid columns 0, 1 and 2 used by the node helpers.
    /// </summary>
    private static (double, GridUnitType)[] Массив_столбцов_Время_значение()
    {
        return new[] { (2.0, GridUnitType.Star), (1.0, GridUnitType.Star), (30.0, GridUnitType.Pixel) };
    }

    /// <summary>
    /// Null arguments do nothing; columns are appended in order, so their index matches the
    /// Grid.Column values set on the editors.
    /// </summary>
    private static void Добавить_столбцы_в_таблицу(FrameworkElementFactory Таблица, IEnumerable<(double ширина, GridUnitType тип_ширины)> массив_столбцов)
    {
        if (массив_столбцов == null || Таблица == null)
            return;

        foreach (var (ширина, тип_ширины) in массив_столбцов)
        {
            var col = Колонка_время_значение(ширина, тип_ширины);
            if (col != null)
                Таблица.AppendChild(col);
        }
    }

    /// <summary>
    /// Applies centred text, transparent background, blue border and white text; a column below
    /// zero leaves Grid.Column unset.
    /// </summary>
    private static void Установить_общие_свойства_шаблонам(FrameworkElementFactory шаблон, int столбец)
    {
        if (шаблон == null)
            return;

        шаблон.SetValue(Xceed.Wpf.Toolkit.Primitives.InputBase.TextAlignmentProperty, System.Windows.TextAlignment.Center);
        шаблон.SetValue(Control.BackgroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Transparent));
        шаблон.SetValue(Control.BorderBrushProperty, new SolidColorBrush(System.Windows.Media.Colors.DeepSkyBlue));
        шаблон.SetValue(Control.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.White));
        if (столбец >= 0)
            шаблон.SetValue(Grid.ColumnProperty, столбец);
    }

    /// <summary>
    /// An empty path binds to the DataContext itself, and the source is updated on every change in
    /// both directions.
    /// </summary>
    private static Binding Привязка_шаблона(string свойство, IValueConverter конвертер)
    {
        return new Binding(свойство)
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            Converter = конвертер
        };
    }

    /// <summary>
    /// Time editor in column 0 that steps on seconds, allows no negative value and hides days.
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_время()
    {
        var WPF_время = new FrameworkElementFactory(typeof(TimeSpanUpDown));

        Установить_общие_свойства_шаблонам(WPF_время, 0);
        WPF_время.SetValue(DateTimeUpDownBase<TimeSpan?>.CurrentDateTimePartProperty, Xceed.Wpf.Toolkit.DateTimePart.Second);
        WPF_время.SetValue(UpDownBase<TimeSpan?>.MinimumProperty, TimeSpan.FromSeconds(0));
        WPF_время.SetValue(TimeSpanUpDown.ShowDaysProperty, false);
        
        WPF_время.SetBinding(UpDownBase<TimeSpan?>.ValueProperty, Привязка_шаблона("", null));

        return WPF_время;
    }

    /// <summary>
    /// Unsigned value editor in column 1, capped at 999.
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_значение()
    {
        var WPF_значение = new FrameworkElementFactory(typeof(UIntegerUpDown));

        Установить_общие_свойства_шаблонам(WPF_значение, 1);
        WPF_значение.SetValue(UpDownBase<uint?>.MaximumProperty, Convert.ToUInt32(999));
        WPF_значение.SetBinding(UpDownBase<uint?>.ValueProperty, Привязка_шаблона("", null));
        return WPF_значение;
    }

    /// <summary>
    /// Static "мс" label in column 2, aligned to the bottom.
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_мс()
    {
        var WPF_мс = new FrameworkElementFactory(typeof(System.Windows.Controls.Label));
        WPF_мс.SetValue(System.Windows.Controls.Label.VerticalAlignmentProperty, VerticalAlignment.Bottom);
        WPF_мс.SetValue(System.Windows.Controls.Label.ContentProperty, "мс");
        WPF_мс.SetValue(Control.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.White));
        WPF_мс.SetValue(Grid.ColumnProperty, 2);

        return WPF_мс;
    }

    /// <summary>
    /// Order is time, value, label; placement comes from each node's Grid.Column rather than from
    /// this order.
    /// </summary>
    private static IEnumerable<FrameworkElementFactory> Массив_узлов_время_значение()
    {
        return new FrameworkElementFactory[] { Корневой_узел_время(), Корневой_узел_значение(), Корневой_узел_мс() };
    }

    /// <summary>
    /// Binds Значение.Текущий_элемент through the double converter; no column is set.
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_дабл_значение()
    {
        var WPF_значение = new FrameworkElementFactory(typeof(DoubleUpDown));
        Установить_общие_свойства_шаблонам(WPF_значение, -1);
        WPF_значение.SetBinding(DoubleUpDown.ValueProperty, Привязка_шаблона("Значение.Текущий_элемент", new Дабл_значение_Converter()));
        return WPF_значение;
    }

    /// <summary>
    /// Items come one-way from Значение.Элементы through the given converter, which may be null; a
    /// null factory is skipped.
    /// </summary>
    private static void Общие_свойства_корневых_узлов_КомбоБокс(FrameworkElementFactory комбобокс, IValueConverter конвертер)
    {
        if (комбобокс == null)
            return;

        комбобокс.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Значение.Элементы")
        {
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            Converter = конвертер
        });
        комбобокс.SetValue(Control.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.White));
    }

    /// <summary>
    /// The selected item is bound two-way to the DataContext itself.
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_комбо_значение()
    {
        var WPF_комбо = new FrameworkElementFactory(typeof(ComboBox));

        Общие_свойства_корневых_узлов_КомбоБокс(WPF_комбо, null);

        WPF_комбо.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, Привязка_шаблона("", null));

        return WPF_комбо;
    }

    /// <summary>
    /// The checked combo's selected-items text is bound two-way to the DataContext.
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_Чек_значение()
    {
        var WPF_Чек = new FrameworkElementFactory(typeof(CheckedComboBox));

        Общие_свойства_корневых_узлов_КомбоБокс(WPF_Чек, null);

        WPF_Чек.SetBinding(CheckedComboBox.SelectedItemsTextProperty, Привязка_шаблона("", null));

        return WPF_Чек;
    }

    /// <summary>
    /// Items pass through BinConverter before display; the selected text binds to the DataContext.
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_Бин_значение()
    {
        var WPF_комбо = new FrameworkElementFactory(typeof(BinComboBox));

        Общие_свойства_корневых_узлов_КомбоБокс(WPF_комбо, new BinConverter());

        WPF_комбо.SetBinding(BinComboBox.SelectedItemsTextProperty, Привязка_шаблона("", null));

        return WPF_комбо;
    }

    #endregion
}
