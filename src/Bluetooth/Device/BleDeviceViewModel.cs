/*
 * Connects to a Bluetooth LE device and builds the list of characteristic view models shown for
 * it. Pairing runs off the main thread, and a successful result starts a chain: GATT services are
 * fetched and matched against the stored device record, then the first matching service's
 * characteristics are fetched and matched to stored characteristics and display patterns. Each
 * stage starts a 5-second cancellation timer whose expiry calls Dispose, which releases the BLE
 * service and navigates back. IsBusy is raised when the chain starts and cleared when
 * characteristics are processed or an error arrives. Property changes that the view sees are
 * scheduled onto the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using MViewer.Base;
using MViewer.Bluetooth.DeviceSearcher;
using MViewer.Bluetooth.DeviceSearchData.Components;
using MViewer.Bluetooth.Models;
using MViewer.Bluetooth.Services;
using MViewer.Bluetooth.Services.Database;
using MViewer.Bluetooth.Templates;
using MViewer.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace MViewer.Bluetooth.Device
{
    /// <summary>
    /// Модель представления для взаимодействия с Bluetooth-устроством
    /// </summary>
    public class BleDeviceViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Поставщик службы
        /// </summary>
        private readonly IServiceProvider _provider;
        
        /// <summary>
        /// Слуюба для работы с GATT
        /// </summary>
        private readonly BleService _bleService;
        
        /// <summary>
        /// Флаг состояния занятости
        /// </summary>
        [Reactive]
        public bool IsBusy { get; private set; }
        
        /// <summary>
        /// Выбранный сервис
        /// </summary>
        [Reactive]
        public ServiceViewModel? SelectedService { get; private set; }
        
        /// <summary>
        /// Команда обновления значений характеристик
        /// </summary>
        public ICommand UpdateValuesCommand { get; }
        
        /// <summary>
        /// Команда отключения от устройства
        /// </summary>
        public ICommand DisconnectCommand { get; }
        
        /// <summary>
        /// Лок для потокобезопасности
        /// </summary>
        private readonly object _lock = new();

        /// <summary>
        /// Создание экземпляра модели представления устройства
        /// </summary>
        public BleDeviceViewModel(IServiceProvider provider, BleService bleService)
        {
            _provider = provider;
            _bleService = bleService;

            // Disconnecting goes through Dispose, so the BLE service is released before navigating
            // back.
            DisconnectCommand = ReactiveCommand.Create(Dispose);
            // The command is enabled only while SelectedService is non-null, so it has no effect
            // until a service has been chosen by GattServicesCallback.
            UpdateValuesCommand = ReactiveCommand.Create(
                execute: () => GetCharacteristicsValues(),
                canExecute: this.IsNotNull(x => x.SelectedService));
        }

        /// <summary>
        /// Сопоставить Bluetooth-устройство с Windows
        /// </summary>
        /// <param name="advertisement">Информациия об устройстве</param>
        public IObservable<DevicePairingResultWithException> Pair(AdvertisementViewModel advertisement)
        {
            // Disconnect is passed to the pairing call as a callback. Item2 of each emitted tuple
            // becomes the result. Catch turns an exception into a single result carrying that
            // exception instead of ending the stream with an error. PairingResultCallback runs as
            // a side effect before the result reaches the caller.
            return _bleService
                .ObservableDevicePairing(advertisement.Id, "000001", 3000, Disconnect)
                .Do(_ => { })
                .Select(x => new DevicePairingResultWithException(x.Item2, null))
                .Catch((Exception ex) => Observable.Return(new DevicePairingResultWithException(null, ex)))
                .Select(result => (advertisement, result))
                .Do(PairingResultCallback)
                .Select(x => x.result)
                .SubscribeOn(RxApp.TaskpoolScheduler)
                .ObserveOn(RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Действие после сопоставления с Windows
        /// </summary>
        private void PairingResultCallback((AdvertisementViewModel advertisement, DevicePairingResultWithException pairingResultWithException) args)
        {
            // Any status other than Paired, or a null result from a caught exception, ends the
            // flow here without raising IsBusy.
            var pairingResult = args.pairingResultWithException.Result;
            if (pairingResult is
                not { Status: DevicePairingResultStatus.Paired })
                return;

            // IsBusy stays true until GattCharacteristicsCallback finishes or OnErrorReceived
            // runs.
            IsBusy = true;

            // If services have not arrived and completed within 5 seconds, the token fires Dispose
            // and also cancels the subscription below.
            var tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(5000);
            tokenSource
                .Token
                .Register(Dispose);
            
            // Services are read uncached, straight from the device, so the list reflects its
            // current GATT table.
            _bleService
                .ObservableGetGattServices(BluetoothCacheMode.Uncached)
                .Select(x => new { args.advertisement, services = x })
                .Subscribe(
                    x => GattServicesCallback((x.advertisement, x.services)),
                    OnErrorReceived,
                    () => tokenSource.Dispose(),
                    tokenSource.Token);
        }

        /// <summary>
        /// Действие после получения GATT-сервисов
        /// </summary>
        private void GattServicesCallback((AdvertisementViewModel advertisement, IReadOnlyList<GattDeviceService> services) args)
        {
            // This timer is still running if the method returns early with no matching services,
            // so Dispose then runs when it expires.
            var tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(5000);
            tokenSource
                .Token
                .Register(Dispose);
            
            var deviceId = AdvertisementViewModel.GetDeviceId(args.advertisement);
            // The async query is blocked on so the stored device and its services are loaded
            // before matching. The 5-second token both cancels the query and triggers Dispose.
            var activator = BluetoothDbContext.Instance.Devices
                .Include(devices => devices.Services)
                .FirstOrDefaultAsync(x => x.Id == deviceId, tokenSource.Token)
                .GetAwaiter().GetResult();
            
            var res = new List<ServiceViewModel>();
            foreach (var gattService in args.services)
            {
                // A GATT service is kept only if the device record has a service with the same
                // UUID. Guid.Parse throws on a stored UUID that is not a valid GUID.
                var dbService = activator
                    ?.Services.FirstOrDefault(x => Guid.Parse(x.Uuid) == gattService.Uuid);
                if (dbService is null)
                    continue;
                
                res.Add(new ServiceViewModel(dbService.Name, gattService.Uuid));
                Locator.Logger.Debug("Найден сервис: {dbService.Name} | {gattService.Uuid}", dbService.Name, gattService.Uuid);
            }

            if (res.Count == 0)
                return;
            
            // Disposing the first source before it expires keeps its timer from calling Dispose.
            // The variable is then reused, so the completion handler below disposes the new
            // source.
            tokenSource.Dispose();
            tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(5000);
            tokenSource
                .Token
                .Register(Dispose);
            
            // Only the first matched service is loaded. The other services found are not used
            // further.
            var service = res.First();
            _bleService
                .ObservableGetGattCharacteristics(service.Uuid, BluetoothCacheMode.Cached)
                .Select(x => new { service, args.advertisement, services = x })
                .Subscribe(
                    x => GattCharacteristicsCallback(x.service, x.advertisement, x.services),
                    OnErrorReceived,
                    () => tokenSource.Dispose(),
                    tokenSource.Token);

            // Setting SelectedService on the main thread updates the binding and enables
            // UpdateValuesCommand.
            RxApp.MainThreadScheduler.Schedule(() => SelectedService = service);
        }

        /// <summary>
        /// Действие после получения GATT-характеристик
        /// </summary>
        private void GattCharacteristicsCallback(
            ServiceViewModel service, AdvertisementViewModel advertisement,
            IReadOnlyList<GattCharacteristic> characteristics)
        {
            try
            {
                // An empty list is treated as a failure. It is caught below, logged, and IsBusy is
                // cleared.
                if (characteristics.Count == 0)
                    throw new Exception("Не удалось получить GATT-характеристики");
                
                // Each view model is paired with its pattern priority. Characteristics that use the
                // same pattern keep the order in which they were found.
                var viewModelsWithPriority = new List<KeyValuePair<int, ICharacteristicViewModel>>();

                var deviceId = AdvertisementViewModel.GetDeviceId(advertisement);
                // On any exception before this source is disposed, its timer keeps running and
                // calls Dispose after 5 seconds.
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(5000);
                tokenSource
                    .Token
                    .Register(Dispose);
                
                var activator = BluetoothDbContext.Instance.Devices
                    .Include(devices => devices.Services)
                    .ThenInclude(services => services.Characteristics)
                    .ThenInclude(characteristics => characteristics.Pattern)
                    .FirstOrDefaultAsync(x => x.Id == deviceId, tokenSource.Token)
                    .GetAwaiter().GetResult();

                // The stored service is found through the owning service of the first
                // characteristic, so all characteristics are assumed to belong to that one
                // service.
                var dbService = activator?.Services.FirstOrDefault(x => Guid.Parse(x.Uuid) == characteristics[0].Service.Uuid);
                if (dbService is null)
                    throw new Exception("Не удалось найти доступные сервисы в базе данных");

                var viewModels = BluetoothDbContext.Instance.Patterns
                    .ToArrayAsync(tokenSource.Token)
                    .GetAwaiter().GetResult();
                if (viewModels is null)
                    throw new Exception("Не удалось получить шаблоны для отображения из базы данных");

                foreach (var characteristic in characteristics)
                {
                    Locator.Logger.Debug("Найдена характеристика: {uuid} | {properties}",
                        characteristic.Uuid, characteristic.CharacteristicProperties);

                    var dbCharacteristic = dbService
                        ?.Characteristics.FirstOrDefault(x => Guid.Parse(x.Uuid) == characteristic.Uuid);
                    if (dbCharacteristic is null)
                        continue;

                    // The position of the pattern name among the database patterns is used as an
                    // index into Pattern.Available, so both must list patterns in the same order.
                    // A name that is absent gives -1 and is skipped.
                    var indexOf = viewModels.Select(x => x.Name).IndexOf(dbCharacteristic.PatternName);
                    if (indexOf >= Pattern.Available.Length || indexOf < 0)
                        continue;

                    var pattern = Pattern.Available.ElementAt(indexOf);
                    // Pattern types that do not implement ICharacteristicViewModel are skipped.
                    // CreateInstance then needs a public parameterless constructor.
                    if (!typeof(ICharacteristicViewModel).IsAssignableFrom(pattern.Type))
                        continue;
                    
                    var viewModel = (ICharacteristicViewModel)Activator.CreateInstance(pattern.Type)!;
                    viewModel.Header = dbCharacteristic.Name;
                    viewModel.Uuid = characteristic.Uuid;
                    viewModel.BleService = _bleService;
                    viewModelsWithPriority.Add(new KeyValuePair<int, ICharacteristicViewModel>(pattern.Priority, viewModel));
                }

                // Sorting is ascending by priority. For example, priorities 2, 1, 2 give the order
                // second, first, third.
                var viewModelsSorted = viewModelsWithPriority
                    .OrderBy(x => x.Key)
                    .Select(x => x.Value)
                    .ToArray();
                if (viewModelsSorted.Length == 0)
                    throw new Exception("Не удалось найти доступные характеристики в базе данных");

                tokenSource.Dispose();
                
                // The initial values are read synchronously here, before the view models are
                // shown, so the list appears already filled.
                GetCharacteristicsValues(viewModelsSorted)
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();
                
                // The collection is bound to the view, so it is changed only on the main thread.
                RxApp.MainThreadScheduler.Schedule(() =>
                    service.Characteristics.AddRange(viewModelsSorted));
            }
            catch (Exception ex)
            {
                Locator.Logger.Debug("{message}", ex.Message);
            }
            finally
            {
                // Runs on success and on any caught failure, so the busy flag raised in
                // PairingResultCallback is always cleared here.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Действие после возникновения исключения
        /// </summary>
        private void OnErrorReceived(Exception exception)
        {
            // Used as the error handler for both GATT subscriptions. Any fetch error clears the
            // busy flag and leaves the device screen.
            IsBusy = false;
            Disconnect();
        }

        /// <summary>
        /// Обновить значения характеристик
        /// </summary>
        private async Task GetCharacteristicsValues(ServiceViewModel? serviceViewModel = null)
        {
            // IsBusy is cleared on every path, including when no service is selected.
            IsBusy = true;
            try
            {
                // When called from the command with no argument, the currently selected service is
                // used.
                serviceViewModel ??= SelectedService;
                if (serviceViewModel == null)
                    return;
                
                await GetCharacteristicsValues(serviceViewModel.Characteristics);
            }
            catch (Exception ex)
            {
                Locator.Logger.Debug("{message}", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Обновить значения характеристик
        /// </summary>
        private static async Task GetCharacteristicsValues(IEnumerable<ICharacteristicViewModel> characteristicViewModels)
        {
            // Reads run one after another. An exception from one stops the rest and passes to the
            // caller.
            foreach (var characteristicViewModel in characteristicViewModels)
                await characteristicViewModel.Read();
        }

        /// <summary>
        /// Отключиться от устройства
        /// </summary>
        private void Disconnect()
        {
            // Disconnect can be reached from timers, error handlers and the command on different
            // threads, so navigation is serialized.
            lock (_lock)
            {
                var navigationService = _provider.GetRequiredKeyedService<INavigationService>("BleWindowViewModel");
                // Navigation happens only while this view model is on screen. A call made while
                // another view is shown does nothing.
                if (navigationService.CurrentViewModel == this)
                    navigationService.GoBack();
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The command, each timeout token and the disconnect path all route through here, so
            // this can run more than once.
            _bleService.Dispose();
            Disconnect();
        }
    }
}
