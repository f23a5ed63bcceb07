/*
 * Turns the shared CAN configuration into a USB-only one. The serial-port and Bluetooth transports
 * built by the base constructor are cleared, and a USB transport with hidden settings is added.
 */
using System.Reactive.Disposables;
using MViewer.Base;
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Transport;

namespace MViewer.Connection.ViewModels.Protocol;

public class CanCanableConfigViewModel : CanConfigBaseViewModel, IViewModel<CanCanableConfigModel>
{
    public CanCanableConfigViewModel(CanCanableConfigModel model) : base(model)
    {
        Model = model;

        var usbConfig = new UsbConfigViewModel(model.UsbConfig)
        {
            ShowSettings = false
        };

        Transports.Clear();
        Transports.Add(usbConfig);

        // Selected unconditionally, whatever transport the model stored; after the clear,
        // ChangeModel and RevertModel see only this entry.
        SelectedTransport = usbConfig;
    }

    public override string Name => "CANable";

    public new CanCanableConfigModel Model { get; }
}
