/*
 * Loads device log CSV files for a chosen date and protocol, shows each device's rows in a paged
 * WPF DataGrid, draws chart lines and event markers on an OxyPlot model, and exports tables and
 * plots to Excel or PNG. At start-up the last data folder and configuration are restored from
 * application settings. StartParsing reads the JSON configuration into device view models, finds
 * the matching CSV files and passes them to ICsvDataProcessor, which fills each device's DataRows.
 * Selecting a device filters its rows off the UI thread, paging cuts them into RowsPerPage slices,
 * and grid columns are rebuilt only when the item names change. Rows that carry an event become
 * vertical service lines on a hidden 0..1 axis, and in separate-axes mode each active line gets
 * its own left axis. A version counter, bumped on every device change, lets stale background
 * results be dropped, and IsProcessing blocks most commands while a parse or export runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Win32;
using MViewer.Base;
using MViewer.Core.Helpers;
using MViewer.DeviceLogs.Models;
using MViewer.MrpJournal.Models;
using MViewer.MrpJournal.Services.DataProcessing;
using MViewer.Properties;
using MViewer.Классы.Приложение;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Ookii.Dialogs.Wpf;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;
using LineStyle = OxyPlot.LineStyle;

namespace MViewer.MrpJournal.ViewModels
{
    /// <summary>
    /// Holds the grid, plot, progress and parsing state for the journal window. It passes itself to
    /// each MrpDeviceDataViewModel it creates and exposes public axis helpers such as
    /// GetYAxisKeyForLine, EnsureYAxisForLine, RemoveYAxisForLine and UpdateYAxisColor for callers
    /// outside this class.
    /// </summary>
    public class MrpJournalViewModel : ViewModelBase
    {
        /// <summary>
        /// Page size of the on-screen table. CountPages is the ceiling of visible rows divided by
        /// this, so 1001 rows give 3 pages and the last page holds one row.
        /// </summary>
        private const int RowsPerPage = 500;
        /// <summary>
        /// Row limit per sheet in the all-devices export: a device with 25000 visible rows is
        /// spread over three sheets named Name_1, Name_2 and Name_3. The single-device exports use
        /// the same figure written as the literal 10000.
        /// </summary>
        private const int RowsPerExcelSheet = 10000;
        /// <summary>
        /// Key of the shared left Y axis used when SeparateAxes is off. In separate mode this axis
        /// is hidden, not removed, so it can be shown again by CollapseToMainAxis.
        /// </summary>
        private const string MainYAxisKey = "MainYAxis";
        /// <summary>
        /// Prefix of per-line Y axis keys. Every axis whose key starts with it counts as dynamic,
        /// and ClearDynamicYAxes and RebuildYAxesForSeparateMode may remove it.
        /// </summary>
        private const string YAxisKeyPrefix = "YAxis_";
        /// <summary>
        /// Key of the hidden 0..1 axis that carries service lines. Exports, hit testing and grid
        /// styling skip every axis and series with this key.
        /// </summary>
        private const string ServiceLinesAxisKey = "ServiceLinesAxis";
        /// <summary>
        /// Incremented atomically on each accepted SelectedMrpDevice change. Background work
        /// captures the value and drops its result if the field has moved on by the time it
        /// finishes.
        /// </summary>
        private int _selectedDeviceUpdateVersion;
        /// <summary>
        /// Counts lines and parses CSV files into the devices' rows during StartParsing.
        /// </summary>
        private readonly ICsvDataProcessor _csvDataProcessor = new CsvDataProcessor();

        /// <summary>
        /// Devices from the current configuration. StartParsing and ClearWindow replace the whole
        /// collection and raise PropertyChanged themselves, because this auto-property's setter
        /// does not notify.
        /// </summary>
        public ObservableCollection<MrpDeviceDataViewModel> Devices { get; set; } = new ObservableCollection<MrpDeviceDataViewModel>();
        
        /// <summary>
        /// Backing field, set only through SelectedMrpDevice so that the version counter and the
        /// column cache stay in step with it.
        /// </summary>
        private MrpDeviceDataViewModel _selectedMrpDevice;

        /// <summary>
        /// 1-based page number. The CurrentPage setter clamps it to 1..CountPages.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Zero when the selected device has no visible rows or nothing is loaded.
        /// </summary>
        private int _countPages;
        /// <summary>
        /// Grid supplied by the view. Its columns are generated in code, so no columns exist until
        /// this reference is set.
        /// </summary>
        private DataGrid _dataGridReference;
        /// <summary>
        /// Together with _columnsSignature, this lets RebuildDataGridColumnsIfNeeded skip a
        /// rebuild. Setting it to false forces a rebuild on the next page load.
        /// </summary>
        private bool _columnsInitialized;
        /// <summary>
        /// Item names of the device whose columns are currently in the grid, joined with '|'.
        /// </summary>
        private string _columnsSignature = string.Empty;
        /// <summary>
        /// Rows of the selected device that pass IsVisibleTableRow, computed on a worker thread.
        /// Paging and the single-device Excel export read from this list, not from the device
        /// itself.
        /// </summary>
        private IReadOnlyList<DataRow> _visibleTableRows = Array.Empty<DataRow>();
        /// <summary>
        /// Rows of the current page only, bound to the grid and replaced as a whole on each page
        /// load.
        /// </summary>
        public ObservableCollection<DataRowViewModel> DataRows { get; set; } = new ObservableCollection<DataRowViewModel>();
     
        /// <summary>
        /// Annotations created for service lines, kept so that exactly these can be removed from
        /// PlotModel.Annotations without touching any other annotation.
        /// </summary>
        private readonly List<LineAnnotation> _serviceLineAnnotations = new List<LineAnnotation>();

        private PlotModel _plotModel;
        /// <summary>
        /// A single series that draws every service line as a vertical segment, with NaN points
        /// between segments. It is created lazily and set back to null whenever all series are
        /// cleared or the plot model is rebuilt.
        /// </summary>
        private LineSeries _serviceLinesSeries;
        private bool _showServiceLines;
        private bool _separateAxes;
        /// <summary>
        /// Grid colors shared by all axes. The GridColor and MinorGridColor setters push them to
        /// existing axes, and CreatePlotModel and CreateYAxis use them for new ones.
        /// </summary>
        private OxyColor _gridColor = OxyColor.FromArgb(150, 50, 50, 50);
        private OxyColor _minorGridColor = OxyColor.FromArgb(150, 50, 50, 50);

        /// <summary>
        /// Line thickness applied to major and minor gridlines alike.
        /// </summary>
        private double _gridSize = 0.5;
        
        /// <summary>
        /// Placeholder shown while no folder is chosen. ClearWindow resets the path to the same
        /// text.
        /// </summary>
        private string _dataFolderPath = "...";
        /// <summary>
        /// Index into _configFileList. Any value is stored, but only an in-range value is written
        /// to settings.
        /// </summary>
        private int _indexConfig;
        /// <summary>
        /// Full paths of the configuration files. ConfigFileList exposes only the file names in the
        /// same order, so one index is valid for both lists.
        /// </summary>
        private List<string> _configFileList;
        private string _logAnalyzerStatus = "Выберите конфигурацию и папку с логами";
        
        /// <summary>
        /// Choices for SelectedProtocols. The chosen text is compared literally with the protocol
        /// part of log file names.
        /// </summary>
        public List<string> AvailableProtocols { get; } = new List<string> { "CAN", "Modbus RTU" };
        private ObservableCollection<string> _availableDates = new ObservableCollection<string>();
        
        private string _selectedProtocols;
        private string _csvFilePath;
        private string _selectedDate;

        /// <summary>
        /// Commands are created on first access and cached in these fields, so the view always
        /// binds to the same instance.
        /// </summary>
        private RelayCommand _addConfigCommand;
        private RelayCommand _parserSettings;
        private RelayCommand _selectDataFolderCommand;
        private RelayCommand _processCommand;
        private RelayCommand _clearWindowCommand;
        private RelayCommand _firstPageCommand;
        private RelayCommand _previousPageCommand;
        private RelayCommand _nextPageCommand;
        private RelayCommand _lastPageCommand;
        private RelayCommand _savePageInExcelCommand;
        private RelayCommand _saveDeviceInExcelCommand;
        private RelayCommand _saveAllDevicesInExcelCommand;
        private RelayCommand _exportPlotInImageCommand;
        private RelayCommand _exportPlotInTableCommand;
        private RelayCommand _exportPlotCombineCommand;

        /// <summary>
        /// Progress bar state. Off the UI thread, write it only through SetParsingProgressState or
        /// SetParsingProgressValue, which marshal to the dispatcher.
        /// </summary>
        private int _progressMax;
        private int _progressValue;
        private Visibility _progressReadVisibility = Visibility.Collapsed;
        /// <summary>
        /// True while a parse or export shows the progress bar. SetParsingProgressState ties it to
        /// the bar's visibility.
        /// </summary>
        private bool _isProcessing;

        /// <summary>
        /// Stays hidden until a parse returns device information text.
        /// </summary>
        private Visibility _visibilitySystemInfoButton = Visibility.Hidden;
        private string _informationAboutSystemDevices = string.Empty;

        /// <summary>
        /// InitializeAsync runs before PlotModel exists. This is harmless because nothing it
        /// starts, including the folder scan, reads the plot.
        /// </summary>
        public MrpJournalViewModel()
        {
            InitializeAsync();
            PlotModel = CreatePlotModel();
        }

        /// <summary>
        /// Builds a new plot with three axes: a bottom time axis formatted HH:mm:ss, the visible
        /// main left axis keyed MainYAxisKey, and a hidden right axis fixed to 0..1 for service
        /// lines. Grid colors and thickness come from the current fields, so a rebuilt model keeps
        /// the user's grid settings. Per-line axes are not included, so a new model always starts
        /// in the shared-axis layout.
        /// </summary>
        private PlotModel CreatePlotModel()
        {
            // Create PlotModel with appropriate colors for visibility on a black background
            return new PlotModel
            {
                TextColor = OxyColors.White,
                LegendBackground = OxyColor.FromArgb(190, 20, 20, 20),
                PlotAreaBorderColor = OxyColor.FromArgb(190, 220, 220, 220),
                PlotAreaBorderThickness = new OxyThickness(0.5),
                Axes =
                {
                    new DateTimeAxis
                    {
                        // Only the time axis uses dash-dot minor gridlines. The left axis draws
                        // both major and minor gridlines solid.
                        Position = AxisPosition.Bottom,
                        StringFormat = "HH:mm:ss",
                        MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                        MajorGridlineColor = _gridColor,
                        MajorGridlineThickness = _gridSize,
                        MinorGridlineStyle = OxyPlot.LineStyle.DashDot,
                        MinorGridlineColor = _minorGridColor,
                        MinorGridlineThickness = _gridSize,
                        AxislineColor = OxyColors.White,
                        AxislineThickness = 2,
                        TicklineColor = OxyColors.White
                    },
                    new LinearAxis
                    {
                        Key = MainYAxisKey,
                        Position = AxisPosition.Left,
                        MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                        MajorGridlineColor = _gridColor,
                        MajorGridlineThickness = _gridSize,
                        MinorGridlineStyle = OxyPlot.LineStyle.Solid,
                        MinorGridlineColor = _minorGridColor,
                        MinorGridlineThickness = _gridSize,
                        AxislineColor = OxyColors.White,
                        AxislineThickness = 2,
                        TicklineColor = OxyColors.White,
                    },
                    new LinearAxis 
                    { 
                        Position = AxisPosition.Right, 
                        Key = ServiceLinesAxisKey,
                        Minimum = 0,
                        Maximum = 1,
                        IsAxisVisible = false,
                        MajorGridlineStyle = OxyPlot.LineStyle.None,
                        MinorGridlineStyle = OxyPlot.LineStyle.None,
                        AxislineColor = OxyColors.Transparent,
                        TicklineColor = OxyColors.Transparent
                    }
                }
            };
        }

        /// <summary>
        /// Runs synchronously from the constructor; only the folder scan it may start continues
        /// asynchronously. The order matters: the protocol is set before ApplyDataFolderAsync takes
        /// its snapshot, so the restored date list is filtered by CAN. The config list is then
        /// loaded so that the saved config path can be turned back into an index.
        /// </summary>
        private void InitializeAsync()
        {
            // Ensure the config directory exists
            if (!string.IsNullOrWhiteSpace(ProjectInformationHelper.MrpConfigDirectory) && !Directory.Exists(ProjectInformationHelper.MrpConfigDirectory))
            {
                // The directory is created only when the setting names a path. An empty setting
                // skips this step, and RefreshConfigFileList then yields an empty list.
                Directory.CreateDirectory(ProjectInformationHelper.MrpConfigDirectory);
            }

            // Now update the combo box list
            SelectedProtocols = "CAN";
            
            // Restore DataFolderPath and available dates from the last session
            string lastFolder = MViewer.Properties.Settings.Default.lastMrpFolder;
            // A saved folder that no longer exists is ignored silently, and DataFolderPath keeps
            // its placeholder.
            if (!string.IsNullOrWhiteSpace(lastFolder) && Directory.Exists(lastFolder))
            {
                // Not awaited: dates arrive later through AvailableDates. saveAsLastFolder is
                // false because the value already came from settings.
                _ = ApplyDataFolderAsync(lastFolder, saveAsLastFolder: false);
            }

            // The list must be filled before the saved config is looked up below.
            RefreshConfigFileList();

            string lastConfigFileName = MViewer.Properties.Settings.Default.lastMrpConfig;

            if (!string.IsNullOrWhiteSpace(lastConfigFileName) && _configFileList != null)
            {
                // The saved value is a full path and is matched against the full paths in
                // _configFileList. If it is not found, the first entry is chosen. Setting
                // IndexConfig writes that entry back to settings when the list is not empty.
                int index = _configFileList.IndexOf(lastConfigFileName);
                IndexConfig = index >= 0 ? index : 0;
            }
            else
            {
                IndexConfig = 0;
            }
        }

        /// <summary>
        /// Shown only after a parse has produced device information text. StartParsing hides it
        /// again at the start of each run.
        /// </summary>
        public Visibility VisibilitySystemInfoButton
        {
            get => _visibilitySystemInfoButton;
            set
            {
                _visibilitySystemInfoButton = value;
                this.RaisePropertyChanged(nameof(VisibilitySystemInfoButton));
            }
        }

        /// <summary>
        /// Combined device information from all parsed files: one block per file, with blocks
        /// separated by new lines.
        /// </summary>
        public string InformationAboutSystemDevices
        {
            get => _informationAboutSystemDevices;
            private set
            {
                _informationAboutSystemDevices = value;
                this.RaisePropertyChanged(nameof(InformationAboutSystemDevices));
            }
        }

        #region Таблица данных и постраничный вывод

        /// <summary>
        /// Ignored while IsProcessing is true, or when the same device is set again. An accepted
        /// change drops the column cache, bumps the version and starts RefreshSelectedDeviceAsync
        /// without awaiting it. Until that task finishes the grid still shows the previous page. A
        /// newer selection makes the older task return without applying anything.
        /// </summary>
        public MrpDeviceDataViewModel SelectedMrpDevice
        {
            get => _selectedMrpDevice;
            set
            {
                // Because of this guard, StartParsing clears the progress state in its finally
                // block before it assigns the first device.
                if (_selectedMrpDevice != value && !IsProcessing)
                {
                    _selectedMrpDevice = value;
                    _columnsInitialized = false; // Сбрасываем кэш колонок
                    this.RaisePropertyChanged(nameof(SelectedMrpDevice));
                    // Interlocked keeps the increment atomic. Readers compare their captured value
                    // with the field directly.
                    int updateVersion = Interlocked.Increment(ref _selectedDeviceUpdateVersion);
                    _ = RefreshSelectedDeviceAsync(value, updateVersion);
                }
            }
        }

        
        /// <summary>
        /// Every set, including a set to the same value, clamps the page, notifies and reloads the
        /// page without awaiting. With CountPages 3, setting 5 stores 3 and setting 0 stores 1.
        /// With no pages, any value becomes 1.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                int normalizedPage = CountPages > 0 ? Math.Max(1, Math.Min(value, CountPages)) : 1;
                _currentPage = normalizedPage;
                this.RaisePropertyChanged(nameof(CurrentPage));
                // Started without a version, so a later device change does not cancel it. It
                // always reads whatever _visibleTableRows holds at that moment.
                _ = LoadDataTablePageAsync();
            }
        }
        /// <summary>
        /// Set only by RefreshSelectedDeviceAsync and PrepareForParsing. Changing it does not
        /// re-clamp CurrentPage by itself.
        /// </summary>
        public int CountPages
        {
             get => _countPages;
             private set
             {
                _countPages = value;
                this.RaisePropertyChanged(nameof(CountPages));
             }
        }

        /// <summary>
        /// Assigned by the view. A new grid always gets its columns rebuilt, because clearing
        /// _columnsInitialized defeats the signature check.
        /// </summary>
        public DataGrid DataGridReference
        {
            get => _dataGridReference;
            set
            {
                if (_dataGridReference != value)
                {
                    _dataGridReference = value;
                    this.RaisePropertyChanged(nameof(DataGridReference));
                    
                    // Инициализация колонок происходит здесь
                    if (_dataGridReference != null)
                    {
                        _columnsInitialized = false; // Сбрасываем при изменении ссылки на таблицу
                        InitializeDataGridColumns();
                    }
                }
            }
        }

        /// <summary>
        /// Инициализация колонок таблицы на основе данных выбранного устройства
        /// </summary>
        private void InitializeDataGridColumns()
        {
            RebuildDataGridColumnsIfNeeded();
        }

        #endregion
        
        #region Параметры графика

        public PlotModel PlotModel
        {
            get => _plotModel;
            set
            {
                _plotModel = value;
                this.RaisePropertyChanged(nameof(PlotModel));
            }
        }
        /// <summary>
        /// Turning the option on computes the lines for the selected device in the background.
        /// Turning it off removes the series and its annotations at once. The field is stored first
        /// because UpdateServiceLinesSeriesAsync returns early while it is false.
        /// </summary>
        public bool ShowServiceLines
        {
            get => _showServiceLines;
            set
            {
                _showServiceLines = value;
                if (_showServiceLines) UpdateServiceLinesSeries();
                else ClearServiceLinesSeries();
                this.RaisePropertyChanged(nameof(ShowServiceLines));
            }
        }

        /// <summary>
        /// Converts between WPF and OxyPlot colors channel by channel, including alpha. Setting it
        /// recolors every axis, then UpdateYAxisGridStyles decides which Y axis actually draws
        /// gridlines.
        /// </summary>
        public Color GridColor
        {
            get => Color.FromArgb(_gridColor.A, _gridColor.R, _gridColor.G, _gridColor.B);
            set
            {
                _gridColor = OxyColor.FromArgb(value.A, value.R, value.G, value.B);
                foreach (var axis in PlotModel.Axes)
                {
                    axis.MajorGridlineColor = _gridColor;
                }
                UpdateYAxisGridStyles();
                PlotModel.InvalidatePlot(true);
                this.RaisePropertyChanged(nameof(GridColor));
            }
        }

        /// <summary>
        /// Same flow as GridColor, but for minor gridlines.
        /// </summary>
        public Color MinorGridColor
        {
            get => Color.FromArgb(_minorGridColor.A, _minorGridColor.R, _minorGridColor.G, _minorGridColor.B);
            set
            {
                _minorGridColor = OxyColor.FromArgb(value.A, value.R, value.G, value.B);
                foreach (var axis in PlotModel.Axes)
                {
                    axis.MinorGridlineColor = _minorGridColor;
                }
                UpdateYAxisGridStyles();
                PlotModel.InvalidatePlot(true);
                this.RaisePropertyChanged(nameof(MinorGridColor));
            }
        }

        /// <summary>
        /// Applies one thickness to both major and minor gridlines on every axis before the grid
        /// owner is chosen again.
        /// </summary>
        public double GridSize
        {
            get => _gridSize;
            set
            {
                _gridSize = value;
                foreach (var axis in PlotModel.Axes)
                {
                    axis.MajorGridlineThickness = _gridSize;
                    axis.MinorGridlineThickness = _gridSize;
                }
                UpdateYAxisGridStyles();
                PlotModel.InvalidatePlot(true);
                this.RaisePropertyChanged(nameof(GridSize));
            }
        }

        /// <summary>
        /// Switching mode rebuilds the Y axes: one per active line, or back to the main axis. It
        /// then calls RefreshChartLine on every item marked UsedLine, and finally redraws.
        /// </summary>
        public bool SeparateAxes
        {
            get => _separateAxes;
            set
            {
                // Setting the current value again returns here, so axes and lines are not rebuilt.
                if (_separateAxes == value)
                {
                    return;
                }

                _separateAxes = value;

                if (_separateAxes)
                {
                    RebuildYAxesForSeparateMode();
                }
                else
                {
                    CollapseToMainAxis();
                }

                RebuildAllActiveLineSeries();
                PlotModel.InvalidatePlot(true);
                this.RaisePropertyChanged(nameof(SeparateAxes));
            }
        }
        #endregion
        #region Основные параметры приложения

        /// <summary>
        /// Writes the full config path to settings immediately when the index is valid for the
        /// current list.
        /// </summary>
        public int IndexConfig
        {
            get => _indexConfig;
            set
            {
                _indexConfig = value;

                // Out-of-range values, such as 0 on an empty list, are stored but not saved.
                if (_configFileList != null && value >= 0 && value < _configFileList.Count)
                {
                    MViewer.Properties.Settings.Default.lastMrpConfig = _configFileList[value];
                    MViewer.Properties.Settings.Default.Save();
                }

                this.RaisePropertyChanged(nameof(IndexConfig));
            }
        }
        /// <summary>
        /// Builds a new list of file names on each read. Because the order matches _configFileList,
        /// IndexOf on this list gives an index that is valid for the field.
        /// </summary>
        public List<string> ConfigFileList
        {
            get => _configFileList.Select(Path.GetFileName).ToList();
            private set { _configFileList = value; this.RaisePropertyChanged(nameof(ConfigFileList)); }
        }
        
        /// <summary>
        /// Takes every file whose full path contains ".json", in enumeration order. A missing
        /// directory gives an empty list. The field is assigned directly and ConfigFileList is
        /// raised, while IndexConfig is left as it was.
        /// </summary>
        private void RefreshConfigFileList()
        {
            _configFileList = Directory.Exists(ProjectInformationHelper.MrpConfigDirectory)
                ? Directory.EnumerateFiles(ProjectInformationHelper.MrpConfigDirectory).Where(fp => fp.Contains(".json")).ToList()
                : new List<string>();
            this.RaisePropertyChanged(nameof(ConfigFileList));
        }

        public string DataFolderPath
        {
            get => _dataFolderPath;
            set
            {
                _dataFolderPath = value;
                this.RaisePropertyChanged(nameof(DataFolderPath));
            }
        }

        public string LogAnalyzerStatus
        {
            get => _logAnalyzerStatus;
            set
            {
                _logAnalyzerStatus = value;
                this.RaisePropertyChanged(nameof(LogAnalyzerStatus));
            }
        }

        /// <summary>
        /// Only the config list is refreshed here. The date list keeps the previous protocol's
        /// filtering until ApplyDataFolderAsync runs again.
        /// </summary>
        public string SelectedProtocols
        {
            get => _selectedProtocols;
            set
            {
                _selectedProtocols = value;
                RefreshConfigFileList();
                this.RaisePropertyChanged(nameof(SelectedProtocols));
            }
        }

        public ObservableCollection<string> AvailableDates
        {
            get => _availableDates;
            private set
            {
                _availableDates = value;
                this.RaisePropertyChanged(nameof(AvailableDates));
            }
        }

        public string CsvFilePath
        {
            get => _csvFilePath;
            set
            {
                _csvFilePath = value;
                this.RaisePropertyChanged(nameof(CsvFilePath));
            }
        }
        public string SelectedDate
        {
            get => _selectedDate;
            set
            {
                _selectedDate = value;
                this.RaisePropertyChanged(nameof(SelectedDate));
            }
        }

        public RelayCommand AddConfigFileCommand
        {
            get
            {
                return _addConfigCommand ??= new RelayCommand(AddConfiguration);
            }
        }
            

        /// <summary>
        /// Copies a chosen JSON file into the config directory under its own name and selects it.
        /// Choosing a file that is already in that directory only shows a message. File.Copy does
        /// not overwrite, so a same-named file from another folder fails and the error is reported.
        /// The list is refreshed even when the dialog is cancelled.
        /// </summary>
        private void AddConfiguration(object obj)
        {
            OpenFileDialog openFileDialogCSV = new OpenFileDialog();
            openFileDialogCSV.Title = "Добавление файла конфигурации";
            openFileDialogCSV.InitialDirectory = ProjectInformationHelper.MrpConfigDirectory;
            openFileDialogCSV.Filter = "json files (*.json)|*.json|All files (*.*)|*.*";
            openFileDialogCSV.FilterIndex = 1;
            openFileDialogCSV.RestoreDirectory = true;

            string fileName = null;

            if (openFileDialogCSV.ShowDialog() == true)
            {
                // Comparing this path with the source path detects a file picked from inside the
                // config directory itself.
                string savePath = ProjectInformationHelper.MrpConfigDirectory + "\\" + Path.GetFileName(openFileDialogCSV.FileName);

                if (openFileDialogCSV.FileName != savePath)
                {
                    try
                    {
                        // fileName is set only after a successful copy, so a failed copy selects
                        // nothing.
                        File.Copy(openFileDialogCSV.FileName, savePath);
                        fileName = Path.GetFileName(openFileDialogCSV.FileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ошибка добавления файла конфигурации: " + ex.Message, "Журнал МРП");
                    }
                }
                else
                {
                    MessageBox.Show("Файл добавлен в список конфигураций", "Журнал МРП");
                }
            }

            RefreshConfigFileList();

            // Only a newly copied file is selected. ConfigFileList holds names in _configFileList
            // order, so the index found here is valid for the IndexConfig setter.
            if (!string.IsNullOrEmpty(fileName))
            {
                int selectedIndex = ConfigFileList.IndexOf(fileName);

                if (selectedIndex >= 0)
                {
                    IndexConfig = selectedIndex;
                }
            }
        }

        /// <summary>
        /// Opens a modeless configuration editor. It is loaded with the selected config only when
        /// devices are already loaded; otherwise it starts empty. When the editor's save command
        /// yields true and devices exist, parsing runs again through StartParsingCommand with the
        /// current date and folder.
        /// </summary>
        public RelayCommand OpenParserSettings
        {
            get
            {
                return _parserSettings ??= new RelayCommand((_) =>
                {
                    var viewModel = Devices.Count != 0 && !string.IsNullOrEmpty(_configFileList[IndexConfig])
                        ? new ConfigurationEditorViewModel(_configFileList[IndexConfig])
                        : new ConfigurationEditorViewModel();

                    // One subscription is made per opened window, so each open editor can trigger
                    // its own reparse.
                    viewModel.SaveJsonCommand.Subscribe(c =>
                    {
                        if (c && Devices.Count != 0)
                            StartParsingCommand.Execute(null);
                    });
                    var window = new Views.ConfigurationEditor()
                    {
                        DataContext = viewModel
                    };
                    window.Show();
                });
            }
        }

        public RelayCommand SelectDataFolderCommand
        {
            get
            {
                return _selectDataFolderCommand ??= new RelayCommand(SelectDataFolder);
            }
        }
        
        /// <summary>
        /// A confirmed folder is saved to settings and scanned without awaiting. Cancelling the
        /// dialog changes nothing.
        /// </summary>
        private void SelectDataFolder(object _)
        {
            var dialog = new VistaFolderBrowserDialog
            {
                Description = "Открытие записей",
                UseDescriptionForTitle = true
            };

            if (dialog.ShowDialog() == true)
            {
                _ = ApplyDataFolderAsync(dialog.SelectedPath, saveAsLastFolder: true);
            }
        }
        
        /// <summary>
        /// Sets the folder, optionally saves it, then scans it on a worker thread for dated log
        /// names and publishes the sorted dates. The current date is kept if it still appears;
        /// otherwise the first date is selected. With no dates the selection is cleared. A scan
        /// exception leaves an empty date list and puts the message into the status. A blank or
        /// missing folder returns before anything changes.
        /// </summary>
        private async Task ApplyDataFolderAsync(string folderPath, bool saveAsLastFolder)
        {
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
            {
                return;
            }

            DataFolderPath = folderPath;
            if (saveAsLastFolder)
            {
                MViewer.Properties.Settings.Default.lastMrpFolder = folderPath;
                MViewer.Properties.Settings.Default.Save();
            }

            LogAnalyzerStatus = "Получение списка доступных логов...";

            try
            {
                // Read on the UI thread before Task.Run, so the worker never touches view-model
                // state and a later protocol change cannot affect this scan.
                string selectedProtocolSnapshot = SelectedProtocols;
                // Перемещаем LoadAvailableDates в фоновый поток
                List<string> dates = await Task.Run(() => LoadAvailableDates(folderPath, selectedProtocolSnapshot));
                
                // Replacing the collection, rather than clearing it, lets the setter's
                // notification rebind the date list in one step.
                AvailableDates = new ObservableCollection<string>(dates);
                if (AvailableDates.Count == 0)
                {
                    SelectedDate = string.Empty;
                    LogAnalyzerStatus = "Доступные логи не найдены";
                    return;
                }

                // An earlier date is kept when the new folder also has logs for it.
                if (string.IsNullOrWhiteSpace(SelectedDate) || !AvailableDates.Contains(SelectedDate))
                {
                    SelectedDate = AvailableDates.First();
                }

                LogAnalyzerStatus = "Получен список доступных логов";
            }
            catch (Exception ex)
            {
                AvailableDates = new ObservableCollection<string>();
                SelectedDate = string.Empty;
                LogAnalyzerStatus = $"Ошибка чтения папки с логами: {ex.Message}";
            }
        }
        #region Вспомогательные методы для запуска парсинга

        /// <summary>
        /// Walks every file under the folder, including subfolders. It keeps names (without
        /// extension) made of two digits, a dot, two digits, a dot, four digits, an underscore,
        /// then letters, digits, dashes, dots, spaces or underscores. The date part is parsed,
        /// turned back into dd.MM.yyyy text and added once, so the result is a sorted list without
        /// duplicates.
        /// </summary>
        private static List<string> LoadAvailableDates(string folderPath, string selectedProtocol)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
            FileInfo[] dataBlockFiles = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);
            // The character class allows spaces, so a protocol named "Modbus RTU" can appear in a
            // matching file name.
            Regex datePattern = new Regex(@"^\d{2}\.\d{2}\.\d{4}_[a-zA-Z0-9\-. _]+$");
            HashSet<string> parsedDateSet = new HashSet<string>();
            List<string> dates = new List<string>();

            foreach (FileInfo fileInfo in dataBlockFiles)
            {
                string fileName = fileInfo.Name;
                Match dateMatch = datePattern.Match(Path.GetFileNameWithoutExtension(fileName));

                if (!dateMatch.Success)
                {
                    continue;
                }

                // Only the piece between the first and second underscores is compared, so a name
                // like dd.MM.yyyy_CAN_suffix still counts for CAN.
                string[] nameParts = dateMatch.Value.Split('_');
                if (nameParts.Length >= 2 && nameParts[1] != selectedProtocol)
                {
                    continue;
                }

                // TryParseExact with a null provider uses the current culture. Text that fits the
                // pattern but is not a real calendar date, such as day 32, fails and is skipped.
                if (DateTime.TryParseExact(nameParts[0], new[] { "dd.MM.yyyy", "ddMMyyyy" }, null, System.Globalization.DateTimeStyles.None, out var dateValue))
                {
                    // Several files of the same day, from different folders or with different
                    // suffixes, produce a single entry.
                    string iso = dateValue.ToString("dd.MM.yyyy");
                    if (parsedDateSet.Add(iso))
                    {
                        dates.Add(iso);
                    }
                }
            }

            // An ordinal sort of dd.MM.yyyy text orders by day first, not chronologically. Day 02
            // of a later month therefore comes before day 15 of an earlier one.
            dates.Sort((left, right) => string.Compare(left, right, StringComparison.Ordinal));
            return dates;
        }
        
        #endregion

        /// <summary>
        /// Refuses with a message while another operation runs; otherwise awaits StartParsing.
        /// </summary>
        public RelayCommand StartParsingCommand
        {
            get
            {
                return _processCommand ??= new RelayCommand(async (_) =>
                {
                    if (IsProcessing)
                    {
                        MessageBox.Show("Пожалуйста, дождитесь завершения текущей операции", "Журнал МРП");
                        return;
                    }
                    await StartParsing();
                });
            }
        }

        public RelayCommand ClearWindowCommand
        {
            get
            {
                return _clearWindowCommand ??= new RelayCommand((_) =>
                {
                    ClearWindow();
                });
            }
        }

        /// <summary>
        /// Returns the window to its start state: empty collections, no device, page 1, the
        /// placeholder folder and a new plot model. The new model drops every series, annotation
        /// and per-line axis at once. The service-line series is set to null because it belonged to
        /// the old model. Saved folder and config settings are not touched, so the next start still
        /// restores them.
        /// </summary>
        private void ClearWindow()
        {
            if (IsProcessing)
            {
                MessageBox.Show("Пожалуйста, дождитесь завершения текущей операции", "Журнал МРП");
                return;
            }
            // Очищаем коллекции данных, вызывая PropertyChanged
            Devices = new ObservableCollection<MrpDeviceDataViewModel>();
            this.RaisePropertyChanged(nameof(Devices));
            
            DataRows = new ObservableCollection<DataRowViewModel>();
            this.RaisePropertyChanged(nameof(DataRows));
            
            AvailableDates = new ObservableCollection<string>();
            // Goes through the setter, which bumps the version and starts a refresh. With Devices
            // empty, that refresh finds no rows and sets CountPages to 0.
            SelectedMrpDevice = null;
            SelectedDate = string.Empty;
            CsvFilePath = string.Empty;
            InformationAboutSystemDevices = string.Empty;
            
            // Сбрасываем пагинацию
            CurrentPage = 1;
            
            // Сбрасываем информацию о пути к папке с данными
            DataFolderPath = "...";
            
            // Очищаем график - создаем новый PlotModel
            PlotModel = CreatePlotModel();
            // A fresh model has no service-line series, so EnsureServiceLinesSeries must build a
            // new one on the next update.
            _serviceLinesSeries = null;
            
            // Сбрасываем кэш колонок
            _columnsInitialized = false;
            _columnsSignature = string.Empty;
            _visibleTableRows = Array.Empty<DataRow>();
            
            // Обновляем статус
            LogAnalyzerStatus = "Окно очищено";
            
            // Принудительно запускаем сборку мусора для освобождения памяти
            GC.Collect();
        }

        public int ProgressMax
        {
            get => _progressMax;
            set
            {
                _progressMax = value;
                this.RaisePropertyChanged(nameof(ProgressMax));
            }
        }
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                this.RaisePropertyChanged(nameof(ProgressValue));
            }
        }

        public Visibility ProgressReadVisibility
        {
            get => _progressReadVisibility;
            set
            {
                _progressReadVisibility = value;
                this.RaisePropertyChanged(nameof(ProgressReadVisibility));
            }
        }

        /// <summary>
        /// Указывает, выполняется ли операция
        /// </summary>
        public bool IsProcessing
        {
            get => _isProcessing;
            private set
            {
                _isProcessing = value;
                this.RaisePropertyChanged(nameof(IsProcessing));
            }
        }

        /// <summary>
        /// Runs the action inline when already on the UI thread or when no WPF Application exists.
        /// Otherwise Dispatcher.Invoke blocks the caller until the action has finished.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Clamps the values before dispatching: max is at least 1 and value lies in 0..max, so max
        /// 0 with value 5 shows as 1 of 1.
        /// </summary>
        private void SetParsingProgressState(int max, int value, Visibility visibility)
        {
            int safeMax = Math.Max(1, max);
            int safeValue = Math.Max(0, Math.Min(value, safeMax));

            RunOnUiThread(() =>
            {
                ProgressMax = safeMax;
                ProgressValue = safeValue;
                ProgressReadVisibility = visibility;
                // Showing the bar is also what marks an operation as running, and collapsing it
                // ends that state. Callers that collapse the bar therefore re-enable every
                // command.
                IsProcessing = visibility == Visibility.Visible;
            });
        }

        /// <summary>
        /// Sets only the flag, marshalled to the UI thread, and leaves the progress bar as it is.
        /// </summary>
        private void SetProcessingState(bool isProcessing)
        {
            RunOnUiThread(() => IsProcessing = isProcessing);
        }

        /// <summary>
        /// Clamps against ProgressMax as read on the UI thread. Progress&lt;T&gt; callbacks and
        /// export loops report through here.
        /// </summary>
        private void SetParsingProgressValue(int value)
        {
            RunOnUiThread(() =>
            {
                int safeMax = Math.Max(1, ProgressMax);
                ProgressValue = Math.Max(0, Math.Min(value, safeMax));
            });
        }

        /// <summary>
        /// Подготавливает окно к новому запуску парсинга.
        /// </summary>
        private void PrepareForParsing()
        {
            // Empties the current page and resets selection, pages and the column cache before new
            // data arrives.
            DataRows.Clear();
            this.RaisePropertyChanged(nameof(DataRows));

            // The setter bumps the version, so any refresh still running for the previous device
            // is discarded.
            SelectedMrpDevice = null;
            _visibleTableRows = Array.Empty<DataRow>();
            CountPages = 0;
            CurrentPage = 1;
            _columnsInitialized = false;
            _columnsSignature = string.Empty;

            // Removes per-line axes. In separate mode the main axis stays hidden until lines
            // create their own axes again.
            ClearDynamicYAxes();
            SetMainAxisVisibility(!SeparateAxes);
            // Removes every series, including the service-line series, so its reference is cleared
            // below and EnsureServiceLinesSeries will build a new one.
            PlotModel.Series.Clear();
            ClearServiceLineAnnotations();
            _serviceLinesSeries = null;

            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Filters the device's rows on a worker thread. If no newer selection happened meanwhile,
        /// it stores the rows, recomputes the page count, shows a page and refreshes the service
        /// lines. For example, 1201 visible rows give (1201 + 499) / 500 = 3 pages.
        /// </summary>
        private async Task RefreshSelectedDeviceAsync(MrpDeviceDataViewModel device, int updateVersion)
        {
            IReadOnlyList<DataRow> visibleRows = await Task.Run(() => GetVisibleDeviceDataRows(device));

            // Both the version and the reference are checked, so a stale task returns silently
            // without touching the grid or the plot.
            if (updateVersion != _selectedDeviceUpdateVersion || !ReferenceEquals(SelectedMrpDevice, device))
            {
                return;
            }

            _visibleTableRows = visibleRows;
            // Integer ceiling division; an empty list gives 0 pages.
            CountPages = _visibleTableRows.Count == 0
                ? 0
                : (_visibleTableRows.Count + RowsPerPage - 1) / RowsPerPage;

            // If the old page is now past the end, setting CurrentPage clamps it and reloads the
            // page through the setter. Otherwise the load is awaited here with the version, so a
            // newer selection can still abandon it.
            if (CountPages > 0 && CurrentPage > CountPages)
            {
                CurrentPage = CountPages;
            }
            else
            {
                await LoadDataTablePageAsync(updateVersion);
            }

            // Redraws the service lines for this device only when ShowServiceLines is on. The
            // version lets a newer selection cancel the redraw.
            await UpdateServiceLinesSeriesAsync(updateVersion);
        }

        /// <summary>
        /// Reads the JSON text asynchronously, then deserializes a list of DeviceData and wraps
        /// each entry in a view model on a worker thread. Every device starts with an empty row
        /// list for the CSV processor to fill. A JSON null yields no devices. A missing file or
        /// invalid JSON throws to the caller.
        /// </summary>
        private async Task<List<MrpDeviceDataViewModel>> LoadConfiguredDevicesAsync(string configPath)
        {
            // Чтение конфигурации
            string jsonText;
            using (var sr = new StreamReader(configPath))
            {
                jsonText = await sr.ReadToEndAsync();
            }

            return await Task.Run(() =>
            {
                // The device order in the JSON file sets the order of Devices, and through that
                // the column, tier and export order.
                var devices = JsonSerializer.Deserialize<List<DeviceData>>(jsonText) ?? new List<DeviceData>();
                return devices.Select(device => new MrpDeviceDataViewModel(device, this)
                {
                    DataRows = new List<DataRow>()
                }).ToList();
            });
        }

        /// <summary>
        /// Searches all subfolders for CSV files named date_protocol, with or without an underscore
        /// suffix. The results are ordered by full path with the default string comparer.
        /// </summary>
        private async Task<string[]> FindDataFilesAsync(string dataFolderPath, string selectedDate, string selectedProtocol)
        {
            return await Task.Run(() =>
            {
                string searchPattern = $"{selectedDate}_{selectedProtocol}*.csv";
                var files = Directory.GetFiles(dataFolderPath, searchPattern, SearchOption.AllDirectories);
                string baseNameExact = $"{selectedDate}_{selectedProtocol}";
                return files
                    .Where(f =>
                    {
                        string fileNameNoExt = Path.GetFileNameWithoutExtension(f);
                        if (fileNameNoExt == baseNameExact) return true; // обычный файл без суффикса
                        // The wildcard would also accept names such as date_protocolX.csv, so only
                        // the exact base name or the base name followed by '_' is kept.
                        return fileNameNoExt.StartsWith(baseNameExact + "_"); // файл с суффиксом вида _YYYY_MM_DD
                    })
                    // Сортировка: сначала базовый файл, затем с суффиксами по алфавиту
                    .OrderBy(f => f)
                    .ToArray();
            });
        }

        /// <summary>
        /// Runs the whole load: resolve the date, reset the window, load devices from the selected
        /// config, find the matching CSV files, count their lines for one progress bar, then parse
        /// each file into Devices in order. A config error shows a message and stops before any
        /// file is read. A CSV error stops the loop but keeps the rows already parsed. Once files
        /// are found, the finally block hides progress and either selects the first device or
        /// redraws the service lines.
        /// </summary>
        private async Task StartParsing()
        {
            // With no dates at all, nothing happens and no message is shown.
            if (AvailableDates == null || !AvailableDates.Any()) return;

            // An empty date prompts to use the first available date. Declining stops before
            // anything is cleared.
            if (string.IsNullOrEmpty(SelectedDate))
            {
                MessageBoxResult msgResult = MessageBox.Show(
                    $"Не выбрана дата. Загрузить лог {AvailableDates.First()}?", 
                    "Не выбрана дата", 
                    MessageBoxButton.YesNo, 
                    MessageBoxImage.Warning);
                if (msgResult == MessageBoxResult.No)
                    return;
                
                SelectedDate = AvailableDates.First();
            }

            InformationAboutSystemDevices = string.Empty;
            VisibilitySystemInfoButton = Visibility.Hidden;
            PrepareForParsing();

            // 1. Загрузка конфигурации 

            LogAnalyzerStatus = "Загрузка конфигурации";

            try
            {
                // An out-of-range IndexConfig makes the indexer throw, and that lands in this
                // catch like any read or JSON error.
                var deviceList = await LoadConfiguredDevicesAsync(_configFileList[IndexConfig]);
                Devices = new ObservableCollection<MrpDeviceDataViewModel>(deviceList);
                this.RaisePropertyChanged(nameof(Devices));
            }
            catch (Exception)
            {
                List<string> configNames = ConfigFileList;
                string configName = IndexConfig >= 0 && IndexConfig < configNames.Count ? configNames[IndexConfig] : string.Empty;
                MessageBox.Show($"Ошибка чтения конфигурации {configName}", "Журнал МРП");
                return;
            }

            // 2. Поиск файлов данных по выбранной дате и протоколу (поддержка новых суффиксов, например 17.12.2025_Modbus_2025_12_18.csv)
            LogAnalyzerStatus = $"Поиск файлов данных для {SelectedDate}_{SelectedProtocols}...";
            // Reads the field and the current date and protocol once, before the awaits below.
            var files = await FindDataFilesAsync(_dataFolderPath, SelectedDate, SelectedProtocols);
            // With no matching files the run ends silently. The newly loaded devices have no rows,
            // and the status keeps the search message.
            if (files.Length == 0) return;
            
            // 3. Загружаем данные из CSV файлов в фоновом потоке
            
            try
            {
                // Every file is counted first, so one progress bar runs from 0 to the total across
                // all files.
                int[] lineCounts = new int[files.Length];
                int totalLines = 0;
                for (int i = 0; i < files.Length; i++)
                {
                    lineCounts[i] = await _csvDataProcessor.GetLineCountAsync(files[i]);
                    totalLines += lineCounts[i];
                }
                
                SetParsingProgressState(totalLines, 0, Visibility.Visible);
                
                // Загружаем данные из всех найденных файлов, аккумулируя прогресс
                int accumulatedLines = 0;
                string combinedDeviceInfo = string.Empty;
                
                for (int i = 0; i < files.Length; i++)
                {
                    string filePath = files[i];
                    
                    LogAnalyzerStatus = $"Загрузка {Path.GetFileName(filePath)} ({i + 1}/{files.Length})...";
                    
                    // Progress<int> callbacks run later on the captured context, so the offset is
                    // copied for each file. Capturing accumulatedLines itself would add a later
                    // value. With files of 300 and 200 lines, the second file reports 300 + v.
                    int capturedAccumulated = accumulatedLines;
                    var progress = new Progress<int>(v => SetParsingProgressValue(capturedAccumulated + v));
                    
                    // The processor adds rows to the shared Devices view models. The info text it
                    // returns, when present, is appended to the combined text.
                    var (success, deviceInfo) = await _csvDataProcessor.ProcessFileAsync(filePath, Devices, progress);
                    
                    if (success && !string.IsNullOrEmpty(deviceInfo))
                    {
                        if (string.IsNullOrEmpty(combinedDeviceInfo))
                            combinedDeviceInfo = deviceInfo;
                        else
                            combinedDeviceInfo += Environment.NewLine + deviceInfo;
                    }
                    
                    accumulatedLines += lineCounts[i];
                }
                
                if (!string.IsNullOrEmpty(combinedDeviceInfo))
                {
                    InformationAboutSystemDevices = combinedDeviceInfo;
                    VisibilitySystemInfoButton = Visibility.Visible;
                }
                
                // The last file in the sorted list is recorded as the current CSV path.
                CsvFilePath = files[files.Length - 1];
                PlotModel.Title = SelectedDate ?? "";
                LogAnalyzerStatus = $"Данные успешно загружены ({files.Length} файл(ов))";
            }
            catch (Exception e)
            {
                MessageBox.Show("Ошибка чтения CSV: " + e.Message, "Журнал МРП");
                LogAnalyzerStatus = "Ошибка чтения CSV: " + e.Message;
            }
            finally
            {
                // Hides the bar and clears IsProcessing before selecting a device. The
                // SelectedMrpDevice setter ignores changes while processing, so the reverse order
                // would leave no device selected.
                SetParsingProgressState(ProgressMax, ProgressValue, Visibility.Collapsed);

                // После завершения парсинга устанавливаем первое устройство
                if (SelectedMrpDevice == null && Devices.Count > 0)
                {
                    // Selecting the first device starts the table, page and service-line refresh.
                    // If a device is already selected, only the service lines are redrawn.
                    SelectedMrpDevice = Devices.FirstOrDefault();
                }
                else if (ShowServiceLines)
                {
                    UpdateServiceLinesSeries();
                }
            }
        }

        #endregion

        #region Параметры постраничного вывода логов

        /// <summary>
        /// Paging commands do nothing while an operation runs and show no message, unlike the save
        /// and export commands.
        /// </summary>
        public RelayCommand LoadFirstPageCommand
        {
            get
            {
                return _firstPageCommand ??= new RelayCommand((_) =>
                {
                    if (IsProcessing)
                    {
                        return;
                    }
                    LoadFirstPage();
                });
            }
        }

        public RelayCommand LoadPreviousPageCommand
        {
            get
            {
                return _previousPageCommand ??= new RelayCommand((_) =>
                {
                    if (IsProcessing)
                    {
                        return;
                    }
                    LoadPreviousPage();
                });
            }
        }

        public RelayCommand LoadNextPageCommand
        {
            get
            {
                return _nextPageCommand ??= new RelayCommand((_) =>
                {
                    if (IsProcessing)
                    {
                        return;
                    }
                    LoadNextPage();
                });
            }
        }

        public RelayCommand LoadLastPageCommand
        {
            get
            {
                return _lastPageCommand ??= new RelayCommand((_) =>
                {
                    if (IsProcessing)
                    {
                        return;
                    }
                    LoadLastPage();
                });
            }
        }

        /// <summary>
        /// Each save or export command refuses with a message while another operation runs, then
        /// awaits its export.
        /// </summary>
        public RelayCommand SavePageInExcelCommand
        {
            get
            {
                return _savePageInExcelCommand ??= new RelayCommand(async (_) =>
                {
                    if (IsProcessing)
                    {
                        MessageBox.Show("Пожалуйста, дождитесь завершения текущей операции", "Журнал МРП");
                        return;
                    }
                    await SavePageInExcelAsync();
                });
            }
        }

        public RelayCommand SaveDeviceInExcelCommand
        {
            get
            {
                return _saveDeviceInExcelCommand ??= new RelayCommand(async (_) =>
                {
                    if (IsProcessing)
                    {
                        MessageBox.Show("Пожалуйста, дождитесь завершения текущей операции", "Журнал МРП");
                        return;
                    }
                    await SaveDeviceInExcelAsync();
                });
            }
        }

        public RelayCommand SaveAllDeviceInExcelCommand
        {
            get
            {
                return _saveAllDevicesInExcelCommand ??= new RelayCommand(async (_) =>
                {
                    if (IsProcessing)
                    {
                        MessageBox.Show("Пожалуйста, дождитесь завершения текущей операции", "Журнал МРП");
                        return;
                    }
                    await SaveAllDevicesInExcelAsync();
                });
            }
        }

        public RelayCommand ExportPlotInImageCommand
        {
            get
            {
                return _exportPlotInImageCommand ??= new RelayCommand(async (_) =>
                {
                    if (IsProcessing)
                    {
                        MessageBox.Show("Пожалуйста, дождитесь завершения текущей операции", "Журнал МРП");
                        return;
                    }
                    await ExportPlotInImageAsync();
                });
            }
        }

        public RelayCommand ExportPlotInTableCommand
        {
            get
            {
                return _exportPlotInTableCommand ??= new RelayCommand(async (_) =>
                {
                    if (IsProcessing)
                    {
                        MessageBox.Show("Пожалуйста, дождитесь завершения текущей операции", "Журнал МРП");
                        return;
                    }
                    await ExportPlotInTableAsync();
                });
            }
        }

        /// <summary>
        /// Runs the image export and then the table export, each with its own save dialog. Errors
        /// inside the image export are shown there, and the table export still follows.
        /// </summary>
        public RelayCommand ExportPlotCombineCommand
        {
            get
            {
                return _exportPlotCombineCommand ??= new RelayCommand(async (_) =>
                {
                    if (IsProcessing)
                    {
                        MessageBox.Show("Пожалуйста, дождитесь завершения текущей операции", "Журнал МРП");
                        return;
                    }
                    await ExportPlotInImageAsync();
                    await ExportPlotInTableAsync();
                });
            }
        }
        
        private void LoadFirstPage()
        {
            if (_currentPage != 1)
                CurrentPage = 1;
        }
        private void LoadPreviousPage()
        {
            if (_currentPage > 1)
                CurrentPage--;
        }
        private void LoadNextPage()
        {
            // Next page also requires a selected device; the other paging methods look only at the
            // page numbers.
            if (SelectedMrpDevice != null && _currentPage < CountPages)
                CurrentPage++;
        }
        private void LoadLastPage()
        {
            // With CountPages 0 this sets 0, which the CurrentPage setter turns into 1.
            if (_currentPage != CountPages)
                CurrentPage = CountPages;
        }

        /// <summary>
        /// Builds DataRowViewModels for one page from a snapshot of _visibleTableRows on a worker
        /// thread, numbering rows across pages and formatting times for the table, then installs
        /// them. When a version is passed, it is checked both before and after the background step,
        /// so a newer device selection wins. Without a version the result is always applied. For
        /// example, page 3 starts at index 1000 and numbers its rows 1001 to 1500.
        /// </summary>
        private async Task LoadDataTablePageAsync(int? expectedUpdateVersion = null)
        {
            if (expectedUpdateVersion.HasValue && expectedUpdateVersion.Value != _selectedDeviceUpdateVersion)
            {
                return;
            }

            // Both values are captured before the await, so a refresh that replaces the list
            // cannot change this page while it is being built.
            IReadOnlyList<DataRow> visibleRowsSnapshot = _visibleTableRows;
            int currentPage = CurrentPage;

            // An empty device gets an empty grid, but the existing columns stay.
            if (visibleRowsSnapshot.Count == 0)
            {
                DataRows.Clear();
                this.RaisePropertyChanged(nameof(DataRows));
                return;
            }

            // Math.Max maps a page of 0 to the first page.
            int startIndex = Math.Max(currentPage - 1, 0) * RowsPerPage;
            List<DataRowViewModel> pageData = await Task.Run(() => visibleRowsSnapshot
                .Skip(startIndex)
                .Take(RowsPerPage)
                .Select((row, index) => new DataRowViewModel
                {
                    Number = startIndex + index + 1,
                    Time = FormatTimeForTable(row.Time),
                    Event = row.Event,
                    DataItems = new ObservableCollection<DataRowItem>(row.Data.Select(d => new DataRowItem
                    {
                        Key = d.key,
                        Value = d.value
                    }))
                })
                .ToList());

            // Second version check, after the worker finishes, so a page built for a device that
            // is no longer selected is dropped.
            if (expectedUpdateVersion.HasValue && expectedUpdateVersion.Value != _selectedDeviceUpdateVersion)
            {
                return;
            }

            UpdateDataGridColumns(pageData);
        }

        /// <summary>
        /// Without a grid the page is dropped, not stored. Columns are brought in line with the
        /// selected device before the new rows are bound.
        /// </summary>
        private void UpdateDataGridColumns(IEnumerable<DataRowViewModel> pageData)
        {
            if (DataGridReference == null)
                return;

            RebuildDataGridColumnsIfNeeded();

            DataRows = new ObservableCollection<DataRowViewModel>(pageData);
            this.RaisePropertyChanged(nameof(DataRows));
        }

        /// <summary>
        /// Rebuilds the grid columns only when the selected device's item names differ from the
        /// last build or the cache was reset. Number and time columns always come first, then one
        /// column per data item, bound by position to DataItems[i].Value. The i-th value of a row
        /// therefore appears under the i-th item name.
        /// </summary>
        private void RebuildDataGridColumnsIfNeeded()
        {
            if (DataGridReference == null)
                return;

            string columnsSignature = BuildColumnsSignature();
            // Both checks are needed. The flag is cleared on device or grid changes, and the
            // signature catches an item list that changed for the same device.
            if (_columnsInitialized && _columnsSignature == columnsSignature)
                return;

            // Очищаем старые колонки при переключении устройства
            DataGridReference.Columns.Clear();

            // Базовые колонки: номер и время
            DataGridReference.Columns.Add(new DataGridTextColumn
            {
                Header = "№",
                Binding = new Binding("Number"),
                Width = 50
            });

            DataGridReference.Columns.Add(new DataGridTextColumn
            {
                Header = "Время",
                Binding = new Binding("Time"),
                Width = 120
            });

            // Динамические колонки на основе DataItems выбранного устройства
            if (SelectedMrpDevice?.DataItems != null)
            {
                // With no selected device only the number and time columns are built.
                for (int i = 0; i < SelectedMrpDevice.DataItems.Count; i++)
                {
                    DataGridReference.Columns.Add(new DataGridTextColumn
                    {
                        Header = SelectedMrpDevice.DataItems[i].Name,
                        Binding = new Binding($"DataItems[{i}].Value"),
                        Width = 100
                    });
                }
            }

            _columnsSignature = columnsSignature;
            _columnsInitialized = true;
        }

        /// <summary>
        /// Items A, B and C give "A|B|C". No device, or no items list, gives an empty string.
        /// </summary>
        private string BuildColumnsSignature()
        {
            if (SelectedMrpDevice?.DataItems == null)
            {
                return string.Empty;
            }

            return string.Join("|", SelectedMrpDevice.DataItems.Select(item => item.Name));
        }

        #endregion
        #region Общий метод для запуска процессов экспорта


        /// <summary>
        /// Series that count as plot data for export and hit testing: line series that are not on
        /// the service-line axis and have at least one point.
        /// </summary>
        private static List<LineSeries> GetExportableLineSeries(PlotModel originalModel)
        {
            return originalModel.Series
                .OfType<LineSeries>()
                .Where(IsExportableLineSeries)
                .ToList();
        }

        private static bool IsExportableLineSeries(LineSeries lineSeries)
        {
            return lineSeries.YAxisKey != ServiceLinesAxisKey && lineSeries.Points.Count > 0;
        }

        /// <summary>
        /// Returns a new list of plain data rows, without event rows or rows with no values. A null
        /// device or row list gives an empty array.
        /// </summary>
        private static IReadOnlyList<DataRow> GetVisibleDeviceDataRows(MrpDeviceDataViewModel device)
        {
            if (device?.DataRows == null)
                return Array.Empty<DataRow>();

            return device.DataRows
                .Where(IsVisibleTableRow)
                .ToList();
        }

        /// <summary>
        /// Rows with an event are drawn as service lines instead of appearing in the table.
        /// </summary>
        private static bool IsVisibleTableRow(DataRow row)
        {
            return string.IsNullOrWhiteSpace(row.Event) && row.Data.Count > 0;
        }

        /// <summary>
        /// An item named Voltage with unit V gives "Voltage (V)". An empty unit or "-" leaves just
        /// the name.
        /// </summary>
        private static string FormatColumnHeader(DataItemViewModel item)
        {
            if (!string.IsNullOrEmpty(item.Unit) && item.Unit != "-")
                return $"{item.Name} ({item.Unit})";
            return item.Name;
        }

        /// <summary>
        /// Форматирует время для табличного экспорта: DD:HH:mm,ms или DD:HH:mm.ms -> DD:HH:mm.ms
        /// </summary>
        private static string FormatTimeForTable(string time)
        {
            // Splits at the first comma or dot only, keeps at most three fractional digits and
            // always joins them with a dot. "01:12:30,12345" becomes "01:12:30.123". "01:12:30" is
            // returned unchanged. "01:12:30," becomes "01:12:30". Blank input is returned as it
            // came.
            if (string.IsNullOrWhiteSpace(time)) return time;
            
            // Заменяем запятую на точку
            // Формат: DD:HH:mm,ms -> DD:HH:mm.ms
            string[] parts = time.Split(new[] { ',', '.' }, 2);
            // No separator means there is no fractional part to shorten.
            if (parts.Length < 2)
                return time; // Если нет миллисекунд, возвращаем как есть
            
            // Берем только первые 3 цифры миллисекунд
            string msPart = new string(parts[1].Take(3).ToArray());
            if (msPart.Length == 0)
                return parts[0]; // Если нет миллисекунд, возвращаем только время
            
            return $"{parts[0]}.{msPart}"; // Точка вместо запятой
        }

        /// <summary>
        /// Text that parses as a number becomes a numeric cell with the number style; anything else
        /// is written as text. Null becomes an empty text cell.
        /// </summary>
        private static void SetCellValueWithAlignment(ICell cell, string value, ICellStyle textStyle, ICellStyle numberStyle)
        {
            if (TryParseDouble(value, out double number))
            {
                cell.SetCellValue(number);
                cell.CellStyle = numberStyle;
                return;
            }

            cell.SetCellValue(value ?? string.Empty);
            cell.CellStyle = textStyle;
        }

        /// <summary>
        /// Blank input is never numeric. Otherwise the invariant culture is tried first and the
        /// current culture second.
        /// </summary>
        private static bool TryParseDouble(string value, out double number)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                number = 0d;
                return false;
            }

            // Invariant parsing accepts "1.5" under any culture. The current-culture fallback also
            // allows thousands separators, so under a comma-decimal culture "1,5" reads as 1.5.
            return double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number)
                || double.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentCulture, out number);
        }

        /// <summary>
        /// Nullable wrappers are unwrapped first, so int? counts as numeric. Boolean, char,
        /// DateTime and string types do not.
        /// </summary>
        private static bool IsNumericType(Type type)
        {
            Type underlyingType = Nullable.GetUnderlyingType(type) ?? type;
            TypeCode typeCode = Type.GetTypeCode(underlyingType);

            return typeCode == TypeCode.Byte
                || typeCode == TypeCode.SByte
                || typeCode == TypeCode.UInt16
                || typeCode == TypeCode.UInt32
                || typeCode == TypeCode.UInt64
                || typeCode == TypeCode.Int16
                || typeCode == TypeCode.Int32
                || typeCode == TypeCode.Int64
                || typeCode == TypeCode.Decimal
                || typeCode == TypeCode.Double
                || typeCode == TypeCode.Single;
        }

        /// <summary>
        /// Null and DBNull become empty text. Values of a numeric column type are written as
        /// doubles. Strings can still become numbers through SetCellValueWithAlignment. Any other
        /// value is written as current-culture text.
        /// </summary>
        private static void SetDataTableCellValue(ICell cell, object value, Type columnType, ICellStyle textStyle, ICellStyle numberStyle)
        {
            if (value == null || value == System.DBNull.Value)
            {
                cell.SetCellValue(string.Empty);
                cell.CellStyle = textStyle;
                return;
            }

            if (IsNumericType(columnType))
            {
                // Converts every numeric column type to double, the only numeric type an NPOI cell
                // stores.
                cell.SetCellValue(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
                cell.CellStyle = numberStyle;
                return;
            }

            if (value is string textValue)
            {
                SetCellValueWithAlignment(cell, textValue, textStyle, numberStyle);
                return;
            }

            cell.SetCellValue(Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture));
            cell.CellStyle = textStyle;
        }

        /// <summary>
        /// Форматирует время для сервисной линии: DD:HH:mm:ss.ms, DD:HH:mm:ss,ms или DD:HH:mm:ss -> DD:HH:mm:ss.ms
        /// </summary>
        private static string FormatServiceLineTime(string time)
        {
            // Tries exact TimeSpan formats first, with a dot or comma before seven or three
            // fractional digits or with none, in the invariant and then the current culture. Any
            // match is rendered as dd:hh:mm:ss.fff. "01:12:30:45,1234567" matches the comma format
            // and becomes "01:12:30:45.123". Blank input gives an empty string.
            if (string.IsNullOrWhiteSpace(time)) return string.Empty;
            
            string cleaned = time?.Trim() ?? string.Empty;

            string[] timeSpanFormats = new[]
            {
                "dd\\:hh\\:mm\\:ss\\.fffffff",
                "dd\\:hh\\:mm\\:ss\\,fffffff",
                "dd\\:hh\\:mm\\:ss\\.fff",
                "dd\\:hh\\:mm\\:ss\\,fff",
                "dd\\:hh\\:mm\\:ss"
            };

            // Seven-digit formats come first, so a full fraction is not cut by a shorter pattern
            // before parsing.
            if (TimeSpan.TryParseExact(cleaned, timeSpanFormats, System.Globalization.CultureInfo.InvariantCulture, out TimeSpan parsedTimeSpan) ||
                TimeSpan.TryParseExact(cleaned, timeSpanFormats, System.Globalization.CultureInfo.CurrentCulture, out parsedTimeSpan))
            {
                return parsedTimeSpan.ToString("dd\\:hh\\:mm\\:ss\\.fff", System.Globalization.CultureInfo.InvariantCulture);
            }

            // General TimeSpan parsing is the second chance, for shapes such as hh:mm:ss. The
            // output always includes days, so "12:30:45" becomes "00:12:30:45.000".
            if (TimeSpan.TryParse(cleaned, System.Globalization.CultureInfo.InvariantCulture, out parsedTimeSpan) ||
                TimeSpan.TryParse(cleaned, System.Globalization.CultureInfo.CurrentCulture, out parsedTimeSpan))
            {
                return parsedTimeSpan.ToString("dd\\:hh\\:mm\\:ss\\.fff", System.Globalization.CultureInfo.InvariantCulture);
            }

            // Last resort for text no parser accepts: keep the part before the first separator and
            // pad or cut the fraction to three digits, so "x,5" gives "x.500".
            string[] parts = cleaned.Split(new[] { ',', '.' }, 2);
            if (parts.Length == 1) return parts[0]; // Без миллисекунд
            
            // Берем ровно 3 цифры миллисекунд, дополняем нулями
            string msPart = new string(parts[1].Take(3).ToArray()).PadRight(3, '0');
            return $"{parts[0]}.{msPart}";
        }
        #endregion

        #region Сервисные линии и отметки на графике
        /// <summary>
        /// Creates the lime dashed series once, on the hidden service axis, and adds it to the
        /// current PlotModel if it is missing. This re-adds it after ClearServiceLinesSeries has
        /// removed it. The tracker shows only the X time, because the Y values 0 and 1 only span
        /// the axis.
        /// </summary>
        private void EnsureServiceLinesSeries()
        {
            if (_serviceLinesSeries == null)
            {
                _serviceLinesSeries = new LineSeries
                {
                    Title = string.Empty,
                    Color = OxyColors.Lime,
                    LineStyle = LineStyle.Dash,
                    StrokeThickness = 1,
                    TrackerFormatString = "{2:HH:mm:ss.fff}",
                    YAxisKey = ServiceLinesAxisKey,
                    IsVisible = ShowServiceLines
                };
            }

            if (!PlotModel.Series.Contains(_serviceLinesSeries))
            {
                PlotModel.Series.Add(_serviceLinesSeries);
            }
        }

        /// <summary>
        /// Removes the points, the series and every recorded service-line annotation, then redraws.
        /// The series object is kept for reuse. Nothing happens if the series was never created.
        /// </summary>
        private void ClearServiceLinesSeries()
        {
            if (_serviceLinesSeries == null) return;
            _serviceLinesSeries.Points.Clear();
            PlotModel.Series.Remove(_serviceLinesSeries);
            ClearServiceLineAnnotations();
            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Removes only the annotations listed in _serviceLineAnnotations from the current model,
        /// then empties the list.
        /// </summary>
        private void ClearServiceLineAnnotations()
        {
            if (_serviceLineAnnotations.Count == 0) return;
            foreach (var ann in _serviceLineAnnotations)
            {
                PlotModel.Annotations.Remove(ann);
            }
            _serviceLineAnnotations.Clear();
        }

        /// <summary>
        /// Public fire-and-forget wrapper. It passes no version, so its result is always applied.
        /// </summary>
        public void UpdateServiceLinesSeries()
        {
            _ = UpdateServiceLinesSeriesAsync();
        }

        /// <summary>
        /// Builds one descriptor per event row on a worker thread. Each descriptor becomes a
        /// vertical segment from 0 to 1 on the hidden 0..1 axis, which spans the full plot height,
        /// plus a labelled vertical LineAnnotation at the same X.
        /// </summary>
        private async Task UpdateServiceLinesSeriesAsync(int? expectedUpdateVersion = null)
        {
            if (PlotModel == null) return;
            if (!ShowServiceLines) return;
            // Falls back to the first device when none is selected, for example right after
            // parsing.
            MrpDeviceDataViewModel device = SelectedMrpDevice ?? Devices.FirstOrDefault();
            if (device == null) return;

            // The row list and the date are captured before Task.Run. The list itself is read on
            // the worker thread.
            List<DataRow> deviceRows = device.DataRows ?? new List<DataRow>();
            string selectedDateSnapshot = SelectedDate;
            List<ServiceLineDescriptor> descriptors = await Task.Run(() => BuildServiceLineDescriptors(deviceRows, selectedDateSnapshot));

            // A stale version returns before the plot is touched, leaving the previous lines in
            // place.
            if (expectedUpdateVersion.HasValue && expectedUpdateVersion.Value != _selectedDeviceUpdateVersion)
            {
                return;
            }

            EnsureServiceLinesSeries();
            _serviceLinesSeries.Points.Clear();
            ClearServiceLineAnnotations();

            foreach (var descriptor in descriptors)
            {
                double x = descriptor.X;
                // A NaN point between segments breaks the line, so each event is its own vertical
                // stroke instead of a zigzag. Events at x1 and x2 give the points (x1,0), (x1,1),
                // (x2,NaN), (x2,0), (x2,1).
                if (_serviceLinesSeries.Points.Count > 0)
                    _serviceLinesSeries.Points.Add(new DataPoint(x, double.NaN));
                _serviceLinesSeries.Points.Add(new DataPoint(x, 0));
                _serviceLinesSeries.Points.Add(new DataPoint(x, 1));
                var annotation = new LineAnnotation
                {
                    Type = LineAnnotationType.Vertical,
                    X = x,
                    Color = OxyColors.Lime,
                    LineStyle = LineStyle.Dash,
                    Text = descriptor.Text,
                    TextOrientation = AnnotationTextOrientation.Vertical
                };
                _serviceLineAnnotations.Add(annotation);
                PlotModel.Annotations.Add(annotation);
            }

            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Rows with an event get an X position, and rows without one are ignored. The label is the
        /// event followed by the normalised time in parentheses.
        /// </summary>
        private static List<ServiceLineDescriptor> BuildServiceLineDescriptors(IEnumerable<DataRow> rows, string selectedDate)
        {
            List<ServiceLineDescriptor> descriptors = new List<ServiceLineDescriptor>();

            foreach (var row in rows)
            {
                if (string.IsNullOrEmpty(row.Event))
                {
                    continue;
                }

                // The selected date and the row's time text are joined with a space and parsed in
                // the current culture. Rows whose combination does not parse are skipped silently.
                if (!DateTime.TryParse($"{selectedDate} {row.Time}", out var eventTime))
                {
                    continue;
                }

                descriptors.Add(new ServiceLineDescriptor
                {
                    X = DateTimeAxis.ToDouble(eventTime),
                    Text = $"{row.Event} ({FormatServiceLineTime(row.Time)})"
                });
            }

            return descriptors;
        }

        /// <summary>
        /// Plain result passed from the worker thread to the UI side: X in DateTimeAxis units and
        /// the annotation text.
        /// </summary>
        private sealed class ServiceLineDescriptor
        {
            public double X { get; set; }

            public string Text { get; set; } = string.Empty;
        }

        #endregion
        
        #region Взаимодействие для графика
        /// <summary>
        /// Сохраняет текущую страницу таблицы в Excel
        /// </summary>
        private async Task SavePageInExcelAsync()
        {
            // Exports only the rows of the grid's current page, converted back with ToDataRow.
            try
            {
                LogAnalyzerStatus = "Экспорт страницы в Excel...";
                
                // InvokeAsync runs the save dialog and workbook building on the UI thread, so the
                // window is busy until the file is written.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    SaveDataTableInExcel(DataRows.Select(viewModel => viewModel.ToDataRow()).ToList());
                });
                
                LogAnalyzerStatus = "Страница успешно экспортирована";
            }
            catch (Exception exception)
            {
                MessageBox.Show("Ошибка сохранения таблицы: " + exception.Message, "Журнал МРП");
                LogAnalyzerStatus = "Ошибка при экспорте: " + exception.Message;
            }
        }

        private async Task SaveDeviceInExcelAsync()
        {
            // Exports every visible row of the selected device, not just the current page.
            try
            {
                LogAnalyzerStatus = "Экспорт устройства в Excel...";

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    SaveDataTableInExcel(_visibleTableRows.ToList());
                });

                LogAnalyzerStatus = "Устройство успешно экспортировано";
            }
            catch (Exception exception)
            {
                MessageBox.Show("Ошибка сохранения таблицы: " + exception.Message, "Журнал МРП");
                LogAnalyzerStatus = "Ошибка при экспорте: " + exception.Message;
            }
        }

        private async Task SaveAllDevicesInExcelAsync()
        {
            // Writes every device into one .xlsx workbook on a worker thread, with one or more
            // sheets per device. A first pass counts sheets for the progress maximum, and each
            // sheet then advances progress by one. Devices with 25000 and 0 visible rows give 3 +
            // 1 = 4 steps; the empty device still gets a sheet with only the header.
            try
            {
                if (Devices == null || Devices.Count == 0)
                {
                    MessageBox.Show("Нет загруженных устройств.", "Журнал МРП");
                    return;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Excel Files|*.xlsx";
                saveFileDialog.Title = "Сохранить все устройства в Excel";
                saveFileDialog.FileName = "outputMRP_all.xlsx";

                if (saveFileDialog.ShowDialog() != true)
                    return;

                string filePath = saveFileDialog.FileName;
                LogAnalyzerStatus = "Экспорт всех устройств в Excel...";

                await Task.Run(() =>
                {
                    IWorkbook workbook = new XSSFWorkbook();
                    ICellStyle headerStyle = DeviceLogExcelManager.GetHeaderCellStyle(workbook);
                    ICellStyle textStyle = DeviceLogExcelManager.GetStringCellStyle(workbook);
                    textStyle.Alignment = HorizontalAlignment.Left;
                    ICellStyle numberStyle = DeviceLogExcelManager.GetNumericStyle(workbook);
                    numberStyle.Alignment = HorizontalAlignment.Right;

                    int totalWork = 0;
                    foreach (var device in Devices)
                    {
                        IReadOnlyList<DataRow> deviceRows = GetVisibleDeviceDataRows(device);
                        // An empty device still counts one step, matching the single header-only
                        // sheet it gets below.
                        int rowsCount = deviceRows.Count == 0 ? 1 : (int)Math.Ceiling((double)deviceRows.Count / RowsPerExcelSheet);
                        totalWork += rowsCount;
                    }
                    // Dispatches to the UI thread, which also sets IsProcessing and blocks the
                    // other commands until the finally block.
                    SetParsingProgressState(totalWork, 0, Visibility.Visible);

                    foreach (var device in Devices)
                    {
                        List<DataRow> deviceRows = GetVisibleDeviceDataRows(device).ToList();
                        int rowsCountPerDevice = deviceRows.Count;
                        int sheetCount = rowsCountPerDevice == 0 ? 1 : (int)Math.Ceiling((double)rowsCountPerDevice / RowsPerExcelSheet);
                        
                        List<string> headerColumns = device.DataItems.Select(FormatColumnHeader).ToList();
                        headerColumns.Insert(0, "№");
                        headerColumns.Insert(1, "Время");
                        
                        for (int sheetIndex = 0; sheetIndex < sheetCount; sheetIndex++)
                        {
                            // ProgressValue is read on the worker thread. The write is dispatched
                            // synchronously, so the next read sees the new value.
                            SetParsingProgressValue(ProgressValue + 1);
                            
                            string sheetName = sheetCount > 1 
                                ? $"{device.Name}_{sheetIndex + 1}" 
                                : device.Name;
                            
                            // Keeps sheet names within Excel's 31-character limit.
                            if (sheetName.Length > 31) 
                                sheetName = sheetName.Substring(0, 31);
                            
                            ISheet sheet = workbook.CreateSheet(sheetName);
                            IRow headerRow = sheet.CreateRow(0);
                            for (int i = 0; i < headerColumns.Count; i++)
                            {
                                ICell cell = headerRow.CreateCell(i);
                                cell.SetCellValue(headerColumns[i]);
                                cell.CellStyle = headerStyle;
                            }
                            
                            // Sheet k holds data indexes k*10000 to k*10000 + 9999, written from
                            // spreadsheet row 1 under the header. The number column keeps the
                            // position within the whole device.
                            for (int rowIndex = 0; rowIndex < RowsPerExcelSheet && (sheetIndex * RowsPerExcelSheet + rowIndex) < rowsCountPerDevice; rowIndex++)
                            {
                                int dataIndex = sheetIndex * RowsPerExcelSheet + rowIndex;
                                IRow dataRow = sheet.CreateRow(rowIndex + 1);
                                
                                // №
                                ICell numCell = dataRow.CreateCell(0);
                                numCell.SetCellValue(dataIndex + 1);
                                numCell.CellStyle = numberStyle;
                                
                                // Время - форматируем для таблицы
                                ICell timeCell = dataRow.CreateCell(1);
                                timeCell.SetCellValue(FormatTimeForTable(deviceRows[dataIndex].Time));
                                timeCell.CellStyle = textStyle;
                                
                                for (int i = 0; i < deviceRows[dataIndex].Data.Count; i++)
                                {
                                    ICell cell = dataRow.CreateCell(i + 2);
                                    // When the matching item has a real unit, the cell receives
                                    // the pair's key with the number style. Other items, including
                                    // values past the end of the item list, go through
                                    // SetCellValueWithAlignment, which chooses between number and
                                    // text.
                                    DataItemViewModel metadataItem = i < device.DataItems.Count ? device.DataItems[i] : null;
                                    if (metadataItem != null && !string.IsNullOrEmpty(metadataItem.Unit) && metadataItem.Unit != "-")
                                    {
                                        cell.SetCellValue(deviceRows[dataIndex].Data[i].key);
                                        cell.CellStyle = numberStyle;
                                    }
                                    else
                                    {
                                        SetCellValueWithAlignment(
                                            cell,
                                            deviceRows[dataIndex].Data[i].value,
                                            textStyle,
                                            numberStyle);
                                    }
                                }
                            }
                            
                            for (int i = 0; i < headerColumns.Count; i++)
                            {
                                sheet.AutoSizeColumn(i);
                            }
                        }
                    }
                    
                    // The file is opened only after every sheet is built, so an exception while
                    // building leaves an existing file untouched. FileMode.Create overwrites it
                    // otherwise.
                    using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        workbook.Write(stream);
                    }
                });

                LogAnalyzerStatus = "Все устройства успешно экспортированы";
            }
            catch (Exception exception)
            {
                MessageBox.Show("Ошибка сохранения таблицы: " + exception.Message, "Журнал МРП");
                LogAnalyzerStatus = "Ошибка при экспорте: " + exception.Message;
            }
            finally
            {
                SetParsingProgressState(ProgressMax, ProgressValue, Visibility.Collapsed);
            }
        }
        /// <summary>
        /// Writes the given rows under the selected device's headers, in sheets of 10000 rows named
        /// Name_1, Name_2 and so on. It needs SelectedMrpDevice, whose name and items shape every
        /// sheet. Errors are shown here, and the finally block always collapses the progress bar,
        /// even after a cancelled dialog.
        /// </summary>
        private void SaveDataTableInExcel(List<DataRow> dataRow)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Excel Files|*.xlsx";
                saveFileDialog.Title = "Сохранить файл Excel";
                saveFileDialog.FileName = "outputMRP.xlsx";

                if (saveFileDialog.ShowDialog() == true)
                {
                    string filePath = saveFileDialog.FileName;
                    IWorkbook workbook = new XSSFWorkbook();

                    int rowCount = dataRow.Count;
                    // 10001 rows give 2 sheets, the second holding one row. No rows give no
                    // sheets.
                    int sheetCount = (int)Math.Ceiling((double)rowCount / 10000);

                    SetParsingProgressState(sheetCount, 0, Visibility.Visible);

                    ICellStyle headerStyle = DeviceLogExcelManager.GetHeaderCellStyle(workbook);
                    ICellStyle textStyle = DeviceLogExcelManager.GetStringCellStyle(workbook);
                    textStyle.Alignment = HorizontalAlignment.Left;
                    ICellStyle numberStyle = DeviceLogExcelManager.GetNumericStyle(workbook);
                    numberStyle.Alignment = HorizontalAlignment.Right;

                    for (int sheetIndex = 0; sheetIndex < sheetCount; sheetIndex++)
                    {
                        SetParsingProgressValue(sheetIndex + 1);
                        
                        // Unlike the all-devices export, the name is not shortened to 31
                        // characters.
                        ISheet sheet = workbook.CreateSheet($"{SelectedMrpDevice.Name}_{sheetIndex + 1}");
                        IRow headerRow = sheet.CreateRow(0);

                        List<string> headerColumns = SelectedMrpDevice.DataItems.Select(FormatColumnHeader).ToList();
                        headerColumns.Insert(0, "№");
                        headerColumns.Insert(1, "Время");
                        
                        for (int i = 0; i < headerColumns.Count; i++)
                        {
                            ICell cell = headerRow.CreateCell(i);
                            cell.SetCellValue(headerColumns[i]);
                            cell.CellStyle = headerStyle;
                        }

                        // The same slicing as the all-devices export, with the sheet size written
                        // as the literal 10000.
                        for (int rowIndex = 0; rowIndex < 10000 && (sheetIndex * 10000 + rowIndex) < rowCount; rowIndex++)
                        {
                            int dataIndex = sheetIndex * 10000 + rowIndex;
                            IRow row = sheet.CreateRow(rowIndex + 1);
                            
                            // №
                            ICell numCell = row.CreateCell(0);
                            numCell.SetCellValue(dataIndex + 1);
                            numCell.CellStyle = numberStyle;
                            
                            // Время - форматируем для таблицы
                            ICell timeCell = row.CreateCell(1);
                            timeCell.SetCellValue(FormatTimeForTable(dataRow[dataIndex].Time));
                            timeCell.CellStyle = textStyle;
                            
                            for (int i = 0; i < dataRow[dataIndex].Data.Count; i++)
                            {
                                ICell cell = row.CreateCell(i + 2);
                                // Same key-or-value rule as the all-devices export, based on the
                                // selected device's items.
                                DataItemViewModel metadataItem = i < SelectedMrpDevice.DataItems.Count ? SelectedMrpDevice.DataItems[i] : null;
                                if (metadataItem != null && !string.IsNullOrEmpty(metadataItem.Unit) && metadataItem.Unit != "-")
                                {
                                    cell.SetCellValue(dataRow[dataIndex].Data[i].key);
                                    cell.CellStyle = numberStyle;
                                }
                                else
                                {
                                    SetCellValueWithAlignment(
                                        cell,
                                        dataRow[dataIndex].Data[i].value,
                                        textStyle,
                                        numberStyle);
                                }
                            }
                        }
                        
                        for (int i = 0; i < headerColumns.Count; i++)
                        {
                            sheet.AutoSizeColumn(i);
                        }
                    }

                    using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        workbook.Write(stream);
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Ошибка сохранения таблицы: " + exception.Message, "Журнал МРП");
            }
            finally
            {
                SetParsingProgressState(ProgressMax, ProgressValue, Visibility.Collapsed);
            }
        }
        /// <summary>
        /// Overload for a System.Data.DataTable. Column names become the headers, and each column's
        /// DataType decides between numeric and text cells. It sets the progress properties
        /// directly, leaves IsProcessing unchanged and has no catch, so errors reach the caller.
        /// </summary>
        private void SaveDataTableInExcel(System.Data.DataTable table)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel Files|*.xlsx";
            saveFileDialog.Title = "Сохранить файл Excel";
            saveFileDialog.FileName = "output.xlsx";

            if (saveFileDialog.ShowDialog() == true)
            {
                string filePath = saveFileDialog.FileName;

                IWorkbook workbook = new XSSFWorkbook();

                int rowCount = table.Rows.Count;
                int sheetCount = (int)Math.Ceiling((double)rowCount / 10000);

                // Sheets are counted by ceiling division, as in the list overload: 20000 rows give
                // 2 sheets.
                ProgressMax = sheetCount;
                ProgressValue = 0;
                ProgressReadVisibility = Visibility.Visible;

                ICellStyle headerStyle = DeviceLogExcelManager.GetHeaderCellStyle(workbook);
                ICellStyle textStyle = DeviceLogExcelManager.GetStringCellStyle(workbook);
                textStyle.Alignment = HorizontalAlignment.Left;
                ICellStyle numberStyle = DeviceLogExcelManager.GetNumericStyle(workbook);
                numberStyle.Alignment = HorizontalAlignment.Right;

                for (int sheetIndex = 0; sheetIndex < sheetCount; sheetIndex++)
                {
                    ProgressValue++;
                    ISheet sheet = workbook.CreateSheet($"{table.TableName}_{sheetIndex + 1}");

                    IRow headerRow = sheet.CreateRow(0);
                    for (int columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
                    {
                        ICell cell = headerRow.CreateCell(columnIndex);
                        cell.SetCellValue(table.Columns[columnIndex].ColumnName);
                        cell.CellStyle = headerStyle;
                    }

                    for (int rowIndex = 0; rowIndex < 10000 && (sheetIndex * 10000 + rowIndex) < rowCount; rowIndex++)
                    {
                        IRow row = sheet.CreateRow(rowIndex + 1);
                        for (int columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
                        {
                            // Rows after the first sheet are addressed in the table as
                            // sheetIndex*10000 + rowIndex.
                            SetDataTableCellValue(
                                row.CreateCell(columnIndex),
                                table.Rows[sheetIndex * 10000 + rowIndex][columnIndex],
                                table.Columns[columnIndex].DataType,
                                textStyle,
                                numberStyle);
                        }
                    }
                    
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        sheet.AutoSizeColumn(i);
                    }
                }

                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(stream);
                }
            }

            // Also reached after a cancelled dialog. An exception skips this line and leaves the
            // bar visible.
            ProgressReadVisibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Экспортирует PlotModel в изображение
        /// </summary>
        private async Task ExportPlotInImageAsync()
        {
            // A null PlotModel throws before any dialog opens, outside the try block below.
            if (PlotModel == null) 
                throw new ArgumentNullException(nameof(PlotModel));

            var dialogPict = new SaveFileDialog
            {
                Title = "Сохранить график как изображение",
                Filter = "PNG изображение (*.png)|*.png|JPEG изображение (*.jpg;*.jpeg)|*.jpg;*.jpeg|Все файлы (*.*)|*.*",
                DefaultExt = ".png",
                AddExtension = true,
                FileName = "График",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            if (dialogPict.ShowDialog() == true)
            {
                try 
                {
                    LogAnalyzerStatus = "Экспорт графика в изображение...";
                    SetParsingProgressState(1, 0, Visibility.Visible);

                    // Экспорт в PNG выполняется в отдельном STA-потоке
                    Exception exportException = null;
                    // OxyPlot.Wpf's PngExporter renders with WPF visuals, which need an STA
                    // thread, so the export runs on a new STA thread and its exception is carried
                    // back. Join blocks the calling thread until rendering ends.
                    var thread = new Thread(() => 
                    {
                        try
                        {
                            ExportToPng(PlotModel, dialogPict.FileName);
                        }
                        catch (Exception ex)
                        {
                            exportException = ex;
                        }
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();

                    if (exportException != null)
                    {
                        // Rethrowing sends the error to the catch below, which reports it like any
                        // other export error.
                        throw exportException;
                    }
                    
                    SetParsingProgressValue(1);
                    LogAnalyzerStatus = "График успешно экспортирован в изображение";
                } 
                catch (Exception exception) 
                {
                    MessageBox.Show("Ошибка сохранения изображения: " + exception.Message, "Журнал МРП");
                    LogAnalyzerStatus = "Ошибка при экспорте: " + exception.Message;
                }
                finally 
                {
                    SetParsingProgressState(ProgressMax, ProgressValue, Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// Экспортирует PlotModel в таблицу
        /// </summary>
        private async Task ExportPlotInTableAsync()
        {
            // Writes the plot's line data to a legacy .xls file on a worker thread. Progress runs
            // from 0 to the total point count through SetParsingProgressState, which also sets
            // IsProcessing while the export runs.
            var dialogTable = new SaveFileDialog
            {
                Title = "Сохранить график как таблицу",
                Filter = "Excel таблица (*xls)|*.xls",
                DefaultExt = ".xls",
                AddExtension = true,
                FileName = "Таблица",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            if (dialogTable.ShowDialog() == true)
            {
                try
                {
                    // The status is set before the worker starts; the catch below replaces it on
                    // failure.
                    LogAnalyzerStatus = "Экспорт графика в таблицу...";
                    // Progress reporting from background thread
                    await Task.Run(() => 
                    {
                        // Callback for progress needs to update UI
                        Action<int, int> progressCallback = (max, current) => 
                        {
                             // SetParsingProgressState uses RunOnUiThread to update the UI
                             SetParsingProgressState(max, current, Visibility.Visible);
                        };
                        
                        // The callback is called once per point, and each call waits for the UI
                        // thread, so large plots spend part of their time in dispatching.
                        ExportToTable(PlotModel, dialogTable.FileName, progressCallback);
                    });

                    LogAnalyzerStatus = "График успешно экспортирован в таблицу";
                }
                catch (Exception exception)
                {
                    MessageBox.Show("Ошибка сохранения таблицы: " + exception.Message, "Журнал МРП");
                    LogAnalyzerStatus = "Ошибка при экспорте: " + exception.Message;
                }
                finally
                {
                    SetParsingProgressState(ProgressMax, ProgressValue, Visibility.Collapsed);
                }
            }
        }
         #region Вспомогательные методы для экспорта графика
        void ExportToPng(PlotModel originalModel, string filePath, int width = 800, int height = 600)
        {
            // Builds a separate white-background model from the original's exportable series and
            // only the axes they use, with colors from GetContrastColor, then renders it to PNG,
            // 800x600 by default. The live plot is not changed. A plot with no exportable series
            // throws instead of writing an empty image.
            if (originalModel == null)
                throw new ArgumentNullException(nameof(originalModel));

            List<LineSeries> exportableSeries = GetExportableLineSeries(originalModel);
            if (exportableSeries.Count == 0)
            {
                throw new Exception("Область пуста");
            }

            var exportModel = new PlotModel
            {
                Title = originalModel.Title,
                Background = OxyColors.White, // Белый фон для экспорта
                PlotAreaBackground = OxyColors.White,
                TextColor = OxyColors.Black, // Черный текст для экспорта
                TitleColor = OxyColors.Black,
                SubtitleColor = OxyColors.DarkGray
            };

            // The first non-service horizontal and vertical axes stand in for series that have no
            // axis key.
            Axis xAxis = originalModel.Axes.FirstOrDefault(axis => axis.Key != ServiceLinesAxisKey && (axis.Position == AxisPosition.Bottom || axis.Position == AxisPosition.Top));
            Axis yAxis = originalModel.Axes.FirstOrDefault(axis => axis.Key != ServiceLinesAxisKey && (axis.Position == AxisPosition.Left || axis.Position == AxisPosition.Right));
            HashSet<string> usedAxisKeys = exportableSeries
                .SelectMany(series => new[] { series.XAxisKey, series.YAxisKey })
                .Where(axisKey => !string.IsNullOrWhiteSpace(axisKey))
                .ToHashSet();
            bool legacyXAxis = exportableSeries.Any(series => string.IsNullOrWhiteSpace(series.XAxisKey));
            bool legacyYAxis = exportableSeries.Any(series => string.IsNullOrWhiteSpace(series.YAxisKey));

            // Добавляем только нужные оси
            foreach (var axis in originalModel.Axes)
            {
                if (axis.Key == ServiceLinesAxisKey)
                {
                    continue;
                }

                bool shouldIncludeAxis = !string.IsNullOrWhiteSpace(axis.Key)
                    ? usedAxisKeys.Contains(axis.Key)
                    : legacyXAxis && ReferenceEquals(axis, xAxis) || legacyYAxis && ReferenceEquals(axis, yAxis);

                if (!shouldIncludeAxis)
                {
                    continue;
                }

                Axis exportAxis = CloneAxis(axis);
                exportAxis.AxislineColor = OxyColors.Black;
                exportAxis.TextColor = OxyColors.Black;
                exportAxis.TicklineColor = OxyColors.Black;
                exportAxis.MinorTicklineColor = OxyColors.Gray;
                exportModel.Axes.Add(exportAxis);
            }

            // Добавляем только нужные серии (без IsVisible и ItemsSource)
            foreach (var series in exportableSeries)
            {
                var exportSeries = new LineSeries
                {
                    Title = series.Title,
                    Color = GetContrastColor(series.Color),
                    StrokeThickness = series.StrokeThickness,
                    MarkerType = series.MarkerType,
                    MarkerSize = series.MarkerSize,
                    MarkerStroke = GetContrastColor(series.MarkerStroke),
                    MarkerFill = GetContrastColor(series.MarkerFill),
                    XAxisKey = series.XAxisKey,
                    YAxisKey = series.YAxisKey
                };
                // DataPoint values are copied into the new series, so rendering on the STA thread
                // works on the export model's own point list.
                exportSeries.Points.AddRange(series.Points);
                exportModel.Series.Add(exportSeries);
            }

            using (var fileStream = File.Create(filePath))
            {
                var pngExporter = new OxyPlot.Wpf.PngExporter
                {
                    Width = width,
                    Height = height,
                    Background = OxyColors.White
                };

                pngExporter.Export(exportModel, fileStream);
            }
        }

        /// <summary>
        /// Flips each RGB channel and keeps alpha: (10, 200, 255) becomes (245, 55, 0).
        /// </summary>
        private OxyColor InvertColor(OxyColor color)
        {
            byte r = (byte)(255 - color.R);
            byte g = (byte)(255 - color.G);
            byte b = (byte)(255 - color.B);
            return OxyColor.FromArgb(color.A, r, g, b);
        }

        /// <summary>
        /// Сохраняет данные из PlotModel в таблицу Excel
        /// </summary>
        /// <param name="originalModel">Исходная модель графика</param>
        /// <param name="filePath">Путь для сохранения</param>
        public static void ExportToTable(PlotModel originalModel, string filePath, Action<int, int> progressCallback = null)
        {
            // Writes all exportable series into one sheet. Column 0 numbers the points, columns 1
            // and 2 hold the X value with time and date formats, and each series has its own value
            // column from column 3 on. Series share rows by point index, not by time. Row n holds
            // the n-th point of every series, and columns 0 to 2 keep what the last series long
            // enough to reach that row wrote.
            if (originalModel == null)
                throw new ArgumentNullException(nameof(originalModel));

            List<LineSeries> exportableSeries = GetExportableLineSeries(originalModel);
            if (exportableSeries.Count == 0)
            {
                throw new Exception("Область пуста");
            }

            // Создаем книгу
            IWorkbook workbook = new HSSFWorkbook();
            
            // Стили
            ICellStyle boldStyle = workbook.CreateCellStyle();
            IFont boldFont = workbook.CreateFont();
            boldStyle.Alignment = HorizontalAlignment.Center; // Выравнивание по центру
            boldStyle.VerticalAlignment = VerticalAlignment.Center;
            boldFont.IsBold = true;
            boldStyle.SetFont(boldFont);

            ICellStyle numberStyle = workbook.CreateCellStyle();
            numberStyle.DataFormat = workbook.CreateDataFormat().GetFormat("0.00"); // Формат числа
            numberStyle.Alignment = HorizontalAlignment.Right; // Выравнивание по правому краю
            numberStyle.VerticalAlignment = VerticalAlignment.Center;
            numberStyle.WrapText = true;

            ICellStyle numberStyleNoBorder = workbook.CreateCellStyle();
            numberStyleNoBorder.Alignment = HorizontalAlignment.Right; // Выравнивание по правому краю
            numberStyleNoBorder.VerticalAlignment = VerticalAlignment.Center;
            numberStyleNoBorder.WrapText = true;
            
            // The red style marks a value that differs from the previous point of the same series.
            ICellStyle numberStyleNoBorderRed = workbook.CreateCellStyle();
            numberStyleNoBorderRed.DataFormat = workbook.CreateDataFormat().GetFormat("0.00"); // Формат числа
            numberStyleNoBorderRed.Alignment = HorizontalAlignment.Right; // Выравнивание по правому краю
            numberStyleNoBorderRed.VerticalAlignment = VerticalAlignment.Center;
            IFont redFont = workbook.CreateFont();
            redFont.Color = IndexedColors.Red.Index; // Устанавливаем цвет шрифта на красный
            numberStyleNoBorderRed.SetFont(redFont); 
            numberStyleNoBorderRed.WrapText = true;

            // Стили форматирования даты и времени
            ICellStyle timeStyle = workbook.CreateCellStyle();
            // The raw X number is stored, and these formats only change how Excel displays it.
            timeStyle.DataFormat = workbook.CreateDataFormat().GetFormat("hh\\:mm\\:ss");
            timeStyle.Alignment = HorizontalAlignment.Right; 
            timeStyle.VerticalAlignment = VerticalAlignment.Center;
            timeStyle.WrapText = true;
            
            ICellStyle dateStyle = workbook.CreateCellStyle();
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd\\:MM\\:yyyy");
            dateStyle.Alignment = HorizontalAlignment.Right; 
            dateStyle.VerticalAlignment = VerticalAlignment.Center;
            dateStyle.WrapText = true;

            // Создаем лист
            ISheet sheet = workbook.CreateSheet("Отчет");

            // Инициализация индекса строки
            int currentRowIndex = 0;
            // Summing all points gives the progress maximum, so progress moves per point across
            // every series.
            int totalPoints = 0;
            
            // Подсчет общего количества точек
            foreach (var series in exportableSeries)
            {
                totalPoints += series.Points.Count;
            }
            
            // Инициализация прогресса
            progressCallback?.Invoke(totalPoints, 0);
            
            // Создаем заголовок
            IRow headerRow = sheet.CreateRow(currentRowIndex++);
            ICell headerCellTime = headerRow.CreateCell(0);
            headerCellTime.SetCellValue("#");
            headerCellTime.CellStyle = boldStyle;

            ICell headerCellTimeValue = headerRow.CreateCell(1);
            headerCellTimeValue.SetCellValue("Текущее время");
            headerCellTimeValue.CellStyle = boldStyle;

            ICell headerCellDateValue = headerRow.CreateCell(2);
            headerCellDateValue.SetCellValue("Текущая дата");
            headerCellDateValue.CellStyle = boldStyle;

            for (int i = 0; i < exportableSeries.Count; i++)
            {
                ICell headerCellValue = headerRow.CreateCell(i + 3);
                headerCellValue.SetCellValue(exportableSeries[i].Title);
                headerCellValue.CellStyle = boldStyle;
            }

            // Вывод данных
            int processedPoints = 0;
            for (int seriesIndex = 0; seriesIndex < exportableSeries.Count; seriesIndex++)
            {
                LineSeries series = exportableSeries[seriesIndex];
                // Each series starts again at spreadsheet row 1 and reuses rows created by earlier
                // series.
                var rowIndex = 1; // Пропускаем заголовок
                for (int pointIndex = 0; pointIndex < series.Points.Count; pointIndex++)
                {
                    IRow row = sheet.GetRow(rowIndex) ?? sheet.CreateRow(rowIndex);
                    rowIndex++;
                    // Номер пакета
                    ICell numberCell = row.CreateCell(0);
                    numberCell.SetCellValue(pointIndex + 1);
                    numberCell.CellStyle = numberStyleNoBorder;
                    
                    // Время
                    ICell cellTimeValue = row.CreateCell(1);
                    cellTimeValue.SetCellValue(series.Points[pointIndex].X);
                    cellTimeValue.CellStyle = timeStyle;
                    
                    // Дата
                    ICell cellDateValue = row.CreateCell(2);
                    cellDateValue.SetCellValue(series.Points[pointIndex].X);
                    cellDateValue.CellStyle = dateStyle;
                    
                    // Значение
                    ICell cellValue = row.CreateCell(seriesIndex + 3);
                    cellValue.SetCellValue(series.Points[pointIndex].Y);

                    // For the first point, pointIndex - 1 is -1, the list indexer throws
                    // ArgumentOutOfRangeException and the plain number style is used. Later points
                    // turn red when Y differs from the previous Y, so values 5, 5, 7 give plain,
                    // plain, red.
                    try
                    {
                        cellValue.CellStyle = series.Points[pointIndex].Y != series.Points[pointIndex - 1].Y
                            ? numberStyleNoBorderRed
                            : numberStyle;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        cellValue.CellStyle = numberStyle;
                    }

                    // Counts points over all series, so the final callback reports totalPoints of
                    // totalPoints.
                    processedPoints++;
                    // Обновление прогресса
                    progressCallback?.Invoke(totalPoints, processedPoints);
                }

                // Авторазмер колонок
                sheet.AutoSizeColumn(0);
                // Shared columns are resized again after every series, so they fit all values
                // written so far.
                sheet.AutoSizeColumn(1);
                sheet.AutoSizeColumn(2);
                sheet.AutoSizeColumn(seriesIndex + 3);
            }

            // Сохраняем файл
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fileStream);
            }
        }

        /// <summary>
        /// Makes a new axis of the same type with the original's layout, fonts and format, but
        /// black text and light gridlines. Minimum and Maximum come from the actual range, so the
        /// export keeps the current zoom and pan instead of autoscaling. Only DateTime, linear and
        /// logarithmic axes are supported; any other type throws.
        /// </summary>
        private static Axis CloneAxis(Axis original)
        {
            // DateTimeAxis derives from LinearAxis, so it must be matched first or time axes would
            // be copied as plain linear axes.
            Axis axis = original switch
            {
                DateTimeAxis => new DateTimeAxis(),
                LinearAxis => new LinearAxis(),
                LogarithmicAxis => new LogarithmicAxis(),
                _ => throw new InvalidOperationException($"Unsupported axis type: {original.GetType()}")
            };

            axis.Key = original.Key;
            axis.Position = original.Position;
            axis.PositionTier = original.PositionTier;
            axis.Title = original.Title;
            axis.TitleColor = OxyColors.Black; // Черный текст для экспорта
            axis.AxislineColor = OxyColors.Black; // Черный цвет оси для экспорта
            axis.TextColor = OxyColors.Black; // Черный текст для экспорта
            axis.TicklineColor = OxyColors.Black; // Черный цвет делений для экспорта
            axis.MinorTicklineColor = OxyColors.Gray;
            axis.Font = original.Font;
            axis.FontSize = original.FontSize;
            axis.FontWeight = original.FontWeight;
            axis.AxisTitleDistance = original.AxisTitleDistance;
            axis.StringFormat = original.StringFormat;
            axis.IsAxisVisible = original.IsAxisVisible;
            // Actual values include any zoom or pan applied in the live plot.
            axis.Minimum = original.ActualMinimum;
            axis.Maximum = original.ActualMaximum;
            axis.MajorGridlineStyle = original.MajorGridlineStyle;
            axis.MajorGridlineColor = OxyColors.LightGray;
            axis.MajorGridlineThickness = original.MajorGridlineThickness;
            axis.MinorGridlineStyle = original.MinorGridlineStyle;
            axis.MinorGridlineColor = OxyColors.Gainsboro;
            axis.MinorGridlineThickness = original.MinorGridlineThickness;

            switch (original)
            {
                case DateTimeAxis dateAxis:
                    var clonedDate = (DateTimeAxis)axis;
                    clonedDate.IntervalType = dateAxis.IntervalType;
                    clonedDate.MinorIntervalType = dateAxis.MinorIntervalType;
                    break;
                case LogarithmicAxis logAxis:
                    var clonedLog = (LogarithmicAxis)axis;
                    clonedLog.Base = logAxis.Base;
                    clonedLog.PowerPadding = logAxis.PowerPadding;
                    break;
            }

            return axis;
        }

        /// <summary>
        /// Invisible or fully transparent colors become blue. Otherwise the 0.299/0.587/0.114 luma
        /// decides: colors above 0.5 are darkened by 15 percent, darker ones move 15 percent toward
        /// white. White becomes (216, 216, 216) and black becomes (38, 38, 38), because the byte
        /// casts truncate.
        /// </summary>
        private OxyColor GetContrastColor(OxyColor original)
        {
            // Для пустых/невидимых цветов возвращаем синий
            if (original.IsInvisible() || original.A == 0)
                return OxyColors.Blue;

            // Рассчитываем относительную яркость по формуле
            double luminance = (0.299 * original.R + 0.587 * original.G + 0.114 * original.B) / 255;

            // Корректирующий коэффициент для создания контраста (0.1 - 0.3)
            const double factor = 0.15; // Можно настроить

            // Двойная коррекция:
            // 1. Инверсия яркости
            // 2. Корректировка насыщенности
            if (luminance > 0.5)
            {
                // Для светлых цветов: делаем чуть темнее с корректировкой
                return OxyColor.FromArgb(
                    original.A,
                    (byte)(original.R * (1 - factor)),
                    (byte)(original.G * (1 - factor)),
                    (byte)(original.B * (1 - factor)));
            }
            else
            {
                // Для темных цветов: делаем чуть светлее с корректировкой
                return OxyColor.FromArgb(
                    original.A,
                    (byte)(original.R + (255 - original.R) * factor),
                    (byte)(original.G + (255 - original.G) * factor),
                    (byte)(original.B + (255 - original.B) * factor));
            }
        }

        /// <summary>
        /// In separate mode each line name maps to its own key, so "Speed" gives "YAxis_Speed".
        /// Otherwise every line shares the main axis.
        /// </summary>
        public string GetYAxisKeyForLine(string lineName)
        {
            if (!SeparateAxes)
            {
                return MainYAxisKey;
            }

            return YAxisKeyPrefix + lineName;
        }

        /// <summary>
        /// Acts only in separate mode. It hides the main axis and creates or updates the line's own
        /// left axis, colored like the line, at a tier given by its position among the active
        /// lines. Gridline colors and thickness are reapplied from the fields, then
        /// UpdateYAxisGridStyles picks the axis that draws the grid.
        /// </summary>
        public void EnsureYAxisForLine(string lineName, OxyColor color)
        {
            if (!SeparateAxes || PlotModel == null)
            {
                return;
            }

            // Hidden, not removed, so CollapseToMainAxis can show it again.
            SetMainAxisVisibility(false);

            string axisKey = YAxisKeyPrefix + lineName;
            LinearAxis axis = PlotModel.Axes.OfType<LinearAxis>()
                .FirstOrDefault(a => a.Key == axisKey);

            // A line that is not yet active gets the tier after all active ones, for example 3
            // when three lines are active.
            int tier = GetSeparateAxisTier(lineName);

            if (axis == null)
            {
                PlotModel.Axes.Add(CreateYAxis(axisKey, color, tier));
                UpdateYAxisGridStyles();
                return;
            }

            axis.PositionTier = tier;
            axis.AxislineColor = color;
            axis.TicklineColor = color;
            axis.TextColor = color;
            axis.TitleColor = color;
            axis.MajorGridlineColor = _gridColor;
            axis.MinorGridlineColor = _minorGridColor;
            axis.MajorGridlineThickness = _gridSize;
            axis.MinorGridlineThickness = _gridSize;
            UpdateYAxisGridStyles();
        }

        /// <summary>
        /// Removes the line's axis in either mode. In separate mode the remaining axes are rebuilt
        /// so the tiers close the gap. If the item is still marked as used, the rebuild creates its
        /// axis again.
        /// </summary>
        public void RemoveYAxisForLine(string lineName)
        {
            if (PlotModel == null)
            {
                return;
            }

            string axisKey = YAxisKeyPrefix + lineName;
            Axis axis = PlotModel.Axes.FirstOrDefault(a => a.Key == axisKey);
            if (axis != null)
            {
                PlotModel.Axes.Remove(axis);
            }

            // Only needed in separate mode; the shared mode has no per-line axes to renumber.
            if (SeparateAxes)
            {
                RebuildYAxesForSeparateMode();
            }
        }

        /// <summary>
        /// Recolors an existing per-line axis only; gridlines keep the shared colors. A missing
        /// axis, for example in shared mode, is ignored. The redraw does not update data.
        /// </summary>
        public void UpdateYAxisColor(string lineName, OxyColor color)
        {
            if (PlotModel == null)
            {
                return;
            }

            string axisKey = YAxisKeyPrefix + lineName;
            LinearAxis axis = PlotModel.Axes.OfType<LinearAxis>().FirstOrDefault(a => a.Key == axisKey);
            if (axis == null)
            {
                return;
            }

            axis.AxislineColor = color;
            axis.TicklineColor = color;
            axis.TextColor = color;
            axis.TitleColor = color;
            PlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// New per-line axes sit on the left with thick axis lines in the line's color. Their
        /// gridline style is corrected afterwards by UpdateYAxisGridStyles.
        /// </summary>
        private LinearAxis CreateYAxis(string key, OxyColor color, int positionTier)
        {
            return new LinearAxis
            {
                Key = key,
                Position = AxisPosition.Left,
                PositionTier = positionTier,
                MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                MajorGridlineColor = _gridColor,
                MajorGridlineThickness = _gridSize,
                MinorGridlineStyle = OxyPlot.LineStyle.Solid,
                MinorGridlineColor = _minorGridColor,
                MinorGridlineThickness = _gridSize,
                AxislineColor = color,
                AxislineThickness = 2,
                TicklineColor = color,
                TextColor = color,
                TitleColor = color
            };
        }

        /// <summary>
        /// Removes per-line axes of lines that are no longer active, ensures one axis per active
        /// line and renumbers the tiers in active-line order: 0 for the first line, 1 for the next,
        /// and so on.
        /// </summary>
        private void RebuildYAxesForSeparateMode()
        {
            if (PlotModel == null)
            {
                return;
            }

            SetMainAxisVisibility(false);

            var activeLines = GetActiveLineDefinitions();
            var keepAxisKeys = activeLines.Select(line => YAxisKeyPrefix + line.lineName).ToHashSet();

            // The list is copied so axes can be removed while looping.
            var axesToRemove = PlotModel.Axes
                .Where(a => a.Key != null && a.Key.StartsWith(YAxisKeyPrefix))
                .ToList();

            foreach (var axis in axesToRemove)
            {
                if (!keepAxisKeys.Contains(axis.Key))
                {
                    PlotModel.Axes.Remove(axis);
                }
            }

            for (int i = 0; i < activeLines.Count; i++)
            {
                var line = activeLines[i];
                EnsureYAxisForLine(line.lineName, line.color);
                var axis = PlotModel.Axes.OfType<LinearAxis>().FirstOrDefault(a => a.Key == YAxisKeyPrefix + line.lineName);
                if (axis != null)
                {
                    axis.PositionTier = i;
                }
            }

            UpdateYAxisGridStyles();
        }

        private void CollapseToMainAxis()
        {
            if (PlotModel == null)
            {
                return;
            }

            ClearDynamicYAxes();
            SetMainAxisVisibility(true);
            UpdateYAxisGridStyles();
        }

        /// <summary>
        /// Asks every used item of every device to refresh its chart line after an axis-mode
        /// change. It loops over a copy of Devices.
        /// </summary>
        private void RebuildAllActiveLineSeries()
        {
            var devices = Devices?.ToList();
            if (devices == null)
            {
                return;
            }

            foreach (var device in devices)
            {
                foreach (var item in device.DataItems.Where(item => item.UsedLine))
                {
                    item.RefreshChartLine();
                }
            }
        }

        /// <summary>
        /// The tier is the line's position among the active lines, or the count when the line is
        /// not active yet.
        /// </summary>
        private int GetSeparateAxisTier(string lineName)
        {
            var activeLines = GetActiveLineDefinitions();
            int index = activeLines.FindIndex(line => line.lineName == lineName);
            return index >= 0 ? index : activeLines.Count;
        }

        /// <summary>
        /// The order follows Devices and then each device's DataItems, so it also fixes the axis
        /// tiers. Items with a blank line name are skipped.
        /// </summary>
        private List<(string lineName, OxyColor color)> GetActiveLineDefinitions()
        {
            var devices = Devices?.ToList();
            if (devices == null)
            {
                return new List<(string lineName, OxyColor color)>();
            }

            return devices
                .SelectMany(device => device.DataItems)
                .Where(item => item.UsedLine)
                .Select(item => (lineName: item.ChartLineName, color: item.LineOxyColor))
                .Where(item => !string.IsNullOrWhiteSpace(item.lineName))
                .ToList();
        }

        /// <summary>
        /// Finds the main axis by key. If it is missing, as can happen while the model is being
        /// replaced, the call does nothing.
        /// </summary>
        private void SetMainAxisVisibility(bool isVisible)
        {
            LinearAxis mainAxis = PlotModel?.Axes.OfType<LinearAxis>()
                .FirstOrDefault(a => a.Key == MainYAxisKey);
            if (mainAxis == null)
            {
                return;
            }

            mainAxis.IsAxisVisible = isVisible;
        }

        /// <summary>
        /// Only one Y axis draws gridlines, so stacked axes do not overlay several grids. In shared
        /// mode that is the main axis; in separate mode it is the per-line left axis with the
        /// lowest tier. If no per-line axis exists, no axis is the owner and no gridlines are
        /// drawn.
        /// </summary>
        private void UpdateYAxisGridStyles()
        {
            if (PlotModel == null)
            {
                return;
            }

            // The separate-mode candidates are left axes other than the main and service axes.
            LinearAxis gridAxis = SeparateAxes
                ? PlotModel.Axes.OfType<LinearAxis>()
                    .Where(axis => axis.Position == AxisPosition.Left && axis.Key != MainYAxisKey && axis.Key != ServiceLinesAxisKey)
                    .OrderBy(axis => axis.PositionTier)
                    .FirstOrDefault()
                : PlotModel.Axes.OfType<LinearAxis>().FirstOrDefault(axis => axis.Key == MainYAxisKey);

            // DateTimeAxis derives from LinearAxis, so the bottom time axis is included in this
            // loop. It is never the owner, so its gridline styles are set to None as well.
            foreach (var axis in PlotModel.Axes.OfType<LinearAxis>())
            {
                if (axis.Key == ServiceLinesAxisKey)
                {
                    continue;
                }

                bool isGridOwner = ReferenceEquals(axis, gridAxis);
                axis.MajorGridlineStyle = isGridOwner ? OxyPlot.LineStyle.Solid : OxyPlot.LineStyle.None;
                axis.MinorGridlineStyle = isGridOwner ? OxyPlot.LineStyle.Solid : OxyPlot.LineStyle.None;
                axis.MajorGridlineColor = _gridColor;
                axis.MinorGridlineColor = _minorGridColor;
                axis.MajorGridlineThickness = _gridSize;
                axis.MinorGridlineThickness = _gridSize;
            }
        }

        /// <summary>
        /// Removes every axis keyed with YAxisKeyPrefix, leaving the main, service and time axes.
        /// </summary>
        private void ClearDynamicYAxes()
        {
            if (PlotModel == null)
            {
                return;
            }

            // The matches are copied first, because removing from Axes while enumerating it would
            // throw.
            var axesToRemove = PlotModel.Axes
                .Where(axis => axis.Key != null && axis.Key.StartsWith(YAxisKeyPrefix))
                .ToList();

            foreach (var axis in axesToRemove)
            {
                PlotModel.Axes.Remove(axis);
            }
        }

        /// <summary>
        /// Hit-tests in screen pixels. Among exportable line series it picks the one whose nearest
        /// data point, without interpolation, is closest to the position and within maxDistance.
        /// Points 9 and 5 pixels away choose the series at 5. A best distance of 13 returns false
        /// with the default 12. Positions outside the plot area never hit.
        /// </summary>
        public bool TryGetInteractiveLineSeries(ScreenPoint position, out LineSeries lineSeries, double maxDistance = 12)
        {
            lineSeries = null;
            if (PlotModel == null || !PlotModel.PlotArea.Contains(position))
            {
                return false;
            }

            double bestDistance = maxDistance;

            foreach (var series in PlotModel.Series.OfType<LineSeries>().Where(IsExportableLineSeries))
            {
                var hit = series.GetNearestPoint(position, interpolate: false);
                if (hit == null)
                {
                    continue;
                }

                double dx = hit.Position.X - position.X;
                double dy = hit.Position.Y - position.Y;
                double distance = Math.Sqrt(dx * dx + dy * dy);

                // Equal distances pass this check, so in a tie the series later in the list wins.
                if (distance > bestDistance)
                {
                    continue;
                }

                bestDistance = distance;
                lineSeries = series;
            }

            return lineSeries != null;
        }

        /// <summary>
        /// Zooms only the Y axis of the given series, around the data value at the cursor's height.
        /// A wheel delta of 120 gives factor 1.12 and -120 gives 0.88. Large negative deltas are
        /// floored at 0.1, so -1000 still gives 0.1. Axes with zoom disabled return false.
        /// </summary>
        public bool ZoomLineYAxis(LineSeries lineSeries, ScreenPoint position, double wheelDelta)
        {
            if (!TryGetYAxisForSeries(lineSeries, out Axis axis) || !axis.IsZoomEnabled)
            {
                return false;
            }

            // The factor changes by 0.001 per wheel unit.
            double zoomFactor = 1.0 + wheelDelta * 0.001;
            if (zoomFactor < 0.1)
            {
                zoomFactor = 0.1;
            }

            double center = axis.InverseTransform(position.Y);
            axis.ZoomAt(zoomFactor, center);
            PlotModel.InvalidatePlot(false);
            return true;
        }

        /// <summary>
        /// Pans only vertically: both points use the previous X, so horizontal mouse movement is
        /// ignored. Axes with panning disabled return false.
        /// </summary>
        public bool PanLineYAxis(LineSeries lineSeries, ScreenPoint previousPosition, ScreenPoint currentPosition)
        {
            if (!TryGetYAxisForSeries(lineSeries, out Axis axis) || !axis.IsPanEnabled)
            {
                return false;
            }

            // The start point stays at the previous position, so callers must pass the last
            // handled position each time to avoid accumulating the offset.
            axis.Pan(
                new ScreenPoint(previousPosition.X, previousPosition.Y),
                new ScreenPoint(previousPosition.X, currentPosition.Y));
            PlotModel.InvalidatePlot(false);
            return true;
        }

        /// <summary>
        /// Prefers the axis OxyPlot has already resolved for the series, then an axis matching its
        /// YAxisKey, and finally the first left axis of the model. It returns false only when none
        /// of these exists.
        /// </summary>
        private bool TryGetYAxisForSeries(LineSeries lineSeries, out Axis axis)
        {
            axis = lineSeries?.YAxis;
            if (axis != null)
            {
                return true;
            }

            string axisKey = lineSeries?.YAxisKey;
            if (!string.IsNullOrWhiteSpace(axisKey))
            {
                axis = PlotModel?.Axes.FirstOrDefault(candidate => candidate.Key == axisKey);
                if (axis != null)
                {
                    return true;
                }
            }

            axis = PlotModel?.Axes.FirstOrDefault(candidate => candidate.Position == AxisPosition.Left);
            return axis != null;
        }
        #endregion
    }
    #endregion
}
