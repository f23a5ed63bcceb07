/*
 * Presents the bootloader projects read from the bootloader ini file and feeds the devices chosen
 * in the UI into the shared DevicesManager. LoadProjects rebuilds Projects and SelectedProject.
 * Each change of SelectedProject, of IsSelectAllDevicesChecked or of a project's SelectedDevice
 * runs UpdateActionProjects, which replaces the DevicesManager device collection.
 * DevicesManager.CurrentState decides which commands are enabled. Reloading and opening settings
 * are allowed only while there is no state or the state is DisconnectState, so the project list
 * does not change during a session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using MViewer.Base;
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model;
using MViewer.Bootloader.Services;
using MViewer.Bootloader.Services.StateMachine.States;
using MViewer.Bootloader.ViewModels.Controls;
using MViewer.Bootloader.ViewModels.Settings;
using SettingsViewModel = MViewer.Bootloader.ViewModels.Settings.SettingsViewModel;
using MViewer.Bootloader.Views.Settings;
using MViewer.Connection.ViewModels.Device;
using MViewer.Core.Helpers;
using MViewer.Design.Dialogs;
using MViewer.LogService;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MViewer.Bootloader.ViewModels;

public class BootloaderViewModel : ViewModelBase
{
    private readonly ILogger<BootloaderViewModel> _logger;
    
    /// <summary>
    /// Serializes LoadProjects. It can run from LoadProjectsCommand and from the settings dialog
    /// callback, and both paths clear and refill Projects and _tempDisposables.
    /// </summary>
    private readonly object _lock = new();

    private readonly CompositeDisposable _disposables = new();
    /// <summary>
    /// Holds the SelectedDevice subscriptions for the current project list. Each reload disposes it
    /// and creates a new one, so projects that have been removed stop triggering
    /// UpdateActionProjects.
    /// </summary>
    private CompositeDisposable _tempDisposables;

    public ObservableCollection<ProjectViewModel> Projects { get; } = new();

    public BootloaderViewModel(DevicesManager devicesManager, ILogger<BootloaderViewModel> logger, [FromKeyedServices("BootloaderViewModel")] DialogManager dialogManager)
    {
        _logger = logger;
        DialogManager = dialogManager;
        DevicesManager = devicesManager;

        // True only when CurrentState is null or DisconnectState. It gates reloading and settings.
        var isNotDisconnected = this.WhenAnyValue(x => x.DevicesManager.CurrentState)
            .Select(x => x is null or DisconnectState);

        // Also true in IdleState, so the toggle can connect from the disconnected state and
        // disconnect from idle. Every other state disables it.
        var isNotInConnection = this.WhenAnyValue(x => x.DevicesManager.CurrentState)
            .Select(x => x is null or DisconnectState or IdleState);
        
        LoadProjectsCommand = ReactiveCommand.Create(LoadProjects, isNotDisconnected);
        OpenSettingCommand = ReactiveCommand.Create(OpenSettings, isNotDisconnected);
        // Has no can-execute condition, so firmware can be chosen in any connection state.
        SelectFirmwareCommand = ReactiveCommand.Create<object>(SelectFirmware);
        ToggleConnectionCommand = ReactiveCommand.Create(ToggleConnection, isNotInConnection);
        
        // IsConnectionLocked becomes true for any non-null state other than DisconnectState.
        this.WhenAnyValue(x => x.DevicesManager.CurrentState)
            .Select(x => x is not (null or DisconnectState))
            .Subscribe(x => IsConnectionLocked = x)
            .DisposeWith(_disposables);

        // WhenAnyValue emits the current value on subscribe, so UpdateActionProjects also runs
        // here once. SelectedProject is still null at that point, so the call returns at once.
        this.WhenAnyValue(x => x.SelectedProject)
            .Subscribe(_ => UpdateActionProjects())
            .DisposeWith(_disposables);
        
        this.WhenAnyValue(x => x.IsSelectAllDevicesChecked)
            .Subscribe(_ => UpdateActionProjects())
            .DisposeWith(_disposables);

        // Loads the projects during construction, subject to the same state check inside
        // LoadProjects.
        LoadProjectsCommand.Execute(null);
    }

    [Reactive]
    public bool IsBusy
    {
        get;
        // Uses the compiler-provided backing field. RaiseAndSetIfChanged notifies only when the
        // value actually changes.
        set => this.RaiseAndSetIfChanged(ref field, value);
    }
    
    [Reactive]
    public bool IsSelectAllDevicesChecked
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }
    
    [Reactive]
    public bool IsConnectionLocked
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [Reactive]
    public DevicesManager DevicesManager
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }
    
    [Reactive]
    public ProjectViewModel SelectedProject
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }
    
    public ICommand OpenSettingCommand { get; }
    
    public ICommand LoadProjectsCommand { get; }
    
    public ICommand SelectFirmwareCommand { get; }
    
    public ICommand ToggleConnectionCommand { get; }

    public DialogManager DialogManager { get; }

    private void LoadProjects()
    {
        try
        {
            // Repeats the command's state condition because the settings callback calls
            // LoadProjects directly, bypassing can-execute.
            if (DevicesManager.CurrentState is not (null or DisconnectState))
            {
                return;
            }
            lock (_lock)
            {
                // Drops the subscriptions to the previous projects before the list is replaced.
                _tempDisposables?.Dispose();

                _tempDisposables = new CompositeDisposable();

                _logger.LogDebug("Считывание настроек загрузчика.");
            
                var projects = LoadFileService.LoadUniqueIniFile(ProjectInformationHelper.BootLoaderIniFile);

                _logger.LogInformation("Настройки загрузчика обновлены.");
            
                Projects.Clear();
                Projects.AddRange(projects.Select(x => new ProjectViewModel(x)));
                // Selects the first project, or null when the file gave none. Setting it triggers
                // UpdateActionProjects through the subscription made in the constructor.
                SelectedProject = Projects.FirstOrDefault();

                foreach (var project in Projects)
                {
                    // Each subscription fires immediately, so UpdateActionProjects also runs once
                    // per project here.
                    project.WhenAnyValue(x => x.SelectedDevice)
                        .Subscribe(_ => UpdateActionProjects())
                        .DisposeWith(_tempDisposables);
                }
        
                if (SelectedProject is not null)
                {
                    // Only the selected project's devices get a default firmware. Each device's
                    // FileName is resolved with FindFilePaths and the first match is used, or null
                    // when nothing matches.
                    foreach (var device in SelectedProject.Devices)
                    {
                        var infoViewModel = device.Information;

                        infoViewModel.FirmwareName = device.Model.FileName
                            .FindFilePaths()
                            .FirstOrDefault();
                    }
                }

                _logger.LogDebug("Загружен список проектов (x{ProjectsCount}).", Projects.Count);
            }
        }
        catch (Exception e)
        {
            // The exception is logged two ways and not rethrown, so the command finishes normally.
            // If the failure happens after Projects.Clear, the list keeps whatever was added
            // before it.
            Logger.Error($"Возникла ошибка при применении настроек загрузчика. Исключение: {e}");
            
            _logger.LogTrace("Ошибка при считывании настроек загрузчика. Исключение: {Exception}", e);
        }
    }
    
    private void OpenSettings()
    {
        // Runs the dialog on the UI thread, because the command may be invoked from another
        // scheduler.
        Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
        {
            // The active window becomes the owner. When no window is active, Owner is null.
            var window = new SettingsWindow
            {
                Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
            };
            
            // If the window's DataContext is not a SettingsViewModel, no dialog is shown.
            if (window.DataContext is not SettingsViewModel settingsViewModel)
                return;

            settingsViewModel
                .UpdateProjects(Projects.Select(x => x.Model).ToArray());
            
            // Blocks until the window closes. Only after that is NeedUpdate checked.
            window.ShowDialog();

            if (!settingsViewModel.NeedUpdate)
                return;

            // Reloads only when the settings marked a change, then clears the flag on this view
            // model.
            LoadProjects();

            settingsViewModel.NeedUpdate = false;
        });
    }
    
    private static void SelectFirmware(object target)
    {
        var targets = ResolveFirmwareTargets(target).ToList();
        if (targets.Count == 0)
            return;

        var dialog = new OpenFileDialog
        {
            Title = "Выбор файла прошивки",
            RestoreDirectory = true,
            InitialDirectory = ProjectInformationHelper.MyBinFilesDirectory,
            DefaultExt = ".bin",
            Filter = "Binary files (*.bin)|*.bin",
            Multiselect = false
        };

        var result = dialog.ShowDialog();

        // A null dialog result counts as false, so cancelling or closing the dialog changes
        // nothing.
        if (!(result ?? default))
            return;

        foreach (var device in targets)
        {
            // All targets receive the same file. For example, two selected DeviceData items both
            // get the chosen path.
            device.Information.FirmwareName = dialog.FileName;
        }
    }

    /// <summary>
    /// Normalizes the command parameter to device view models. A single DeviceData or a collection
    /// of them yields their Device members. Null or any other type yields an empty sequence, so
    /// SelectFirmware returns without opening a dialog.
    /// </summary>
    private static IEnumerable<DeviceViewModel> ResolveFirmwareTargets(object target) => target switch
    {
        DeviceViewModel deviceViewModel => new[] { deviceViewModel },
        DeviceData deviceData => new[] { deviceData.Device },
        IEnumerable<DeviceData> dataCollection => dataCollection.Select(static item => item.Device),
        IEnumerable<DeviceViewModel> deviceViewModels => deviceViewModels,
        _ => Array.Empty<DeviceViewModel>()
    };

    private void ToggleConnection()
    {
        // Reads the state once so that the branch and the command checks use the same value.
        var state = DevicesManager.CurrentState;

        switch (state)
        {
            case null or DisconnectState:
                if (DevicesManager.ConnectCommand.CanExecute(null))
                {
                    DevicesManager.ConnectCommand.Execute(null);
                }
                break;
            // Only idle triggers disconnect. Every other state, including busy ones, is ignored.
            case IdleState:
                if (DevicesManager.DisconnectCommand.CanExecute(null))
                {
                    DevicesManager.DisconnectCommand.Execute(null);
                }
                break;
        }
    }
    
    private void UpdateActionProjects()
    {
        var selectedProject = SelectedProject;

        if (selectedProject is null)
            return;
        
        // The device list is cleared before the new collection is applied. When there is no
        // selected project, the early return above leaves the existing devices untouched.
        DevicesManager.Devices.Clear();
            
        if (IsSelectAllDevicesChecked)
        {
            // With select-all checked, every device in the project is passed on, each paired with
            // its project.
            DevicesManager.ChangeCollection(selectedProject.Devices.Select(x => new DeviceData(selectedProject, x)));
            
            return;
        }

        if (selectedProject.SelectedDevice is not null)
        {
            DevicesManager.ChangeCollection(new[] { new DeviceData(selectedProject, selectedProject.SelectedDevice) });
        }
        else
        {
            // With no selected device, an empty collection is applied, so nothing is targeted.
            DevicesManager.ChangeCollection(Array.Empty<DeviceData>());
        }
    }
 
}

/// <summary>
/// Pairs a device with the project it belongs to. These pairs are the items given to DevicesManager
/// and one of the shapes SelectFirmware accepts.
/// </summary>
public class DeviceData
{
    public DeviceData(ProjectViewModel project, DeviceViewModel device)
    {
        Project = project;
        Device = device;
    }
    
    public ProjectViewModel Project { get; }
    
    public DeviceViewModel Device { get; }
}
