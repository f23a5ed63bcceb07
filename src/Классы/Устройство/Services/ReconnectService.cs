/*
 * Polls the connection state every 300 ms on the UI thread and calls reconnect whenever the state
 * is ConnectionError. Disposing the returned subscription stops the polling.
 */
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace MViewer.Классы.Устройство.Services
{
    public class ReconnectService : IReconnectService
    {
        public IDisposable Start(Func<ConnectionViewModel.ConnectionStates> getState, Action reconnect)
        {
            return Observable
                .Interval(TimeSpan.FromMilliseconds(300))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Checked on every tick, so reconnect can fire repeatedly while the state
                    // stays in error.
                    if (getState() == ConnectionViewModel.ConnectionStates.ConnectionError)
                        reconnect();
                });
        }
    }
}
