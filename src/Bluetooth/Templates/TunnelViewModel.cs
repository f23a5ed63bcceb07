/*
 * A characteristic view model that reports itself hidden and whose Read does no work, returning an
 * already completed task; it only carries Header, Uuid and BleService.
 */
using MViewer.Base;
using MViewer.Bluetooth.Services;
using ReactiveUI.Fody.Helpers;
using System;
using System.Threading.Tasks;

namespace MViewer.Bluetooth.Templates;

public class TunnelViewModel : ViewModelBase, ICharacteristicViewModel
{
    public TunnelViewModel()
    {
        Header = string.Empty;
    }

    [Reactive] public string Header { get; set; }

    public bool IsVisible => false;

    public Guid Uuid { get; set; }

    public BleService BleService { get; set; }

    public Task Read()
    {
        return Task.CompletedTask;
    }
}
