/*
 * Mirrors the USB port and USB name lists from UsbPortExtensions into dispatcher-bound observable
 * collections and republishes each change through a BehaviorSubject, so subscribers get the latest
 * array at once. The static constructor subscribes on the dispatcher, merges differences under a
 * shared lock and rebuilds the collection; unlike the serial port version, nothing is sorted.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MViewer.Core.Classes;
using MViewer.Protocols.Common.Utility;

namespace MViewer.Connection.Extensions;

public static class ObservableUsbPortNames
{
    public static ObservableCollection<string> UsbPorts { get; } = new(UsbPortExtensions.UsbPorts);
    public static ObservableCollection<string> UsbNames { get; } = new(UsbPortExtensions.UsbNames);

    public static IObservable<string[]> ObservableUsbPorts => UsbPortsSubject.AsObservable();
    public static IObservable<string[]> ObservableUsbNames => UsbNamesSubject.AsObservable();

    private static readonly BehaviorSubject<string[]> UsbPortsSubject = new(UsbPorts.ToArray());
    private static readonly BehaviorSubject<string[]> UsbNamesSubject = new(UsbNames.ToArray());

    private static readonly object _lock = new();

    static ObservableUsbPortNames()
    {
        UsbPortExtensions.ObservableUsbPorts.ObserveOnDispatcher().Subscribe(x =>
        {
            lock (_lock)
            {
                if (UsbPorts.SequenceEqual(x, out var included, out var removed)) return;

                var existed = UsbPorts.ToHashSet();
                existed.RemoveRange(removed);
                existed.AddRange(included);

                UsbPorts.Clear();
                // The rebuilt order is whatever the HashSet enumeration yields, which need not
                // match the source order.
                UsbPorts.AddRange(existed);
            }
            // The snapshot is taken after the lock is released, and only when the lists differed.
            UsbPortsSubject.OnNext(UsbPorts.ToArray());
        });

        UsbPortExtensions.ObservableUsbNames.ObserveOnDispatcher().Subscribe(x =>
        {
            lock (_lock)
            {
                if (UsbNames.SequenceEqual(x, out var included, out var removed)) return;

                var existed = UsbNames.ToHashSet();
                existed.RemoveRange(removed);
                existed.AddRange(included);

                UsbNames.Clear();
                UsbNames.AddRange(existed);
            }
            UsbNamesSubject.OnNext(UsbNames.ToArray());
        });
    }
}
