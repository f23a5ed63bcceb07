/*
 * Edits one device's settings as a copy of its model. Unlike the runtime view, it wraps every
 * configured protocol and marks only the selected ones as used. ChangeModel writes name, file
 * name, use flags and package sizes back to the model, rebuilding the selected indexes and the
 * size map from scratch, and then lets each protocol write its own settings. RevertModel reloads
 * the same values from the model. A property change on any protocol view model is raised again on
 * this device, so bindings to the device see protocol edits.
 */
using MViewer.Bootloader.Model;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;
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
using MViewer.Base;
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Protocol;
using ReactiveUI;
using System.Reactive.Disposables;
using DynamicData;
using DynamicData.Binding;
using SharpCompress;

namespace MViewer.Bootloader.ViewModels.Settings;

public class DeviceViewModel : ViewModelBase, IViewModel<DeviceModel>, IDisposable
{
    /// <summary>
    /// Starts from a fresh model that holds only the given name.
    /// </summary>
    public DeviceViewModel(string name) : this(new DeviceModel(name))
    {
    }

    /// <summary>
    /// ChangeModel and RevertModel both hold this lock, so a write-back and a reload never
    /// interleave on the model.
    /// </summary>
    private readonly object _lock = new();
    private readonly CompositeDisposable _disposables = new();

    public DeviceViewModel(DeviceModel model)
    {
        Model = model;
        Name = model.Name;
        FileName = model.FileName;
        Protocols = new ObservableCollection<ProtocolViewModel>();
        var models = model.ProtocolConfig.GetModels();
        var selectedModels = model.ProtocolConfig.GetSelectedModels();

        foreach (var protocolModel in models)
        {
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
                // As in the runtime view, an unrecognised protocol is skipped and the loop goes
                // on.
                continue;
            }

            // A protocol with no stored size gets 100, the same default that RevertModel uses.
            if (!model.PackageByteSize.TryGetValue(protocolModel, out var packageByteSize))
            {
                packageByteSize = 100;
            }

            // A protocol that is configured but not selected still appears in the list, with
            // IsUsed false.
            var isUsed = selectedModels.Contains(protocolModel);
            var protocolViewModel = new ProtocolViewModel(protocol, isUsed, packageByteSize);
            Protocols.Add(protocolViewModel);
            _disposables.Add(protocolViewModel);
        }

        // MergeMany follows the Changed stream of each protocol in the collection, including
        // protocols added later. Each change is raised again here under the same property name, so
        // a protocol's PackageSize change raises PackageSize on this device.
        Protocols
            .ToObservableChangeSet()
            .MergeMany(x => x.Changed)
            .Subscribe(x =>
            {
                this.RaisePropertyChanged(x.PropertyName);
            }).DisposeWith(_disposables);

        SelectedProtocol = Protocols.FirstOrDefault();
    }

    [Reactive] public string Name { get; set; }

    [Reactive] public string? FileName { get; set; }

    [Reactive] public ProtocolViewModel? SelectedProtocol { get; set; }

    public ObservableCollection<ProtocolViewModel> Protocols { get; }

    public DeviceModel Model { get; }

    public void ChangeModel()
    {
        lock (_lock)
        {
            Model.Name = Name;
            Model.FileName = FileName;
            var protocolConfig = Model.ProtocolConfig;
            // Both are cleared before the loop so that the selection and the sizes come only from
            // the current Protocols. A protocol that has been unticked since the last write drops
            // out of the selection.
            protocolConfig.SelectedIndexes.Clear();
            Model.PackageByteSize.Clear();

            foreach (var protocolViewModel in Protocols)
            {
                // A protocol view model with no protocol contributes nothing and is not asked to
                // write its settings.
                if (protocolViewModel.Protocol is not { } protocol)
                {
                    continue;
                }

                // Selection and package size are stored only for models that implement
                // IProtocolModel. Other protocols still write their own settings below.
                if (protocol.Model is IProtocolModel protocolModel)
                {
                    if (protocolViewModel.IsUsed)
                    {
                        // The selection is kept as the protocol's index in the config, found with
                        // GetIndex.
                        var protocolIndex = protocolConfig.GetIndex(protocolModel);
                        protocolConfig.SelectedIndexes.Add(protocolIndex);
                    }

                    Model.PackageByteSize.Add(protocolModel, protocolViewModel.PackageSize);
                }

                // Runs after the device-level entries, so each protocol writes its own settings
                // once its selection and size are recorded.
                protocol.ChangeModel();
            }
        }
    }

    public void RevertModel()
    {
        lock (_lock)
        {
            Name = Model.Name;
            FileName = Model.FileName;
            var protocolConfig = Model.ProtocolConfig;

            foreach (var protocolViewModel in Protocols)
            {
                if (protocolViewModel.Protocol is not { } protocol)
                {
                    continue;
                }

                if (protocol.Model is IProtocolModel protocolModel)
                {
                    // Mirrors the constructor: a missing size entry reverts to 100.
                    if (!Model.PackageByteSize.TryGetValue(protocolModel, out var packageSize))
                    {
                        packageSize = 100;
                    }
                    protocolViewModel.PackageSize = packageSize;

                    var protocolIndex = protocolConfig.GetIndex(protocolModel);
                    // A protocol is ticked again only if its config index is among the stored
                    // selected indexes.
                    protocolViewModel.IsUsed = protocolConfig.SelectedIndexes.Contains(protocolIndex);
                }

                protocol.RevertModel();
            }
        }
    }

    /// <summary>
    /// Disposes the owned protocol view models and the merged Changed subscription, then the
    /// selection and each listed protocol, and finally empties the list.
    /// </summary>
    public void Dispose()
    {
        _disposables.Dispose();
        SelectedProtocol?.Dispose();
        Protocols.ForEach(x => x.Dispose());
        Protocols.Clear();
    }
}
