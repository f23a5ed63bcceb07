/*
 * Drives the Bluetooth LE device search page. A scan first checks for an adapter, then listens to
 * advertisements for ten seconds and merges them by address into a list that shows known devices
 * first. Each advertisement is resolved to a device under a lock, and the bound collection is only
 * changed through the main thread scheduler. Choosing a device stops a running scan and asks
 * BleDeviceViewModel to pair. On success, the list is cleared and the window's keyed navigation
 * service moves to the device page. WarningMessage carries every error, and HasWarning follows it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Base;
using MViewer.Bluetooth.Device;
using MViewer.Bluetooth.DeviceSearchData;
using MViewer.Bluetooth.DeviceSearchData.Components;
using MViewer.Bluetooth.Services;
using MViewer.Bluetooth.Services.Database;
using MViewer.Bluetooth.Services.Database.Models;
using MViewer.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace MViewer.Bluetooth.DeviceSearcher;

public class DeviceSearcherViewModel : ViewModelBase
{
    /// <summary>
    /// Subscription to the current pairing stream, disposed once a pairing result arrives.
    /// </summary>
    private IDisposable? _disposable;
    private readonly IServiceProvider _provider;
    /// <summary>
    /// Ids read from the Bluetooth database when the object is built, checked against one address
    /// byte per new device. The set is empty if the database read failed.
    /// </summary>
    private readonly HashSet<int> _knownDeviceIds;
    /// <summary>
    /// Makes advertisement handling run one at a time, so each device lookup finishes before the
    /// next one starts.
    /// </summary>
    private readonly object _lock = new();

    [Reactive] public bool IsBusy { get; private set; }
    [Reactive] public bool IsScanningBusy { get; private set; }
    [Reactive] public bool HasWarning { get; private set; }
    [Reactive] public string WarningMessage { get; private set; }

    public ICollectionView SortedDevices { get; }
    public ObservableCollection<DeviceSearchDataViewModel> AdvertisementDevices { get; }
    public CancellationTokenSource? TokenSource { get; private set; }

    public ICommand ScanDeviceCommand { get; }
    public ICommand PairingCommand { get; }

    public DeviceSearcherViewModel(IServiceProvider provider)
    {
        _provider = provider;
        AdvertisementDevices = [];
        ScanDeviceCommand = ReactiveCommand.Create(ScanDevices);
        PairingCommand = ReactiveCommand.Create<DeviceSearchDataViewModel>(Pair);

        WarningMessage = string.Empty;
        SortedDevices = CollectionViewSource.GetDefaultView(AdvertisementDevices);
        // Sorting a bool in descending order puts known devices (true) above unknown ones.
        SortedDevices.SortDescriptions.Add(new SortDescription(nameof(DeviceSearchDataViewModel.IsKnownDevice), ListSortDirection.Descending));

        // A failed read does not stop construction: scanning still works, every device shows as
        // unknown, and a warning is set.
        try
        {
            _knownDeviceIds = BluetoothDbContext.Instance.Devices.Select(device => device.Id).ToHashSet();
        }
        catch (Exception e)
        {
            _knownDeviceIds = new();
            WarningMessage = "Не удалось открыть базу данных Bluetooth.";
            Locator.Logger.Error(e, "Ошибка чтения Bluetooth базы данных");
        }

        // Keeps HasWarning in step with WarningMessage, so setting the message to empty hides the
        // warning.
        this.WhenAnyValue(x => x.WarningMessage).Subscribe(x => HasWarning = !string.IsNullOrEmpty(x));
    }

    private async Task ScanDevices()
    {
        try
        {
            WarningMessage = string.Empty;
            // The adapter check runs first. Without an adapter the method returns early, and the
            // old list and IsScanningBusy are left as they were.
            var adapter = await BluetoothAdapter.GetDefaultAsync();
            if (adapter == null) throw new InvalidOperationException("Не найден Bluetooth адаптер.");
        }
        catch (Exception e)
        {
            WarningMessage = e.Message;
            Locator.Logger.Debug("{message}", e.Message);
            return;
        }

        Locator.Logger.Debug("Запуск сканирования Bluetooth устройств");
        // Each scan starts from an empty list, so devices that are no longer advertising drop out.
        AdvertisementDevices.Clear();

        // Cancel and dispose the previous source before replacing it so each scan has its own 10
        // second timer.
        TokenSource?.Cancel();
        TokenSource?.Dispose();
        IsScanningBusy = true;
        TokenSource = new();
        TokenSource.CancelAfter(10000); // 10 секунд сканирования
        // Runs on the ten-second timeout and on an early Cancel from Pair or OnScanError, so each
        // way a scan ends clears IsScanningBusy.
        TokenSource.Token.Register(() =>
        {
            // на случай если, после окончания сканирования, не прилетит ивент от ReactiveCommand
            IsScanningBusy = false;
        });

        // Passing the token to Subscribe ends the subscription when the token is cancelled, which
        // is what limits the scan to ten seconds.
        BluetoothLeDeviceMonitor.GetAdvertisement()
            .Subscribe(OnAdvertisementReceived, OnScanError, OnScanComplete, TokenSource.Token);
    }

    private void OnAdvertisementReceived(Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementReceivedEventArgs args)
    {
        lock (_lock)
        {
            Locator.Logger.Debug("Получено рекламное сообщение: {name} | {address}", args.Advertisement.LocalName, new BluetoothAddress(args.BluetoothAddress));
            // Blocks this callback until the device is resolved. Together with the lock, this
            // keeps lookups strictly one after another.
            using var device = BluetoothLEDevice.FromBluetoothAddressAsync(args.BluetoothAddress).GetAwaiter().GetResult();
            if (device == null) return;

            // Values are copied out before the using statement disposes the device, so the
            // scheduled update never touches the disposed object.
            var cache = (device.DeviceId, device.Name, device.BluetoothAddress, args.RawSignalStrengthInDBm);
            RxApp.MainThreadScheduler.Schedule(() => UpdateDeviceInformation(cache));
        }
    }

    private void UpdateDeviceInformation((string Id, string Name, ulong Address, short Rssi) cache)
    {
        // Address is the key. A repeat advertisement only refreshes Rssi, so readings of -70 and
        // then -62 update one row instead of adding a second.
        var device = AdvertisementDevices.FirstOrDefault(x => x.Advertisement.Address == cache.Address);
        if (device is null)
        {
            var advertisement = new AdvertisementViewModel(cache.Id, cache.Name, cache.Address, cache.Rssi);
            // The byte is widened to int for the lookup, so an address byte of 5 matches a stored
            // id of 5.
            var deviceId = AdvertisementViewModel.GetDeviceId(advertisement);
            var deviceSearchData = new DeviceSearchDataViewModel(PairingCommand, advertisement){IsKnownDevice = _knownDeviceIds.Contains(deviceId)};
            AdvertisementDevices.Add(deviceSearchData);
        }
        else
        {
            device.Advertisement.Rssi = cache.Rssi;
        }
    }

    private void Pair(DeviceSearchDataViewModel deviceData)
    {
        IsBusy = true;
        WarningMessage = string.Empty;

        //если включено автосканирование, то после выбора устройства, нужно отменить сканирование
        if (TokenSource?.IsCancellationRequested == false)
        {
            Locator.Logger.Debug("Сканирование отменено");
            TokenSource?.Cancel();
        }

        var provider = _provider.GetRequiredService<BleDeviceViewModel>();
        _disposable = provider.Pair(deviceData.Advertisement)
            .Subscribe(OnPairingResultCallback, e =>
            {
                IsBusy = false;
                WarningMessage = e.Message;
            });
    }

    private void OnPairingResultCallback(DevicePairingResultWithException pairing)
    {
        IsBusy = false;
        WarningMessage = string.Empty;

        // A missing result is logged as Failed.
        Locator.Logger.Debug("Статус сопряжения: {status}", pairing.Result?.Status ?? DevicePairingResultStatus.Failed);
        // Only Paired and AlreadyPaired count as success. Any other status without an exception
        // leaves the warning empty.
        if (pairing.Result?.Status is DevicePairingResultStatus.Paired or DevicePairingResultStatus.AlreadyPaired)
        {
            // Clearing the bound list and navigating go through the main thread scheduler, like
            // the list updates made during scanning.
            RxApp.MainThreadScheduler.Schedule(() =>
                {
                    AdvertisementDevices.Clear();
                    _provider.GetRequiredKeyedService<INavigationService>("BleWindowViewModel")
                        .NavigateTo<BleDeviceViewModel>();
                });
        }
        else if (pairing.Exception is not null)
            WarningMessage = pairing.Exception.Message;

        // Ends the pairing subscription after the first result.
        _disposable?.Dispose();
    }

    private void OnScanError(Exception e)
    {
        // Cancelling ends the scan subscription and, through the registered callback, clears
        // IsScanningBusy.
        TokenSource?.Cancel();
        WarningMessage = e.Message;
        Locator.Logger.Debug("Ошибка сканирования: {message}", e.Message);
    }

    private static void OnScanComplete() => Locator.Logger.Debug("Сканирование завершено");

    /// <summary>
    /// Clears the list and opens the device page without pairing.
    /// </summary>
    private void OnSelectDevicesClicked()
    {
        AdvertisementDevices.Clear();
        _provider.GetRequiredKeyedService<INavigationService>("BleWindowViewModel")
            .NavigateTo<BleDeviceViewModel>();
    }
}
