/*
 * Builds the runtime view of one device by wrapping each selected protocol config model in its
 * matching protocol view model and then in a ProtocolViewModel that carries a package size. It
 * keeps the Information panel in step with the chosen protocol. When SelectedProtocol changes, it
 * drops the subscription to the old choice, pushes the new protocol and its selected transport,
 * and subscribes to the new choice's Changed events so later edits refresh the panel too. Every
 * protocol view model and the selection subscription belong to one CompositeDisposable that
 * Dispose releases.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using MViewer.Base;
using MViewer.Bootloader.Model;
using MViewer.Bootloader.ViewModels.Controls;
using MViewer.Bootloader.ViewModels.Settings;
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Device;
using MViewer.Connection.ViewModels.Protocol;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Can3ConfigModel = MViewer.Connection.Models.Can3ConfigModel;
using Can3ConfigViewModel = MViewer.Connection.ViewModels.Protocol.Can3ConfigViewModel;
using CanCanableConfigModel = MViewer.Connection.Models.CanCanableConfigModel;
using CanCanableConfigViewModel = MViewer.Connection.ViewModels.Protocol.CanCanableConfigViewModel;
using CanConfigModel = MViewer.Connection.Models.CanConfigModel;
using CanConfigViewModel = MViewer.Connection.ViewModels.Protocol.CanConfigViewModel;
using ModbusRtuConfigModel = MViewer.Connection.Models.ModbusRtuConfigModel;
using ModbusRtuConfigViewModel = MViewer.Connection.ViewModels.Protocol.ModbusRtuConfigViewModel;
using ModbusTcpConfigModel = MViewer.Connection.Models.ModbusTcpConfigModel;
using ModbusTcpConfigViewModel = MViewer.Connection.ViewModels.Protocol.ModbusTcpConfigViewModel;

namespace MViewer.Bootloader.ViewModels;

public class DeviceViewModel : ViewModelBase, IReadOnlyViewModel<DeviceModel>, IDisposable
{
    /// <summary>
    /// Collects every ProtocolViewModel built in the constructor and the SelectedProtocol
    /// subscription, so that one Dispose call releases them together.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();

    public DeviceViewModel(DeviceModel model)
    {
        Model = model;
        Protocols = new ObservableCollection<ProtocolViewModel>();
        Progress = new ProgressViewModel(model.Name);
        Information = new InformationViewModel();

        foreach (var protocolModel in model.ProtocolConfig.GetSelectedModels())
        {
            // Switch arms are tried from top to bottom, so a model that matches more than one type
            // pattern gets the view model of the first matching arm.
            IProtocolViewModel? protocol = protocolModel switch
            {
                ModbusRtuConfigModel modbusRtuConfig => new ModbusRtuConfigViewModel(modbusRtuConfig),
                ModbusTcpConfigModel modbusTcpConfig => new ModbusTcpConfigViewModel(modbusTcpConfig),
                CanCanableConfigModel canCanableConfig => new CanCanableConfigViewModel(canCanableConfig),
                Can3ConfigModel can3Config => new Can3ConfigViewModel(can3Config),
                CanConfigModel canConfig => new CanConfigViewModel(canConfig),
                _ => null
            };

            if (protocol == null)
            {
                // An unrecognised protocol is skipped; selected protocols after it are still added.
                continue;
            }

            // The package size comes from the device model's per-protocol map, and a protocol with
            // no entry gets 100.
            if (!model.PackageByteSize.TryGetValue(protocolModel, out var packageByteSize))
            {
                packageByteSize = 100;
            }

            // The true flag marks the protocol as used, since only selected models reach this
            // loop.
            var protocolViewModel = new ProtocolViewModel(protocol, true, packageByteSize);
            Protocols.Add(protocolViewModel);
            _disposables.Add(protocolViewModel);
        }

        // If no selected protocol is recognised, this is null and no Changed subscription is made.
        SelectedProtocol = Protocols.FirstOrDefault();

        // WhenAnyValue below also emits the current value as soon as it is subscribed, so this
        // subscription is disposed and replaced right away by the handler's own.
        var disposable = SelectedProtocol?.Changed.Subscribe(_ =>
        {
            Information.ChangeSettings(SelectedProtocol?.Protocol, SelectedProtocol?.Protocol.SelectedTransport);
        });

        this.WhenAnyValue(x => x.SelectedProtocol)
            .Subscribe(x =>
            {
                // The subscription to the previous choice goes first, so that edits on a protocol
                // that is no longer chosen stop overwriting the Information panel.
                disposable?.Dispose();
                // A null selection passes null for both the protocol and the transport.
                Information.ChangeSettings(x?.Protocol, x?.Protocol.SelectedTransport);

                // The inner handler reads SelectedProtocol when it fires rather than capturing x.
                disposable = SelectedProtocol?.Changed.Subscribe(_ =>
                {
                    Information.ChangeSettings(SelectedProtocol?.Protocol, SelectedProtocol?.Protocol.SelectedTransport);
                });
            })
            .DisposeWith(_disposables);
    }

    public DeviceModel Model { get; }

    [Reactive] public ProtocolViewModel? SelectedProtocol { get; set; }

    public ObservableCollection<ProtocolViewModel> Protocols { get; }

    public ProgressViewModel Progress { get; }

    public InformationViewModel Information { get; }

    /// <summary>
    /// Releases the owned protocol view models and the selection subscription, then disposes the
    /// current selection.
    /// </summary>
    public void Dispose()
    {
        _disposables.Dispose();
        SelectedProtocol?.Dispose();
    }
}
