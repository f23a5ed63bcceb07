/*
 * Connects to a Bluetooth LE device by id, pairs it with a PIN when needed, selects a GATT service
 * and characteristic, and offers read, write and notification access to them. It also acts as an
 * NModbus stream: Write sends bytes through the current characteristic, and Read takes bytes from
 * a queue that notifications fill. Pairing must come first because it sets the device that every
 * later call checks. A service is then chosen with ChangeService or
 * ObservableGetGattCharacteristics. SubscribeAsync starts the incoming data flow. Switching
 * service clears the cached characteristic, so the next access looks it up again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;
using MViewer.Protocols.Common.Bluetooth;
using NModbus.IO;

namespace MViewer.Bluetooth.Services
{
    /// <summary>
    /// Implements IStreamResource so a Modbus transport can treat the BLE link as a byte stream
    /// built on the read, write and subscribe members below.
    /// </summary>
    public class BleService : IBleService, IStreamResource
    {
        private BluetoothLEDevice _device;
        private GattDeviceService _service;
        private GattCharacteristic _characteristic;
        /// <summary>
        /// Sole link between the notification callback, which fills it through SetBuffer, and Read,
        /// which takes from it.
        /// </summary>
        private readonly BleReceiveBuffer _receiveBuffer = new BleReceiveBuffer();

        /// <summary>
        /// This field and _subscribedCharacteristic describe the active notification subscription,
        /// and SubscribeAsync sets both only after the descriptor write succeeds.
        /// </summary>
        private IDisposable _notifyDisposable;
        private Guid? _subscribedCharacteristic;
        /// <summary>
        /// Called on disconnect events and by Dispose.
        /// </summary>
        private Action _onDisconnectAction;

        /// <summary>
        /// Milliseconds: Read passes ReadTimeout to the receive buffer, and Write passes
        /// WriteTimeout to Task.Wait.
        /// </summary>
        public int ReadTimeout { get; set; } = 1000;
        public int WriteTimeout { get; set; } = 1000;

        public int InfiniteTimeout => -1;

        /// <summary>
        /// Reports only that a device object is held; it does not query the OS pairing state.
        /// </summary>
        public bool IsPaired => _device != null;

        public IObservable<(BluetoothLEDevice, DevicePairingResult)> ObservableDevicePairing(string deviceId, string pin = "000001", int timeout = 5000, Action onDisconnectAction = null)
        {
            // Dispose unpairs and releases any previous device and invokes the previous disconnect
            // action before the new one is stored.
            Dispose();
            _onDisconnectAction = onDisconnectAction;

            return Observable.Create<(BluetoothLEDevice, DevicePairingResult)>(async (observer, ct) =>
            {
                // The timeout source is linked to the subscription token and its token is passed
                // to FromIdAsync, so the timeout bounds that call.
                var cts = new CancellationTokenSource(timeout);
                ct.Register(() => cts.Cancel());

                try
                {
                    _device = await BluetoothLEDevice.FromIdAsync(deviceId).AsTask(cts.Token);
                    // A null device or a cancelled subscription emits (null, null) and completes
                    // instead of an error; cancellation before FromIdAsync finishes throws and
                    // reaches the catch instead.
                    if (_device == null || ct.IsCancellationRequested)
                    {
                        observer.OnNext((null, null));
                        observer.OnCompleted();
                        return Disposable.Empty;
                    }

                    // Accepts every pairing request with the given PIN.
                    TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> handler = (a, args) => args.Accept(pin);

                    // The field is read when the event fires, so the handler calls whichever
                    // action is current at that moment.
                    _device.ConnectionStatusChanged += (sender, args) =>
                    {
                        if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
                        {
                            _onDisconnectAction?.Invoke();
                        }
                    };

                    DevicePairingResult result = null;
                    // Pairing runs only when the device can pair and is not already paired, so
                    // otherwise the result stays null and a null result does not mean failure.
                    if (_device.DeviceInformation.Pairing.CanPair && !_device.DeviceInformation.Pairing.IsPaired)
                    {
                        var customPairing = _device.DeviceInformation.Pairing.Custom;
                        customPairing.PairingRequested += handler;
                        result = await customPairing.PairAsync(DevicePairingKinds.ProvidePin);
                        customPairing.PairingRequested -= handler;
                    }

                    observer.OnNext((_device, result));
                    observer.OnCompleted();
                }
                catch (Exception ex)
                {
                    // Failures are reported to the subscriber and the half-opened device is
                    // released so that IsPaired becomes false.
                    observer.OnError(ex);
                    _device?.Dispose();
                    _device = null;
                }

                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Requires pairing first; Uncached is the default, so it asks the device rather than the
        /// cache. Every failure is delivered through OnError rather than thrown.
        /// </summary>
        public IObservable<IReadOnlyList<GattDeviceService>> ObservableGetGattServices(BluetoothCacheMode cacheMode = BluetoothCacheMode.Uncached)
        {
            return Observable.Create<IReadOnlyList<GattDeviceService>>(async (observer, ct) =>
            {
                try
                {
                    if (_device == null)
                    {
                        throw new Exception("Устройство не сопряжено.");
                    }

                    var servicesResult = await _device.GetGattServicesAsync(cacheMode).AsTask(ct);
                    if (servicesResult.Status != GattCommunicationStatus.Success || servicesResult.Services == null)
                    {
                        throw new InvalidOperationException("Не удалось получить GATT-сервисы.");
                    }

                    observer.OnNext(servicesResult.Services);
                    observer.OnCompleted();
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                }

                return Disposable.Empty;
            });
        }

        public IObservable<IReadOnlyList<GattCharacteristic>> ObservableGetGattCharacteristics(Guid serviceUuid, BluetoothCacheMode cacheMode = BluetoothCacheMode.Cached)
        {
            return Observable.Create<IReadOnlyList<GattCharacteristic>>(async (observer, ct) =>
            {
                try
                {
                    if (_device == null)
                    {
                        throw new Exception("Устройство не сопряжено.");
                    }

                    var serviceResult = await _device.GetGattServicesForUuidAsync(serviceUuid, cacheMode).AsTask(ct);
                    if (serviceResult.Status != GattCommunicationStatus.Success || serviceResult.Services == null)
                    {
                        throw new InvalidOperationException("Не удалось получить GATT-сервисы.");
                    }

                    // First throws on an empty list, and the catch turns that into OnError. As a
                    // side effect, later reads, writes and subscriptions use this service.
                    _service = serviceResult.Services.First();
                    _characteristic = null;

                    var accessStatus = await _service.RequestAccessAsync();
                    if (accessStatus != DeviceAccessStatus.Allowed)
                    {
                        throw new InvalidOperationException("Нет доступа при попытке получить GATT-характеристики.");
                    }

                    var characteristicResult = await _service.GetCharacteristicsAsync(cacheMode).AsTask(ct);
                    if (characteristicResult.Status != GattCommunicationStatus.Success || characteristicResult.Characteristics == null)
                    {
                        throw new InvalidOperationException("Не удалось получить GATT-характеристики.");
                    }

                    observer.OnNext(characteristicResult.Characteristics);
                    observer.OnCompleted();
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                }

                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Other way to select a service. It returns false when there is no device, the query
        /// fails, or no service matches; in each of those cases _service is left null, so later
        /// characteristic calls also return false.
        /// </summary>
        public async Task<bool> ChangeService(Guid service)
        {
            if (_device == null)
            {
                return false;
            }

            // The old service is released and the characteristic cache is cleared before the
            // lookup, because a characteristic from another service must not be reused.
            _service?.Dispose();
            _service = null;
            _characteristic = null;

            var servicesResult = await _device.GetGattServicesForUuidAsync(service, BluetoothCacheMode.Cached);
            if (servicesResult.Status != GattCommunicationStatus.Success)
            {
                return false;
            }

            _service = servicesResult.Services.FirstOrDefault();
            return _service != null;
        }

        private async Task<bool> ChangeCharacteristic(Guid characteristic)
        {
            if (_service == null)
            {
                return false;
            }

            // Reuses the cached characteristic when the UUID matches; switching services clears
            // the cache, so the characteristic is looked up again in the new service.
            if (_characteristic?.Uuid == characteristic)
            {
                return true;
            }

            var characteristicsResult = await _service.GetCharacteristicsForUuidAsync(characteristic, BluetoothCacheMode.Cached);
            if (characteristicsResult.Status != GattCommunicationStatus.Success)
            {
                return false;
            }

            _characteristic = characteristicsResult.Characteristics.FirstOrDefault();
            return _characteristic != null;
        }

        /// <summary>
        /// Returns null if the characteristic cannot be selected, if the read fails, or if it lacks
        /// the Read property. Otherwise it copies the IBuffer into a new array of exactly its
        /// length.
        /// </summary>
        public async Task<byte[]> ReadAsync(Guid characteristic)
        {
            if (!await ChangeCharacteristic(characteristic))
            {
                return null;
            }

            var readResult = await _characteristic.ReadValueAsync();
            if (readResult.Status != GattCommunicationStatus.Success)
            {
                return null;
            }

            if (!_characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Read))
            {
                return null;
            }

            var reader = DataReader.FromBuffer(readResult.Value);
            var receivedData = new byte[readResult.Value.Length];

            reader.ReadBytes(receivedData);

            return receivedData;
        }

        /// <summary>
        /// Every exception is turned into false, which Write then reports as IOException.
        /// </summary>
        public async Task<bool> WriteAsync(Guid characteristic, byte[] data)
        {
            try
            {
                if (!await ChangeCharacteristic(characteristic))
                {
                    return false;
                }

                var props = _characteristic.CharacteristicProperties;

                GattWriteOption option;

                // When both flags are present, write-without-response is preferred.
                if (props.HasFlag(GattCharacteristicProperties.WriteWithoutResponse))
                {
                    option = GattWriteOption.WriteWithoutResponse;
                }
                else if (props.HasFlag(GattCharacteristicProperties.Write))
                {
                    option = GattWriteOption.WriteWithResponse;
                }
                else
                {
                    return false;
                }

                var writer = new DataWriter();
                writer.WriteBytes(data);

                var result = await _characteristic.WriteValueAsync(writer.DetachBuffer(), option);
                return result == GattCommunicationStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Repeated calls for the same UUID with a live subscription return true without writing
        /// the descriptor again. A different UUID first ends the old subscription and clears its
        /// record.
        /// </summary>
        public async Task<bool> SubscribeAsync(Guid characteristic)
        {
            if (_notifyDisposable != null && _subscribedCharacteristic == characteristic)
            {
                return true;
            }

            _notifyDisposable?.Dispose();
            _notifyDisposable = null;
            _subscribedCharacteristic = null;

            if (!await ChangeCharacteristic(characteristic))
            {
                return false;
            }

            var characteristicProperties = _characteristic.CharacteristicProperties;
            if (!characteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
            {
                return false;
            }

            var descriptorResult = await _characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
            if (descriptorResult != GattCommunicationStatus.Success)
            {
                return false;
            }

            // Each notification payload goes to the receive buffer, and errors are ignored.
            _notifyDisposable = ObserveValueChanged(_characteristic).Subscribe(data => this.SetBuffer(data), ex => { });
            _subscribedCharacteristic = characteristic;
            return true;
        }

        /// <summary>
        /// Attaches a ValueChanged handler for each subscription and detaches it when that
        /// subscription is disposed. Each notification is copied into a fresh array.
        /// </summary>
        private static IObservable<byte[]> ObserveValueChanged(GattCharacteristic characteristic)
        {
            return Observable.Create<byte[]>(observer =>
            {
                TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> handler = (a, args) =>
                {
                    try
                    {
                        var reader = DataReader.FromBuffer(args.CharacteristicValue);
                        var received = new byte[args.CharacteristicValue.Length];
                        reader.ReadBytes(received);
                        observer.OnNext(received);
                    }
                    catch (Exception ex)
                    {
                        observer.OnError(ex);
                    }
                };

                characteristic.ValueChanged += handler;

                return Disposable.Create(() => characteristic.ValueChanged -= handler);
            });
        }

        /// <summary>
        /// Unpairs by blocking on the async call, fires the disconnect callback, stops
        /// notifications, releases the service and then the device, and resets all state. Member
        /// accesses are null-conditional, so with no device it only resets fields and clears the
        /// buffer.
        /// </summary>
        public void Dispose()
        {
            _device?.DeviceInformation.Pairing.UnpairAsync().GetAwaiter().GetResult();
            _onDisconnectAction?.Invoke();
            _notifyDisposable?.Dispose();

            _service?.Dispose();
            _device?.Dispose();

            _onDisconnectAction = null;
            _notifyDisposable = null;
            _subscribedCharacteristic = null;
            _characteristic = null;
            _service = null;
            _device = null;
            _receiveBuffer.Clear();
        }

        public void DiscardInBuffer()
        {
            _receiveBuffer.Clear();
        }

        /// <summary>
        /// Checks that the slice fits the array: for example, length 8, offset 5 and count 4 gives
        /// 9 &gt; 8 and throws ArgumentException. The receive buffer then returns the byte count,
        /// with ReadTimeout as its limit.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (offset > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            if (count > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            if ((offset + count) > buffer.Length)
            {
                throw new ArgumentException(nameof(count));
            }

            return _receiveBuffer.Read(buffer, offset, count, ReadTimeout);
        }

        /// <summary>
        /// Needs a characteristic already chosen by ReadAsync, WriteAsync or SubscribeAsync.
        /// Because its own UUID is passed on, ChangeCharacteristic reuses it without a lookup.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (_characteristic == null)
            {
                throw new NullReferenceException();
            }

            if (offset > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            if (count > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            if ((offset + count) > buffer.Length)
            {
                throw new ArgumentException(nameof(count));
            }

            // Copies only the slice: offset 2 and count 3 on a 10-byte buffer sends bytes 2 to 4.
            var data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);

            var writeTask = WriteAsync(_characteristic.Uuid, data);
            // Blocks for up to WriteTimeout milliseconds; on timeout the write task is not
            // cancelled and keeps running.
            if (!writeTask.Wait(WriteTimeout))
            {
                throw new TimeoutException("Запись по Bluetooth не завершилась до истечения таймаута.");
            }

            if (!writeTask.GetAwaiter().GetResult())
            {
                throw new IOException("Не удалось записать данные в Bluetooth-характеристику.");
            }
        }

        /// <summary>
        /// Entry point for notification data into the queue that Read consumes.
        /// </summary>
        public void SetBuffer(byte[] obj)
        {
            _receiveBuffer.Enqueue(obj);
        }
    }
}
