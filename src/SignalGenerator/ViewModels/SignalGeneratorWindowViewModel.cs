/*
 * Drives a window that builds a signal profile for one writable device parameter and hands it to
 * an injected SignalScheduler, while drawing an OxyPlot preview of the planned values and the
 * values actually written. The constructor builds the option lists, hooks scheduler events,
 * profile and cyclogram change notifications and reactive property streams, then fills the device
 * list and builds the first preview. Profile edits clear stale run results and rebuild the
 * preview. StartAsync validates and starts a run, then scheduler events fill the write history and
 * a locked progress buffer that a 100 ms dispatcher timer drains into the plot. Dispose detaches
 * the handlers and subscriptions the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using MViewer.Base;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using LineAnnotation = OxyPlot.Annotations.LineAnnotation;
using LineSeries = OxyPlot.Series.LineSeries;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MViewer.SignalGenerator.ViewModels;

public sealed class SignalGeneratorWindowViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Cap on WriteHistory. New entries are inserted at index 0, so trimming from the end drops the
    /// oldest ones. A history of 5000 that gets one more entry loses its last item.
    /// </summary>
    private const int MaxWriteHistoryItems = 5000;
    /// <summary>
    /// Cap on progress markers kept for the plot. FlushPendingProgress removes the surplus from the
    /// start of the list, which holds the oldest markers.
    /// </summary>
    private const int MaxWrittenPreviewPoints = 10000;

    private readonly SignalScheduler _scheduler;
    private readonly SignalValidationService _validation;
    private readonly SignalLogService _log;
    private readonly WrittenValuesXlsxExporter _writtenValuesXlsxExporter;
    private readonly CyclogramFileService _cyclogramFileService;
    /// <summary>
    /// Generators keyed by their Type. ToDictionary throws ArgumentException in the constructor if
    /// two injected generators report the same Type. BuildPreview draws nothing for a type with no
    /// entry.
    /// </summary>
    private readonly IReadOnlyDictionary<SignalType, ISignalGenerator> _generators;
    /// <summary>
    /// Runs on the UI dispatcher every 100 ms between a successful start and the stop notification.
    /// Each tick moves buffered progress into the plot and refreshes RuntimeInfo.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _runtimeTimer;
    /// <summary>
    /// Guards _latestProgress, _pendingProgressPoints and _progressDirty. These fields are written
    /// by SchedulerOnRuntimeProgress on whatever thread the scheduler uses, and are read and
    /// cleared on the UI thread.
    /// </summary>
    private readonly object _progressSync = new();
    private readonly List<IDisposable> _subscriptions = new();
    /// <summary>
    /// Progress reports received since the last flush. Only FlushPendingProgress and
    /// ResetProgressState empty it, and both do so under _progressSync.
    /// </summary>
    private readonly List<SignalRuntimeProgress> _pendingProgressPoints = new();
    /// <summary>
    /// UI-thread copy of the markers to draw for written values. It outlives each PlotModel: every
    /// BuildPreview makes a new scatter series, and ApplyProgressVisualState refills it from this
    /// list.
    /// </summary>
    private readonly List<DataPoint> _writtenPreviewPoints = new();

    /// <summary>
    /// Points at the main series of the current PreviewPlotModel, so plot-colour changes can
    /// recolour it in place. BuildPreview replaces it every time it rebuilds the model.
    /// </summary>
    private LineSeries? _mainPreviewSeries;
    /// <summary>
    /// Both this annotation and the next field are recreated by AttachProgressVisuals for every new
    /// model. Until the first preview is built they are null, and ApplyProgressVisualState does
    /// nothing in that case.
    /// </summary>
    private LineAnnotation? _progressLineAnnotation;
    private ScatterSeries? _writtenPointsSeries;
    private SignalRuntimeProgress? _latestProgress;
    /// <summary>
    /// Set by the producer whenever a report arrives. It lets FlushPendingProgress return on a
    /// quiet tick without copying the buffer.
    /// </summary>
    private bool _progressDirty;
    private bool _disposed;
    /// <summary>
    /// False after standard values are applied and true once the user edits a setting or a
    /// cyclogram is loaded. While it is false and no run is active, changing the signal type
    /// replaces all settings with the standard values for that type.
    /// </summary>
    private bool _isProfileDirty;
    /// <summary>
    /// True while the class itself rewrites Profile. The change handlers then skip dirty marking,
    /// result clearing and preview rebuilding, and new cyclogram points are not given default
    /// values. The caller must rebuild afterwards.
    /// </summary>
    private bool _suppressProfileDirtyTracking;
    /// <summary>
    /// Target of the current run. The scheduler event handlers ignore events whose TargetKey
    /// differs. It is set before the scheduler call and cleared when the start fails or the stop
    /// notification is handled.
    /// </summary>
    private SignalTargetKey? _currentKey;
    /// <summary>
    /// _runtimeStartedAtUtc is set once the scheduler start succeeds. _runtimePausedAtUtc marks an
    /// open pause, and _runtimePausedTotal sums the closed pause intervals. All three are reset by
    /// ResetProgressState.
    /// </summary>
    private DateTime? _runtimeStartedAtUtc;
    private TimeSpan _runtimePausedTotal;
    private DateTime? _runtimePausedAtUtc;
    /// <summary>
    /// The progress line is hidden by giving it the transparent colour rather than removing it, so
    /// the annotation stays in the model and only its colour and X change.
    /// </summary>
    private static readonly OxyColor ProgressLineVisibleColor = OxyColors.Orange;
    private static readonly OxyColor ProgressLineHiddenColor = OxyColors.Transparent;
    private static readonly OxyColor ParameterRangeLineColor = OxyColor.Parse("#40E0D0");

    /// <summary>
    /// Each change triggers RefreshParameters through the subscription set up in the constructor.
    /// </summary>
    [Reactive]
    public Устройство? SelectedDevice
    {
        get;
        set;
    }

    /// <summary>
    /// Each change runs SelectedParameterChanged. When no run is active and a parameter is chosen,
    /// that resets the profile to standard values for the parameter's range.
    /// </summary>
    [Reactive]
    public Parameter? SelectedParameter
    {
        get;
        set;
    }

    /// <summary>
    /// Kept in step with Profile.Type in both directions. The constructor subscription pushes the
    /// choice into Profile, and RaiseSignalTypeVisibilityChanged pulls Profile.Type back. Each side
    /// writes only when the values differ.
    /// </summary>
    [Reactive]
    public SignalTypeOption? SelectedSignalType
    {
        get;
        set;
    }

    /// <summary>
    /// Replaced by a new PlotModel on every BuildPreview. Display and progress changes mutate the
    /// current model in place and request a redraw instead.
    /// </summary>
    [Reactive]
    public PlotModel? PreviewPlotModel
    {
        get;
        set;
    }

    /// <summary>
    /// Changed only through SetRunningState, which also sets CanStart, IsProfileEditable and
    /// IsPaused and raises the computed button properties.
    /// </summary>
    [Reactive]
    public bool IsRunning
    {
        get;
        set;
    }

    [Reactive]
    public bool CanStart
    {
        get;
        set;
    }

    /// <summary>
    /// Set to false while running. It blocks adding, removing and moving cyclogram points.
    /// </summary>
    [Reactive]
    public bool IsProfileEditable
    {
        get;
        set;
    }

    [Reactive]
    public bool IsPaused
    {
        get;
        set;
    }

    [Reactive]
    public string? StatusText
    {
        get;
        set;
    }

    [Reactive]
    public string? TargetInfo
    {
        get;
        set;
    }

    [Reactive]
    public string? ProfileSummary
    {
        get;
        set;
    }

    [Reactive]
    public string? LastWriteInfo
    {
        get;
        set;
    }

    [Reactive]
    public string? RuntimeInfo
    {
        get;
        set;
    }

    /// <summary>
    /// Count of successful writes in the current run or since the history was cleared.
    /// WrittenPointsCount is set to the same number, and each successful history entry takes it as
    /// its Index.
    /// </summary>
    [Reactive]
    public int WrittenValueCount
    {
        get;
        set;
    }

    [Reactive]
    public string? ValidationErrors
    {
        get;
        set;
    }

    [Reactive]
    public string? ValidationWarnings
    {
        get;
        set;
    }

    /// <summary>
    /// Profile time from the latest flushed progress report, used as the X of the progress line. A
    /// value above zero after a run counts as leftover results for
    /// ClearWrittenValuesOnProfileChange and keeps the progress line visible.
    /// </summary>
    [Reactive]
    public double CurrentElapsedSeconds
    {
        get;
        set;
    }

    /// <summary>
    /// Planned profile length from SignalScheduler.ResolveProfileDurationSeconds.
    /// UpdateProfileSummary, ResetProgressState and SetProgressPosition recompute it.
    /// </summary>
    [Reactive]
    public double DurationSeconds
    {
        get;
        set;
    }

    /// <summary>
    /// Elapsed time divided by DurationSeconds and capped at 100. A report marked as the final
    /// point forces 100.
    /// </summary>
    [Reactive]
    public double ProgressPercent
    {
        get;
        set;
    }

    [Reactive]
    public int WrittenPointsCount
    {
        get;
        set;
    }

    [Reactive]
    public double CurrentProgressValue
    {
        get;
        set;
    }

    [Reactive]
    public bool IsGridVisible
    {
        get;
        set;
    }

    [Reactive]
    public SignalGridColor SelectedGridColor
    {
        get;
        set;
    }

    /// <summary>
    /// ApplyGridSettings uses this for major gridlines with a floor of 0.1, and half of it, with
    /// the same floor, for minor gridlines.
    /// </summary>
    [Reactive]
    public double GridLineThickness
    {
        get;
        set;
    }

    /// <summary>
    /// ExportPng accepts widths from 400 to 8000 and heights from 300 to 8000. Anything else only
    /// sets an error status.
    /// </summary>
    [Reactive]
    public int ExportImageWidth
    {
        get;
        set;
    }

    [Reactive]
    public int ExportImageHeight
    {
        get;
        set;
    }

    [Reactive]
    public SignalPlotColor SelectedPlotColor
    {
        get;
        set;
    }

    [Reactive]
    public bool IsGraphSettingsOpen
    {
        get;
        set;
    }

    /// <summary>
    /// Starts at 1. RaiseSignalTypeVisibilityChanged sets 0 for the Cyclogram type and 1 for every
    /// other type.
    /// </summary>
    [Reactive]
    public int SelectedRightPanelTabIndex
    {
        get;
        set;
    }

    public ICommand StartCommand
    {
        get;
    }

    public ICommand PauseCommand
    {
        get;
    }

    public ICommand StopCommand
    {
        get;
    }

    public ICommand ResetDefaultsCommand
    {
        get;
    }

    public ICommand PreviewCommand
    {
        get;
    }

    public ICommand ClearHistoryCommand
    {
        get;
    }

    public ICommand AddCyclogramPointCommand
    {
        get;
    }

    public ICommand RemoveCyclogramPointCommand
    {
        get;
    }

    public ICommand SaveCyclogramCommand
    {
        get;
    }

    public ICommand LoadCyclogramCommand
    {
        get;
    }

    public ICommand ExportPngCommand
    {
        get;
    }

    public ICommand ExportWrittenValuesXlsxCommand
    {
        get;
    }

    public SignalGeneratorWindowViewModel(
        SignalScheduler scheduler,
        SignalValidationService validation,
        SignalLogService log,
        IEnumerable<ISignalGenerator> generators)
    {
        Devices = new ObservableCollection<Устройство>();
        Parameters = new ObservableCollection<Parameter>();
        WriteHistory = new ObservableCollection<SignalWriteHistoryItem>();
        Profile = new SignalProfile();

        _scheduler = scheduler;
        _validation = validation;
        _log = log;
        _writtenValuesXlsxExporter = new WrittenValuesXlsxExporter();
        _cyclogramFileService = new CyclogramFileService();
        // Building the lookup here turns a duplicate generator Type into a constructor failure
        // rather than a preview-time surprise.
        _generators = generators.ToDictionary(generator => generator.Type);
        CanStart = true;
        IsProfileEditable = true;
        StatusText = "Готов";
        IsGridVisible = true;
        GridLineThickness = 1;
        ExportImageWidth = 1200;
        ExportImageHeight = 700;
        SelectedRightPanelTabIndex = 1;

        // These handlers are the only link from a running schedule back to the window. Dispose
        // removes them so the scheduler stops holding this instance.
        _scheduler.RuntimeStopped += SchedulerOnRuntimeStopped;
        _scheduler.ValueEnqueued += SchedulerOnValueEnqueued;
        _scheduler.WriteRejected += SchedulerOnWriteRejected;
        _scheduler.RuntimeProgress += SchedulerOnRuntimeProgress;

        // The timer does not start here. StartAsync starts it after a successful scheduler start,
        // and the stop handler stops it.
        _runtimeTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(100)
        };
        _runtimeTimer.Tick += RuntimeTimerOnTick;

        StartCommand = ReactiveCommand.CreateFromTask(StartAsync);
        PauseCommand = ReactiveCommand.Create(PauseOrResume);
        // The reason string is passed to the scheduler's Stop, and the handled stop notification
        // may show it in StatusText as "Остановлен: …".
        StopCommand = ReactiveCommand.Create(() => Stop("остановлено пользователем"));
        ResetDefaultsCommand = ReactiveCommand.Create(ResetDefaults);
        PreviewCommand = ReactiveCommand.Create(BuildPreview);
        ClearHistoryCommand = ReactiveCommand.Create(ClearHistory);
        AddCyclogramPointCommand = ReactiveCommand.Create(AddCyclogramPoint);
        RemoveCyclogramPointCommand = ReactiveCommand.Create<CyclogramPoint>(RemoveCyclogramPoint);
        SaveCyclogramCommand = ReactiveCommand.Create(SaveCyclogram);
        LoadCyclogramCommand = ReactiveCommand.Create(LoadCyclogram);
        ExportPngCommand = ReactiveCommand.Create(ExportPng);
        ExportWrittenValuesXlsxCommand = ReactiveCommand.Create(ExportWrittenValuesXlsx);
        SignalTypes = new ObservableCollection<SignalTypeOption>
        {
            new(SignalType.Constant, "Константа"),
            new(SignalType.Ramp, "Линейный разгон/торможение"),
            new(SignalType.Triangle, "Треугольник"),
            new(SignalType.Saw, "Пила"),
            new(SignalType.Sine, "Синусоида"),
            new(SignalType.Step, "Ступенчатый"),
            new(SignalType.SquareWave, "Меандр"),
            new(SignalType.Cyclogram, "Циклограмма"),
            new(SignalType.Random, "Случайные значения"),
            new(SignalType.Noise, "Шум")
        };
        SawDirections = new ObservableCollection<SawDirectionOption>
        {
            new(SawDirection.Up, "Вверх"),
            new(SawDirection.Down, "Вниз")
        };
        InterpolationModes = new ObservableCollection<CyclogramInterpolationOption>
        {
            new(CyclogramInterpolation.Hold, "Удержание"),
            new(CyclogramInterpolation.Linear, "Линейная")
        };
        PlotColors = new ObservableCollection<SignalPlotColorOption>
        {
            new(SignalPlotColor.Blue, "Синий"),
            new(SignalPlotColor.Green, "Зеленый"),
            new(SignalPlotColor.Orange, "Оранжевый"),
            new(SignalPlotColor.Red, "Красный"),
            new(SignalPlotColor.Purple, "Фиолетовый"),
            new(SignalPlotColor.Gray, "Серый")
        };
        GridColors = new ObservableCollection<SignalGridColorOption>
        {
            new(SignalGridColor.LightGray, "Светло-серый"),
            new(SignalGridColor.Gray, "Серый"),
            new(SignalGridColor.BlueGray, "Серо-синий"),
            new(SignalGridColor.GreenGray, "Серо-зеленый")
        };
        // The initial option is the one whose Type equals the profile's default Type. First throws
        // if SignalTypes has no entry for that type.
        SelectedSignalType = SignalTypes.First(option => option.Type == Profile.Type);

        // Writes the picked type into Profile only when it differs. The write raises
        // ProfileOnPropertyChanged, which does the type-change work.
        _subscriptions.Add(this.WhenAnyValue(x => x.SelectedSignalType)
            .Where(option => option != null)
            .Subscribe(option =>
            {
                if (Profile.Type != option!.Type)
                {
                    Profile.Type = option.Type;
                }
            }));

        // Skip(1) drops the value WhenAnyValue emits on subscribe, so grid and colour settings are
        // reapplied only on real changes. At this point no model exists anyway.
        _subscriptions.Add(this.WhenAnyValue(x => x.IsGridVisible)
            .Skip(1)
            .Subscribe(_ => ApplyGraphDisplaySettings()));

        _subscriptions.Add(this.WhenAnyValue(x => x.SelectedPlotColor)
            .Skip(1)
            .Subscribe(_ => ApplyGraphDisplaySettings()));

        _subscriptions.Add(this.WhenAnyValue(x => x.SelectedGridColor)
            .Skip(1)
            .Subscribe(_ => ApplyGraphDisplaySettings()));

        _subscriptions.Add(this.WhenAnyValue(x => x.GridLineThickness)
            .Skip(1)
            .Subscribe(_ => ApplyGraphDisplaySettings()));

        // Profile and history handlers are attached before the selection subscriptions below. The
        // profile reset those subscriptions trigger on construction therefore already goes through
        // the tracking logic.
        Profile.PropertyChanged += ProfileOnPropertyChanged;
        Profile.Cyclogram.CollectionChanged += CyclogramOnCollectionChanged;
        WriteHistory.CollectionChanged += WriteHistoryOnCollectionChanged;

        // Points already present in the default profile raise no CollectionChanged, so their
        // change handlers are attached here directly.
        foreach (var point in Profile.Cyclogram)
        {
            point.PropertyChanged += CyclogramPointOnPropertyChanged;
        }

        // WhenAnyValue emits the current value immediately, so RefreshParameters and
        // SelectedParameterChanged each run once here, even while both selections are still null.
        _subscriptions.Add(this.WhenAnyValue(x => x.SelectedDevice)
            .Subscribe(_ => RefreshParameters()));

        _subscriptions.Add(this.WhenAnyValue(x => x.SelectedParameter)
            .Subscribe(_ => SelectedParameterChanged()));

        // Selecting the first device cascades through the subscriptions to the first writable
        // parameter and a profile reset. The explicit BuildPreview still guarantees a preview when
        // there are no devices or parameters.
        RefreshDevices();
        BuildPreview();
    }

    public ObservableCollection<Устройство> Devices
    {
        get;
    }

    public ObservableCollection<Parameter> Parameters
    {
        get;
    }

    public ObservableCollection<SignalTypeOption> SignalTypes
    {
        get;
    }

    public ObservableCollection<SawDirectionOption> SawDirections
    {
        get;
    }

    public ObservableCollection<CyclogramInterpolationOption> InterpolationModes
    {
        get;
    }

    public ObservableCollection<SignalPlotColorOption> PlotColors
    {
        get;
    }

    public ObservableCollection<SignalGridColorOption> GridColors
    {
        get;
    }

    public ObservableCollection<SignalWriteHistoryItem> WriteHistory
    {
        get;
    }

    public SignalProfile Profile
    {
        get;
    }

    /// <summary>
    /// Computed, so SetRunningState raises its change notification by hand.
    /// </summary>
    public bool CanResetDefaults => !IsRunning;

    /// <summary>
    /// True only when at least one history entry has the status "Записано". Rejected entries alone
    /// do not enable export. WriteHistoryOnCollectionChanged re-raises it on every history change.
    /// </summary>
    public bool CanExportWrittenValues =>
        WriteHistory.Any(item => string.Equals(item.Status, "Записано", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Formats the name, the address in brackets and an optional unit. For example, Название
    /// "Pump", Адрес 12 and unit "bar" give "Pump [12], bar", and a blank unit gives "Pump [12]".
    /// </summary>
    public string SelectedParameterDisplayText
    {
        get
        {
            if (SelectedParameter == null)
            {
                return "Параметр не выбран";
            }

            return $"{SelectedParameter.Название} [{SelectedParameter.Адрес}]" +
                FormatSelectedParameterUnit();
        }
    }

    public string PauseButtonIconKind => IsPaused ? "Play" : "Pause";

    /// <summary>
    /// A new brush is created on every read. SetRunningState raises this property together with the
    /// icon kind and button text.
    /// </summary>
    public System.Windows.Media.Brush PauseButtonIconBrush =>
        IsPaused
            ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#2ECC71"))
            : new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFB020"));

    public string PauseButtonText =>
        IsPaused ? "Продолжить" : "Пауза";

    /// <summary>
    /// Exactly one of these ten visibilities is Visible, the one matching Profile.Type.
    /// RaiseSignalTypeVisibilityChanged raises all of them after a type change.
    /// </summary>
    public Visibility ConstantSettingsVisibility =>
        Profile.Type == SignalType.Constant ? Visibility.Visible : Visibility.Collapsed;

    public Visibility RampSettingsVisibility =>
        Profile.Type == SignalType.Ramp ? Visibility.Visible : Visibility.Collapsed;

    public Visibility SineSettingsVisibility =>
        Profile.Type == SignalType.Sine ? Visibility.Visible : Visibility.Collapsed;

    public Visibility StepSettingsVisibility =>
        Profile.Type == SignalType.Step ? Visibility.Visible : Visibility.Collapsed;

    public Visibility CyclogramSettingsVisibility =>
        Profile.Type == SignalType.Cyclogram ? Visibility.Visible : Visibility.Collapsed;

    public Visibility TriangleSettingsVisibility =>
        Profile.Type == SignalType.Triangle ? Visibility.Visible : Visibility.Collapsed;

    public Visibility SawSettingsVisibility =>
        Profile.Type == SignalType.Saw ? Visibility.Visible : Visibility.Collapsed;

    public Visibility RandomSettingsVisibility =>
        Profile.Type == SignalType.Random ? Visibility.Visible : Visibility.Collapsed;

    public Visibility NoiseSettingsVisibility =>
        Profile.Type == SignalType.Noise ? Visibility.Visible : Visibility.Collapsed;

    public Visibility SquareWaveSettingsVisibility =>
        Profile.Type == SignalType.SquareWave ? Visibility.Visible : Visibility.Collapsed;

    public void RefreshDevices()
    {
        // The list is rebuilt from Данные.Устройства without null entries. Clearing it leaves
        // SelectedDevice untouched, so the checks below decide whether that selection survives.
        Devices.Clear();

        if (Данные.Устройства != null)
        {
            foreach (var device in Данные.Устройства.Where(device => device != null))
            {
                Devices.Add(device);
            }
        }

        // With no selection, the first device is chosen. That set fires the SelectedDevice
        // subscription, which refreshes parameters.
        if (SelectedDevice == null && Devices.Count > 0)
        {
            SelectedDevice = Devices[0];
        }

        // A previous selection that no longer appears in the list falls back to the first device,
        // or to null when the list is empty.
        if (SelectedDevice != null && !Devices.Contains(SelectedDevice))
        {
            SelectedDevice = Devices.FirstOrDefault();
        }

        // Called explicitly because the subscription fires only when SelectedDevice actually
        // changes, yet the chosen device's parameters may have changed.
        RefreshParameters();
    }

    public void SelectTarget(Устройство device, Parameter parameter)
    {
        // Reloads the lists first, so a device or parameter is accepted only if it appears in the
        // refreshed Devices and the filtered Parameters. Otherwise the current selection stays.
        RefreshDevices();

        if (device != null && Devices.Contains(device))
        {
            SelectedDevice = device;
        }

        // Called again so Parameters reflects the device chosen just above, even if the
        // subscription already ran.
        RefreshParameters();
        if (parameter != null && Parameters.Contains(parameter))
        {
            SelectedParameter = parameter;
        }

        // Applies standard values unconditionally, so any edits the user made to the profile are
        // replaced, even when the parameter did not change.
        ResetProfileToSelectedParameterRange();
        BuildPreview();
    }

    private void RefreshParameters()
    {
        Parameters.Clear();

        if (SelectedDevice?.Параметры != null)
        {
            // Only parameters whose Запись is true and which the validation service supports are
            // offered. Null entries fail the Запись check.
            foreach (var parameter in SelectedDevice.Параметры.Where(parameter =>
                parameter?.Запись == true && _validation.IsSupportedParameter(parameter)))
            {
                Parameters.Add(parameter);
            }
        }

        // The selection is dropped only when it is missing from the device's full parameter list,
        // not the filtered one. A selected parameter that exists but fails the filter stays
        // selected.
        if (SelectedParameter != null && (SelectedDevice?.Параметры == null || !SelectedDevice.Параметры.Contains(SelectedParameter)))
        {
            SelectedParameter = null;
        }

        // Auto-selects the first offered parameter. That fires SelectedParameterChanged, which
        // resets the profile when no run is active.
        if (SelectedParameter == null && Parameters.Count > 0)
        {
            SelectedParameter = Parameters[0];
        }

        // The display text is computed, so its change must be raised here. The parameter
        // subscription covers only selection changes.
        this.RaisePropertyChanged(nameof(SelectedParameterDisplayText));
        UpdateTargetInfo();
    }

    private async System.Threading.Tasks.Task StartAsync()
    {
        var errors = _validation.ValidateBeforeStart(SelectedDevice, SelectedParameter, Profile, _scheduler);
        // Warnings are shown even when the start is refused, so the user sees both lists together.
        ValidationWarnings = string.Join(Environment.NewLine, _validation.GetProfileWarnings(Profile));
        if (errors.Count > 0)
        {
            ValidationErrors = string.Join(Environment.NewLine, errors);
            StatusText = "Профиль не прошел валидацию";
            _log.InvalidStart(SelectedDevice, SelectedParameter, errors);
            return;
        }

        ValidationErrors = null;
        // Clears buffered progress and markers before BuildPreview, so the fresh model starts with
        // no leftover points from an earlier run.
        ResetProgressState(clearVisuals: true);
        BuildPreview();
        LastWriteInfo = null;
        RuntimeInfo = null;
        WrittenValueCount = 0;
        WrittenPointsCount = 0;
        // Clearing the history raises CollectionChanged, which turns CanExportWrittenValues off
        // until new successful writes arrive.
        WriteHistory.Clear();

        // The key is stored before awaiting the scheduler, so any event the scheduler raises for
        // this target during or right after the start passes the key check in the handlers.
        var key = SignalTargetKey.From(SelectedDevice!, SelectedParameter!);
        _currentKey = key;

        try
        {
            await _scheduler.StartAsync(SelectedDevice!, SelectedParameter!, Profile);
            // Timing fields are set and the timer starts only after the scheduler call returns
            // without throwing.
            _runtimeStartedAtUtc = DateTime.UtcNow;
            _runtimePausedTotal = TimeSpan.Zero;
            _runtimePausedAtUtc = null;
            _runtimeTimer.Start();
            // Places the progress line at zero. Because IsRunning is still false here,
            // ApplyProgressVisualState keeps it hidden until SetRunningState and the first flush.
            SetProgressPosition(0, 0, isFinalPoint: false);
            ApplyProgressVisualState();
            SetRunningState(isRunning: true, isPaused: false);
            UpdateRuntimeInfo();
            // Warnings do not block a start, but they are appended to the status text.
            StatusText = string.IsNullOrWhiteSpace(ValidationWarnings) ? "Запущен" : "Запущен. " + ValidationWarnings;
        }
        catch (Exception ex)
        {
            // On failure the key is cleared so stray events are ignored, and the running state is
            // never entered. The exception message replaces ValidationErrors.
            _currentKey = null;
            ValidationErrors = ex.Message;
            StatusText = "Запуск не выполнен";
        }
    }

    private void PauseOrResume()
    {
        if (!IsRunning)
        {
            return;
        }

        if (IsPaused)
        {
            // Does nothing outside a run. Resume and Pause are sent to the scheduler only when a
            // key exists, but the local paused state flips either way.
            if (_currentKey.HasValue)
            {
                _scheduler.Resume(_currentKey.Value);
            }

            if (_runtimePausedAtUtc.HasValue)
            {
                // Closes the open pause interval. A pause lasting 7 s adds 7 s to
                // _runtimePausedTotal.
                _runtimePausedTotal += DateTime.UtcNow - _runtimePausedAtUtc.Value;
            }

            _runtimePausedAtUtc = null;
            SetRunningState(isRunning: true, isPaused: false);
            UpdateRuntimeInfo();
            StatusText = "Запущен";
        }
        else
        {
            if (_currentKey.HasValue)
            {
                _scheduler.Pause(_currentKey.Value);
            }

            _runtimePausedAtUtc = DateTime.UtcNow;
            SetRunningState(isRunning: true, isPaused: true);
            UpdateRuntimeInfo();
            StatusText = "Пауза";
        }
    }

    /// <summary>
    /// Only asks the scheduler to stop and shows a transitional status. Running state, timer and
    /// key are reset later, when SchedulerOnRuntimeStopped handles the notification for this key.
    /// </summary>
    private void Stop(string reason)
    {
        if (!IsRunning)
        {
            return;
        }

        if (_currentKey.HasValue)
        {
            _scheduler.Stop(_currentKey.Value, reason);
        }

        StatusText = "Остановка...";
    }

    private void SchedulerOnRuntimeStopped(object? sender, SignalRuntimeStoppedEventArgs e)
    {
        // Events for another target, or arriving when no run is tracked, are ignored.
        if (!_currentKey.HasValue || !_currentKey.Value.Equals(e.TargetKey))
        {
            return;
        }

        // Runs Finish inline on the UI thread or when no WPF Application exists. Otherwise it
        // queues Finish on the dispatcher, because it touches bound properties and the
        // DispatcherTimer.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            Finish();
        }
        else
        {
            dispatcher.BeginInvoke(new Action(Finish));
        }

        void Finish()
        {
            // A run that stops while paused still has its last pause interval added to the total.
            if (_runtimePausedAtUtc.HasValue)
            {
                _runtimePausedTotal += DateTime.UtcNow - _runtimePausedAtUtc.Value;
                _runtimePausedAtUtc = null;
            }

            SetRunningState(isRunning: false, isPaused: false);
            _runtimeTimer.Stop();
            _runtimeStartedAtUtc = null;
            StatusText = string.IsNullOrWhiteSpace(e.Reason) ? "Остановлен" : $"Остановлен: {e.Reason}";
            // Flushes the final buffered reports before the key is cleared, so the last markers
            // and the final 100 % progress reach the plot after the timer has stopped.
            FlushPendingProgress();
            UpdateRuntimeInfo();
            _currentKey = null;
        }
    }

    private void SchedulerOnValueEnqueued(object? sender, SignalValueEnqueuedEventArgs e)
    {
        // Same key filter and UI-thread marshalling as the stop handler. The key is checked when
        // the event is raised, while the history update may run later through BeginInvoke.
        if (!_currentKey.HasValue || !_currentKey.Value.Equals(e.TargetKey))
        {
            return;
        }

        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            RecordValueEnqueued(e);
        }
        else
        {
            dispatcher.BeginInvoke(new Action(() => RecordValueEnqueued(e)));
        }
    }

    private void SchedulerOnWriteRejected(object? sender, SignalWriteRejectedEventArgs e)
    {
        // Rejections are filtered and marshalled the same way, so RecordWriteRejected always
        // touches WriteHistory on the UI thread.
        if (!_currentKey.HasValue || !_currentKey.Value.Equals(e.TargetKey))
        {
            return;
        }

        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            RecordWriteRejected(e);
        }
        else
        {
            dispatcher.BeginInvoke(new Action(() => RecordWriteRejected(e)));
        }
    }

    private void SchedulerOnRuntimeProgress(SignalRuntimeProgress progress)
    {
        // May run off the UI thread, so it only records the report under the lock. The 100 ms
        // timer, or the final flush on stop, turns the buffer into markers and the progress
        // position.
        lock (_progressSync)
        {
            _latestProgress = progress;
            _pendingProgressPoints.Add(progress);
            _progressDirty = true;
        }
    }

    private void ResetDefaults()
    {
        ResetProfileToSelectedParameterRange();
        BuildPreview();
        StatusText = "Стандартные значения применены";
    }

    /// <summary>
    /// Delegates to ApplyStandardValuesForCurrentType, which derives its values from the selected
    /// parameter's Мин and Макс, or from 0 and 100 when they are missing or not finite.
    /// </summary>
    private void ResetProfileToSelectedParameterRange()
    {
        ApplyStandardValuesForCurrentType();
    }

    public IReadOnlyList<ParameterPickerItem> BuildParameterPickerItems()
    {
        // Unlike Parameters, this list keeps every non-null parameter of the device, with or
        // without Запись. Each is paired with its IsSupportedParameter flag, so unsupported ones
        // can be shown as such.
        if (SelectedDevice?.Параметры == null)
        {
            return Array.Empty<ParameterPickerItem>();
        }

        return SelectedDevice.Параметры
            .Where(parameter => parameter != null)
            .Select(parameter => new ParameterPickerItem(parameter, _validation.IsSupportedParameter(parameter)))
            .ToList();
    }

    public ParameterPickerItem? FindSelectedParameterPickerItem(IEnumerable<ParameterPickerItem>? items)
    {
        if (items == null)
        {
            return null;
        }

        // Matches by reference against SelectedParameter. It returns null when the items hold no
        // such instance.
        return items.FirstOrDefault(item => ReferenceEquals(item.Parameter, SelectedParameter));
    }

    public void ApplySelectedParameter(Parameter? parameter)
    {
        // Ignored while running, so a picker choice cannot switch the target of an active run.
        if (parameter == null || IsRunning)
        {
            return;
        }

        var device = ResolveDeviceForParameter(parameter);
        if (device == null)
        {
            return;
        }

        // Goes through SelectTarget, which also resets the profile to the new parameter's range
        // and rebuilds the preview.
        SelectTarget(device, parameter);
    }

    private static Устройство? ResolveDeviceForParameter(Parameter parameter)
    {
        if (parameter == null || Данные.Устройства == null)
        {
            return null;
        }

        // A Номер_устройства inside the list bounds is used as a direct index, without checking
        // that the device holds the parameter. With five devices, 2 returns Данные.Устройства[2],
        // while -1 or 5 fall through to the search.
        if (parameter.Номер_устройства >= 0 && parameter.Номер_устройства < Данные.Устройства.Count)
        {
            return Данные.Устройства[parameter.Номер_устройства];
        }

        // Fallback search for the first device whose Параметры contains the parameter. It returns
        // null when none does.
        return Данные.Устройства.FirstOrDefault(device => device?.Параметры?.Contains(parameter) == true);
    }

    /// <summary>
    /// Clears only history and counters. Plot markers and progress position are cleared separately
    /// by ResetProgressState.
    /// </summary>
    private void ClearHistory()
    {
        WriteHistory.Clear();
        LastWriteInfo = null;
        WrittenValueCount = 0;
        WrittenPointsCount = 0;
    }

    private void ClearWrittenValuesOnProfileChange()
    {
        // Results of an active run are never cleared by profile edits. Editing is also disabled
        // during a run.
        if (IsRunning)
        {
            return;
        }

        // Any history entry, any marker, a positive elapsed time or a nonzero progress value
        // counts as leftover results. Without any of them there is nothing to reset.
        var hasRuntimeChanges = WriteHistory.Count > 0 ||
            _writtenPreviewPoints.Count > 0 ||
            CurrentElapsedSeconds > 0.0 ||
            CurrentProgressValue != 0.0;
        if (!hasRuntimeChanges)
        {
            return;
        }

        ResetProgressState(clearVisuals: true);
        ClearHistory();
    }

    /// <summary>
    /// The only place IsRunning and IsPaused change. The four computed properties depend on them
    /// and have no notifications of their own, so they are raised here.
    /// </summary>
    private void SetRunningState(bool isRunning, bool isPaused)
    {
        IsRunning = isRunning;
        CanStart = !isRunning;
        IsProfileEditable = !isRunning;
        IsPaused = isPaused;
        this.RaisePropertyChanged(nameof(PauseButtonIconKind));
        this.RaisePropertyChanged(nameof(PauseButtonIconBrush));
        this.RaisePropertyChanged(nameof(PauseButtonText));
        this.RaisePropertyChanged(nameof(CanResetDefaults));
    }

    private void UpdateRuntimeInfo()
    {
        // Nothing to show before the first run and with no planned duration, so RuntimeInfo is
        // cleared.
        if (_runtimeStartedAtUtc == null && CurrentElapsedSeconds <= 0.0 && DurationSeconds <= 0.0)
        {
            RuntimeInfo = null;
            return;
        }

        // Falls back to recomputing the duration when DurationSeconds is still zero. For example,
        // elapsed 12.34 s, duration 30, progress 41.13, 120 writes and value 5.5 produce "… 12.3 /
        // 30.0 с; прогресс: 41.1%; записано значений: 120; текущее значение: 5.5".
        var totalDuration = DurationSeconds > 0.0 ? DurationSeconds : PreviewDurationSeconds();
        var durationText = totalDuration > 0.0
            ? totalDuration.ToString("0.0", CultureInfo.InvariantCulture)
            : "не задано";

        RuntimeInfo =
            $"Текущее время профиля: {CurrentElapsedSeconds:0.0} / {durationText} с; " +
            $"прогресс: {ProgressPercent:0.0}%; " +
            $"записано значений: {WrittenPointsCount}; " +
            $"текущее значение: {CurrentProgressValue:0.###}";
    }

    private void RuntimeTimerOnTick(object? sender, EventArgs e)
    {
        // Flushes before formatting so RuntimeInfo shows the progress values just taken from the
        // buffer.
        FlushPendingProgress();
        UpdateRuntimeInfo();
    }

    private void RecordValueEnqueued(SignalValueEnqueuedEventArgs e)
    {
        // One successful write. The counters move first so the new entry's Index equals the
        // running total: the third write gets Index 3.
        WrittenValueCount++;
        WrittenPointsCount = WrittenValueCount;
        LastWriteInfo = $"Записано: {e.Value} в {e.Timestamp:HH:mm:ss}; всего: {WrittenValueCount}";

        // Newest first. Device, parameter and type names are read from the current selection when
        // the entry is recorded on the UI thread, not taken from the event.
        WriteHistory.Insert(0, new SignalWriteHistoryItem
        {
            Index = WrittenValueCount,
            ElapsedSeconds = e.ElapsedSeconds,
            Timestamp = e.Timestamp,
            Value = e.Value,
            SignalTypeName = SelectedSignalType?.DisplayName ?? Profile.Type.ToString(),
            DeviceName = SelectedDevice?.Название,
            ParameterName = SelectedParameter?.Название,
            ParameterUnit = SelectedParameter?.Единица_измерения,
            Status = "Записано",
            Note = e.IsFinalPoint ? "Финальная точка" : string.Empty,
            Details = "Значение записано через очередь записи MViewer"
        });

        while (WriteHistory.Count > MaxWriteHistoryItems)
        {
            WriteHistory.RemoveAt(WriteHistory.Count - 1);
        }
    }

    /// <summary>
    /// A rejection does not move WrittenValueCount, so its Index repeats the count of the last
    /// successful write. Its elapsed time is the last flushed CurrentElapsedSeconds, because the
    /// event carries none.
    /// </summary>
    private void RecordWriteRejected(SignalWriteRejectedEventArgs e)
    {
        LastWriteInfo = $"Ошибка записи: {e.Message}";
        WriteHistory.Insert(0, new SignalWriteHistoryItem
        {
            Index = WrittenValueCount,
            ElapsedSeconds = CurrentElapsedSeconds,
            Timestamp = e.Timestamp,
            Value = e.Value,
            SignalTypeName = SelectedSignalType?.DisplayName ?? Profile.Type.ToString(),
            DeviceName = SelectedDevice?.Название,
            ParameterName = SelectedParameter?.Название,
            ParameterUnit = SelectedParameter?.Единица_измерения,
            Status = "Ошибка",
            Note = "Ошибка записи",
            Details = e.Message
        });

        // After a rejection the whole history, successful entries included, is trimmed to
        // MaxWriteHistoryItems, the same cap used for successful writes.
        while (WriteHistory.Count > MaxWriteHistoryItems)
        {
            WriteHistory.RemoveAt(WriteHistory.Count - 1);
        }
    }

    private void WriteHistoryOnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Raised on every add, remove, move or clear, because CanExportWrittenValues is computed
        // from the whole history.
        this.RaisePropertyChanged(nameof(CanExportWrittenValues));
    }

    private void ProfileOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes made by the class itself are ignored. The code doing them rebuilds the preview
        // on its own.
        if (_suppressProfileDirtyTracking)
        {
            return;
        }

        // A type change first syncs the picker and settings panels. If no run is active and the
        // user has not edited anything, it loads standard values for the new type and rebuilds.
        // Otherwise the existing settings are kept.
        if (e?.PropertyName == nameof(SignalProfile.Type))
        {
            RaiseSignalTypeVisibilityChanged();
            ClearWrittenValuesOnProfileChange();
            if (!IsRunning && !_isProfileDirty)
            {
                ApplyStandardValuesForCurrentType();
                BuildPreview();
                return;
            }
        }
        else
        {
            // Any other property marks the profile as edited. A later type change then keeps the
            // user's values instead of loading standard ones.
            _isProfileDirty = true;
        }

        ClearWrittenValuesOnProfileChange();
        BuildPreview();
    }

    private void RaiseSignalTypeVisibilityChanged()
    {
        var option = SignalTypes.FirstOrDefault(item => item.Type == Profile.Type);
        // Writes SelectedSignalType only when it differs, which keeps the constructor subscription
        // from writing Profile.Type back again.
        if (option != null && !Equals(SelectedSignalType, option))
        {
            SelectedSignalType = option;
        }

        SelectedRightPanelTabIndex = Profile.Type == SignalType.Cyclogram
            ? 0
            : 1;

        // The visibility properties are computed from Profile.Type, so each needs an explicit
        // notification.
        this.RaisePropertyChanged(nameof(ConstantSettingsVisibility));
        this.RaisePropertyChanged(nameof(RampSettingsVisibility));
        this.RaisePropertyChanged(nameof(SineSettingsVisibility));
        this.RaisePropertyChanged(nameof(StepSettingsVisibility));
        this.RaisePropertyChanged(nameof(CyclogramSettingsVisibility));
        this.RaisePropertyChanged(nameof(TriangleSettingsVisibility));
        this.RaisePropertyChanged(nameof(SawSettingsVisibility));
        this.RaisePropertyChanged(nameof(RandomSettingsVisibility));
        this.RaisePropertyChanged(nameof(NoiseSettingsVisibility));
        this.RaisePropertyChanged(nameof(SquareWaveSettingsVisibility));
    }

    private void CyclogramOnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Detaches handlers from removed points so they stop triggering rebuilds.
        if (e.OldItems != null)
        {
            foreach (var item in e.OldItems)
            {
                if (item is CyclogramPoint point)
                {
                    point.PropertyChanged -= CyclogramPointOnPropertyChanged;
                }
            }
        }

        if (e.NewItems != null)
        {
            foreach (var item in e.NewItems)
            {
                if (item is CyclogramPoint point)
                {
                    // Points added by the user get default time and value. Points added while
                    // tracking is suppressed, as in a standard reset or a loaded file, keep the
                    // values they were created with.
                    if (!_suppressProfileDirtyTracking)
                    {
                        InitializeCyclogramPoint(point);
                    }

                    point.PropertyChanged += CyclogramPointOnPropertyChanged;
                }
            }
        }

        // Suppressed updates stop after handler bookkeeping. The caller clears results and
        // rebuilds itself.
        if (_suppressProfileDirtyTracking)
        {
            return;
        }

        // Any add, remove or move counts as a user edit, then stale results are cleared and the
        // preview is redrawn.
        _isProfileDirty = true;
        ClearWrittenValuesOnProfileChange();
        BuildPreview();
    }

    private void CyclogramPointOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_suppressProfileDirtyTracking)
        {
            return;
        }

        // A change to any field of any cyclogram point counts as an edit of the whole profile.
        _isProfileDirty = true;
        ClearWrittenValuesOnProfileChange();
        BuildPreview();
    }

    private void InitializeCyclogramPoint(CyclogramPoint? point)
    {
        if (point == null)
        {
            return;
        }

        // A point with zero or negative duration gets 10 s.
        if (point.TimeSeconds <= 0)
        {
            point.TimeSeconds = 10.0;
        }

        // Only a value of exactly zero, or a subnormal one, counts as unset. It is then taken from
        // the parameter's current text value and clamped. With Мин 0 and Макс 50, a current value
        // "72.5" gives 50, and an empty value gives Мин, 0.
        if (Math.Abs(point.Value) <= double.Epsilon && SelectedParameter != null)
        {
            var fallback = ParameterMinimumOrDefault(0.0);
            var currentValue = TryReadCurrentParameterValue(fallback);
            // The bounds fall back to the value itself when Мин or Макс is not finite, so that
            // side does not clamp.
            point.Value = ClampToRange(currentValue, ParameterMinimumOrDefault(currentValue), ParameterMaximumOrDefault(currentValue));
        }
    }

    public void InitializeNewCyclogramPoint(CyclogramPoint point)
    {
        // Lets code outside the class apply the same defaults to a point it creates before adding
        // it.
        InitializeCyclogramPoint(point);
    }

    private void AddCyclogramPoint()
    {
        if (!IsProfileEditable)
        {
            return;
        }

        // Initializes before adding. When CyclogramOnCollectionChanged runs the same defaults
        // again, it finds the time already positive and leaves a nonzero value alone.
        var point = new CyclogramPoint();
        InitializeCyclogramPoint(point);
        Profile.Cyclogram.Add(point);
    }

    private void RemoveCyclogramPoint(CyclogramPoint? point)
    {
        if (!IsProfileEditable || point == null)
        {
            return;
        }

        Profile.Cyclogram.Remove(point);
    }

    public void MoveCyclogramPoint(CyclogramPoint sourcePoint, CyclogramPoint targetPoint)
    {
        // Ignored while the profile is locked, for null points, or when source and target are the
        // same instance.
        if (!IsProfileEditable || sourcePoint == null || targetPoint == null || ReferenceEquals(sourcePoint, targetPoint))
        {
            return;
        }

        var sourceIndex = Profile.Cyclogram.IndexOf(sourcePoint);
        var targetIndex = Profile.Cyclogram.IndexOf(targetPoint);
        if (sourceIndex < 0 || targetIndex < 0 || sourceIndex == targetIndex)
        {
            return;
        }

        // Move raises a Move collection change, which marks the profile edited and rebuilds the
        // preview. With [A, B, C], dropping A on C moves index 0 to 2 and gives [B, C, A].
        Profile.Cyclogram.Move(sourceIndex, targetIndex);
    }

    private void BuildPreview()
    {
        // Both lists are replaced on every rebuild, so errors from a refused start are overwritten
        // by the profile's current validation.
        ValidationErrors = string.Join(Environment.NewLine, _validation.ValidateProfile(Profile));
        ValidationWarnings = string.Join(Environment.NewLine, _validation.GetProfileWarnings(Profile));
        var model = CreatePreviewPlotModel();
        model.Axes.Add(CreatePreviewAxis(AxisPosition.Bottom, "t, с"));
        model.Axes.Add(CreatePreviewAxis(AxisPosition.Left, "Значение"));
        // Step and SquareWave are drawn as stair steps. StairStepSeries derives from LineSeries,
        // so both kinds fit the same variable and color helper.
        var series = Profile.Type is SignalType.Step or SignalType.SquareWave
            ? new StairStepSeries
            {
                Title = SelectedSignalType?.DisplayName ?? Profile.Type.ToString(),
                StrokeThickness = 2
            }
            : (LineSeries)new LineSeries
            {
                Title = SelectedSignalType?.DisplayName ?? Profile.Type.ToString(),
                StrokeThickness = 2
            };
        _mainPreviewSeries = series;
        ApplyMainSeriesColor(series);

        // Stays empty when no generator exists for the type or the generator throws, and the
        // summary then reports zero expected writes.
        var points = Array.Empty<DataPoint>() as IReadOnlyList<DataPoint>;
        if (_generators.TryGetValue(Profile.Type, out var generator))
        {
            try
            {
                // Points are collected before any is added, so a generator exception leaves the
                // series empty. The message is shown as a validation error.
                points = BuildPreviewPoints(generator);
                foreach (var point in points)
                {
                    series.Points.Add(point);
                }
            }
            catch (Exception ex)
            {
                ValidationErrors = ex.Message;
            }
        }

        UpdateProfileSummary(points.Count);
        // Resets the status to "Готов" only for a drawable, valid preview while idle. A status
        // starting with "Остановлен" is kept, so the last stop reason stays visible.
        if (series.Points.Count > 0 && !IsRunning && string.IsNullOrWhiteSpace(ValidationErrors) && !StatusText.StartsWith("Остановлен", StringComparison.Ordinal))
        {
            StatusText = "Готов";
        }

        // Order sets layering: main series, dashed range lines, then markers and progress line
        // from AttachProgressVisuals, which must run before the model is published.
        model.Series.Add(series);
        AddParameterRangeAnnotations(model);
        AttachProgressVisuals(model);
        PreviewPlotModel = model;
        // Applies the current grid and colour settings and restores markers from
        // _writtenPreviewPoints, so a rebuilt model keeps the progress of the current or last run.
        ApplyGraphDisplaySettings();
        ApplyProgressVisualState();
    }

    private IReadOnlyList<DataPoint> BuildPreviewPoints(ISignalGenerator generator)
    {
        var points = new List<DataPoint>();
        // Samples the generator at the scheduler's own planned elapsed times, so the preview has
        // one point per planned write. Planned times 0, 0.1 and 0.2 s give points at X 0, 0.1 and
        // 0.2.
        var plannedElapses = SignalScheduler.BuildPlannedElapses(Profile);

        foreach (var elapsed in plannedElapses)
        {
            var value = generator.GetValue(elapsed, Profile);
            points.Add(new DataPoint(elapsed.TotalSeconds, value));
        }

        return points;
    }

    private static PlotModel CreatePreviewPlotModel()
    {
        // Dark-theme styling: transparent backgrounds with white text and border.
        // CreateExportPlotModel converts this to black on white for PNG files.
        return new PlotModel
        {
            Title = "Предпросмотр",
            Background = OxyColors.Transparent,
            PlotAreaBackground = OxyColors.Transparent,
            TextColor = OxyColors.White,
            TitleColor = OxyColors.White,
            SubtitleColor = OxyColors.White,
            PlotAreaBorderColor = OxyColors.White
        };
    }

    private LinearAxis CreatePreviewAxis(AxisPosition position, string title)
    {
        var axis = new LinearAxis
        {
            Position = position,
            Title = title,
            TextColor = OxyColors.White,
            TitleColor = OxyColors.White,
            AxislineColor = OxyColors.White,
            TicklineColor = OxyColors.White
        };

        // Grid settings are applied at creation too, so a freshly built axis already matches the
        // current choices.
        ApplyGridSettings(axis);
        return axis;
    }

    private void AddParameterRangeAnnotations(PlotModel model)
    {
        // Range lines are drawn only when a parameter is selected and both Мин and Макс are finite
        // numbers.
        if (SelectedParameter == null || double.IsNaN(SelectedParameter.Мин) || double.IsNaN(SelectedParameter.Макс) ||
            double.IsInfinity(SelectedParameter.Мин) || double.IsInfinity(SelectedParameter.Макс))
        {
            return;
        }

        model.Annotations.Add(new LineAnnotation
        {
            Type = LineAnnotationType.Horizontal,
            Y = SelectedParameter.Мин,
            Text = "Мин",
            Color = ParameterRangeLineColor,
            TextColor = ParameterRangeLineColor,
            LineStyle = LineStyle.Dash
        });

        model.Annotations.Add(new LineAnnotation
        {
            Type = LineAnnotationType.Horizontal,
            Y = SelectedParameter.Макс,
            Text = "Макс",
            Color = ParameterRangeLineColor,
            TextColor = ParameterRangeLineColor,
            LineStyle = LineStyle.Dash
        });
    }

    private void AttachProgressVisuals(PlotModel model)
    {
        // A new marker series and progress line are created for each model. The fields then point
        // at these, so later updates reach the model on screen.
        _writtenPointsSeries = new ScatterSeries
        {
            Title = "Записанные точки",
            MarkerType = OxyPlot.MarkerType.Circle,
            MarkerFill = OxyColors.DeepSkyBlue,
            MarkerStroke = OxyColors.White,
            MarkerSize = 2.5,
            TrackerFormatString = "Записано\n t: {2:0.###} c\n value: {4:0.###}\nчерез очередь записи MViewer"
        };
        model.Series.Add(_writtenPointsSeries);

        // Starts hidden at X 0. ApplyProgressVisualState decides its colour, position and label.
        _progressLineAnnotation = new LineAnnotation
        {
            Type = LineAnnotationType.Vertical,
            Color = ProgressLineHiddenColor,
            LineStyle = LineStyle.Solid,
            StrokeThickness = 2,
            Text = string.Empty,
            X = 0
        };
        model.Annotations.Add(_progressLineAnnotation);
    }

    private void ApplyProgressVisualState()
    {
        if (_writtenPointsSeries == null || _progressLineAnnotation == null)
        {
            return;
        }

        // The marker series is fully rebuilt from _writtenPreviewPoints on every call, which keeps
        // it consistent after a model rebuild or a trim of the list.
        _writtenPointsSeries.Points.Clear();
        foreach (var point in _writtenPreviewPoints)
        {
            _writtenPointsSeries.Points.Add(new ScatterPoint(point.X, point.Y));
        }

        // The line stays visible after a run has finished, as long as CurrentElapsedSeconds is
        // still positive, and is hidden again only when progress is reset.
        var isRunningOrPausedOrFinished = IsRunning || IsPaused || CurrentElapsedSeconds > 0.0;
        _progressLineAnnotation.X = CurrentElapsedSeconds;
        _progressLineAnnotation.Color = isRunningOrPausedOrFinished ? ProgressLineVisibleColor : ProgressLineHiddenColor;
        _progressLineAnnotation.Text = isRunningOrPausedOrFinished ? "Текущее время профиля" : string.Empty;
        PreviewPlotModel?.InvalidatePlot(false);
    }

    private void ApplyGraphDisplaySettings()
    {
        // Settings changes before the first preview are ignored. BuildPreview applies them when it
        // creates the model.
        if (PreviewPlotModel == null)
        {
            return;
        }

        foreach (var axis in PreviewPlotModel.Axes.OfType<LinearAxis>())
        {
            ApplyGridSettings(axis);
        }

        if (_mainPreviewSeries != null)
        {
            ApplyMainSeriesColor(_mainPreviewSeries);
        }

        PreviewPlotModel.InvalidatePlot(false);
    }

    private void ApplyGridSettings(LinearAxis axis)
    {
        if (axis == null)
        {
            return;
        }

        // Only major gridlines are drawn, because the minor style is always None. Minor colour and
        // thickness are still set. A thickness of 1 gives major 1 and minor 0.5, while 0 gives 0.1
        // for both.
        if (IsGridVisible)
        {
            axis.MajorGridlineStyle = LineStyle.Solid;
            axis.MinorGridlineStyle = LineStyle.None;
            var gridColor = ResolveGridColor(SelectedGridColor);
            axis.MajorGridlineColor = gridColor;
            // Minor gridline colour is the grid colour with its alpha replaced by 80.
            axis.MinorGridlineColor = OxyColor.FromAColor(
                80,
                gridColor);
            axis.MajorGridlineThickness = Math.Max(0.1, GridLineThickness);
            axis.MinorGridlineThickness = Math.Max(0.1, GridLineThickness * 0.5);
        }
        else
        {
            axis.MajorGridlineStyle = LineStyle.None;
            axis.MinorGridlineStyle = LineStyle.None;
        }
    }

    private void ApplyMainSeriesColor(LineSeries series)
    {
        if (series == null)
        {
            return;
        }

        var color = ResolvePlotColor(SelectedPlotColor);

        series.Color = color;
    }

    private static OxyColor ResolvePlotColor(SignalPlotColor color)
    {
        // The discard arm covers Blue and any value not listed.
        return color switch
        {
            SignalPlotColor.Green => OxyColor.Parse("#2ECC71"),
            SignalPlotColor.Orange => OxyColor.Parse("#FF9F1C"),
            SignalPlotColor.Red => OxyColor.Parse("#FF4D6D"),
            SignalPlotColor.Purple => OxyColor.Parse("#A855F7"),
            SignalPlotColor.Gray => OxyColor.Parse("#B0BEC5"),
            _ => OxyColor.Parse("#3FA7FF")
        };
    }

    private static OxyColor ResolveGridColor(SignalGridColor color)
    {
        // The discard arm covers LightGray and any value not listed.
        return color switch
        {
            SignalGridColor.Gray => OxyColor.Parse("#66909090"),
            SignalGridColor.BlueGray => OxyColor.Parse("#667A90A8"),
            SignalGridColor.GreenGray => OxyColor.Parse("#6680A090"),
            _ => OxyColor.Parse("#66D0D0D0")
        };
    }

    private void ExportPng()
    {
        // Size checks run before anything else, so an out-of-range size never opens the dialog.
        if (ExportImageWidth < 400 || ExportImageWidth > 8000)
        {
            StatusText = "Экспорт не выполнен: некорректная ширина изображения";
            return;
        }

        if (ExportImageHeight < 300 || ExportImageHeight > 8000)
        {
            StatusText = "Экспорт не выполнен: некорректная высота изображения";
            return;
        }

        if (PreviewPlotModel == null)
        {
            BuildPreview();
        }

        // Refreshes the on-screen model and closes the settings panel before the dialog. The file
        // itself is drawn from a white-background copy built by CreateExportPlotModel.
        ApplyGraphDisplaySettings();
        ApplyProgressVisualState();
        IsGraphSettingsOpen = false;

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Экспорт PNG",
            Filter = "PNG (*.png)|*.png",
            AddExtension = true,
            DefaultExt = ".png",
            FileName = "signal-generator-preview.png"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            var exporter = new PngExporter
            {
                Width = ExportImageWidth,
                Height = ExportImageHeight,
                Background = OxyColors.White
            };

            // File.Create replaces an existing file. Any error from creating or rendering is shown
            // in the status instead of being thrown.
            using var stream = File.Create(dialog.FileName);
            exporter.Export(CreateExportPlotModel(), stream);
            StatusText = $"PNG экспортирован: {ExportImageWidth}x{ExportImageHeight}";
        }
        catch (Exception ex)
        {
            StatusText = "Экспорт не выполнен: " + ex.Message;
        }
    }

    private void SaveCyclogram()
    {
        // Saving works only for the Cyclogram type, and the whole profile must pass validation
        // first.
        if (Profile.Type != SignalType.Cyclogram)
        {
            StatusText = "Сохранение доступно только для циклограммы";
            return;
        }

        var validationErrors = _validation.ValidateProfile(Profile).ToList();
        if (validationErrors.Count > 0)
        {
            ValidationErrors = string.Join(Environment.NewLine, validationErrors);
            StatusText = "Циклограмма не сохранена";
            return;
        }

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Сохранить циклограмму",
            Filter = "Cyclogram files (*.cyclogram.json)|*.cyclogram.json|JSON files (*.json)|*.json|All files (*.*)|*.*",
            AddExtension = true,
            DefaultExt = ".cyclogram.json",
            FileName = $"Cyclogram_{DateTime.Now:yyyyMMdd_HHmmss}.cyclogram.json"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            _cyclogramFileService.Save(dialog.FileName, Profile);
            StatusText = "Циклограмма сохранена: " + dialog.FileName;
        }
        catch (Exception ex)
        {
            StatusText = "Сохранение циклограммы не выполнено: " + ex.Message;
            _log.RuntimeError(SelectedDevice, SelectedParameter, "Ошибка сохранения циклограммы: " + ex.Message);
        }
    }

    private void LoadCyclogram()
    {
        // Loading while running is refused, because it would rewrite the profile of an active run.
        if (IsRunning)
        {
            StatusText = "Остановите генератор перед загрузкой циклограммы";
            return;
        }

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Загрузить циклограмму",
            Filter = "Cyclogram files (*.cyclogram.json)|*.cyclogram.json|JSON files (*.json)|*.json|All files (*.*)|*.*",
            CheckFileExists = true
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Validation runs on a copy before anything is applied, so a file that fails leaves
            // the current profile untouched and only sets the status and log.
            var cyclogram = _cyclogramFileService.Load(dialog.FileName);
            ValidateLoadedCyclogram(cyclogram);
            ApplyCyclogramSegments(cyclogram);
            // The type and cyclogram changes were made with tracking suppressed, so the picker,
            // panels and preview are refreshed here by hand.
            RaiseSignalTypeVisibilityChanged();
            BuildPreview();
            StatusText = "Циклограмма загружена: " + dialog.FileName;
        }
        catch (Exception ex)
        {
            StatusText = "Загрузка циклограммы не выполнена: " + ex.Message;
            _log.RuntimeError(SelectedDevice, SelectedParameter, "Ошибка загрузки циклограммы: " + ex.Message);
        }
    }

    private void ValidateLoadedCyclogram(CyclogramFileData cyclogram)
    {
        if (cyclogram == null)
        {
            throw new InvalidDataException("Файл циклограммы не содержит данных.");
        }

        // Builds a throwaway copy of the profile with the file's type, cycle count, pause and
        // segments, so the normal profile validation can judge the file.
        var testProfile = Profile.CreateSnapshot();
        testProfile.Type = SignalType.Cyclogram;
        testProfile.CyclogramCycleCount = cyclogram.CycleCount;
        testProfile.CyclogramPauseSeconds = cyclogram.PauseSeconds;
        testProfile.Cyclogram.Clear();
        foreach (var segment in cyclogram.Segments)
        {
            testProfile.Cyclogram.Add(new CyclogramPoint
            {
                TimeSeconds = segment.TimeSeconds,
                Value = segment.Value,
                Interpolation = segment.Interpolation,
                Note = segment.Note
            });
        }

        var errors = _validation.ValidateProfile(testProfile);
        if (errors.Count > 0)
        {
            // All validation messages become one exception, which LoadCyclogram shows and logs.
            throw new InvalidDataException(string.Join(Environment.NewLine, errors));
        }
    }

    private void ApplyCyclogramSegments(CyclogramFileData? cyclogram)
    {
        if (cyclogram == null)
        {
            throw new InvalidDataException("Файл циклограммы не содержит участков.");
        }

        // Suppression keeps each assignment and added point from rebuilding the preview and stops
        // user defaults from being written into the loaded points.
        _suppressProfileDirtyTracking = true;
        try
        {
            // Called explicitly because suppression silences the handlers that would normally
            // clear old results.
            ClearWrittenValuesOnProfileChange();
            Profile.Type = SignalType.Cyclogram;
            Profile.CyclogramCycleCount = cyclogram.CycleCount;
            Profile.CyclogramPauseSeconds = cyclogram.PauseSeconds;

            Profile.Cyclogram.Clear();
            foreach (var segment in cyclogram.Segments)
            {
                Profile.Cyclogram.Add(new CyclogramPoint
                {
                    TimeSeconds = segment.TimeSeconds,
                    Value = segment.Value,
                    Interpolation = segment.Interpolation,
                    Note = segment.Note
                });
            }
        }
        finally
        {
            _suppressProfileDirtyTracking = false;
        }

        // Marked as edited, so a later type change keeps the loaded settings instead of loading
        // standard values.
        _isProfileDirty = true;
    }

    private void ExportWrittenValuesXlsx()
    {
        // Only successful entries are exported, sorted by Index ascending, since the history keeps
        // the newest first. Entries already trimmed from the capped history are not included.
        var items = WriteHistory
            .Where(item => string.Equals(item.Status, "Записано", StringComparison.OrdinalIgnoreCase))
            .OrderBy(item => item.Index)
            .ToList();

        if (items.Count == 0)
        {
            StatusText = "Нет записанных значений для экспорта";
            return;
        }

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Экспорт записанных значений",
            Filter = "Excel workbook (*.xlsx)|*.xlsx",
            AddExtension = true,
            DefaultExt = ".xlsx",
            FileName = BuildWrittenValuesExportFileName()
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            _writtenValuesXlsxExporter.Export(items, BuildWrittenValuesExportContext(items.Count), dialog.FileName);
            StatusText = "Записанные значения экспортированы: " + dialog.FileName;
        }
        catch (Exception ex)
        {
            StatusText = "Экспорт XLSX не выполнен: " + ex.Message;
            _log.RuntimeError(SelectedDevice, SelectedParameter, "Ошибка экспорта XLSX записанных значений: " + ex.Message);
        }
    }

    private WrittenValuesExportContext BuildWrittenValuesExportContext(int valuesCount)
    {
        // Device, parameter, unit, type and frequency come from the current selection and profile
        // at export time, not from the stored entries.
        return new WrittenValuesExportContext
        {
            DeviceName = SelectedDevice?.Название,
            ParameterName = SelectedParameter?.Название,
            ParameterUnit = SelectedParameter?.Единица_измерения,
            SignalTypeName = SelectedSignalType?.DisplayName ?? Profile.Type.ToString(),
            FrequencyHz = Profile.WriteFrequencyHz,
            ExportedAt = DateTime.Now,
            ValuesCount = valuesCount
        };
    }

    private string BuildWrittenValuesExportFileName()
    {
        // Builds a name from the type, parameter and local time. Type "Пила" with parameter "Pump
        // speed" gives "SignalGenerator_WrittenValues_Пила_Pump_speed_<yyyyMMdd_HHmmss>.xlsx".
        var signalType = SanitizeFileNamePart(SelectedSignalType?.DisplayName ?? Profile.Type.ToString());
        var parameterName = SanitizeFileNamePart(SelectedParameter?.Название ?? "Parameter");
        return $"SignalGenerator_WrittenValues_{signalType}_{parameterName}_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx";
    }

    private static string SanitizeFileNamePart(string value)
    {
        // Blank input becomes "Unknown". Otherwise each character invalid in file names and each
        // space becomes an underscore, so "A/B C" turns into "A_B_C".
        if (string.IsNullOrWhiteSpace(value))
        {
            return "Unknown";
        }

        var invalidChars = Path.GetInvalidFileNameChars();
        var result = value;
        foreach (var invalidChar in invalidChars)
        {
            result = result.Replace(invalidChar, '_');
        }

        return result.Replace(' ', '_');
    }

    private string FormatSelectedParameterUnit()
    {
        // Returns a ", unit" suffix, or nothing for a missing or blank unit.
        if (string.IsNullOrWhiteSpace(SelectedParameter?.Единица_измерения))
        {
            return string.Empty;
        }

        return ", " + SelectedParameter.Единица_измерения;
    }

    private PlotModel CreateExportPlotModel()
    {
        // Throws without a preview. ExportPng builds one first, so this only guards direct use.
        var sourceModel = PreviewPlotModel ?? throw new InvalidOperationException("Предпросмотр не построен.");

        var exportModel = new PlotModel
        {
            Title = sourceModel.Title,
            Subtitle = sourceModel.Subtitle,
            Background = OxyColors.White,
            PlotAreaBackground = OxyColors.White,
            TextColor = OxyColors.Black,
            TitleColor = OxyColors.Black,
            SubtitleColor = OxyColors.Black,
            PlotAreaBorderColor = OxyColors.Black,
            LegendTextColor = OxyColors.Black,
            LegendTitleColor = OxyColors.Black
        };

        // Axes are copied with the on-screen ActualMinimum and ActualMaximum as fixed limits, so
        // the file shows the same visible range.
        foreach (var axis in sourceModel.Axes.OfType<LinearAxis>())
        {
            exportModel.Axes.Add(CloneAxisForExport(axis));
        }

        foreach (var series in sourceModel.Series)
        {
            // StairStepSeries is tested before LineSeries because it derives from it. A later test
            // would copy stair steps as straight lines. Other series types are skipped.
            if (series is StairStepSeries stairStepSeries)
            {
                exportModel.Series.Add(CloneStairStepSeries(stairStepSeries));
                continue;
            }

            if (series is LineSeries lineSeries)
            {
                exportModel.Series.Add(CloneLineSeries(lineSeries));
                continue;
            }

            if (series is ScatterSeries scatterSeries)
            {
                exportModel.Series.Add(CloneScatterSeries(scatterSeries));
            }
        }

        // Only line annotations are copied, which covers the range lines and the progress line.
        foreach (var annotation in sourceModel.Annotations.OfType<LineAnnotation>())
        {
            exportModel.Annotations.Add(CloneLineAnnotation(annotation));
        }

        return exportModel;
    }

    private static LinearAxis CloneAxisForExport(LinearAxis source)
    {
        return new LinearAxis
        {
            Position = source.Position,
            Title = source.Title,
            Minimum = source.ActualMinimum,
            Maximum = source.ActualMaximum,
            StringFormat = source.StringFormat,
            MajorStep = source.MajorStep,
            MinorStep = source.MinorStep,
            MajorGridlineStyle = source.MajorGridlineStyle,
            MinorGridlineStyle = source.MinorGridlineStyle,
            MajorGridlineColor = source.MajorGridlineColor,
            MinorGridlineColor = source.MinorGridlineColor,
            MajorGridlineThickness = source.MajorGridlineThickness,
            MinorGridlineThickness = source.MinorGridlineThickness,
            AxislineStyle = source.AxislineStyle,
            AxislineColor = OxyColors.Black,
            TicklineColor = OxyColors.Black,
            TextColor = OxyColors.Black,
            TitleColor = OxyColors.Black
        };
    }

    private static LineSeries CloneLineSeries(LineSeries source)
    {
        // Points are DataPoint values, so the clone owns its own copies. White strokes and markers
        // are switched to black for the white background.
        var clone = new LineSeries
        {
            Title = source.Title,
            StrokeThickness = source.StrokeThickness,
            LineStyle = source.LineStyle,
            Color = AdaptColorForWhiteBackground(source.Color),
            MarkerType = source.MarkerType,
            MarkerSize = source.MarkerSize,
            MarkerStroke = AdaptColorForWhiteBackground(source.MarkerStroke),
            MarkerFill = AdaptColorForWhiteBackground(source.MarkerFill),
            TrackerFormatString = source.TrackerFormatString
        };

        foreach (var point in source.Points)
        {
            clone.Points.Add(point);
        }

        return clone;
    }

    private static StairStepSeries CloneStairStepSeries(StairStepSeries source)
    {
        var clone = new StairStepSeries
        {
            Title = source.Title,
            StrokeThickness = source.StrokeThickness,
            LineStyle = source.LineStyle,
            Color = AdaptColorForWhiteBackground(source.Color),
            MarkerType = source.MarkerType,
            MarkerSize = source.MarkerSize,
            MarkerStroke = AdaptColorForWhiteBackground(source.MarkerStroke),
            MarkerFill = AdaptColorForWhiteBackground(source.MarkerFill),
            TrackerFormatString = source.TrackerFormatString
        };

        foreach (var point in source.Points)
        {
            clone.Points.Add(point);
        }

        return clone;
    }

    private static ScatterSeries CloneScatterSeries(ScatterSeries source)
    {
        var clone = new ScatterSeries
        {
            Title = source.Title,
            MarkerType = source.MarkerType,
            MarkerSize = source.MarkerSize,
            MarkerFill = AdaptColorForWhiteBackground(source.MarkerFill),
            MarkerStroke = AdaptColorForWhiteBackground(source.MarkerStroke),
            TrackerFormatString = source.TrackerFormatString
        };

        foreach (var point in source.Points)
        {
            // Scatter points are rebuilt with size, value and tag, so the copy keeps its own point
            // objects with the same data.
            clone.Points.Add(new ScatterPoint(point.X, point.Y, point.Size, point.Value, point.Tag));
        }

        return clone;
    }

    private static LineAnnotation CloneLineAnnotation(LineAnnotation source)
    {
        return new LineAnnotation
        {
            Type = source.Type,
            X = source.X,
            Y = source.Y,
            Text = source.Text,
            Color = AdaptColorForWhiteBackground(source.Color),
            TextColor = AdaptColorForWhiteBackground(source.TextColor),
            LineStyle = source.LineStyle,
            StrokeThickness = source.StrokeThickness
        };
    }

    private static OxyColor AdaptColorForWhiteBackground(OxyColor color)
    {
        // Fully transparent colours stay as they are.
        if (color.A == 0)
        {
            return color;
        }

        // A colour turns black only when all three channels exceed 220. Red, green and blue of 230
        // become black, while 230, 230 and 200 stay unchanged.
        var isNearWhite = color.R > 220 && color.G > 220 && color.B > 220;
        return isNearWhite ? OxyColors.Black : color;
    }

    private double PreviewDurationSeconds()
    {
        return SignalScheduler.ResolveProfileDurationSeconds(Profile);
    }

    private void UpdateProfileSummary(int expectedWrites)
    {
        // A negative planned duration is treated as 0 and shown as "не задана". The expected write
        // count is the number of preview points.
        var totalDuration = Math.Max(0.0, PreviewDurationSeconds());
        DurationSeconds = totalDuration;
        var durationText = totalDuration > 0.0
            ? totalDuration.ToString("0.0", CultureInfo.InvariantCulture)
            : "не задана";

        ProfileSummary =
            $"Профиль: {SelectedSignalType?.DisplayName ?? Profile.Type.ToString()}; " +
            $"длительность: {durationText} с; " +
            $"ожидаемо записей: {expectedWrites}; " +
            $"частота: {Profile.WriteFrequencyHz:0.###} Гц";
    }

    private void UpdateTargetInfo()
    {
        if (SelectedParameter == null)
        {
            TargetInfo = null;
            return;
        }

        // The format text is the parameter's current format entry and may be empty when that chain
        // is null.
        var format = SelectedParameter.Значение_и_формат?.Формат?.Текущий_элемент;
        TargetInfo = $"Диапазон: {SelectedParameter.Мин} ... {SelectedParameter.Макс}; формат: {format}; адрес: {SelectedParameter.Адрес}";
    }

    private void SelectedParameterChanged()
    {
        this.RaisePropertyChanged(nameof(SelectedParameterDisplayText));
        UpdateTargetInfo();
        // While running, only the display text and target info change. When idle, a new parameter
        // clears old results and replaces the profile with standard values for its range.
        if (!IsRunning && SelectedParameter != null)
        {
            ClearWrittenValuesOnProfileChange();
            ResetProfileToSelectedParameterRange();
            BuildPreview();
        }
    }

    private void ApplyStandardValuesForCurrentType()
    {
        // With no selected parameter, or non-finite bounds, the range falls back to 0 to 100.
        var minimum = ParameterMinimumOrDefault(0.0);
        var maximum = ParameterMaximumOrDefault(100.0);
        // Midpoint of the range, with a negative width treated as zero. For Мин 0 and Макс 100 it
        // is 50, with range 100 and minRange 1.
        var clampedCenter = minimum + Math.Max(maximum - minimum, 0.0) * 0.5;
        var range = Math.Max(maximum - minimum, 0.0);
        var fallbackValue = (minimum + maximum) * 0.5;
        var minRange = range * 0.01;

        // All writes below happen with tracking suppressed, so they neither mark the profile
        // edited nor rebuild on each assignment. Cyclogram points added here are not given default
        // values.
        _suppressProfileDirtyTracking = true;
        try
        {
            // Every type resets the common write settings to 10 Hz, range clamping on and stop on
            // write error.
            Profile.WriteFrequencyHz = 10.0;
            Profile.ClampToParameterRange = true;
            Profile.StopOnWriteError = true;

            switch (Profile.Type)
            {
                case SignalType.Constant:
                    Profile.ConstantValue = ResolveValueCenter();
                    Profile.ConstantDurationSeconds = 30.0;
                    break;
                case SignalType.Ramp:
                    Profile.RampStartValue = ResolveValueLow();
                    Profile.RampEndValue = ResolveValueHigh();
                    Profile.RampUpSeconds = 30.0;
                    Profile.RampDownSeconds = 30.0;
                    break;
                case SignalType.Sine:
                    Profile.SineOffset = ResolveValueCenter();
                    Profile.SineAmplitude = range > 0.0 ? range * 0.5 : 0.0;
                    Profile.SineFrequencyHz = 0.1;
                    Profile.SinePhaseDegrees = 0.0;
                    Profile.SineDurationSeconds = 30.0;
                    break;
                case SignalType.Step:
                    Profile.StepStartValue = ResolveValueLow();
                    Profile.StepEndValue = ResolveValueHigh();
                    // Five steps across the range, with a floor of 1e-06 so the step stays
                    // positive. Range 100 gives 20, and range 0 gives 1e-06.
                    Profile.StepValue = range > 0.0 ? Math.Max(range / 5.0, 1e-06) : 1e-06;
                    Profile.StepHoldSeconds = 6.0;
                    break;
                case SignalType.Cyclogram:
                    Profile.CyclogramCycleCount = 1;
                    Profile.CyclogramPauseSeconds = 0.0;
                    Profile.Cyclogram.Clear();
                    // The default cyclogram is four held segments of 10 s each: low, centre, high,
                    // then back to low.
                    Profile.Cyclogram.Add(new CyclogramPoint { TimeSeconds = 10.0, Value = ResolveValueLow(), Interpolation = CyclogramInterpolation.Hold });
                    Profile.Cyclogram.Add(new CyclogramPoint { TimeSeconds = 10.0, Value = ResolveValueCenter(), Interpolation = CyclogramInterpolation.Hold });
                    Profile.Cyclogram.Add(new CyclogramPoint { TimeSeconds = 10.0, Value = ResolveValueHigh(), Interpolation = CyclogramInterpolation.Hold });
                    Profile.Cyclogram.Add(new CyclogramPoint { TimeSeconds = 10.0, Value = ResolveValueLow(), Interpolation = CyclogramInterpolation.Hold });
                    break;
                // For this type and the other range-pair types, ResolveRange orders the low and
                // high values before assigning the tuple.
                case SignalType.Triangle:
                    (Profile.TriangleMin, Profile.TriangleMax) = ResolveRange(ResolveValueLow(), ResolveValueHigh());
                    Profile.TrianglePeriodSeconds = 10.0;
                    Profile.TriangleCycles = 3;
                    break;
                case SignalType.Saw:
                    (Profile.SawMin, Profile.SawMax) = ResolveRange(ResolveValueLow(), ResolveValueHigh());
                    Profile.SawPeriodSeconds = 10.0;
                    Profile.SawCycles = 3;
                    Profile.SawDirection = SawDirection.Up;
                    break;
                case SignalType.Random:
                    (Profile.RandomMin, Profile.RandomMax) = ResolveRange(ResolveValueLow(), ResolveValueHigh());
                    // The allowed change per second is 1 % of the range, with a floor of 1e-06.
                    // Range 100 gives 1.
                    Profile.RandomMaxDeltaPerSecond = Math.Max(minRange, 1e-06);
                    Profile.RandomDurationSeconds = 30.0;
                    Profile.RandomSeed = 12345;
                    break;
                case SignalType.Noise:
                    Profile.NoiseBaseValue = ResolveClampedValue(fallbackValue);
                    Profile.NoiseAmplitude = range > 0.0 ? range * 0.5 : 0.0;
                    Profile.NoiseDurationSeconds = 30.0;
                    Profile.NoiseSeed = 12345;
                    Profile.NoiseDistribution = NoiseDistribution.Uniform;
                    break;
                case SignalType.SquareWave:
                    (Profile.SquareLowValue, Profile.SquareHighValue) = ResolveRange(ResolveValueLow(), ResolveValueHigh());
                    Profile.SquarePeriodSeconds = 10.0;
                    Profile.SquareDutyCyclePercent = 50.0;
                    Profile.SquareCycles = 5;
                    Profile.SquareStartHigh = false;
                    break;
            }
        }
        finally
        {
            _suppressProfileDirtyTracking = false;
            // Clears the edited flag, so the next type change loads standard values again until
            // the user edits something.
            _isProfileDirty = false;
        }

        double ResolveClampedValue(double value)
        {
            return ClampToRange(value, minimum, maximum);
        }

        double ResolveValueCenter()
        {
            return ResolveClampedValue(clampedCenter);
        }

        double ResolveValueLow()
        {
            return minimum;
        }

        double ResolveValueHigh()
        {
            return maximum;
        }

        (double low, double high) ResolveRange(double low, double high)
        {
            // Keeps the given pair when it is ascending. Otherwise it uses the parameter bounds if
            // those are ascending, and returns the given pair unchanged when neither is.
            if (low < high)
            {
                return (low, high);
            }

            if (minimum < maximum)
            {
                return (minimum, maximum);
            }

            return (low, high);
        }
    }

    private void ResetProgressState(bool clearVisuals)
    {
        // Clearing under the lock keeps a report arriving on another thread from surviving the
        // reset half-applied.
        lock (_progressSync)
        {
            _pendingProgressPoints.Clear();
            _latestProgress = null;
            _progressDirty = false;
        }

        CurrentElapsedSeconds = 0.0;
        CurrentProgressValue = 0.0;
        ProgressPercent = 0.0;
        // The duration is recomputed from the profile rather than zeroed, so RuntimeInfo and the
        // progress percentage have a total to use.
        DurationSeconds = PreviewDurationSeconds();
        WrittenValueCount = 0;
        WrittenPointsCount = 0;
        _runtimeStartedAtUtc = null;
        _runtimePausedAtUtc = null;
        _runtimePausedTotal = TimeSpan.Zero;
        RuntimeInfo = null;

        // With clearVisuals the markers are dropped and the plot is refreshed right away. Without
        // it the markers stay in place.
        if (clearVisuals)
        {
            _writtenPreviewPoints.Clear();
            ApplyProgressVisualState();
        }
    }

    private void FlushPendingProgress()
    {
        List<SignalRuntimeProgress> pendingPoints;
        SignalRuntimeProgress? latestProgress;

        // Copies and empties the buffer under the lock and does the slow plot work after releasing
        // it, so the producer is blocked only for the copy.
        lock (_progressSync)
        {
            if (!_progressDirty)
            {
                return;
            }

            pendingPoints = _pendingProgressPoints.ToList();
            latestProgress = _latestProgress;
            _pendingProgressPoints.Clear();
            _progressDirty = false;
        }

        foreach (var point in pendingPoints)
        {
            if (!ShouldDisplayProgressMarker(point))
            {
                continue;
            }

            _writtenPreviewPoints.Add(new DataPoint(point.ElapsedSeconds, point.Value));
        }

        // Trims the oldest markers. A list of 9990 plus 25 new ones is 10015, so the first 15 are
        // removed.
        if (_writtenPreviewPoints.Count > MaxWrittenPreviewPoints)
        {
            var removeCount = _writtenPreviewPoints.Count - MaxWrittenPreviewPoints;
            _writtenPreviewPoints.RemoveRange(0, removeCount);
        }

        // Only the newest report moves the progress line and values. Earlier reports in the batch
        // contribute markers only.
        if (latestProgress != null)
        {
            SetProgressPosition(latestProgress.ElapsedSeconds, latestProgress.Value, latestProgress.IsFinalPoint);
        }

        ApplyProgressVisualState();
    }

    private void SetProgressPosition(double elapsedSeconds, double value, bool isFinalPoint)
    {
        CurrentElapsedSeconds = elapsedSeconds;
        CurrentProgressValue = value;
        DurationSeconds = PreviewDurationSeconds();
        ProgressPercent = DurationSeconds > 0.0
            ? Math.Min(100.0, (elapsedSeconds / DurationSeconds) * 100.0)
            : 0.0;

        // A final report forces 100 % even when elapsed time falls short of the planned duration.
        if (isFinalPoint)
        {
            ProgressPercent = 100.0;
        }
    }

    private bool ShouldDisplayProgressMarker(SignalRuntimeProgress? progress)
    {
        if (progress == null)
        {
            return false;
        }

        // The final point always gets a marker.
        if (progress.IsFinalPoint)
        {
            return true;
        }

        // Thins markers to about ten per second of write frequency, with the frequency floored at
        // 0.1 Hz. At 10 Hz the stride is 1, so every step shows; at 25 Hz it is 3 (StepIndex 0, 3,
        // 6, …), and at 100 Hz it is 10.
        var writeFrequencyHz = Math.Max(Profile.WriteFrequencyHz, 0.1);
        var stride = Math.Max(
            1,
            (int)Math.Ceiling(writeFrequencyHz / 10.0));
        return progress.StepIndex % stride == 0;
    }

    private double TryReadCurrentParameterValue(double fallback)
    {
        // A missing or blank current value returns the fallback.
        var rawValue = SelectedParameter?.Значение_и_формат?.Значение?.Текущий_элемент;
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return fallback;
        }

        // Tries invariant parsing first, then the current culture. Text "3.5" parses invariantly,
        // while "3,5" fails there and can still parse under a culture that uses a comma decimal
        // separator.
        if (double.TryParse(rawValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var invariantValue))
        {
            return invariantValue;
        }

        if (double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CurrentCulture, out var currentValue))
        {
            return currentValue;
        }

        return fallback;
    }

    private static double ClampToRange(double value, double minimum, double maximum)
    {
        // Math.Max is applied last, so when minimum exceeds maximum the result is always minimum.
        // Value 120 with range 0 to 100 gives 100.
        return Math.Max(minimum, Math.Min(maximum, value));
    }

    private double ParameterMinimumOrDefault(double fallback)
    {
        // A missing parameter or a NaN or infinite Мин returns the fallback, and
        // ParameterMaximumOrDefault does the same for Макс.
        if (SelectedParameter == null || double.IsNaN(SelectedParameter.Мин) || double.IsInfinity(SelectedParameter.Мин))
        {
            return fallback;
        }

        return SelectedParameter.Мин;
    }

    private double ParameterMaximumOrDefault(double fallback)
    {
        if (SelectedParameter == null || double.IsNaN(SelectedParameter.Макс) || double.IsInfinity(SelectedParameter.Макс))
        {
            return fallback;
        }

        return SelectedParameter.Макс;
    }

    public void Dispose()
    {
        // Idempotent: a second call returns at once.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // The timer is stopped and every handler added in the constructor or for cyclogram points
        // is removed, so neither the scheduler nor the profile keeps calling into this instance.
        _runtimeTimer.Stop();
        _runtimeTimer.Tick -= RuntimeTimerOnTick;
        _scheduler.RuntimeStopped -= SchedulerOnRuntimeStopped;
        _scheduler.ValueEnqueued -= SchedulerOnValueEnqueued;
        _scheduler.WriteRejected -= SchedulerOnWriteRejected;
        _scheduler.RuntimeProgress -= SchedulerOnRuntimeProgress;
        Profile.PropertyChanged -= ProfileOnPropertyChanged;
        Profile.Cyclogram.CollectionChanged -= CyclogramOnCollectionChanged;
        WriteHistory.CollectionChanged -= WriteHistoryOnCollectionChanged;

        foreach (var point in Profile.Cyclogram)
        {
            point.PropertyChanged -= CyclogramPointOnPropertyChanged;
        }

        foreach (var subscription in _subscriptions)
        {
            subscription.Dispose();
        }

        _subscriptions.Clear();
    }
}
