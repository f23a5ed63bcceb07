/*
 * Shares one static advertisement watcher among all subscribers of GetAdvertisement, counting them
 * under Gate so the watcher stops only when the last subscription is disposed. Each subscription
 * attaches its own handler that forwards received advertisements to its observer.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Foundation;

namespace MViewer.Bluetooth.Services;

public static class BluetoothLeDeviceMonitor
{
    public static IObservable<BluetoothLEAdvertisementReceivedEventArgs> GetAdvertisement()
    {
        return Observable.Create<BluetoothLEAdvertisementReceivedEventArgs>(obs =>
        {
            TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> handler =
                (sender, args) => obs.OnNext(args);
            try
            {
                lock (Gate)
                {
                    _subscribers++;
                    Watcher.Received += handler;
                    // Start is called for every subscriber, not only the first.
                    Watcher.Start();
                }
            }
            catch (Exception e)
            {
                obs.OnError(e);
            }

            // Disposal detaches this subscriber's handler and decrements the count under the same
            // lock.
            return Disposable.Create(() =>
            {
                lock (Gate)
                {
                    Watcher.Received -= handler;
                    if (--_subscribers == 0)
                    {
                        Watcher.Stop();
                    }
                }
            });
        });
    }

    private static BluetoothLEAdvertisementWatcher Watcher { get; } = new();

    private static readonly object Gate = new();

    private static int _subscribers;
}
