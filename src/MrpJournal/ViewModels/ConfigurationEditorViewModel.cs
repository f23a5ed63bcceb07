/*
 * Keeps an editable list of device view models built from a JSON array of DeviceData, plus a
 * selected device whose DataItems feed the item list. Commands add and remove devices and data
 * items, load, clear or save the file. The full path of the current file is tracked: it sets the
 * starting folder and file name of the open and save dialogs. That path changes only after a load
 * that parses to a non-null list, or after a save whose dialog was confirmed. Selecting another
 * device always clears the selected data item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows.Input;
using Microsoft.Win32;
using MViewer.Base;
using MViewer.Core.Helpers;
using MViewer.MrpJournal.Models;
using MViewer.Классы.Приложение;
using ReactiveUI;
using RelayCommand = MViewer.Классы.Приложение.RelayCommand;


namespace MViewer.MrpJournal.ViewModels;

public class ConfigurationEditorViewModel : ViewModelBase
{
    /// <summary>
    /// Full path of the last loaded or saved file, or empty; when empty, dialogs start in
    /// ProjectInformationHelper.MrpConfigDirectory and get no preset file name.
    /// </summary>
    private string _currentConfigFilePath = string.Empty;
    public ObservableCollection<MrpDeviceDataViewModel> Devices { get; set; } = [];

    private MrpDeviceDataViewModel? _selectedMrpDevice;

    /// <summary>
    /// Получает или задает выбранное устройство МРП и связанные элементы данных.
    /// </summary>
    public MrpDeviceDataViewModel? SelectedMrpDevice
    {
        get => _selectedMrpDevice;
        set
        {
            // Clearing the item here keeps the item selection from pointing into the previous
            // device's list.
            _selectedMrpDevice = value;
            SelectedDataItem = null;
            this.RaisePropertyChanged();
            // SelectedDeviceDataItems is computed from the selected device, so its change has to
            // be raised by hand.
            this.RaisePropertyChanged(nameof(SelectedDeviceDataItems));
        }
    }

    /// <summary>
    /// With no device selected, each read returns a new empty collection that is not stored
    /// anywhere.
    /// </summary>
    public ObservableCollection<DataItemViewModel> SelectedDeviceDataItems =>
        SelectedMrpDevice?.DataItems ?? new ObservableCollection<DataItemViewModel>();

    private DataItemViewModel? _selectedDataItem;
    public DataItemViewModel? SelectedDataItem
    {
        get => _selectedDataItem;
        set
        {
            _selectedDataItem = value;
            this.RaisePropertyChanged();
        }
    }

    public ICommand AddDeviceCommand { get; }
    public ICommand RemoveDeviceCommand { get; }
    public ICommand AddDataItemCommand { get; }
    public ICommand RemoveDataItemCommand { get; }
    public ICommand LoadJsonCommand { get; }
    public ICommand ClearJsonCommand { get; }
    public ReactiveCommand<Unit, bool> SaveJsonCommand { get; }

    /// <summary>
    /// Инициализирует новый экземпляр для редактора конфигурации МРП.
    /// </summary>
    public ConfigurationEditorViewModel()
    {
        AddDeviceCommand = new RelayCommand(_ => AddDevice());
        // Removing a device and adding an item need a selected device; removing an item needs a
        // selected item.
        RemoveDeviceCommand = new RelayCommand(_ => RemoveDevice(), _ => SelectedMrpDevice != null);

        AddDataItemCommand = new RelayCommand(_ => AddDataItem(), _ => SelectedMrpDevice != null);
        RemoveDataItemCommand = new RelayCommand(_ => RemoveDataItem(), _ => SelectedDataItem != null);
        LoadJsonCommand = new RelayCommand(_ => LoadJson());
        ClearJsonCommand = new RelayCommand(_ => ClearJson());
        // The command result is true only when the dialog was confirmed and the file was written,
        // and false when the dialog was cancelled.
        SaveJsonCommand = ReactiveCommand.Create(SaveJson);
    }

    /// <summary>
    /// Инициализирует новый экземпляр утилиты "Редактор конфигуратации для Журнала МРП".
    /// </summary>
    /// <param name="configFilePath">Путь к файлу конфигурации Журнала МРП.</param>
    public ConfigurationEditorViewModel(string configFilePath) : this()
    {
        // The path is stored before reading, so the dialogs start next to the given file even if
        // reading fails.
        SetCurrentConfigFilePath(configFilePath);

        try
        {
            var fileContent = File.ReadAllText(configFilePath);
            var parsedDevices = ParseDevices(fileContent);
            // Deserialize returns null for a JSON null literal; in that case the device list stays
            // empty.
            if (parsedDevices is not null)
                RefreshDevices(parsedDevices);
        }
        catch (Exception)
        {
            System.Windows.Forms.MessageBox.Show("Ошибка чтения конфигурации", "Журнал МРП");
        }
    }

    #region Команды

    private void AddDevice()
    {
        var newDevice = new DeviceData
        {
            DeviceId = 0,
            Name = "New Device",
            Data = []
        };
        Devices.Add(new MrpDeviceDataViewModel(newDevice));
        // The last element is the device just added, so it becomes selected for editing.
        SelectedMrpDevice = Devices.LastOrDefault();
    }

    private void RemoveDevice()
    {
        if (SelectedMrpDevice is null)
            return;

        Devices.Remove(SelectedMrpDevice);
        SelectedMrpDevice = null;
    }

    private void AddDataItem()
    {
        if (SelectedMrpDevice is null)
            return;

        var newDataItem = new DataItem
        {
            Name = "New Item",
            Address = 0,
            Size = 2,
            ByteOrder = Enums.ByteOrder.LittleEndian,
            DataType = Enums.DataType.INT16,
            Unit = "-",
            Coefficient = 1,
            Offset = 0,
            ServiceLines = new Dictionary<int, string>()
        };

        SelectedMrpDevice.DataItems.Add(new DataItemViewModel(newDataItem));
        // Selects the new item so it can be edited right away.
        SelectedDataItem = SelectedMrpDevice.DataItems.LastOrDefault();
    }

    private void RemoveDataItem()
    {
        if (SelectedMrpDevice is null)
            return;

        SelectedMrpDevice.DataItems.Remove(SelectedDataItem!);
        SelectedDataItem = null;
    }

    private void LoadJson()
    {
        try
        {
            var dialog = new OpenFileDialog
            {
                Title = "Выбор файла конфигурации",
                Filter = "JSON files (*.json)|*.json",
                DefaultExt = ".json"
            };
            ApplyCurrentConfigFilePath(dialog);

            if (dialog.ShowDialog() == true)
            {
                var jsonContent = File.ReadAllText(dialog.FileName);
                var parsedDevices = ParseDevices(jsonContent);
                if (parsedDevices is not null)
                {
                    RefreshDevices(parsedDevices);
                    // The path is updated only after parsing succeeds, so a failed or null load
                    // keeps the previous path.
                    SetCurrentConfigFilePath(dialog.FileName);
                }
            }
        }
        catch (Exception)
        {
            // Any failure, including invalid JSON or a read error, is reported here and leaves the
            // current devices unchanged.
            System.Windows.Forms.MessageBox.Show("Ошибка чтения конфигурации", "Журнал МРП");
        }
    }

    private void ClearJson()
    {
        Devices.Clear();
        SelectedMrpDevice = null;
        SelectedDataItem = null;
        SetCurrentConfigFilePath(string.Empty);
        this.RaisePropertyChanged(nameof(Devices));
        this.RaisePropertyChanged(nameof(SelectedDeviceDataItems));
    }

    private List<DeviceData>? ParseDevices(string json) =>
        JsonSerializer.Deserialize<List<DeviceData>>(json);

    /// <summary>
    /// The contents are replaced instead of the collection itself, so bindings to Devices stay
    /// attached; the selection is not reset here.
    /// </summary>
    private void RefreshDevices(List<DeviceData> devices)
    {
        Devices.Clear();
        foreach (var device in devices)
        {
            Devices.Add(new MrpDeviceDataViewModel(device));
        }
    }

    private bool SaveJson()
    {
        var saveFileDialog = new SaveFileDialog
        {
            Title = "Сохранение конфигурации",
            Filter = "JSON files (*.json)|*.json",
            DefaultExt = ".json",
            AddExtension = true
        };
        ApplyCurrentConfigFilePath(saveFileDialog);

        if (saveFileDialog.ShowDialog() != true)
            return false;

        var jsonContent = JsonSerializer.Serialize(
            Devices.Select(d => d.Device).ToList(),
            new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        File.WriteAllText(saveFileDialog.FileName, jsonContent);
        SetCurrentConfigFilePath(saveFileDialog.FileName);
        return true;
    }

    private void SetCurrentConfigFilePath(string configFilePath)
    {
        // Whitespace-only input becomes empty; otherwise a relative path such as "cfg.json" is
        // resolved against the process working directory.
        _currentConfigFilePath = string.IsNullOrWhiteSpace(configFilePath)
            ? string.Empty
            : Path.GetFullPath(configFilePath);
    }

    private void ApplyCurrentConfigFilePath(FileDialog dialog)
    {
        var initialDirectory = GetCurrentConfigDirectory();
        // A remembered folder that no longer exists is skipped, and the dialog keeps its own
        // default.
        if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
            dialog.InitialDirectory = initialDirectory;

        var currentFileName = GetCurrentConfigFileName();
        if (!string.IsNullOrWhiteSpace(currentFileName))
            dialog.FileName = currentFileName;
    }

    private string GetCurrentConfigDirectory()
    {
        if (!string.IsNullOrWhiteSpace(_currentConfigFilePath))
            return Path.GetDirectoryName(_currentConfigFilePath) ?? string.Empty;

        return ProjectInformationHelper.MrpConfigDirectory;
    }

    private string GetCurrentConfigFileName()
    {
        if (!string.IsNullOrWhiteSpace(_currentConfigFilePath))
            return Path.GetFileName(_currentConfigFilePath);

        return string.Empty;
    }

    #endregion
}
