/*
 * Backs a settings window that edits a list of devices, each wrapped in a DeviceData that pairs
 * the model with a DeviceViewModel and a SettingsViewModel. Edits stay pending until SaveSettings
 * applies them to the models, or CancelSettings reverts them. Devices is mirrored into a
 * DynamicData SourceList, and HasChanged is derived from that list: it turns true on list changes
 * or device edits, and false when _resetChangeTracker fires after a save or cancel. _itemsSnapshot
 * holds the list as of the last save or cancel, and cancel restores it. Commands add a device from
 * a file, stage a refresh, duplicate, remove, save (after a duplicate-connection warning) or
 * cancel.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using DynamicData;
using Microsoft.Win32;
using MViewer.Connection.ViewModels.Device;
using MViewer.Connection.ViewModels.Protocol;
using MViewer.Connection.ViewModels.Transport;
using MViewer.Core.Classes;
using MViewer.Core.Helpers;
using MViewer.LogService;
using MViewer.Устройства.Models;
using MViewer.Устройства.Services;
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using static MViewer.Классы.Устройство.Converter.DeviceNameConverters;
using MoreLinq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;

namespace MViewer.Connection.ViewModels;

/// <summary>
/// Контекст данных для работы окна настроек.
/// </summary>
public class SettingsWindowViewModel : ReactiveValidationObject
{
    /// <summary>
    /// Holds the last value of the merged change stream built in the constructor; HasChanged reads
    /// it.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _hasChanged;
    public ObservableCollection<DeviceData> Devices { get; } = new();

    /// <summary>
    /// Guards changes to Devices and the selection. A C# lock is re-entrant on the same thread, so
    /// RemoveAllDevices can call RemoveDevice and RemoveDevice can call SelectDevice while the lock
    /// is held.
    /// </summary>
    private readonly object _syncLock = new();
    /// <summary>
    /// Mirror of Devices that feeds the HasChanged pipeline; the CollectionChanged handler below
    /// keeps it in sync.
    /// </summary>
    private readonly SourceList<DeviceData> _itemsSource = new();
    /// <summary>
    /// The device list as of the last save or cancel. CancelSettings restores Devices from it, and
    /// SaveSettings replaces it with the current list.
    /// </summary>
    private readonly List<DeviceData> _itemsSnapshot = new();
    private readonly CompositeDisposable _cleanup = new();
    /// <summary>
    /// Each OnNext pushes false into HasChanged, after a save or a cancel.
    /// </summary>
    private readonly Subject<Unit> _resetChangeTracker = new();

    /// <summary>
    /// The extension switches in AddDevice and RefreshDevice compare FileInfo.Extension with these
    /// constants case-sensitively, so ".MVD" falls to the null arm. IsDeviceFile compares ignoring
    /// case.
    /// </summary>
    private const string ProjectFileExtension = ".mv";
    private const string DeviceFileExtension = ".mvd";
    private const string ExcelFileExtension = ".xlsx";
    private const string ExcelLegacyFileExtension = ".xls";
    #region Конструкторы

    public SettingsWindowViewModel()
    {
        _itemsSource.AddRange(Devices);
        _itemsSnapshot.AddRange(Devices);

        // A null command parameter reaches RemoveDevice or DuplicateDevice as null, and both
        // return at once.
        RemoveDeviceCommand = ReactiveCommand.Create<DeviceData>(x => RemoveDevice(x?.Source));
        DuplicateDeviceCommand = ReactiveCommand.Create<DeviceData>(x => DuplicateDevice(x?.Source));
        // The save command can run only while this object's validation rules all pass; each device
        // adds one rule.
        SaveSettingsCommand = ReactiveCommand.Create(SaveSettingsWithNotify, this.IsValid());
        CancelSettingsCommand = ReactiveCommand.Create(CancelSettings);
        DeviceAddCommand = ReactiveCommand.Create(AddDevice);
        RefreshDeviceCommand = ReactiveCommand.Create(RefreshDevice);

        // Copies additions and removals from Devices into _itemsSource so the change pipeline sees
        // the same items.
        Devices.CollectionChanged += (_, e) =>
        {
            if (e.NewItems is not null)
            {
                _itemsSource.AddRange(e.NewItems.Cast<DeviceData>());
            }

            if (e.OldItems is not null)
            {
                _itemsSource.RemoveMany(e.OldItems.Cast<DeviceData>());
            }
        };

        // Emits true on every changeset of the list (add or remove) and on every refresh.
        // AutoRefreshOnObservable raises a refresh when an item's settings change or its
        // Device.HasChanged flips. Skip(1) drops the current value that WhenAnyValue emits on
        // subscription, so wrapping a device doesn't count as a change by itself.
        var hasChanged = _itemsSource.Connect()
            .AutoRefreshOnObservable(item => Observable.Merge(
                item.Settings.Changed.Select(_ => Unit.Default),
                item.Device.WhenAnyValue(x => x.HasChanged).Skip(1).Select(_ => Unit.Default)))
            .Publish()
            .RefCount()
            .ToCollection()
            .Select(_ => true);

        // Example: starts false; editing a setting gives true; saving fires the reset, giving
        // false. DistinctUntilChanged stops further edits from raising repeated true
        // notifications.
        _hasChanged = OAPHCreationHelperMixin.ToProperty(
            target: Observable.Merge(hasChanged, _resetChangeTracker.Select(_ => false))
                .StartWith([false])
                .DistinctUntilChanged(),
            source: this,
            property: x => x.HasChanged).DisposeWith(_cleanup);
    }

    public bool HasChanged => _hasChanged.Value;

    #endregion

    #region Свойства

    [Reactive]
    public DeviceData? SelectedDevice { get; private set; }

    #endregion

    #region Команды

    public ICommand RemoveDeviceCommand { get; }
    public ICommand DuplicateDeviceCommand { get; }
    public ICommand SaveSettingsCommand { get; }
    public ICommand CancelSettingsCommand { get; }
    public ICommand DeviceAddCommand { get; }
    public ICommand RefreshDeviceCommand { get; }

    #endregion

    /// <summary>
    /// Accepts a wrapper, a model, a DeviceViewModel or a SettingsViewModel. The last three are
    /// looked up in Devices, and any other value, including null, clears the selection. A
    /// DeviceData argument is used as given, without checking that it is in Devices.
    /// </summary>
    public void SelectDevice(object? deviceObject)
    {
        lock (_syncLock)
        {
            var device = deviceObject switch
            {
                DeviceData source => source,
                Устройство sourceDevice => Devices.FirstOrDefault(x => x.Source == sourceDevice),
                DeviceViewModel deviceViewModel => Devices.FirstOrDefault(x => x.Device == deviceViewModel),
                SettingsViewModel settings => Devices.FirstOrDefault(x => x.Settings == settings),
                _ => null
            };

            // Clears IsSelected on every other device, so at most one device in the list stays
            // flagged.
            Devices.Where(x => x != device).ForEach(x => x.Device.IsSelected = false);
            SelectedDevice = device;

            if (device?.Device.IsSelected == false)
            {
                device.Device.IsSelected = true;
            }
        }
    }

    /// <summary>
    /// Wraps a model and adds it, unless an item whose Source is == to it is already present. In
    /// that case it returns before selection, even with isSelectAdded.
    /// </summary>
    public void AddDevice(Устройство device, bool isSelectAdded = false)
    {
        lock (_syncLock)
        {
            if (Devices.Any(x => x.Source == device))
            {
                return;
            }

            var deviceData = new DeviceData(device);
            Devices.Add(deviceData);
            // Adds one validation rule per device, so an invalid configuration on any device
            // blocks the save command.
            this.ValidationRule(deviceData.IsValid(), "Некорректная конфигурация связи");
        }

        if (isSelectAdded)
        {
            // Called outside the lock; SelectDevice takes the lock itself.
            SelectDevice(device);
        }
    }

    /// <summary>
    /// After removal, selects the previous neighbour. Example: removing C from [A,B,C,D] gives
    /// index 1, so B is selected. Removing A gives index -1, which becomes 0, so the new first item
    /// B is selected. Removing the last remaining item clears the selection.
    /// </summary>
    public void RemoveDevice(Устройство device)
    {
        if (device is null)
        {
            return;
        }

        lock (_syncLock)
        {
            var removedItem = Devices.FirstOrDefault(x => x.Source == device);
            if (removedItem is null)
            {
                return;
            }

            var index = Devices.IndexOf(removedItem) - 1;
            Devices.Remove(removedItem);
            // Rules are rebuilt from scratch so that the removed device's rule disappears.
            SetValidationRules();

            if (index < 0)
            {
                if (Devices.Count == 0)
                {
                    SelectDevice(null);
                    return;
                }

                index = 0;
            }

            SelectDevice(Devices[index]);
        }
    }

    public void RemoveAllDevices()
    {
        lock (_syncLock)
        {
            // Iterates over a copy because RemoveDevice changes Devices during the loop.
            foreach (var device in Devices.ToArray())
            {
                RemoveDevice(device.Source);
            }
        }
    }

    /// <summary>
    /// Makes an independent deep copy of the model by an XmlSerializer round trip through memory,
    /// then wraps it as a new device. The copy is not selected. Serialization errors are logged and
    /// nothing is added.
    /// </summary>
    public void DuplicateDevice(Устройство device)
    {
        if (device is null)
        {
            return;
        }

        lock (_syncLock)
        {
            try
            {
                using var ms = new MemoryStream();

                var xmlSerializer = new XmlSerializer(typeof(Устройство));
                using var xmlWriter = XmlWriter.Create(ms);
                xmlSerializer.Serialize(xmlWriter, device);

                // Rewinds to the start of the stream so that Deserialize reads what was just
                // written.
                ms.Seek(0, SeekOrigin.Begin);
                var dvc = new DeviceData((Устройство)xmlSerializer.Deserialize(ms));

                Devices.Add(dvc);
                this.ValidationRule(dvc.IsValid(), "Некорректная конфигурация связи");
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось дублировать устройство \"{SelectedDevice?.Device.Name}\". Ошибка - {ex}");
            }
        }
    }

    /// <summary>
    /// Commits every device's pending edits and staged refreshes to the models. When the snapshot
    /// differs from the current list, the items in the comparison's second output are disposed. The
    /// current list then becomes the new snapshot, and HasChanged resets to false.
    /// </summary>
    public void SaveSettings()
    {
        foreach (var device in Devices)
        {
            device.ApplyChanges();
        }

        SetValidationRules();

        if (!_itemsSnapshot.SequenceEqual(Devices, out var dif1, out var dif2))
        {
            dif2.ForEach(device => device.Dispose());
        }

        _itemsSnapshot.Clear();
        _itemsSnapshot.AddRange(Devices);
        _resetChangeTracker.OnNext(Unit.Default);
    }

    /// <summary>
    /// If the user cancels the duplicate warning, nothing is saved. Otherwise the saved models go
    /// out as an array on the message bus under the "OnSettingsChanged" contract.
    /// </summary>
    public void SaveSettingsWithNotify()
    {
        if (!ConfirmDuplicateConnectionSettings())
        {
            return;
        }

        SaveSettings();

        var savedDevices = Devices.Select(x => x.Source).ToArray();
        MessageBus.Current.SendMessage(savedDevices, "OnSettingsChanged");
    }

    /// <summary>
    /// Groups devices whose connection keys are equal and non-blank. Devices without a protocol
    /// give an empty key and are never counted as duplicates. The warning lists up to five groups
    /// of device names and adds "..." when there are more. It returns true only if the user clicks
    /// OK.
    /// </summary>
    private bool ConfirmDuplicateConnectionSettings()
    {
        var duplicates = Devices
            .Select(device => new
            {
                Device = device,
                Key = BuildConnectionSettingsKey(device.Settings)
            })
            .Where(item => !string.IsNullOrWhiteSpace(item.Key))
            .GroupBy(item => item.Key)
            .Where(group => group.Count() > 1)
            .ToList();

        if (duplicates.Count == 0)
        {
            return true;
        }

        var builder = new StringBuilder();
        builder.AppendLine("У двух или более устройств совпадают настройки связи.");
        builder.AppendLine("При подключении одного из них подключение может отображаться у всех устройств с такими же настройками.");
        builder.AppendLine();
        builder.AppendLine("Применить настройки?");

        foreach (var duplicate in duplicates.Take(5))
        {
            var deviceNames = string.Join(", ", duplicate.Select(item => item.Device.Device.Name));
            builder.AppendLine();
            builder.Append("- ");
            builder.Append(deviceNames);
        }

        if (duplicates.Count > 5)
        {
            builder.AppendLine();
            builder.Append("...");
        }

        return System.Windows.MessageBox.Show(
            builder.ToString(),
            "Совпадающие настройки связи",
            System.Windows.MessageBoxButton.OKCancel,
            System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.OK;
    }

    /// <summary>
    /// Builds "protocol name|protocol fields|transport name|transport fields". Example: protocol P
    /// with UnitId 1 over transport T on port " com3 " gives "P|UnitId|1|T|COM3|…", followed by
    /// baud, parity and stop bits. A missing transport leaves both transport segments empty.
    /// </summary>
    private static string BuildConnectionSettingsKey(SettingsViewModel settings)
    {
        if (settings?.SelectedProtocol is null)
        {
            return string.Empty;
        }

        var parts = new List<string>
        {
            settings.SelectedProtocol.Name,
            BuildProtocolSettingsKey(settings.SelectedProtocol),
            settings.SelectedProtocol.SelectedTransport?.Name ?? string.Empty,
            BuildTransportSettingsKey(settings.SelectedProtocol.SelectedTransport)
        };

        return string.Join("|", parts);
    }

    /// <summary>
    /// Switch arms are tried in order. The Can3 arm, which appends the channel number to the shared
    /// CAN fields, has to stay before the CanConfigBaseViewModel arm, which would also match a Can3
    /// instance.
    /// </summary>
    private static string BuildProtocolSettingsKey(IProtocolViewModel protocol)
    {
        return protocol switch
        {
            ModbusConfigViewModel modbus => string.Join("|", "UnitId", modbus.UnitId.ToString(CultureInfo.InvariantCulture)),
            Can3ConfigViewModel can3 => string.Join("|", BuildCanSettingsKey(can3), "Channel", can3.ChannelNumber.ToString(CultureInfo.InvariantCulture)),
            CanConfigBaseViewModel can => BuildCanSettingsKey(can),
            _ => string.Empty
        };
    }

    /// <summary>
    /// Numbers use the invariant culture, so keys don't depend on the locale. Example: IDs "1a "
    /// and "1A" both normalize to "1A" and compare equal.
    /// </summary>
    private static string BuildCanSettingsKey(CanConfigBaseViewModel can)
    {
        return string.Join(
            "|",
            "Bus", can.BusSpeed.ToString(CultureInfo.InvariantCulture),
            "Request", Normalize(can.RequestIdHex),
            "Response", Normalize(can.ResponseIdHex),
            "Extended", can.IsExtendedId.ToString());
    }

    /// <summary>
    /// Serial, Ethernet and USB names are normalized. The Bluetooth name is used as is, so it
    /// compares case-sensitively. Unknown transports give an empty segment.
    /// </summary>
    private static string BuildTransportSettingsKey(ITransportViewModel transport)
    {
        return transport switch
        {
            SerialPortConfigViewModel serial => string.Join(
                "|",
                Normalize(serial.PortName),
                serial.BaudRate.ToString(CultureInfo.InvariantCulture),
                serial.Parity.ToString(),
                serial.StopBits.ToString()),
            EthernetConfigViewModel ethernet => string.Join(
                "|",
                Normalize(ethernet.Address),
                ethernet.Port.ToString(CultureInfo.InvariantCulture)),
            UsbConfigViewModel usb => Normalize(usb.UsbPortName),
            BluetoothConfigViewModel bluetooth => bluetooth.Name,
            _ => string.Empty
        };
    }

    /// <summary>
    /// Null or whitespace becomes empty; otherwise the value is trimmed and upper-cased with the
    /// invariant culture.
    /// </summary>
    private static string Normalize(string value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : value.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Restores the snapshot list when it differs, disposing the items in the comparison's second
    /// output. It then reverts every device's pending edits and fixes the selection. If the list is
    /// empty, the selection is cleared. If the selected device is gone, the first device is
    /// selected. Otherwise the current device is reselected, which resets the other devices'
    /// IsSelected flags.
    /// </summary>
    private void CancelSettings()
    {
        lock (_syncLock)
        {
            if (!Devices.SequenceEqual(_itemsSnapshot, out var dif1, out var dif2))
            {
                dif2.ForEach(device => device.Dispose());

                Devices.Clear();
                Devices.AddRange(_itemsSnapshot);
            }

            foreach (var device in Devices)
            {
                device.DiscardChanges();
            }

            if (Devices.Count == 0)
            {
                SelectDevice(null);
            }
            else if (SelectedDevice is not null && !Devices.Contains(SelectedDevice))
            {
                SelectDevice(Devices.FirstOrDefault());
            }
            else
            {
                SelectDevice(SelectedDevice);
            }

            SetValidationRules();
        }

        // Runs after the lock is released, so HasChanged ends false even though restoring the list
        // emitted true through the pipeline.
        _resetChangeTracker.OnNext(Unit.Default);
    }

    /// <summary>
    /// Public entry point to the same revert path used by the cancel command.
    /// </summary>
    public void CancelPendingChanges()
    {
        CancelSettings();
    }

    /// <summary>
    /// Clears all rules and adds one per current device, so the rules always match Devices.
    /// </summary>
    private void SetValidationRules()
    {
        this.ClearValidationRules();
        Devices.ForEach(x => this.ValidationRule(x.IsValid(), "Некорректная конфигурация связи"));
    }

    /// <summary>
    /// Lets the user pick a file and parses it by extension: Excel files with one parser, .mvd with
    /// the other. A .mv file is accepted only if IsDeviceFile finds it is not an XML project file.
    /// A parsed device is added and selected.
    /// </summary>
    private void AddDevice()
    {
        var fileName = PickDeviceFile();
        if (string.IsNullOrEmpty(fileName))
        {
            return;
        }

        var fileDevice = new FileInfo(fileName);
        var device = fileDevice.Extension switch
        {
            ExcelFileExtension or ExcelLegacyFileExtension => ExcelDeviceFileParser.Instance.ParseFileDevice(fileDevice),
            DeviceFileExtension => ViewerDeviceFileParser.Instance.ParseFileDevice(fileDevice),
            ProjectFileExtension when IsDeviceFile(fileDevice) => ViewerDeviceFileParser.Instance.ParseFileDevice(fileDevice),
            _ => null
        };

        if (device is null)
        {
            return;
        }

        // Drops branches with an empty node list. Branches whose Nodes is null are kept, because
        // null?.Count == 0 is false.
        device.Ветви.RemoveAll(branch => branch.Nodes?.Count == 0);

        lock (_syncLock)
        {
            if (Devices.Any(x => x.Source == device))
            {
                return;
            }

            var deviceData = new DeviceData(device);
            Devices.Add(deviceData);
            this.ValidationRule(deviceData.IsValid(), "Некорректная конфигурация связи");
        }

        SelectDevice(device);
    }

    /// <summary>
    /// Parses a picked file the same way as AddDevice and stages it on the selected device instead
    /// of adding it. The staged device is applied by ApplyChanges on save and dropped by
    /// DiscardChanges on cancel. The file is picked before the selection is checked.
    /// </summary>
    private void RefreshDevice()
    {
        var fileName = PickDeviceFile();
        if (string.IsNullOrEmpty(fileName))
        {
            return;
        }

        if (SelectedDevice is null)
        {
            return;
        }

        if (!Devices.Contains(SelectedDevice))
        {
            return;
        }

        var fileDevice = new FileInfo(fileName);
        var device = fileDevice.Extension switch
        {
            ExcelFileExtension or ExcelLegacyFileExtension => ExcelDeviceFileParser.Instance.ParseFileDevice(fileDevice),
            DeviceFileExtension => ViewerDeviceFileParser.Instance.ParseFileDevice(fileDevice),
            ProjectFileExtension when IsDeviceFile(fileDevice) => ViewerDeviceFileParser.Instance.ParseFileDevice(fileDevice),
            _ => null
        };

        if (device is null)
        {
            return;
        }

        device.Ветви.RemoveAll(branch => branch.Nodes?.Count == 0);

        lock (_syncLock)
        {
            if (Devices.Any(x => x.Source == device))
            {
                return;
            }

            SelectedDevice.SetPendingRefresh(device);
        }
    }

    /// <summary>
    /// Returns null when the dialog is closed without OK; ShowDialog returns bool?, so null also
    /// counts as not OK.
    /// </summary>
    private static string? PickDeviceFile()
    {
        var dlg = new OpenFileDialog
        {
            Title = "Выбор файла устройства",
            Filter = "Файлы устройств (*.mvd;*.xls;*.xlsx)|*.mvd;*.xls;*.xlsx|Все файлы (*.*)|*.*",
            InitialDirectory = ProjectInformationHelper.MyDevicesDirectory
        };

        return dlg.ShowDialog() != true ? null : dlg.FileName;
    }

    /// <summary>
    /// Reads up to the first five characters, the length of "&lt;?xml". Example: a file starting
    /// with "&lt;?xml version" is taken as a project and gives false; any other start gives true. A
    /// missing file, or an extension other than .mv, gives false.
    /// </summary>
    private static bool IsDeviceFile(FileInfo? fileInfo)
    {
        if (fileInfo is null || !fileInfo.Exists)
        {
            return false;
        }

        if (!fileInfo.Extension.Equals(ProjectFileExtension, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Файл устройства не начинается с XML-заголовка, в отличие от файла проекта.
        var buffer = new char[5];
        using var reader = fileInfo.OpenText();
        var readCount = reader.Read(buffer, 0, buffer.Length);

        return !new string(buffer, 0, readCount).Contains("<?xml");
    }
    #region Подкласс

    /// <summary>
    /// Обертка для устройств.
    /// </summary>
    public class DeviceData : ReactiveValidationObject
    {
        /// <summary>
        /// The refreshed model staged by SetPendingRefresh. ApplyChanges merges it into Source, and
        /// DiscardChanges drops it.
        /// </summary>
        private Устройство? _pendingRefreshDevice;
        private readonly CompositeDisposable _disposables = new();

        /// <summary>
        /// Builds the display view model and a settings editor over the connection properties.
        /// Every subscription, and the settings editor itself, goes into _disposables, so disposing
        /// the wrapper ends them all.
        /// </summary>
        public DeviceData(Устройство source)
        {
            Source = source;
            Device = new DeviceViewModel(Получить_отображаемое_название_устройства(source));
            Settings = new SettingsViewModel(source.Connection.Properties);

            Device.Information.ChangeSettings(Settings);

            Settings.DisposeWith(_disposables);
            // Any settings edit marks the device as changed, which also flips the outer
            // HasChanged.
            Settings.Changed.Subscribe(_ => Device.HasChanged = true).DisposeWith(_disposables);
            // Keeps the shown name in sync: ViewName when it is not blank, otherwise Название.
            Source.WhenAnyValue(x => x.ViewName, x => x.Название, (viewName, name) => string.IsNullOrWhiteSpace(viewName) ? name : viewName)
                .Subscribe(name => Device.Name = name).DisposeWith(_disposables);
            // Mirrors the model's connection check flag onto the view model.
            Source.Connection.WhenAnyValue(x => x.HasCheckedConnect).Subscribe(x => Device.Information.IsConnected = x).DisposeWith(_disposables);

            this.ValidationRule(Settings.IsValid(), isValid => isValid, _ => "Некорректная конфигурация настроек").DisposeWith(_disposables);
        }

        public Устройство Source { get; }
        public DeviceViewModel Device { get; }
        public SettingsViewModel Settings { get; }

        #region Методы

        /// <summary>
        /// Prefers the converter's non-blank result. Otherwise it falls back to ViewName, then
        /// Название. Unlike the subscription above, an empty but non-null ViewName is returned as
        /// is.
        /// </summary>
        private static string Получить_отображаемое_название_устройства(Устройство source)
        {
            var name = DeviceToName.Convert(source, typeof(Устройство), null, CultureInfo.InvariantCulture) as string;
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name!;
            }

            return source.ViewName ?? source.Название;
        }

        #endregion

        #region Методы (public)

        /// <summary>
        /// Settings.ChangeModel runs first. A staged refresh is then given Source's Connection
        /// object before RefreshExistingDevice merges it into Source, so Source keeps its existing
        /// connection instance. The device info is refreshed and the changed flag is cleared.
        /// </summary>
        public void ApplyChanges()
        {
            Settings.ChangeModel();
            if (_pendingRefreshDevice is not null)
            {
                _pendingRefreshDevice.Connection = Source.Connection;
                DeviceRefreshService.RefreshExistingDevice(Source, _pendingRefreshDevice);
                _pendingRefreshDevice = null;
            }
            Device.Information.ChangeSettings(Settings);
            Device.HasChanged = false;
        }

        /// <summary>
        /// Drops the staged refresh, reverts the settings and restores the name from Source,
        /// undoing any name a staged refresh displayed.
        /// </summary>
        public void DiscardChanges()
        {
            _pendingRefreshDevice = null;
            Settings.RevertModel();
            Device.Name = Получить_отображаемое_название_устройства(Source);
            Device.Information.ChangeSettings(Settings);
            Device.HasChanged = false;
        }

        /// <summary>
        /// A null argument leaves the state untouched. Otherwise it shows the refreshed model's
        /// name and marks the device as changed until a save or cancel.
        /// </summary>
        public void SetPendingRefresh(Устройство? refreshedDevice)
        {
            if (refreshedDevice == null)
            {
                return;
            }

            _pendingRefreshDevice = refreshedDevice;
            Device.Name = Получить_отображаемое_название_устройства(refreshedDevice);
            Device.HasChanged = true;
        }

        /// <summary>
        /// Disposes the subscriptions and the settings editor before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _disposables.Dispose();
            base.Dispose(disposing);
        }

        #endregion
    }

    #endregion
}
