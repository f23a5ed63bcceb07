/*
 * Extends the shared CAN configuration with a byte ChannelNumber. The value is copied from the
 * model on construction and synced by ChangeModel and RevertModel after the base fields.
 */
using ReactiveUI.Fody.Helpers;
using MViewer.Base;
using MViewer.Connection.Models;

namespace MViewer.Connection.ViewModels.Protocol;

public class Can3ConfigViewModel : CanConfigBaseViewModel, IViewModel<Can3ConfigModel>
{
    public Can3ConfigViewModel(Can3ConfigModel model) : base(model)
    {
        Model = model;
        ChannelNumber = Model.ChannelNumber;
    }

    public override string Name => "CAN3";

    [Reactive]
    public byte ChannelNumber { get; set; }

    /// <summary>
    /// Hides the base Model with the derived type, but it is the same instance passed to the base
    /// constructor, so both views edit one object.
    /// </summary>
    public new Can3ConfigModel Model { get; }

    /// <summary>
    /// Overrides the base, so calls through the base type or IProtocolViewModel include
    /// ChannelNumber.
    /// </summary>
    public override void ChangeModel()
    {
        base.ChangeModel();
        Model.ChannelNumber = ChannelNumber;
    }

    public override void RevertModel()
    {
        base.RevertModel();
        ChannelNumber = Model.ChannelNumber;
    }
}
