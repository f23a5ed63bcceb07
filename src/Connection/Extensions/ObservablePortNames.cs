/*
 * Keeps two dispatcher-bound observable collections, serial port entries and COM names, in step
 * with the live lists from SerialPortExtensions, and republishes each updated snapshot through a
 * BehaviorSubject. Each collection starts from the current list; the static constructor subscribes
 * to the source streams on the dispatcher, merges changes under a shared lock, re-sorts by COM
 * number and then pushes a fresh array. Subscribers to ObservablePorts or ObservableComNames get
 * the latest snapshot as soon as they subscribe.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using MViewer.Core.Classes;
using MViewer.Protocols.Common.Utility;

namespace MViewer.Connection.Extensions;

public static class ObservablePortNames
{
    public static ObservableCollection<string> Ports { get; } = new(SerialPortExtensions.Ports);
    public static ObservableCollection<string> ComNames { get; } = new(SerialPortExtensions.ComNames);

    public static IObservable<string[]> ObservablePorts => PortsSubject.AsObservable();
    public static IObservable<string[]> ObservableComNames => ComNamesSubject.AsObservable();

    /// <summary>
    /// Static initializers run in textual order, so Ports and ComNames are already filled when
    /// these subjects take their first snapshot.
    /// </summary>
    private static readonly BehaviorSubject<string[]> PortsSubject = new(Ports.ToArray());
    private static readonly BehaviorSubject<string[]> ComNamesSubject = new(ComNames.ToArray());

    private static readonly object _lock = new();

    static ObservablePortNames()
    {
        SerialPortExtensions.ObservablePorts.ObserveOnDispatcher().Subscribe(x =>
        {
            lock (_lock)
            {
                // When SequenceEqual reports the lists equal, the handler returns before
                // rebuilding the collection or publishing anything.
                if (Ports.SequenceEqual(x, out var included, out var removed)) return;

                var existed = Ports.ToHashSet();
                existed.RemoveRange(removed);
                existed.AddRange(included);

                Ports.Clear();

                // Sorting by the numeric COM part puts COM2 before COM10; an entry without a COM
                // number gets key 0 and sorts first.
                var sortedPorts = existed.OrderBy(input =>
                {
                    var match = Regex.Match(input, @"COM(\d+)");
                    return match.Success && int.TryParse(match.Groups[1].Value, out var number) ? number : 0;
                });

                Ports.AddRange(sortedPorts);
            }

            PortsSubject.OnNext(Ports.ToArray());
        });

        SerialPortExtensions.ObservableComNames.ObserveOnDispatcher().Subscribe(x =>
        {
            lock (_lock)
            {
                if (ComNames.SequenceEqual(x, out var included, out var removed)) return;

                var existed = ComNames.ToHashSet();
                existed.RemoveRange(removed);
                existed.AddRange(included);

                ComNames.Clear();

                var sortedPorts = existed.OrderBy(input =>
                {
                    var match = Regex.Match(input, @"COM(\d+)");
                    return match.Success && int.TryParse(match.Groups[1].Value, out var number) ? number : 0;
                });

                ComNames.AddRange(sortedPorts);
            }

            ComNamesSubject.OnNext(ComNames.ToArray());
        });
    }
}
