/*
 * Hosts the Bluetooth window's pages through a keyed navigation service and republishes the
 * current page as a bindable property.
 */
using System;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Base;
using MViewer.Bluetooth.Device;
using MViewer.Bluetooth.DeviceSearcher;
using MViewer.Services;
using ReactiveUI;

namespace MViewer.Bluetooth.BleWindow;

public class BleWindowViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    public object? CurrentViewModel => _navigation.CurrentViewModel;

    public BleWindowViewModel(IServiceProvider provider)
    {
        // The key matches the one DeviceSearcherViewModel uses, so both classes drive the same
        // navigation service.
        _navigation = provider.GetRequiredKeyedService<INavigationService>("BleWindowViewModel");
        // Subscribed before the first NavigateTo, so the initial page change also raises a
        // notification.
        _navigation.CurrentViewModelChanged += NavigationOnCurrentViewModelChanged;
        _navigation.NavigateTo<DeviceSearcherViewModel>();
    }

    private void NavigationOnCurrentViewModelChanged()
    {
        if (CurrentViewModel is not (DeviceSearcherViewModel or BleDeviceViewModel) || CurrentViewModel is null)
        {
            Locator.Logger.Debug("[Debug]: Ошибка в {method}", MethodBase.GetCurrentMethod()?.Name);
        }

        // CurrentViewModel is computed from the service, so the view only learns of changes
        // through this call. Unexpected page types are logged but still published.
        this.RaisePropertyChanged(nameof(CurrentViewModel));
    }
}
