/*
 * Edits a CAN protocol configuration. The constructor copies bus speed, request and response
 * identifiers and the extended-ID flag from the model, builds serial-port and Bluetooth
 * transports, and selects the one the model uses. Edits stay here until ChangeModel writes them
 * back, and RevertModel reloads them. Both identifier strings are revalidated whenever the string
 * or the extended flag changes. Subscriptions and transports share one CompositeDisposable, which
 * Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MViewer.Base;
using MViewer.Connection.ViewModels.Transport;
using MViewer.Connection.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using MoreLinq;

namespace MViewer.Connection.ViewModels.Protocol;

public abstract class CanConfigBaseViewModel : ReactiveValidationObject, IViewModel<CanConfigModel>, IProtocolViewModel
{
    private readonly CompositeDisposable _disposables = [];

    public abstract string Name { get; }

    public ObservableCollection<ITransportViewModel> Transports { get; } = [];

    protected CanConfigBaseViewModel(CanConfigModel model)
    {
        Model = model;

        BusSpeed = Model.BusSpeed;
        RequestIdHex = Model.RequestIdHex;
        ResponseIdHex = Model.ResponseIdHex;
        IsExtendedId = Model.IsExtendedId;

        var serialPortConfig = new SerialPortConfigViewModel(model.SerialPortConfig)
        {
            ShowSettings = false
        };
        var bluetoothConfig = new BluetoothConfigViewModel(model.BluetoothConfig);
        var transportModel = model.GetTransportModel();

        Transports.Add(serialPortConfig);
        Transports.Add(bluetoothConfig);

        // Compares with ==; if no transport holds the model's current transport model,
        // SelectedTransport stays null.
        SelectedTransport = Transports.FirstOrDefault(x => transportModel == x.Model);

        // Re-raises each serial-port property change under the same name on this view model;
        // Bluetooth changes are not forwarded.
        Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                (h => serialPortConfig.PropertyChanged += h,
                h => serialPortConfig.PropertyChanged -= h)
            .Subscribe(e => this.RaisePropertyChanged(e.EventArgs.PropertyName))
            .DisposeWith(_disposables);

        // Ties each transport's lifetime to this view model's disposables.
        Transports.ForEach(x => x.DisposeWith(_disposables));

        // Watching both properties reruns the check when only IsExtendedId toggles: "800" (0x800)
        // fails in standard mode but passes in extended mode.
        var isValidRequestId = this.WhenAnyValue(x => x.RequestIdHex, x => x.IsExtendedId, IsValidHex);

        this.ValidationRule(x => x.RequestIdHex, isValidRequestId, "Значение должно быть HEX-числом")
            .DisposeWith(_disposables);
        
        var isValidResponse = this.WhenAnyValue(x => x.ResponseIdHex, x => x.IsExtendedId, IsValidHex);

        this.ValidationRule(vm => vm.ResponseIdHex, isValidResponse, "Значение должно быть HEX-числом")
            .DisposeWith(_disposables);
        
    }

    [Reactive]
    public double BusSpeed { get; set; }

    [Reactive]
    public string RequestIdHex { get; set; }

    [Reactive]
    public string ResponseIdHex { get; set; }

    [Reactive]
    public bool IsExtendedId { get; set; }

    [Reactive]
    public ITransportViewModel SelectedTransport { get; set; }

    public CanConfigModel Model { get; }
    IProtocolModel IReadOnlyViewModel<IProtocolModel>.Model => Model;

    public virtual void ChangeModel()
    {
        Model.BusSpeed = BusSpeed;
        Model.RequestIdHex = RequestIdHex;
        Model.ResponseIdHex = ResponseIdHex;
        Model.IsExtendedId = IsExtendedId;

        // A null selection leaves the model's transport as it was, but every transport still
        // writes its own settings below.
        if (SelectedTransport is not null)
            Model.SetTransportModel(SelectedTransport.Model);

        foreach (var transport in Transports)
            transport?.ChangeModel();
    }

    public virtual void RevertModel()
    {
        BusSpeed = Model.BusSpeed;
        RequestIdHex = Model.RequestIdHex;
        ResponseIdHex = Model.ResponseIdHex;
        IsExtendedId = Model.IsExtendedId;

        SelectedTransport = Transports.FirstOrDefault(x => x.Model == Model.GetTransportModel());

        foreach (var transport in Transports)
            transport?.RevertModel();
    }

    /// <summary>
    /// Converts only after IsValidHex accepts the same trimmed, prefix-stripped string, so a
    /// rejected input yields null.
    /// </summary>
    public static uint? TryParseHex(string input, bool isExtended)
    {
        return IsValidHex(input, isExtended) ? Convert.ToUInt32(input.Trim().Replace("0x", string.Empty), 16) : null;
    }

    /// <summary>
    /// Trims, removes every "0x" substring and parses base 16. It accepts 11-bit identifiers (below
    /// 0x800) or, when extended, 29-bit ones (below 0x20000000); " 0x7E8 " gives 2024 and passes.
    /// Non-hex text and values beyond uint throw, and the catch turns them into false.
    /// </summary>
    private static bool IsValidHex(string input, bool isExtended)
    {
        if (string.IsNullOrWhiteSpace(input))
            return false;

        try
        {
            var value = Convert.ToUInt32(input?.Trim().Replace("0x", string.Empty), 16);
            return isExtended ? value < 0x20000000 : value < 0x800;
        }
        catch
        {
            return false;
        }
    }

    protected override void Dispose(bool disposing)
    {
        SelectedTransport?.Dispose();
        _disposables.Dispose();
        base.Dispose(disposing);
    }
}
