/*
 * Modbus TCP editor with Ethernet and Bluetooth transports over the shared Modbus base,
 * preselecting the one the model uses. Ethernet property changes are re-raised on this object
 * under the same names. Both transports and that subscription are released with the base's
 * Disposables.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Transport;
using MoreLinq;
using ReactiveUI;

namespace MViewer.Connection.ViewModels.Protocol;

public class ModbusTcpConfigViewModel : ModbusConfigViewModel
{
    public ModbusTcpConfigViewModel(ModbusTcpConfigModel model) : base(model)
    {
        var ethernetConfig = new EthernetConfigViewModel(model.EthernetConfig);
        var bluetoothConfig = new BluetoothConfigViewModel(model.BluetoothConfig);
        var transportModel = model.GetTransportModel();

        Transports.Add(ethernetConfig);
        Transports.Add(bluetoothConfig);

        // Left null when neither transport's model matches the stored one.
        SelectedTransport = Transports.FirstOrDefault(x => transportModel == x.Model);

        Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                (h => ethernetConfig.PropertyChanged += h,
                h => ethernetConfig.PropertyChanged -= h)
            .Subscribe(e => this.RaisePropertyChanged(e.EventArgs.PropertyName))
            .DisposeWith(Disposables);

        // Adds each transport to the base's Disposables, so disposing this view model also
        // disposes them.
        Transports.ForEach(x => x.DisposeWith(Disposables));
    }

    public override string Name => "Modbus TCP";
}
