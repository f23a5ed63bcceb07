using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Windows.Devices.Bluetooth.Advertisement;

namespace MViewer.Bluetooth.Services;

/// <summary>
/// Exposes one process-wide advertisement watcher as an observable, shared by all subscribers.
/// </summary>
public static class BluetoothLeDeviceMonitor
{
    public static IObservable<BluetoothLEAdvertisementReceivedEventArgs> GetAdvertisement()
    {
        return Observable.Create<BluetoothLEAdvertisementReceivedEventArgs>(obs =>
        {
            // A failure to attach or start reaches the subscriber as OnError instead of being
            // thrown from Subscribe.
            try
            {
                Watcher.Received += (sender, args) => obs.OnNext(args);
                Watcher.Start();
            }
            catch (Exception e)
            {
                obs.OnError(e);
            }

            return Disposable.Create(() => { });
        });
    }

    private static BluetoothLEAdvertisementWatcher Watcher { get; } = new();
}
