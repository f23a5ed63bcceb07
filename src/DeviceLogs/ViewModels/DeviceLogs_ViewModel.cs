/*
 * Backs the device journal screen as a partial WPF view model. It holds the bindable state: the
 * event list, the selected device, progress and timing text, filter-hint toggles, chart zoom flags
 * and which table columns are shown. It exposes lazily built commands that forward to methods
 * elsewhere in the class. Selecting a device swaps out reactive subscriptions so that connection
 * and journal-version changes refresh the displayed journal version. Three busy flags (reading,
 * saving, configuration reading) feed one progress indicator. Fields that hold commands,
 * subscriptions or UI objects carry [NonSerialized] and/or [XmlIgnore], so serialization covers
 * only plain state.
 */
using CircularGauge;
using DynamicData;
using DynamicData.Binding;
using Microsoft.EntityFrameworkCore;
using MoreLinq;
using MViewer.Base;
using MViewer.Design;
using MViewer.DeviceLogs.Models;
using MViewer.DeviceLogs.Services;
using MViewer.Properties;
using MViewer.Protocols;
using MViewer.Services;
using MViewer.Классы;
using MViewer.Классы.Журнал;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using OPCWPFDashboard;
using OxyPlot.Wpf;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Policy;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.Serialization;
using Класс_события = MViewer.Классы.Журнал.Журнал_устройства.Класс_события;
using Класс_линии_графика = MViewer.Классы.График.Класс_линии_графика;
using ColorPicker = Xceed.Wpf.Toolkit.ColorPicker;
namespace MViewer.DeviceLogs.ViewModels;
   
    [Serializable]
public partial class DeviceLogs_ViewModel : ViewModelBase
    {
        private BackgroundWorker Поток_журнала;

        /// <summary>
        /// Marked [NonSerialized], so binary serialization of the view model leaves this worker
        /// out, unlike Поток_журнала above, which carries no such attribute.
        /// </summary>
        [NonSerialized]
        private BackgroundWorker configurationReadWorker;

        private bool Чтение_всего_журнала;

        private bool использовать_id_текущего_устройства;

        private JournalRowCollection journalRowCollection;

        private List<string> Заголовки_колонок;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_подсказка;

        /// <summary>
        /// The setter stores the new cell and runs Выбор_вида_ячейки_переменной before raising the
        /// change, so any binding that reacts to the notification sees the state that method
        /// produced.
        /// </summary>
        [XmlIgnore]
        public DataGridCellInfo Ячейка_переменной
        {
            get
            {
                return ячейка_переменной;
            }
            set
            {
                ячейка_переменной = value;
                Выбор_вида_ячейки_переменной();
                this.RaisePropertyChanged("Ячейка_переменной");
            }
        }

        [XmlIgnore]
        [NonSerialized]
        private DataGridCellInfo ячейка_переменной;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_на_графике_нажата;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_на_графике_отжата;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand двойной_клик;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_применить_конфигурацию;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand _exportConfigurationCommand;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand _importConfigurationCommand;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_остановить;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_сохранить;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_считать_конфигурацию;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_вверх;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_вниз;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_удалить;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_заполнить_таблицу;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_заполнить_таблицу_строками;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_очистить_журнал;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand кнопка_экспорт_журнала;

        private Класс_события предыдущее_событие;

        [XmlIgnore]
        public RelayCommand Кнопка_подсказка
        {
            get
            {
                // The command is created on first read and cached in the field by the ??
                // assignment, so the view gets the same instance afterwards. The parameter goes
                // through "as string", so a non-string argument reaches Отобразить_подсказку as
                // null.
                return кнопка_подсказка ?? (кнопка_подсказка = new RelayCommand(delegate (object obj)
                {
                    Отобразить_подсказку(obj as string);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_на_графике_нажата
        {
            get
            {
                return кнопка_на_графике_нажата ?? (кнопка_на_графике_нажата = new RelayCommand(delegate
                {
                    Обработка_нажатия_кнопки_на_графике();
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_на_графике_отжата
        {
            get
            {
                return кнопка_на_графике_отжата ?? (кнопка_на_графике_отжата = new RelayCommand(delegate
                {
                    Обработка_отжатия_кнопки_на_графике();
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Двойной_клик
        {
            get
            {
                // The "as" cast turns any parameter that is not a Класс_события into null before
                // Включить_режим_редактирования_клик runs, so that method sees null rather than an
                // invalid-cast exception.
                return двойной_клик ?? (двойной_клик = new RelayCommand(delegate (object obj)
                {
                    Включить_режим_редактирования_клик(obj as Класс_события);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_применить_конфигурацию
        {
            get
            {
                return кнопка_применить_конфигурацию ?? (кнопка_применить_конфигурацию = new RelayCommand(delegate
                {
                    Применить_конфигурацию();
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand ExportConfigurationCommand
        {
            get
            {
                // Export writes the current contents of Список_событий at the moment the command
                // runs. Later edits to the list are not reflected in an already written workbook.
                return _exportConfigurationCommand ?? (_exportConfigurationCommand = new RelayCommand(delegate
                {
                    DeviceLogExcelManager.RecordingConfigurationInExcel(Список_событий);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand ImportConfigurationCommand
        {
            get
            {
                return _importConfigurationCommand ?? (_importConfigurationCommand = new RelayCommand(delegate
                {
                    // The event list is refreshed first, and the sheet is then read into that
                    // refreshed Список_событий, together with the current device. The order
                    // matters because the read targets whatever list instance the property holds
                    // at that moment.
                    Обновить_список_событий();
                    DeviceLogExcelManager.ReadConfigurationFromSheet(Список_событий, текущее_устройство);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_остановить
        {
            get
            {
                return кнопка_остановить ?? (кнопка_остановить = new RelayCommand(delegate
                {
                    Остановить();
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_сохранить
        {
            get
            {
                return кнопка_сохранить ?? (кнопка_сохранить = new RelayCommand(delegate
                {
                    Сохранить_график();
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_считать_конфигурацию
        {
            get
            {
                return кнопка_считать_конфигурацию ?? (кнопка_считать_конфигурацию = new RelayCommand(delegate
                {
                    // The configuration read is started through StartConfigurationRead rather than
                    // run inline in the command delegate.
                    StartConfigurationRead();
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_вверх
        {
            get
            {
                // The up, down and delete commands all pass their parameter through "as
                // Класс_события", so a binding that supplies another type delivers null to the
                // move and delete methods.
                return кнопка_вверх ?? (кнопка_вверх = new RelayCommand(delegate (object obj)
                {
                    Переместить_событие_вверх(obj as Класс_события);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_вниз
        {
            get
            {
                return кнопка_вниз ?? (кнопка_вниз = new RelayCommand(delegate (object obj)
                {
                    Переместить_событие_вниз(obj as Класс_события);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_удалить
        {
            get
            {
                return кнопка_удалить ?? (кнопка_удалить = new RelayCommand(delegate (object obj)
                {
                    Удалить_событие(obj as Класс_события);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_заполнить_таблицу
        {
            get
            {
                return кнопка_заполнить_таблицу ?? (кнопка_заполнить_таблицу = new RelayCommand(delegate
                {
                    // The fill and fill-by-rows commands differ only in the readInFull flag.
                    Заполнить_таблицу_журнала(readInFull: true);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_заполнить_таблицу_строками
        {
            get
            {
                return кнопка_заполнить_таблицу_строками ?? (кнопка_заполнить_таблицу_строками = new RelayCommand(delegate
                {
                    Заполнить_таблицу_журнала(readInFull: false);
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_очистить_журнал
        {
            get
            {
                return кнопка_очистить_журнал ?? (кнопка_очистить_журнал = new RelayCommand(delegate
                {
                    Очистить_журнал();
                }));
            }
        }

        [XmlIgnore]
        public RelayCommand Кнопка_экспорт_журнала
        {
            get
            {
                return кнопка_экспорт_журнала ?? (кнопка_экспорт_журнала = new RelayCommand(delegate
                {
                    Экспорт_журнала();
                }));
            }
        }

        /// <summary>
        /// The setter raises a change notification even when the same event is assigned again,
        /// since no equality check is made.
        /// </summary>
        public Класс_события Предыдущее_событие
        {
            get
            {
                return предыдущее_событие;
            }
            set
            {
                предыдущее_событие = value;
                this.RaisePropertyChanged("Предыдущее_событие");
            }
        }

        [XmlIgnore]
        [NonSerialized]
        private OxyPlot.PlotModel _модель_графика_лога;
        /// <summary>
        /// The limits are compile-time constants, so changing one requires rebuilding.
        /// </summary>
        private const int _maxCountRowsInSheet = 50000;
        private const ushort _maxConfigurationElementCount = 120;
        private const int _configurationReadAttempts = 3;
        /// <summary>
        /// Declared as a signed short so that a negative marker value can be held, which the ushort
        /// type of the element limit above cannot represent.
        /// </summary>
        private const short _invalidConfigurationElementCount = -2;

        private uint номер_первой_записи;

        /// <summary>
        /// The first and second record numbers are unsigned and stored as given: the setters do no
        /// range or ordering check between them.
        /// </summary>
        public uint Номер_первой_записи
        {
            get
            {
                return номер_первой_записи;
            }
            set
            {
                номер_первой_записи = value;
                this.RaisePropertyChanged("Номер_первой_записи");
            }
        }

        private uint номер_второй_записи;

        public uint Номер_второй_записи
        {
            get
            {
                return номер_второй_записи;
            }
            set
            {
                номер_второй_записи = value;
                this.RaisePropertyChanged("Номер_второй_записи");
            }
        }

        private bool отображение_арифмет_операторов;

        private bool отображение_подсказок_фильтра;

        private bool отображение_операторов_сравнения;

        private bool отображение_логич_операторов;

        private bool отображение_побит_операторов;

        private bool отображение_событий;

        private bool отображение_значений;

        private bool отображение_синтаксиса;

        private ObservableCollection<Класс_события> список_событий;

        private MViewer.Классы.Устройство.Устройство текущее_устройство;

        private Класс_Комбо список_устройств;

        private bool прогресс_активен;

        private bool чтение_журнала;

        private bool isConfigurationReading;

        private bool сохранение_журнала;

        private bool масштабирование_X;

        private bool масштабирование_Y;

        private double прогресс;

        private string процент;

        private string пройденное_время;

        private DateTime Начальное_время;

        private string _downloadProgressSignature;

        private string _readAllStringButtonTitle;

        private byte _journalVersion;
        private string _parametr_byte_lenght;

        private ushort actualConfigurationSize;

        /// <summary>
        /// Turning this flag on calls Сбросить_отображение_опреаторов_кроме with the arithmetic
        /// group so that other groups can be reset. Turning it off touches nothing else. The other
        /// operator, event, value and syntax flags below follow the same pattern with their own
        /// group.
        /// </summary>
        public bool Отображение_арифмет_операторов
        {
            get
            {
                return отображение_арифмет_операторов;
            }
            set
            {
                отображение_арифмет_операторов = value;
                if (value)
                {
                    Сбросить_отображение_опреаторов_кроме(Операторы.Арифметические);
                }
                this.RaisePropertyChanged("Отображение_арифмет_операторов");
            }
        }

        /// <summary>
        /// This is a plain flag with notification. Whoever reads it decides how the current
        /// device's ID is applied.
        /// </summary>
        public bool Использовать_ID_текущего_устройства
        {
            get
            {
                return использовать_id_текущего_устройства;
            }
            set
            {
                использовать_id_текущего_устройства = value;
                this.RaisePropertyChanged("Использовать_ID_текущего_устройства");
            }
        }

        /// <summary>
        /// Besides direct binding, this flag is rewritten every time Подходящие_слова_фильтра is
        /// assigned.
        /// </summary>
        public bool Отображение_подсказок_фильтра
        {
            get
            {
                return отображение_подсказок_фильтра;
            }
            set
            {
                отображение_подсказок_фильтра = value;
                this.RaisePropertyChanged("Отображение_подсказок_фильтра");
            }
        }

        public bool Отображение_операторов_сравнения
        {
            get
            {
                return отображение_операторов_сравнения;
            }
            set
            {
                отображение_операторов_сравнения = value;
                if (value)
                {
                    Сбросить_отображение_опреаторов_кроме(Операторы.Сравнения);
                }
                this.RaisePropertyChanged("Отображение_операторов_сравнения");
            }
        }

        public bool Отображение_логич_операторов
        {
            get
            {
                return отображение_логич_операторов;
            }
            set
            {
                отображение_логич_операторов = value;
                if (value)
                {
                    Сбросить_отображение_опреаторов_кроме(Операторы.Логические);
                }
                this.RaisePropertyChanged("Отображение_логич_операторов");
            }
        }

        public bool Отображение_побит_операторов
        {
            get
            {
                return отображение_побит_операторов;
            }
            set
            {
                отображение_побит_операторов = value;
                if (value)
                {
                    Сбросить_отображение_опреаторов_кроме(Операторы.Побитовые);
                }
                this.RaisePropertyChanged("Отображение_побит_операторов");
            }
        }

        public bool Отображение_событий
        {
            get
            {
                return отображение_событий;
            }
            set
            {
                отображение_событий = value;
                if (value)
                {
                    Сбросить_отображение_опреаторов_кроме(Операторы.События);
                }
                this.RaisePropertyChanged("Отображение_событий");
            }
        }

        public bool Отображение_значений
        {
            get
            {
                return отображение_значений;
            }
            set
            {
                отображение_значений = value;
                if (value)
                {
                    Сбросить_отображение_опреаторов_кроме(Операторы.Значения);
                }
                this.RaisePropertyChanged("Отображение_значений");
            }
        }

        public bool Отображение_синтаксиса
        {
            get
            {
                return отображение_синтаксиса;
            }
            set
            {
                отображение_синтаксиса = value;
                if (value)
                {
                    Сбросить_отображение_опреаторов_кроме(Операторы.Синтаксис);
                }
                this.RaisePropertyChanged("Отображение_синтаксиса");
            }
        }

        private string actualConfigurationSizeString;
        public string ActualConfigurationSizeString
        {
            get { return actualConfigurationSizeString; }
            set
            {
                actualConfigurationSizeString = value;
                this.RaisePropertyChanged("ActualConfigurationSizeString");
            }
        }
        /// <summary>
        /// The setter rebuilds the display string before storing the number. For example, with
        /// value 40 and MainWindow.maxDeviceConfigurationStringSize equal to "120", the text
        /// becomes "Размер конфигурации: 40 / 120". When that static string is null, the suffix is
        /// empty and the text ends with a trailing space after 40.
        /// </summary>
        public ushort ActualConfigurationSize
        {
            get
            {
                return actualConfigurationSize;
            }
            set
            {
                string maxDeviceConfigurationSizeString = MainWindow.maxDeviceConfigurationStringSize;
                ActualConfigurationSizeString = $"Размер конфигурации: {value} {(maxDeviceConfigurationSizeString == null ? string.Empty : "/ " + maxDeviceConfigurationSizeString)}";
                actualConfigurationSize = value;
                this.RaisePropertyChanged("ActualConfigurationSize");
            }
        }

        public ObservableCollection<Класс_события> Список_событий
        {
            get
            {
                return список_событий;
            }
            set
            {
                список_событий = value;
                this.RaisePropertyChanged("Список_событий");
            }
        }

        /// <summary>
        /// This is computed on every read and has no backing field, so nothing notifies for it
        /// automatically. That is why the device setter and both subscriptions raise
        /// nameof(Версия_журнала) explicitly.
        /// </summary>
        public string Версия_журнала => DeviceJournalDeviceService.GetDisplayVersion(текущее_устройство);

        /// <summary>
        /// Holds the subscription to the selected device's connection state. It is disposed and
        /// replaced whenever Текущее_устройство is set.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private IDisposable _currentDeviceConnectionSubscription;
        /// <summary>
        /// Holds the subscription to the selected device journal's version. It follows the same
        /// dispose-and-replace rule as the connection subscription.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private IDisposable _currentJournalSubscription;

        public MViewer.Классы.Устройство.Устройство Текущее_устройство
        {
            get
            {
                return текущее_устройство;
            }
            set
            {
                // The old subscriptions are dropped first, so the previously selected device's
                // connection and journal stop driving this view model. When the new device has no
                // connection or journal, the field keeps the disposed subscription, and a second
                // Dispose call on it comes next time.
                _currentDeviceConnectionSubscription?.Dispose();
                _currentJournalSubscription?.Dispose();

                текущее_устройство = value;
                // The local copy is captured by the lambda so each callback knows which device it
                // was created for, independent of later assignments to the field.
                var selectedDevice = текущее_устройство;

                if (selectedDevice?.Connection is { } connection)
                {
                    // WhenAnyValue emits the current HasCheckedConnect value at once on
                    // subscription. Skip(1) drops that initial value, so only later changes act.
                    // ObserveOn moves handling to the UI thread, so the property-change
                    // notification is raised there.
                    _currentDeviceConnectionSubscription = connection.WhenAnyValue(x => x.HasCheckedConnect)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Skip(1)
                        .Subscribe(подключено =>
                    {
                        // An emission already queued on the main-thread scheduler can still arrive
                        // after the device has been switched. This reference check ignores it so a
                        // stale device cannot trigger a version refresh or an information request.
                        if (!ReferenceEquals(текущее_устройство, selectedDevice))
                        {
                            return;
                        }

                        this.RaisePropertyChanged(nameof(Версия_журнала));

                        if (подключено)
                        {
                            // The device information request runs on a thread-pool task so the UI
                            // thread is not blocked. The ?. operator skips the call when
                            // Данные.Главное_окно is null.
                            Task.Run(() => Данные.Главное_окно?.Запрос_информации_устройства(selectedDevice));
                        }
                    });
                }

                if (текущее_устройство?.ЖурналСобытий is { } журнал)
                {
                    // This subscription has no Skip and no ObserveOn, so it raises Версия_журнала
                    // once immediately on subscribing. Later, it raises on whatever thread changes
                    // the journal's version.
                    _currentJournalSubscription = журнал.WhenAnyValue(x => x.Версия_журнала)
                        .Subscribe(_ =>
                        {
                            this.RaisePropertyChanged(nameof(Версия_журнала));
                        });
                }
                // Assigning any device clears the static MainWindow.goToRefreshJornal flag when it
                // is 1. Other values are left as they are.
                if (MainWindow.goToRefreshJornal == 1
)
                {
                    MainWindow.goToRefreshJornal = 0;
                }
                this.RaisePropertyChanged("Текущее_устройство");
                // The version is raised again unconditionally, so the display updates even for a
                // device with no connection or journal, or for null.
                this.RaisePropertyChanged(nameof(Версия_журнала));
            }
        }

        /// <summary>
        /// These NPOI cell styles are static, so they are shared by all instances of the view model
        /// rather than held per screen.
        /// </summary>
        private static ICellStyle _darkRedNumStyle;
        private static ICellStyle _darkRedStringStyle;
        private static ICellStyle _blackNumStyle;
        private static ICellStyle _blackStringStyle;
        private static ICellStyle _numberedColumnStyle;
        private static ICellStyle _headerStyle;
        /// <summary>
        /// Activating resets Прогресс to 0.0, which also reformats Процент, before the flag is
        /// stored, so a new operation starts from an empty bar. Deactivating leaves the last
        /// progress value in place.
        /// </summary>
        public bool Прогресс_активен
        {
            get
            {
                return прогресс_активен;
            }
            set
            {
                if (value)
                {
                    Прогресс = 0.0;
                }
                прогресс_активен = value;
                this.RaisePropertyChanged("Прогресс_активен");
            }
        }

        private bool showSizeColumn;
        private bool showMinimumColumn;
        private bool showMaximumColumn;
        private bool showFactoryValueColumn;
        private bool showScaleFactorColumn;
        private bool showFormatColumn;
        private bool showViewColumn;

        /// <summary>
        /// Unlike the column flags below, this setter assigns and raises directly, with the same
        /// effect as SetColumnVisibility.
        /// </summary>
        public bool ShowSizeColumn
        {
            get { return showSizeColumn; }
            set
            {
                showSizeColumn = value;
                this.RaisePropertyChanged("ShowSizeColumn");
            }
        }

        public bool ShowDeviceNameColumn
        {
            get { return showDeviceNameColumn; }
            set => SetColumnVisibility(ref showDeviceNameColumn, value, nameof(ShowDeviceNameColumn));
        }

        public bool ShowMinimumColumn
        {
            get { return showMinimumColumn; }
            set => SetColumnVisibility(ref showMinimumColumn, value, nameof(ShowMinimumColumn));
        }

        public bool ShowMaximumColumn
        {
            get { return showMaximumColumn; }
            set => SetColumnVisibility(ref showMaximumColumn, value, nameof(ShowMaximumColumn));
        }

        public bool ShowFactoryValueColumn
        {
            get { return showFactoryValueColumn; }
            set => SetColumnVisibility(ref showFactoryValueColumn, value, nameof(ShowFactoryValueColumn));
        }

        public bool ShowScaleFactorColumn
        {
            get { return showScaleFactorColumn; }
            set => SetColumnVisibility(ref showScaleFactorColumn, value, nameof(ShowScaleFactorColumn));
        }

        public bool ShowFormatColumn
        {
            get { return showFormatColumn; }
            set => SetColumnVisibility(ref showFormatColumn, value, nameof(ShowFormatColumn));
        }

        public bool ShowViewColumn
        {
            get { return showViewColumn; }
            set => SetColumnVisibility(ref showViewColumn, value, nameof(ShowViewColumn));
        }

        /// <summary>
        /// The field is overwritten and the notification is raised even when the value has not
        /// changed.
        /// </summary>
        private void SetColumnVisibility(ref bool field, bool value, string propertyName)
        {
            field = value;
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// The setter recomputes Прогресс_активен from all three busy flags. Because that setter
        /// resets progress whenever it receives true, starting a journal read while a save is
        /// already active also sets Прогресс back to 0. The button caption switches between the
        /// stop text and the read-all text.
        /// </summary>
        public bool Чтение_журнала
        {
            get
            {
                return чтение_журнала;
            }
            set
            {
                чтение_журнала = value;
                Прогресс_активен = сохранение_журнала || чтение_журнала || isConfigurationReading;
                ReadAllStringButtonTitle = чтение_журнала ? "Остановить чтение журнала" : "Считать все строки";
                this.RaisePropertyChanged("Чтение_журнала");
            }
        }

        /// <summary>
        /// This uses the same combined busy rule as Чтение_журнала. When saving ends while a read
        /// or configuration read is still active, Прогресс_активен stays true and is set true
        /// again, which resets Прогресс to 0.
        /// </summary>
        public bool Сохранение_журнала
        {
            get
            {
                return сохранение_журнала;
            }
            set
            {
                сохранение_журнала = value;
                Прогресс_активен = сохранение_журнала || чтение_журнала || isConfigurationReading;
                this.RaisePropertyChanged("Сохранение_журнала");
            }
        }

        /// <summary>
        /// The new value is stored first and then handed to ВКЛ_ВЫКЛ_Масштабирование_X.
        /// Масштабирование_Y below does the same for the Y axis.
        /// </summary>
        public bool Масштабирование_X
        {
            get
            {
                return масштабирование_X;
            }
            set
            {
                масштабирование_X = value;
                ВКЛ_ВЫКЛ_Масштабирование_X(масштабирование_X);
                this.RaisePropertyChanged("Масштабирование_X");
            }
        }

        public bool Масштабирование_Y
        {
            get
            {
                return масштабирование_Y;
            }
            set
            {
                масштабирование_Y = value;
                ВКЛ_ВЫКЛ_Масштабирование_Y(масштабирование_Y);
                this.RaisePropertyChanged("Масштабирование_Y");
            }
        }

        /// <summary>
        /// Процент is derived with the "F1" format under the current culture. For example, 42.36
        /// becomes "42.4 %" and 0.0 becomes "0.0 %". The value is not clamped, so numbers outside
        /// 0–100 are shown as given.
        /// </summary>
        public double Прогресс
        {
            get
            {
                return прогресс;
            }
            set
            {
                прогресс = value;
                Процент = string.Format("{0:F1} %", прогресс);
                this.RaisePropertyChanged("Прогресс");
            }
        }

        public string Процент
        {
            get
            {
                return процент;
            }
            set
            {
                процент = value;
                this.RaisePropertyChanged("Процент");
            }
        }

        /// <summary>
        /// The getter prefixes the stored text unless it equals the empty string. A stored null is
        /// not equal to "", so it yields the bare prefix "Затраченное время: ".
        /// </summary>
        public string Пройденное_время
        {
            get
            {
                if (пройденное_время != "")
                {
                    return "Затраченное время: " + пройденное_время;
                }
                return "";
            }
            set
            {
                пройденное_время = value;
                this.RaisePropertyChanged("Пройденное_время");
            }
        }

        public string DownloadProgressSignature
        {
            get
            {
                return _downloadProgressSignature;
            }
            set
            {
                _downloadProgressSignature = value;
                this.RaisePropertyChanged("DownloadProgressSignature");
            }
        }

        /// <summary>
        /// The getter uses the same rule as Пройденное_время. The empty string stays empty, and any
        /// other value, null included, is returned with the "Затраченное время: " prefix.
        /// </summary>
        public string Parametr_byte_lenght
        {
            get { return _parametr_byte_lenght != "" ? "Затраченное время: " + _parametr_byte_lenght : ""; }
            set
            {
                _parametr_byte_lenght = value;
                this.RaisePropertyChanged("Parametr_byte_lenght");
            }
        }

        [NonSerialized]
        [XmlIgnore]
        private ObservableCollection<ToggleButton> кнопки_графика;

        /// <summary>
        /// Holds WPF ToggleButton instances directly, which is why the backing field is excluded
        /// from both XML and binary serialization.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ToggleButton> Кнопки_графика
        {
            get
            {
                return кнопки_графика;
            }
            set
            {
                кнопки_графика = value;
                this.RaisePropertyChanged("Кнопки_графика");
            }
        }

        private ObservableCollection<string> подходящие_слова_фильтра;

        /// <summary>
        /// Assigning the suggestion list also sets Отображение_подсказок_фильтра. For example, null
        /// or an empty list hides the hints and a list of three words shows them. Adding items to
        /// the same collection later does not re-evaluate this.
        /// </summary>
        public ObservableCollection<string> Подходящие_слова_фильтра
        {
            get
            {
                return подходящие_слова_фильтра;
            }
            set
            {
                подходящие_слова_фильтра = value;
                Отображение_подсказок_фильтра = подходящие_слова_фильтра != null && подходящие_слова_фильтра.Count > 0;
                this.RaisePropertyChanged("Подходящие_слова_фильтра");
            }
        }

        private List<Класс_линии_графика> Линии_графика;

        private ObservableCollection<LineAnnotation> Аннотации_графика;

        private BackgroundWorker Поток_сохранения_лога;

        private string Путь_к_файлу;

        private string Формат_лога;

        private double Макс_размер_папки_в_байтах;

        private double Остаток_места_на_диске_в_байтах;

        [XmlIgnore]
        [NonSerialized]
        private ObservableCollection<ColorPicker> цвета_графика;

        /// <summary>
        /// Holds Xceed ColorPicker controls, so like Кнопки_графика it is kept out of
        /// serialization.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ColorPicker> Цвета_графика
        {
            get
            {
                return цвета_графика;
            }
            set
            {
                цвета_графика = value;
                this.RaisePropertyChanged("Цвета_графика");
            }
        }

        private ObservableCollection<DeviceLog> _строки_таблицы;
        /// <summary>
        /// The caption is normally driven by the Чтение_журнала setter, which swaps it between the
        /// stop-reading text and the read-all text.
        /// </summary>
        public string ReadAllStringButtonTitle
        {
            get => _readAllStringButtonTitle;
            set
            {
                _readAllStringButtonTitle = value;
                this.RaisePropertyChanged(nameof(ReadAllStringButtonTitle));
            }
        }

        private int процент_парсинга;

        /// <summary>
        /// Returns a Parameter with an empty name and a newly created Отображаемое_значение on each
        /// call, so callers never share one display-value object between parameters.
        /// </summary>
        private static Parameter Новый_параметр()
        {
            return new Parameter
            {
                Название = "",
                Значение_и_формат = new Отображаемое_значение()
            };
        }
    }
