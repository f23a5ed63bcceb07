/*
 * Manages one device's link. Connect builds a transport on a background task, then a protocol over
 * it. The protocol's completed operations, and results pushed in through ReportPollingResult,
 * drive ConnectionState, which a constructor subscription maps to the LedState lamp colour.
 * Repeated failures, a failed connect or a vanished serial or USB port start a reconnect loop,
 * throttled by a backoff that doubles up to 5000 ms. A single-slot semaphore lets only one connect
 * run at a time. A cancellation token shared with Dispose lets Disconnect abandon an in-flight
 * connect and stop the loop.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MViewer.Connection.Extensions;
using MViewer.Connection.Models;
using MViewer.Design.Styles.Controls;
using Serilog;


using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Устройство.Services;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MViewer.Protocols.Common.Events;
using MViewer.Protocols.Common.Transport;
using MViewer.Services.Protocols;
using MViewer.Protocols.Modbus;
using NModbus;

namespace MViewer.Классы.Устройство;

public class ConnectionViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Count of failed operations in a row; the tenth one is treated as a lost link.
    /// </summary>
    private const Int32 MaxConsecutiveFailures = 10;

    public enum ConnectionStates
    {
        NotConnected,
        ConnectedWithoutResponse,
        ConnectedWithResponse,
        ConnectionError
    }

    #region Public Properties

    [Reactive]
    [JsonProperty]
    public SettingsModel Properties { get; set; }

    [Reactive]
    [XmlIgnore]
    public LedState LedState { get; private set; }

    [Reactive]
    [XmlIgnore]
    public ConnectionStates ConnectionState { get; private set; }

    [Reactive]
    [XmlIgnore]
    public Boolean HasCheckedConnect { get; set; }

    [XmlIgnore]
    public ITransportClient? TransportClient { get; private set; }

    [XmlIgnore]
    public IApplicationProtocol? Protocol { get; private set; }

    [XmlIgnore]
    public Устройство? Parent { get; private set; }

    #endregion

    #region Public Methods

    public ConnectionViewModel() : this(new SettingsModel())
    {
    }

    /// <summary>
    /// Keeps a transport alive until a connect succeeds or Dispose runs; a transport already held
    /// is swapped out atomically and disposed, so at most one is held.
    /// </summary>
    public void HoldTransport(ITransportClient transportClient)
    {
        var previous = Interlocked.Exchange(ref _heldTransportClient, transportClient);
        previous?.Dispose();
    }

    public void Connect()
    {
        // Non-blocking acquire: if another connect still holds the slot, this call does nothing.
        if (!_connectionLock.Wait(0))
        {
            return;
        }

        // Tracks who releases the semaphore: this method's finally while true, the continuation
        // once it is scheduled. Early returns and throws before that point therefore still free
        // the slot.
        var released = true;
        try
        {
            // Dispose cancels the shared source, so a connect after Disconnect or a reconnect tick
            // needs a fresh one.
            if (_tokenSource.IsCancellationRequested)
            {
                _tokenSource = new CancellationTokenSource();
            }

            // Captured now so the continuation can tell whether Dispose ran while the transport
            // was being created.
            var connectionToken = _tokenSource.Token;

            HasCheckedConnect = false;

            // Finds the owning device once, by reference, in the application's device list.
            Parent ??= Приложение.Данные.Устройства?.FirstOrDefault(x => x.Connection == this);
            var model = Properties.ProtocolConfig.GetSelectedModel()
                ?? throw new InvalidOperationException("No protocol selected");

            if (!_dialogService.EnsureBlePairedIfNeeded(model))
            {
                return;
            }

            var tcs = new TaskCompletionSource<ITransportClient>();

            // Both the old transport and the old protocol are disposed before a new transport is
            // built.
            TransportClient?.Dispose();
            Protocol?.Dispose();

            Task.Factory.StartNew(() =>
            {
                try
                {
                    var transport = _transportService.CreateTransport(
                        model.GetTransportModel(),
                        Properties.ConnectionTimeout,
                        _protocolService.GetDeviceIdentifier(model))
                        ?? throw new Exception("Transport creation failed");
                    // The transport is created off the calling thread; its result or exception
                    // flows to the continuation through the completion source.
                    tcs.SetResult(transport);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            released = false;
            tcs.Task.ContinueWith(t =>
            {
                try
                {
                    if (t.IsCanceled || t.IsFaulted)
                        throw new Exception("Transport creation failed");

                    // Disconnect happened during creation: the new transport is discarded and
                    // state is left as Disconnect set it.
                    if (connectionToken.IsCancellationRequested)
                    {
                        t.Result.Dispose();
                        return;
                    }

                    TransportClient = t.Result;
                    // The connected transport replaces any held one, which is disposed here.
                    var heldTransport = Interlocked.Exchange(ref _heldTransportClient, null);
                    heldTransport?.Dispose();
                    Protocol = _protocolService.CreateProtocol(
                        model,
                        TransportClient,
                        Properties.RequestPause,
                        Properties.RetriesCount)
                        ?? throw new Exception("Protocol creation failed");

                    // Protocol results are handled on the UI thread, where the reactive properties
                    // are also read by the view.
                    Protocol.OperationComplete
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(OnProtocolOperationComplete);
                    // Must precede the state change: the constructor's ConnectionState
                    // subscription forces any live state back to NotConnected while this flag is
                    // false.
                    HasCheckedConnect = true;
                    ConnectionState = ConnectionStates.ConnectedWithoutResponse;
                    _consecutiveFailures = 0;
                    ResetReconnectBackoff();
                    // A successful connect stops the reconnect loop and resets the backoff so
                    // later failures start again from 300 ms.
                    _reconnect.Disposable = null;
                }
                catch
                {
                    // A connect that Disconnect cancelled leaves the lamp grey.
                    if (!connectionToken.IsCancellationRequested)
                        ConnectionState = ConnectionStates.ConnectionError;
                    // Runs while the semaphore is still held. Reconnect ticks skip until the
                    // finally releases it.
                    StartReconnectLoop();
                }
                finally
                {
                    _connectionLock.Release();
                }
            });
        }
        finally
        {
            if (released)
            {
                _connectionLock.Release();
            }
        }
    }

    /// <summary>
    /// Clearing the flag first makes later protocol results and port changes be ignored; Dispose
    /// then cancels any connect in flight.
    /// </summary>
    public void Disconnect()
    {
        HasCheckedConnect = false;
        ConnectionState = ConnectionStates.NotConnected;

        Dispose();
    }

    private void OnProtocolOperationComplete(ProtocolEventArgs e)
    {
        // Results are ignored until a connect has succeeded.
        if (!HasCheckedConnect)
        {
            return;
        }

        switch (e.Exception)
        {
            case null:
                // Any successful response clears the failure count, turns the lamp green and
                // rearms the no-response timer.
                _consecutiveFailures = 0;
                ConnectionState = ConnectionStates.ConnectedWithResponse;
                RestartTimeout();
                break;
            case TransportDisconnectedException:
                OnConnectionLost();
                break;
            case SlaveException:
            case ModbusAcknowledgeException:
            case ModbusCustomFunctionException:
                // Only gateway errors count as failures; any other Modbus exception is an answer
                // from the device and resets the count without changing state. With
                // MaxConsecutiveFailures at 10, failures 1 to 9 show yellow and the tenth calls
                // OnConnectionLost.
                if (ModbusExceptionCodes.IsGatewayError(e.Exception))
                {
                    if (++_consecutiveFailures >= MaxConsecutiveFailures)
                        OnConnectionLost();
                    else
                        ConnectionState = ConnectionStates.ConnectedWithoutResponse;
                }
                else
                {
                    _consecutiveFailures = 0;
                }
                break;
            // These exceptions are ignored; they change neither the failure count nor the state.
            case ArgumentException:
            case NotSupportedException:
            case OperationCanceledException:
                break;
            default:
                if (++_consecutiveFailures >= MaxConsecutiveFailures)
                    OnConnectionLost();
                else
                    ConnectionState = ConnectionStates.ConnectedWithoutResponse;
                break;
        }
    }

    /// <summary>
    /// Lets an external poller feed its outcome through the same state logic, with null meaning
    /// success.
    /// </summary>
    public void ReportPollingResult(Exception? exception)
    {
        var eventArgs = new ProtocolEventArgs(ProtocolEventArgs.ProtocolEventArgType.RequestResponse);

        if (exception is not null)
        {
            eventArgs.WithException(exception);
        }

        OnProtocolOperationComplete(eventArgs);
    }

    /// <summary>
    /// Puts off the next attempt via the backoff before starting the loop, so the first retry waits
    /// at least 600 ms.
    /// </summary>
    private void OnConnectionLost()
    {
        _consecutiveFailures = 0;
        ConnectionState = ConnectionStates.ConnectionError;
        IncreaseReconnectBackoff();
        StartReconnectLoop();
    }

    private void RestartTimeout()
    {
        // Assigning the SerialDisposable disposes the previous timer, so only the latest success
        // arms a timeout. After ConnectionTimeout plus RequestPause with no new success, green
        // drops to yellow.
        _timeout.Disposable = _timeoutService.Start(
            Properties.ConnectionTimeout + Properties.RequestPause,
            () =>
            {
                if (ConnectionState == ConnectionStates.ConnectedWithResponse)
                    ConnectionState = ConnectionStates.ConnectedWithoutResponse;
            });
    }

    private void OnTransportAvailabilityChanged()
    {
        if (!HasCheckedConnect)
        {
            return;
        }

        var transportModel = Properties.ProtocolConfig.GetSelectedModel()?.GetTransportModel();
        if (transportModel is null)
        {
            return;
        }

        // Only serial and USB transports are checked against the live port lists; every other
        // transport counts as present.
        var isPresent = transportModel switch
        {
            SerialPortConfigModel serialPortConfigModel => ObservablePortNames.Ports.Contains(serialPortConfigModel.PortName),
            UsbConfigModel usbConfigModel => ObservableUsbPortNames.UsbPorts.Contains(usbConfigModel.UsbPortName),
            _ => true
        };

        if (!isPresent)
        {
            if (ConnectionState != ConnectionStates.ConnectionError)
            {
                ConnectionState = ConnectionStates.ConnectionError;
            }

            IncreaseReconnectBackoff();
            StartReconnectLoop();
            return;
        }

        // The port is back, or still there, and the link is not up, so a reconnect is attempted.
        if (ConnectionState is ConnectionStates.NotConnected or ConnectionStates.ConnectionError)
        {
            StartReconnectLoop();
        }
    }

    private void StartReconnectLoop()
    {
        // After Disconnect the token is cancelled, so no loop is started and everything is torn
        // down instead.
        if (_tokenSource.IsCancellationRequested)
        {
            Dispose();
            return;
        }

        // A loop already running is kept; this prevents a second concurrent loop.
        if (_reconnect.Disposable is not null)
        {
            return;
        }

        _reconnect.Disposable = _reconnectService.Start(
            () => ConnectionState,
            () =>
            {
                // A connect already in flight is not torn down; the loop waits for its outcome.
                if (_isReconnecting || _connectionLock.CurrentCount == 0)
                    return;

                // Honours the backoff: after IncreaseReconnectBackoff a tick earlier than the
                // computed time is skipped.
                if (DateTime.UtcNow < _nextReconnectAttemptUtc)
                    return;

                _isReconnecting = true;
                try
                {
                    // Dispose clears this loop and cancels the token, and Connect creates a fresh
                    // token. A failed connect restarts the loop from its continuation.
                    Dispose();
                    Connect();
                }
                catch
                {
                    IncreaseReconnectBackoff();
                    StartReconnectLoop();
                }
                finally
                {
                    _isReconnecting = false;
                }
            });
    }

    /// <summary>
    /// MinValue lets the next reconnect tick proceed immediately.
    /// </summary>
    private void ResetReconnectBackoff()
    {
        _reconnectDelayMs = 300;
        _nextReconnectAttemptUtc = DateTime.MinValue;
    }

    private void IncreaseReconnectBackoff()
    {
        // Doubles the delay, capped at 5000 ms: 300 becomes 600, then 1200, 2400, 4800, then 5000
        // thereafter.
        _reconnectDelayMs = Math.Min(_reconnectDelayMs * 2, 5000);
        _nextReconnectAttemptUtc = DateTime.UtcNow.AddMilliseconds(_reconnectDelayMs);
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        _timeout.Disposable = null;
        _reconnect.Disposable = null;

        // The properties are cleared before disposing, so nothing reads a half-disposed transport
        // or protocol.
        var client = TransportClient;
        var protocol = Protocol;
        TransportClient = null;
        Protocol = null;

        try
        {
            // The protocol is disposed before its transport. The finally still disposes the
            // transport and the held transport if the protocol's Dispose throws.
            protocol?.Dispose();
        }
        finally
        {
            client?.Dispose();
            var transport = Interlocked.Exchange(ref _heldTransportClient, null);
            transport?.Dispose();
        }

        // Cancelling last makes an in-flight connect discard its transport and stops
        // StartReconnectLoop from restarting.
        _tokenSource.Cancel();
    }

    #endregion


    #region Private Fields

    private readonly SerialDisposable _timeout = new();
    private readonly SerialDisposable _reconnect = new();
    /// <summary>
    /// One slot: at most one Connect runs, from its start until its continuation finishes.
    /// </summary>
    private readonly SemaphoreSlim _connectionLock = new(1, 1);
    private readonly ITransportService _transportService;
    private readonly IProtocolService _protocolService;
    private readonly IConnectionDialogService _dialogService;
    private readonly ITimeoutService _timeoutService;
    private readonly IReconnectService _reconnectService;
    private CancellationTokenSource _tokenSource = new();
    /// <summary>
    /// Stops a reconnect tick from re-entering while its own Dispose and Connect run.
    /// </summary>
    private Boolean _isReconnecting;
    private int _reconnectDelayMs = 300;
    private DateTime _nextReconnectAttemptUtc = DateTime.MinValue;

    private ITransportClient? _heldTransportClient;
    private int _consecutiveFailures;

    #endregion

    #region Private Methods

    public ConnectionViewModel(SettingsModel settings)
    {
        // GetRequiredService throws if a service is not registered, so construction fails without
        // them.
        var sp = Locator.ServiceProvider;

        Properties = settings;
        LedState = LedState.Default;

        _transportService = sp.GetRequiredService<ITransportService>();
        _protocolService = sp.GetRequiredService<IProtocolService>();
        _dialogService = sp.GetRequiredService<IConnectionDialogService>();
        _timeoutService = sp.GetRequiredService<ITimeoutService>();
        _reconnectService = sp.GetRequiredService<IReconnectService>();

        this
            .WhenAnyValue(x => x.ConnectionState)
            .Subscribe(x =>
            {
                // A live link is refused unless the connection has been confirmed, so the lamp
                // cannot show one after Disconnect; a failed connect shows its error.
                if (!HasCheckedConnect && x != ConnectionStates.NotConnected && x != ConnectionStates.ConnectionError)
                {
                    // Writing NotConnected re-enters this subscription, which then sets the grey
                    // lamp.
                    ConnectionState = ConnectionStates.NotConnected;
                    return;
                }

                LedState = x switch
                {
                    ConnectionStates.NotConnected            => LedState.Default,
                    ConnectionStates.ConnectedWithoutResponse=> LedState.Yellow,
                    ConnectionStates.ConnectedWithResponse   => LedState.Green,
                    ConnectionStates.ConnectionError         => LedState.Red,
                    _                                        => LedState.Default
                };
            });

        this.WhenAnyValue(x => x.HasCheckedConnect)
            .Subscribe(x =>
            {
                // Whenever the connection is no longer confirmed, the parent's journal version
                // field is set to 255.
                if (!x && Parent?.ЖурналСобытий != null)
                {
                    Parent!.ЖурналСобытий.Версия_журнала = 255;
                }
            });

        // While confirmed, changes to the serial or USB port lists trigger an availability check.
        // Skip(1) drops each stream's first emission, and Switch to an empty stream stops the
        // checks once the flag clears.
        this.WhenAnyValue(x => x.HasCheckedConnect)
            .Select(isChecked => isChecked
                ? ObservablePortNames.ObservablePorts.Skip(1)
                    .Merge(ObservableUsbPortNames.ObservableUsbPorts.Skip(1))
                : Observable.Empty<string[]>())
            .Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                OnTransportAvailabilityChanged();
            });
    }

    #endregion
}
