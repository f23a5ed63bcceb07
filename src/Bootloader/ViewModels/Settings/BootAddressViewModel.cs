/*
 * Holds an editable copy of a boot address value. ChangeModel writes the edited value back to the
 * model, and RevertModel discards edits by reloading it. Name is read once and cannot be edited.
 */
using MViewer.Base;
using MViewer.Bootloader.Model.Settings;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MViewer.Bootloader.ViewModels.Settings;

public class BootAddressViewModel : ReactiveObject, IViewModel<BootAddressModel>
{
    public BootAddressViewModel(BootAddressModel model)
    {
        Value = model.Value;
        Name = model.Name;
        Model = model;
    }

    [Reactive] public ushort Value { get; set; }

    public string Name { get; }

    public BootAddressModel Model { get; }

    public void ChangeModel()
    {
        Model.Value = Value;
    }

    public void RevertModel()
    {
        Value = Model.Value;
    }
}
