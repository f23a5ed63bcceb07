/*
 * Runs onTimeout once on the UI thread after timeoutMs milliseconds; disposing the returned handle
 * before then cancels it.
 */
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace MViewer.Классы.Устройство.Services
{
    public class TimeoutService : ITimeoutService
    {
        public IDisposable Start(int timeoutMs, Action onTimeout)
        {
            return Observable
                .Timer(TimeSpan.FromMilliseconds(timeoutMs))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => onTimeout());
        }
    }
}
