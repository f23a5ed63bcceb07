/*
 * Shared base for Modbus configuration editors. It holds the unit ID with a 1–247 validation rule,
 * and applies or reloads that ID and the selected transport on the model. Derived constructors
 * fill Transports, choose SelectedTransport and register subscriptions in the protected
 * Disposables.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using MViewer.Base;
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Transport;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;

namespace MViewer.Connection.ViewModels.Protocol;

public abstract class ModbusConfigViewModel : ReactiveValidationObject, IViewModel<ModbusConfigModel>, IProtocolViewModel
{
    protected readonly CompositeDisposable Disposables = [];

    public abstract string Name { get; }

    public ObservableCollection<ITransportViewModel> Transports { get; } = [];

    protected ModbusConfigViewModel(ModbusConfigModel model)
    {
        Model = model;

        UnitId = model.UnitId;

        // Re-evaluated on every UnitId change; 0 or 248–255 marks the property invalid, while
        // ChangeModel still copies whatever value is held.
        var isValidUnitId = this.WhenAnyValue(x => x.UnitId, (byte x) => x is >= 1 and <= 247);

        this.ValidationRule(x => x.UnitId, isValidUnitId, "Значение должно быть в диапазоне от 1 до 247")
            .DisposeWith(Disposables);
    }
       

    [Reactive]
    public byte UnitId { get; set; }

    [Reactive]
    public ITransportViewModel SelectedTransport { get; set; }

    public ModbusConfigModel Model { get; }
    IProtocolModel IReadOnlyViewModel<IProtocolModel>.Model => Model;

    /// <summary>
    /// Not virtual, unlike the CAN base; a null selection keeps the model's stored transport.
    /// </summary>
    public void ChangeModel()
    {
        Model.UnitId = UnitId;

        if (SelectedTransport is not null)
            Model.SetTransportModel(SelectedTransport.Model);


        foreach (var transport in Transports)
            transport?.ChangeModel();
    }

    public void RevertModel()
    {
        UnitId = Model.UnitId;

        // Yields null when no transport's model equals the model's stored transport.
        SelectedTransport = Transports.FirstOrDefault(x => x.Model == Model.GetTransportModel());

        foreach (var transport in Transports)
            transport?.RevertModel();
    }
    /// <summary>
    /// Disposes the selected transport first, then the shared disposables holding the subscriptions
    /// and transports.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        SelectedTransport?.Dispose();
        Disposables.Dispose();
        base.Dispose(disposing);
    }
}
