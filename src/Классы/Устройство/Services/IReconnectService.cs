/*
 * Starts reconnect handling from a state getter and a reconnect action, returning an IDisposable.
 */
using System;
using System.Reactive.Concurrency;
using MViewer.Connection.ViewModels;

namespace MViewer.Классы.Устройство.Services;

public interface IReconnectService
{
    public IDisposable Start(Func<ConnectionViewModel.ConnectionStates> getState, Action reconnect);
}
