/*
 * Builds the view models for one project: a runtime DeviceViewModel for each device model and a
 * BootAddressViewModel for each boot address, both in model order. The first device is selected.
 * Dispose disposes the selected device and then each device in the list.
 */
using System.Collections.ObjectModel;
using MViewer.Base;
using MViewer.Bootloader.Model;
using MViewer.Bootloader.ViewModels.Settings;
using ReactiveUI.Fody.Helpers;
using MoreLinq;

namespace MViewer.Bootloader.ViewModels;

public class ProjectViewModel : ViewModelBase, IReadOnlyViewModel<ProjectModel>, IDisposable
{
    public ProjectViewModel(ProjectModel model)
    {
        Model = model;
        Devices = new ObservableCollection<DeviceViewModel>(
            model.Devices.Select(x => new DeviceViewModel(x)));
        BootAddresses = new ObservableCollection<BootAddressViewModel>(
            model.BootAddresses.Select(x => new BootAddressViewModel(x)));
        // If the project has no devices, SelectedDevice is null.
        SelectedDevice = Devices.FirstOrDefault();
    }

    [Reactive] public DeviceViewModel? SelectedDevice { get; set; }

    public ObservableCollection<DeviceViewModel> Devices { get; }

    public ObservableCollection<BootAddressViewModel> BootAddresses { get; }

    public ProjectModel Model { get; }

    public void Dispose()
    {
        SelectedDevice?.Dispose();
        Devices.ForEach(x => x.Dispose());
    }
}
