/*
 * Opens a transport client for serial, TCP, BLE or USB models through the shared TransportManager
 * singleton. Both public overloads go through CreateTransportCore, which builds the matching
 * settings object. It then calls the Connect overload with or without a device identifier. BLE
 * settings come from the tunnel characteristic selected in the BLE window's view model, so a
 * device and service must already be chosen there. Null or unknown models and a missing BLE
 * characteristic yield null despite the non-nullable return type.
 */
using Microsoft.Extensions.DependencyInjection;
using MViewer.Bluetooth;
using MViewer.Bluetooth.BleWindow;
using MViewer.Protocols.Common.Bluetooth;
using MViewer.Protocols.Common.Transport;
using System;
using System.Linq;

namespace MViewer.Классы.Устройство.Services
{
    public class TransportService : ITransportService
    {
        /// <summary>
        /// Used only to resolve BleWindowViewModel for Bluetooth connections.
        /// </summary>
        IServiceProvider _provider;

        public TransportService(IServiceProvider provider)
        {
            _provider = provider;
        }
        public ITransportClient CreateTransport(Connection.Models.ITransportModel model, int timeout)
        {
            return CreateTransportCore(model, timeout, null);
        }

        public ITransportClient CreateTransport(
            Connection.Models.ITransportModel model,
            int timeout,
            DeviceIdentifier deviceIdentifier)
        {
            return CreateTransportCore(model, timeout, deviceIdentifier);
        }

        private ITransportClient CreateTransportCore(
            Connection.Models.ITransportModel model,
            int timeout,
            DeviceIdentifier? deviceIdentifier)
        {
            if (model == null) return null!;

            switch (model)
            {
                case Connection.Models.SerialPortConfigModel s:
                {
                    // ParityIndex and StopBitsIndex are cast straight to the System.IO.Ports
                    // enums, so each index must equal the enum's numeric value; the fourth
                    // argument is fixed at 8.
                    var settings = new SerialPortSettings(
                        s.PortName,
                        s.BaudRate,
                        (System.IO.Ports.Parity)s.ParityIndex,
                        8,
                        (System.IO.Ports.StopBits)s.StopBitsIndex,
                        timeout);

                    // The identifier overload is used only when an identifier was supplied.
                    return deviceIdentifier is not null
                        ? TransportManager.Instance.ConnectSerial(settings, deviceIdentifier.Value)
                        : TransportManager.Instance.ConnectSerial(settings);
                }

                case Connection.Models.EthernetConfigModel tcp:
                {
                    // The model's Port is cast to int for the settings.
                    var tcpSettings = new TcpSettings(
                        tcp.Address, (int)tcp.Port, timeout);

                    return deviceIdentifier is not null
                        ? TransportManager.Instance.ConnectTcp(tcpSettings, deviceIdentifier.Value)
                        : TransportManager.Instance.ConnectTcp(tcpSettings);
                }

                case Connection.Models.BluetoothConfigModel _:
                {
                    var mainVM = _provider.GetRequiredService<BleWindowViewModel>();
                    // Walks the BLE view model: the current view must be a BleDeviceViewModel with
                    // a selected service, and the first TunnelViewModel among its characteristics
                    // is used; any null link gives null.
                    var characteristic = (mainVM.CurrentViewModel as MViewer.Bluetooth.Device.BleDeviceViewModel)?
                            .SelectedService?.Characteristics?
                            .OfType<MViewer.Bluetooth.Templates.TunnelViewModel>()
                            .FirstOrDefault();

                    // The characteristic's BleService must implement IBlePairableService;
                    // otherwise no transport is created.
                    if (characteristic?.BleService is not IBlePairableService bleService)
                        return null!;

                    var settings = new BleSettings(bleService, characteristic.Uuid, timeout);

                    return deviceIdentifier is not null
                        ? TransportManager.Instance.ConnectBle(settings, deviceIdentifier.Value)
                        : TransportManager.Instance.ConnectBle(settings);
                }

                case Connection.Models.UsbConfigModel usb:
                {
                    var settings = new UsbSettings(usb.UsbPortName, timeout);

                    return deviceIdentifier is not null
                        ? TransportManager.Instance.ConnectUsb(settings, deviceIdentifier.Value)
                        : TransportManager.Instance.ConnectUsb(settings);
                }

                default:
                    // Unrecognised model types return null rather than throwing.
                    return null!;
            }
        }
    }
}
