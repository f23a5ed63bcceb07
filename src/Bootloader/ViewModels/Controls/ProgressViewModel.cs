/*
 * Shows one device's progress: a value against a maximum that defaults to 100, the current state,
 * and the elapsed time since Start. The time is refreshed by a timer held in a SerialDisposable.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MViewer.Base;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.ViewModels.Controls;

public class ProgressViewModel : ViewModelBase, IDisposable
{
    private readonly SerialDisposable _disposable;

    public ProgressViewModel(string deviceName)
    {
        DeviceName = deviceName;
        Maximum = 100;
        _disposable = new SerialDisposable();
    }

    public ProgressViewModel() : this(string.Empty)
    {
    }

    public string DeviceName { get; set; }
    [Reactive] public FiniteState? State { get; set; }
    [Reactive] public double Value { get; set; }
    [Reactive] public double Maximum { get; set; }
    [Reactive] public TimeSpan Time { get; private set; }


    /// <summary>
    /// Assigning to the SerialDisposable disposes any previous timer, so calling Start again
    /// restarts the clock from zero.
    /// </summary>
    public void Start()
    {
        var start = DateTimeOffset.UtcNow;
        var interval = TimeSpan.FromMilliseconds(100);
        _disposable.Disposable = Observable.Interval(interval) // публикует каждый интервал
            .Select(_ => DateTimeOffset.UtcNow - start) // считаем разницу
            .Subscribe(elapsed => { Time = elapsed; });
    }

    /// <summary>
    /// Passing true also resets Time to zero before the timer stops.
    /// </summary>
    public void Dispose(bool dispose)
    {
        if (dispose)
        {
            Time = TimeSpan.Zero;
        }

        Dispose();
    }

    public void Dispose()
    {
        // Stops only the current timer; the SerialDisposable itself stays usable, so Start can be
        // called again.
        _disposable.Disposable?.Dispose();
    }
}
