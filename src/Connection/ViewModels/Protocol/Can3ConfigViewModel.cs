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
    /// Hides the base Model with the derived type; the base still holds the same instance.
    /// </summary>
    public new Can3ConfigModel Model { get; }

    /// <summary>
    /// Hides rather than overrides, so calls through the base type or IProtocolViewModel skip
    /// ChannelNumber.
    /// </summary>
    public new void ChangeModel()
    {
        base.ChangeModel();
        Model.ChannelNumber = ChannelNumber;
    }

    public new void RevertModel()
    {
        base.RevertModel();
        ChannelNumber = Model.ChannelNumber;
    }
}
