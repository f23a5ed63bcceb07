/*
 * A modal window that reads a device's menu map over Modbus RTU or Modbus TCP, on either a wired
 * link or Bluetooth LE, previews the map as a tree, and on confirmation adds the resulting device
 * to the owner's connection settings. OnReadClick builds a SettingsModel from the controls, pauses
 * the application's data exchange, and runs ReadDeviceAsync. That call opens the transport, reads
 * the map info, the device name and the compressed JSON, then imports it. The field _cancellation
 * doubles as the busy flag shared by the read, cancel, close and add handlers. For Bluetooth, a
 * second transport is kept in _bleTransportHold until OnAddClick hands it to the new device or
 * OnClosed disposes it.
 */
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels;
using MViewer.DeviceMenu;
using MViewer.LogService;
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Common.Transport;
using MViewer.Protocols.Modbus;
using MViewer.Protocols.Modbus.DeviceMenu;
using MViewer.Классы.Приложение;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Services;
using MViewer.Services.Protocols;
using MViewer.Themes;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace MViewer.Connection.Views
{
    public partial class ReadDeviceMenuWindow : ViewerWindow
    {
        /// <summary>
        /// One value serves as the connection timeout in BuildSettings, the limit of the Bluetooth
        /// subscription wait, and the "no response" message, where 3000 / 1000 shows as 3 seconds.
        /// </summary>
        private const int DeviceResponseTimeoutMilliseconds = 3000;
        /// <summary>
        /// Passed to DeviceMenuProtocol only for Bluetooth transports, together with the minimum
        /// below; wired reads use that class's own defaults.
        /// </summary>
        private const ushort BluetoothChunkLength = 230;
        private const ushort BluetoothMinimumChunkLength = 64;

        /// <summary>
        /// Non-null exactly while a read is running, from its creation in OnReadClick until its
        /// finally block; every handler tests this field to tell whether a read is in progress.
        /// </summary>
        private CancellationTokenSource? _cancellation;
        /// <summary>
        /// Set only after a successful read and cleared at the start of each new read, so
        /// OnAddClick never adds a map from a failed attempt.
        /// </summary>
        private Устройство? _resultDevice;
        /// <summary>
        /// Owned by this window until OnAddClick passes it to the device's connection and nulls it;
        /// otherwise OnClosed disposes it.
        /// </summary>
        private ITransportClient? _bleTransportHold;

        public ReadDeviceMenuWindow()
        {
            InitializeComponent();

            // Defaults are set before the port list so that settings copied by OnPortChanged for a
            // port already in use override them.
            BaudRateComboBox.SelectedItem = 115200;
            ParityComboBox.SelectedItem = Parity.None;
            StopBitsComboBox.SelectedItem = StopBits.One;

            // The names are sorted with the default string order, so "COM10" comes before "COM3";
            // the first port is preselected, or none when the machine has no serial ports.
            var ports = SerialPort.GetPortNames().OrderBy(x => x).ToArray();
            PortNameComboBox.ItemsSource = ports;
            PortNameComboBox.SelectedIndex = ports.Length > 0 ? 0 : -1;
        }

        /// <summary>
        /// Copies serial settings from a configured device on the same port, so a read does not
        /// open a shared bus with conflicting parameters (compare the
        /// InterfaceSettingsConflictException handler in OnReadClick).
        /// </summary>
        private void OnPortChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var portName = PortNameComboBox.SelectedItem as string;
            if (portName == null)
            {
                return;
            }

            var settings = FindSerialSettingsInUse(portName);
            if (settings == null)
            {
                return;
            }

            // The baud rate is applied only if the list offers it; parity and stop bits are cast
            // straight from their stored indexes.
            if (BaudRateComboBox.Items.Contains(settings.BaudRate))
            {
                BaudRateComboBox.SelectedItem = settings.BaudRate;
            }

            ParityComboBox.SelectedItem = (Parity)settings.ParityIndex;
            StopBitsComboBox.SelectedItem = (StopBits)settings.StopBitsIndex;
        }

        /// <summary>
        /// Returns the serial config of the first configured device on the given port, or null if
        /// none uses it. OrderByDescending on a bool puts devices with HasCheckedConnect set first.
        /// So if an unchecked device on COM3 uses 19200 and a checked one uses 9600, 9600 wins.
        /// Devices whose selected transport is not serial yield null and are skipped by the final
        /// filter.
        /// </summary>
        private static SerialPortConfigModel? FindSerialSettingsInUse(string portName)
        {
            var connectedDevices =
                (Данные.Устройства ?? [])
                .Where(device => device?.Connection != null);

            var serialConfigs =
                connectedDevices
                    .OrderByDescending(device => device.Connection!.HasCheckedConnect)
                    .Select(device => device.Connection!.Properties?.ProtocolConfig?
                        .GetSelectedModel()?
                        .GetTransportModel() as SerialPortConfigModel)
                    .ToArray();

            return serialConfigs.FirstOrDefault(model => model != null && model.PortName == portName);
        }

        /// <summary>
        /// Index 1 of the protocol list is handled as Modbus TCP throughout; any other index falls
        /// to the RTU branch of BuildSettings.
        /// </summary>
        private bool IsTcp => ProtocolComboBox.SelectedIndex == 1;

        /// <summary>
        /// Independent of the protocol choice: Bluetooth can carry either Modbus variant, so both
        /// flags feed the panel layout and BuildSettings.
        /// </summary>
        private bool IsBle => TransportComboBox.SelectedIndex == 1;

        /// <summary>
        /// While a read runs, the first close request is refused and turned into a cancellation;
        /// the window closes only on a later request, after the finally block in OnReadClick has
        /// cleared _cancellation.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (_cancellation == null)
            {
                return;
            }

            e.Cancel = true;
            _cancellation.Cancel();
            StatusTextBlock.Text = "Отмена после завершения текущего запроса…";
        }

        protected override void OnClosed(EventArgs e)
        {
            _bleTransportHold?.Dispose();
            _bleTransportHold = null;
            base.OnClosed(e);
        }

        private void OnProtocolChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Returns while any of these controls is still null, which can happen if the selection
            // event fires during InitializeComponent before every named element exists.
            if (TransportComboBox == null || RtuPanel == null ||
                TcpPanel == null || BlePanel == null)
            {
                return;
            }

            WiredTransportItem.Content = IsTcp ? "Ethernet" : "COM-порт";

            // Exactly one panel is visible: the Bluetooth panel whenever the transport is
            // Bluetooth, otherwise the serial or Ethernet panel according to the protocol.
            RtuPanel.Visibility = !IsBle && !IsTcp ? Visibility.Visible : Visibility.Collapsed;
            TcpPanel.Visibility = !IsBle && IsTcp ? Visibility.Visible : Visibility.Collapsed;
            BlePanel.Visibility = IsBle ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void OnReadClick(object? sender, System.Windows.RoutedEventArgs e)
        {
            // Ignores a second click while a read is still running.
            if (_cancellation != null)
            {
                return;
            }

            ErrorTextBlock.Text = string.Empty;
            // Only the wired RTU case needs a COM port; TCP and Bluetooth configurations carry no
            // port name.
            if (!IsTcp && !IsBle && PortNameComboBox.SelectedItem is not string)
            {
                ErrorTextBlock.Text = "Не выбран COM-порт. Подключите устройство и откройте окно заново.";
                return;
            }

            var settings = BuildSettings();
            // For Bluetooth, pairing is checked before any UI state changes, so a refusal leaves
            // the previous preview untouched.
            if (!Locator.ServiceProvider.GetRequiredService<IConnectionDialogService>()
                    .EnsureBlePairedIfNeeded(settings.ProtocolConfig.GetSelectedModel()))
            {
                StatusTextBlock.Text = "Bluetooth-устройство не сопряжено.";
                return;
            }

            _resultDevice = null;
            AddButton.IsEnabled = false;
            ShowPreview(false);
            ReadProgressBar.Value = 0;
            SetBusy(true);
            _cancellation = new CancellationTokenSource();
            // The returned handle stays alive for the whole read and is disposed in finally,
            // whether the read succeeds, fails or is cancelled.
            var exchangePause = Данные.Приостановить_обмен_для_чтения_карты();

            try
            {
                _resultDevice = await ReadDeviceAsync(settings, _cancellation.Token);
                var parameterCount = CountParameters(_resultDevice.Ветви);
                StatusTextBlock.Text = $"Карта считана. Параметров: {parameterCount}.";
                MapSummaryTextBlock.Content = $"{_resultDevice.Название} · разделов: {_resultDevice.Ветви.Count} · параметров: {parameterCount}";
                DeviceMapTreeView.ItemsSource = _resultDevice.Ветви;
                ShowPreview(true);
                AddButton.IsEnabled = true;
            }
            catch (OperationCanceledException)
            {
                StatusTextBlock.Text = "Чтение отменено.";
            }
            catch (Exception exception) when (IsNoResponseException(exception))
            {
                ReadProgressBar.Value = 0;
                StatusTextBlock.Text = "Устройство не отвечает.";
                ErrorTextBlock.Text =
                    $"Устройство не ответило за {DeviceResponseTimeoutMilliseconds / 1000} с. " +
                    "Проверьте подключение, параметры связи и адрес устройства.";
            }
            catch (Exception exception) when (ModbusExceptionCodes.TryGet(exception, out var exceptionCode))
            {
                ErrorTextBlock.Text = DescribeModbusException(exceptionCode);
                StatusTextBlock.Text = "Не удалось считать карту.";
            }
            catch (InterfaceSettingsConflictException)
            {
                ErrorTextBlock.Text =
                    "Порт уже используется подключёнными устройствами с другими настройками. " +
                    "Укажите те же скорость, чётность и стоп-биты, что у устройств на этой шине.";
                StatusTextBlock.Text = "Не удалось считать карту.";
            }
            catch (Exception exception)
            {
                ErrorTextBlock.Text = exception.Message;
                StatusTextBlock.Text = "Не удалось считать карту.";
            }
            finally
            {
                exchangePause.Dispose();
                _cancellation?.Dispose();
                _cancellation = null;
                SetBusy(false);
            }
        }

        /// <summary>
        /// Maps a Modbus exception code to a message: 1 means the map function is unsupported, 5 or
        /// 6 mean the device stayed busy, and any other code is shown in hex, so code 2 appears as
        /// "02".
        /// </summary>
        private static string DescribeModbusException(byte code) => code switch
        {
            1 =>
                "Устройство не поддерживает чтение карты (функция 0x41, ошибка Modbus 01).",
            5 or 6 =>
                "Устройство занято и не освободилось за время ожидания (ошибка Modbus " +
                $"{code:X2}). Повторите чтение позже.",
            _ => $"Устройство отклонило запрос чтения карты (ошибка Modbus {code:X2})."
        };

        /// <summary>
        /// Decides whether a failure means the device gave no reply. It matches timeout, socket and
        /// gateway errors directly, then searches flattened aggregates and the inner-exception
        /// chain recursively. Only as a last step does it inspect message text, and only for
        /// IOException and InvalidOperationException. For example, an IOException with "The
        /// operation has timed out" returns true, while an ArgumentException with the same text
        /// returns false.
        /// </summary>
        private static bool IsNoResponseException(Exception exception)
        {
            if (exception is TimeoutException ||
                exception is SocketException ||
                ModbusExceptionCodes.IsGatewayError(exception))
            {
                return true;
            }

            if (exception is AggregateException aggregate)
            {
                return aggregate.Flatten().InnerExceptions.Any(IsNoResponseException);
            }

            if (exception.InnerException != null &&
                IsNoResponseException(exception.InnerException))
            {
                return true;
            }

            if (exception is not IOException and not InvalidOperationException)
            {
                return false;
            }

            var message = exception.Message;
            return message.IndexOf("Read resulted in 0 bytes", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   message.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   message.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   message.IndexOf("не подключ", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Counts nodes whose parameter shows Полный_параметр as Visible, recursing into children.
        /// A section node without a parameter adds only what its descendants contribute.
        /// </summary>
        private static int CountParameters(Нод_коллекция nodes)
        {
            var count = 0;
            foreach (var node in nodes)
            {
                if (node.Параметр?.Полный_параметр == Visibility.Visible)
                {
                    count++;
                }

                if (node.Nodes is { Count: > 0 })
                {
                    count += CountParameters(node.Nodes);
                }
            }

            return count;
        }

        /// <summary>
        /// Runs on the UI thread and sets status text between awaits; each blocking protocol call
        /// goes through Task.Run so the window stays responsive. The transport and protocol created
        /// here are disposed when the method returns, including on failure or cancellation.
        /// </summary>
        private async Task<Устройство> ReadDeviceAsync(SettingsModel settings, CancellationToken cancellationToken)
        {
            var protocolModel = settings.ProtocolConfig.GetSelectedModel()
                               ?? throw new InvalidOperationException("Не выбран протокол.");
            var transports = Locator.ServiceProvider.GetRequiredService<ITransportService>();
            var protocols = Locator.ServiceProvider.GetRequiredService<IProtocolService>();

            StatusTextBlock.Text = "Подключение к устройству…";
            using var transport = transports.CreateTransport(
                protocolModel.GetTransportModel(),
                settings.ConnectionTimeout,
                protocols.GetDeviceIdentifier(protocolModel));
            // A null transport for a Bluetooth config is reported as a missing data-tunnel service
            // selection; any other null is a generic connection failure.
            if (transport is null)
            {
                throw new InvalidOperationException(
                    protocolModel.GetTransportModel() is BluetoothConfigModel
                        ? "В окне Bluetooth не выбран сервис с туннелем передачи данных."
                        : "Не удалось открыть подключение.");
            }

            if (protocolModel.GetTransportModel() is BluetoothConfigModel)
            {
                // A second transport with the same parameters is stored for later handover to the
                // added device; the one used for reading is still disposed at the end of this
                // method.
                HoldBleTransport(transports.CreateTransport(
                    protocolModel.GetTransportModel(),
                    settings.ConnectionTimeout,
                    protocols.GetDeviceIdentifier(protocolModel)));
            }

            if (protocolModel.GetTransportModel() is BluetoothConfigModel)
            {
                // The read cannot start until the Bluetooth transport reports IsConnected, so the
                // subscription wait comes before the protocol is created.
                await Task.Run(() => WaitForBleSubscription(transport, cancellationToken), cancellationToken);
            }

            using var protocol = protocols.CreateProtocol(protocolModel, transport, 20, retriesCount: 1)
                                ?? throw new InvalidOperationException("Не удалось создать протокол Modbus.");
            // Reading the map needs custom-function support; a protocol without it ends the read
            // with NotSupportedException.
            if (protocol is not IModbusCustomFunctionProtocol custom)
            {
                throw new NotSupportedException("Выбранный протокол не поддерживает чтение карты.");
            }

            // The cache folder sits under the user's local application data; DeviceMenuProtocol
            // receives this path.
            var temporary = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "MViewer",
                "DeviceMenuCache");
            var reader = protocolModel.GetTransportModel() is BluetoothConfigModel
                ? new DeviceMenuProtocol(
                    custom,
                    temporary,
                    BluetoothChunkLength,
                    BluetoothMinimumChunkLength)
                : new DeviceMenuProtocol(custom, temporary);

            StatusTextBlock.Text = "Чтение информации о карте…";
            // The cast assumes the selected model is a ModbusConfigModel, as BuildSettings always
            // configures one of the two Modbus configs.
            var unitId = ((ModbusConfigModel)protocolModel).UnitId;
            Locator.Logger.Debug(
                "Чтение карты: Unit ID {unitId}, функция 0x41, команда INFO",
                unitId);
            // The info result (version, format, size, CRC32) is passed into ReadMenuJsonAsync, so
            // this call must come first.
            var info = await Task.Run(() => reader.ReadMenuInfoAsync(cancellationToken), cancellationToken);
            Locator.Logger.Debug(
                "INFO карты: версия {version}, формат {format}, размер {size}, CRC32 {crc32:X8}",
                info.Version, info.Format, info.Size, info.Crc32);
            StatusTextBlock.Text = "Чтение информации об устройстве…";
            var deviceName = await Task.Run(() => ReadDeviceName(protocol), cancellationToken);

            // Progress<T> is created on the UI thread, so UpdateProgress reports raised from the
            // background read are posted back to that thread.
            var progress = new Progress<DeviceMenuProgress>(UpdateProgress);
            var json = await Task.Run(
                () => reader.ReadMenuJsonAsync(info, progress, cancellationToken),
                cancellationToken);

            StatusTextBlock.Text = "Разбор карты…";
            var device = DeviceMenuImporter.Import(json, deviceName);
            // The imported device keeps the exact settings used for this read, which OnAddClick
            // later inspects to decide whether to hand over the held Bluetooth transport.
            device.Connection.Properties = settings;
            return device;
        }

        /// <summary>
        /// The new transport is stored before the previous one is disposed, so the field never
        /// refers to a disposed transport.
        /// </summary>
        private void HoldBleTransport(ITransportClient hold)
        {
            var previous = _bleTransportHold;
            _bleTransportHold = hold;
            previous?.Dispose();
        }

        /// <summary>
        /// Polls IsConnected every 20 ms, checking cancellation each time. If the transport never
        /// connects, it throws TimeoutException after about 3000 ms (roughly 150 polls), which
        /// IsNoResponseException classifies as no response.
        /// </summary>
        private static void WaitForBleSubscription(ITransportClient transport, CancellationToken cancellationToken)
        {
            var watch = Stopwatch.StartNew();
            while (!transport.IsConnected)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (watch.ElapsedMilliseconds >= DeviceResponseTimeoutMilliseconds)
                {
                    throw new TimeoutException("Не удалось подписаться на Bluetooth-характеристику.");
                }

                Thread.Sleep(20);
            }
        }

        private static string? ReadDeviceName(IApplicationProtocol protocol)
        {
            var response = protocol.ReadDeviceInformation();
            // The reply must hold at least 30 bytes and start with 1; otherwise the name is null
            // and the importer receives no name.
            if (response.Length < 30 || response[0] != 1)
            {
                return null;
            }

            // Bytes 9 through 29 are decoded with code page 1251, and trailing NULs and spaces are
            // trimmed; an all-blank result also becomes null.
            var value = Encoding.GetEncoding(1251).GetString(response, 9, 21).TrimEnd('\0', ' ');
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        private SettingsModel BuildSettings()
        {
            // An empty unit ID field falls back to 1.
            var unitId = UnitIdControl.Value ?? 1;
            var settings = new SettingsModel
            {
                ConnectionTimeout = DeviceResponseTimeoutMilliseconds,

                RetriesCount = 1,
                RequestPause = 20
            };

            if (IsTcp)
            {
                settings.ProtocolConfig.ModbusTcpConfig.UnitId = unitId;

                settings.ProtocolConfig.ModbusTcpConfig.EthernetConfig.Address = AddressTextBox.Text.Trim();

                // An empty port field falls back to 502, the standard Modbus TCP port.
                settings.ProtocolConfig.ModbusTcpConfig.EthernetConfig.Port =
                    TcpPortControl.Value ?? 502;

                settings.ProtocolConfig.ModbusTcpConfig.SelectedTransportIndex =
                    IsBle ? (byte)1 : (byte)0;

                // SelectedIndexes is set together with whichever sub-config was filled: [1] with
                // the TCP config here and [0] with the RTU config below.
                settings.ProtocolConfig.SelectedIndexes = [1];
            }
            else
            {
                settings.ProtocolConfig.ModbusRtuConfig.UnitId = unitId;
                // With Bluetooth the port name can be empty here, since OnReadClick demands a
                // selected port only for wired RTU.
                settings.ProtocolConfig.ModbusRtuConfig.SerialPortConfig.PortName = PortNameComboBox.SelectedItem as string ?? string.Empty;
                settings.ProtocolConfig.ModbusRtuConfig.SerialPortConfig.BaudRate = BaudRateComboBox.SelectedItem is int baud ? baud : 115200;
                settings.ProtocolConfig.ModbusRtuConfig.SerialPortConfig.ParityIndex = (byte)(ParityComboBox.SelectedItem is Parity parity ? parity : Parity.None);
                settings.ProtocolConfig.ModbusRtuConfig.SerialPortConfig.StopBitsIndex = (byte)(StopBitsComboBox.SelectedItem is StopBits stopBits ? stopBits : StopBits.One);
                settings.ProtocolConfig.ModbusRtuConfig.SelectedTransportIndex =
                    IsBle ? (byte)1 : (byte)0;
                settings.ProtocolConfig.SelectedIndexes = [0];
            }

            return settings;
        }

        private void UpdateProgress(DeviceMenuProgress progress)
        {
            // A zero total leaves the bar at 0 rather than dividing by zero; otherwise it shows a
            // percentage, so 1,500 of 6,000 bytes gives 25.
            ReadProgressBar.Value = progress.TotalBytes == 0
                ? 0
                : (double)progress.ReceivedBytes / progress.TotalBytes * 100;

            // Stages without their own text, including the initial one, show the info-reading
            // message.
            StatusTextBlock.Text = progress.Stage switch
            {
                DeviceMenuReadStage.ReadingData =>
                    $"Загрузка: {progress.ReceivedBytes:N0} / {progress.TotalBytes:N0} байт",
                DeviceMenuReadStage.CheckingCrc => "Проверка CRC32…",
                DeviceMenuReadStage.Decompressing => "Распаковка карты…",
                DeviceMenuReadStage.Completed => "Карта загружена.",
                _ => "Чтение информации о карте…"
            };
        }

        /// <summary>
        /// The same button cancels a running read or closes the window, matching the caption
        /// SetBusy gives it.
        /// </summary>
        private void OnCancelClick(object? sender, System.Windows.RoutedEventArgs e)
        {
            if (_cancellation != null)
            {
                _cancellation.Cancel();
                StatusTextBlock.Text = "Отмена после завершения текущего запроса…";
            }
            else
            {
                Close();
            }
        }

        private void OnAddClick(object? sender, System.Windows.RoutedEventArgs e)
        {
            if (_resultDevice == null)
            {
                return;
            }

            // The device can only be added through the owner's SettingsWindowViewModel, so the
            // window must be opened with that owner.
            if (Owner?.DataContext is not SettingsWindowViewModel connectionSettings)
            {
                ErrorTextBlock.Text = "Не удалось получить окно настроек соединения.";
                return;
            }

            try
            {
                connectionSettings.AddDevice(_resultDevice, true);
                if (_bleTransportHold != null)
                {
                    // Only a device whose saved transport is Bluetooth takes the held transport;
                    // nulling the field keeps OnClosed from disposing it after ownership has
                    // moved.
                    if (_resultDevice.Connection.Properties!.ProtocolConfig
                            .GetSelectedModel()
                            ?.GetTransportModel() is BluetoothConfigModel)
                    {
                        _resultDevice.Connection.HoldTransport(_bleTransportHold);
                        _bleTransportHold = null;
                    }
                }

                // Marked as checked because the map was just read over this connection; this also
                // ranks the device first in FindSerialSettingsInUse. The mark and the held transport
                // come before the save, whose message makes the main window connect marked devices.
                _resultDevice.Connection.HasCheckedConnect = true;
                connectionSettings.SaveSettingsWithNotify();
                DialogResult = true;
            }
            catch (Exception exception)
            {
                // Any failure while adding or saving leaves the window open with the message, so
                // the user can try again.
                ErrorTextBlock.Text = $"Не удалось добавить устройство: {exception.Message}";
            }
        }

        /// <summary>
        /// Hiding also clears the tree and restores the placeholder summary; showing relies on the
        /// caller having set ItemsSource and the summary first.
        /// </summary>
        private void ShowPreview(bool value)
        {
            if (!value)
            {
                DeviceMapTreeView.ItemsSource = null;
                MapSummaryTextBlock.Content = "Название будет получено от устройства автоматически";
            }

            DeviceMapTreeView.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            PreviewPlaceholderTextBlock.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Locks the connection inputs during a read so BuildSettings' choices stay consistent with
        /// what is being read; AddButton is handled separately by OnReadClick.
        /// </summary>
        private void SetBusy(bool value)
        {
            ReadButton.IsEnabled = !value;
            ProtocolComboBox.IsEnabled = !value;
            TransportComboBox.IsEnabled = !value;
            RtuPanel.IsEnabled = !value;
            TcpPanel.IsEnabled = !value;
            UnitIdControl.IsEnabled = !value;
            CancelButton.Content = value ? "Отмена" : "Закрыть";
        }
    }
}
