/*
 * Starts a timeout of timeoutMs that triggers onTimeout, returning an IDisposable.
 */
using System;
using System.Reactive.Concurrency;

namespace MViewer.Классы.Устройство.Services;

public interface ITimeoutService
{
    public IDisposable Start(int timeoutMs, Action onTimeout);
}
