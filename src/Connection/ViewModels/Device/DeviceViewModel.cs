/*
 * Holds a device's name, selection and change flags plus a fresh InformationViewModel; each
 * [Reactive] property raises change notifications through ReactiveUI.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MViewer.Connection.ViewModels.Device;

public class DeviceViewModel : ReactiveObject
{
    public DeviceViewModel(string name)
    {
        Name = name;
        Information = new InformationViewModel();
    }

    [Reactive]
    public bool IsSelected { get; set; }

    [Reactive]
    public bool HasChanged { get; set; }

    [Reactive]
    public string Name { get; set; }

    [Reactive]
    public InformationViewModel Information { get; set; }
}
