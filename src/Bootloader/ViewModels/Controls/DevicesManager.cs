/*
 * Keeps one BootloaderStateMachine per device and exposes commands that drive all of them. Each
 * command is enabled or disabled from CurrentState, which is the latest state any machine
 * reported. ChangeCollection or StopAndReset must rebuild or clear the machine list before
 * commands act on it. Connect, Firmware, Verification and ClearFlash work through the machines one
 * after another, waiting on each before starting the next. StartMainProject and RestartProcessor
 * only request a state on each machine.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MoreLinq;
using MViewer.Base;
using MViewer.Bootloader.Model.Core;
using MViewer.Bootloader.Services;
using MViewer.Bootloader.Services.StateMachine;
using MViewer.Bootloader.Services.StateMachine.States;
using MViewer.Bootloader.ViewModels.Controls.Actions;
using MViewer.Core.Helpers;
using MViewer.Design;
using MViewer.Design.Dialogs;
using MViewer.Services.FSM;
using MViewer.Классы;
using Приложение = MViewer.Классы.Приложение;

namespace MViewer.Bootloader.ViewModels.Controls;

public class DevicesManager : ReactiveObject
{
    #region Свойства

    public ObservableCollection<DeviceData> Devices { get; } = new();

    #endregion

    #region Конструктор

    public DevicesManager(ILogger<DevicesManager> logger, IServiceProvider provider)
    {
        _logger = logger;
        _provider = provider;
        _stateMachines = new List<BootloaderStateMachine>();
        // Seeded with the current count, which is zero here, so ClearFlash's CombineLatest has a
        // value before the first ChangeCollection.
        _collectionCountChanged = new BehaviorSubject<int>(_stateMachines.Count);
        CurrentState = null;
        var state = this.WhenAnyValue(x => x.CurrentState);
        // Null is accepted as well as DisconnectState, so connecting is possible before any
        // machine has reported a state and again after StopAndReset.
        ConnectCommand = ReactiveCommand.CreateFromObservable(Connect, state.Select(x => x is DisconnectState or null));
        DisconnectCommand = ReactiveCommand.Create(Disconnect, state.Select(x => x is IdleState));
        FirmwareCommand =
            ReactiveCommand.CreateFromObservable(Firmware, state.Select(x => x is IdleState));
        VerificationCommand = ReactiveCommand
            .CreateFromObservable(Verification, state.Select(x => x is IdleState));
        CancelOperationCommand = ReactiveCommand
            .CreateFromObservable(CancelOperation, state.Select(x => x is FirmwareState or VerificationState));
        // Needs both Idle and a status set containing the MainProgramReady bit; CombineLatest
        // produces nothing until both the state and the first status have arrived.
        StartMainProjectCommand = ReactiveCommand.Create(StartMainProject,
            state.Select(x => x is IdleState).CombineLatest(
                BootloaderProtocolImpl.StatusChanged.Select(x =>
                    x.Contains(BootloaderProtocolImpl.StatusBitsList[BootStatusFlags.MainProgramReady])).ObserveOn(RxApp.MainThreadScheduler), (hasState, hasStatus) => hasState && hasStatus));
        RestartProcessorCommand = ReactiveCommand.Create(RestartProcessor, state.Select(x => x is IdleState));
        // Clearing flash is offered only when exactly one device is loaded, for example disabled
        // with two devices even when Idle.
        ClearFlashCommand = ReactiveCommand
            .CreateFromObservable(ClearFlash,
                state.Select(x => x is IdleState)
                    .CombineLatest(_collectionCountChanged.Select(x => x == 1), (hasState, isOne) => hasState && isOne));
    }

    #endregion

    #region Поля

    private readonly BehaviorSubject<int> _collectionCountChanged;
    private readonly IServiceProvider _provider;
    private readonly List<BootloaderStateMachine> _stateMachines;
    private readonly ILogger<DevicesManager> _logger;
    private CompositeDisposable? _disposables;
    private CancellationTokenSource? _tokenSource;
    /// <summary>
    /// Shared by all machines: whichever machine emitted last overwrites it, and every command's
    /// enabled state follows it.
    /// </summary>
    [Reactive] public FiniteState? CurrentState { get; private set; }

    #endregion

    #region Реализация интерфейса ICommand

    public ICommand ConnectCommand { get; }
    public ICommand DisconnectCommand { get; }
    public ICommand FirmwareCommand { get; }
    public ICommand VerificationCommand { get; }
    public ICommand CancelOperationCommand { get; }
    public ICommand StartMainProjectCommand { get; }
    public ICommand RestartProcessorCommand { get; }
    public ICommand ClearFlashCommand { get; }

    #endregion

    #region Методы

    /// <summary>
    /// Replaces the device list: old subscriptions go first, then each old machine is driven to
    /// DisconnectState and disposed, then new machines are built and subscribed.
    /// </summary>
    public void ChangeCollection(IEnumerable<DeviceData> devices)
    {
        Devices.Clear();
        Devices.AddRange(devices);
        _disposables?.Dispose();
        _disposables = new CompositeDisposable();
        foreach (var d in _stateMachines)
        {
            // Blocks the calling thread until the disconnect transition finishes, so a machine is
            // never disposed mid-transition.
            d.SetState<DisconnectState>().GetAwaiter().GetResult();
            d.Dispose();
        }

        _stateMachines.Clear();
        Devices.Select(x => new BootloaderStateMachine(x, _logger, _provider)).ForEach(x =>
        {
            _stateMachines.Add(x);
            // State changes are marshalled to the UI thread before they update CurrentState, and
            // the subscription is tied to _disposables so the next rebuild drops it.
            x.StateChanged.SubscribeOn(RxApp.TaskpoolScheduler)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(state =>
                {
                    CurrentState = state;
                }).DisposeWith(_disposables);
        });
        // Publishing the new count re-evaluates whether ClearFlash can execute.
        _collectionCountChanged.OnNext(_stateMachines.Count);
    }

    /// <summary>
    /// Tears everything down while swallowing errors at each step, leaving an empty list and a null
    /// CurrentState so Connect becomes available again.
    /// </summary>
    public void StopAndReset()
    {
        try
        {
            Disconnect();
        }
        catch
        {
            // игнорируем
        }

        // Iterates over a snapshot; the finally block disposes each machine even when its
        // disconnect throws.
        foreach (var sm in _stateMachines.ToArray())
        {
            try
            {
                if (sm.CurrentState is not DisconnectState)
                {
                    sm.SetState<DisconnectState>().GetAwaiter().GetResult();
                }
            }
            catch
            {
                // игнорируем
            }
            finally
            {
                sm.Dispose();
            }
        }

        _stateMachines.Clear();
        _disposables?.Dispose();
        _disposables = null;
        Devices.Clear();
        CurrentState = null;
        _collectionCountChanged.OnNext(0);
    }

    private IObservable<Unit> Connect()
    {
        // Turns off the main window's continuous-update toggle, when that window exists, before
        // connecting starts.
        var mw = Приложение.Данные.Главное_окно;
        if (mw is not null)
        {
            mw.Кнопка_непрерывное_обновление.IsChecked = false;
        }

        return Observable.FromAsync(ConnectDevicesAsync).SubscribeOn(RxApp.TaskpoolScheduler)
            .ObserveOn(RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Cancels the token first so a running connect sequence stops waiting, then requests
    /// DisconnectState on every machine; the token source is always disposed and cleared.
    /// </summary>
    private void Disconnect()
    {
        try
        {
            _tokenSource?.Cancel();
            foreach (var sm in _stateMachines)
            {
                sm.SetState<DisconnectState>();
            }
        }
        catch
        {
            // игнорируем — cancel и dispose
        }
        finally
        {
            _tokenSource?.Dispose();
            _tokenSource = null;
        }
    }

    /// <summary>
    /// Flashes devices one at a time: after entering FirmwareState, it waits for that machine's
    /// next StateChanged value before moving to the next machine.
    /// </summary>
    private IObservable<Unit> Firmware()
    {
        return Observable.FromAsync(async () =>
        {
            foreach (var stateMachine in _stateMachines)
            {
                await stateMachine.SetState<FirmwareState>();
                var tcs = new TaskCompletionSource<FiniteState>();
                using var _ = stateMachine.StateChanged.Subscribe(x =>
                {
                    // TrySetResult keeps only the first emission; the subscription is disposed at
                    // the end of each loop pass.
                    tcs.TrySetResult(x);
                });
                await tcs.Task;
            }
        }).SubscribeOn(RxApp.TaskpoolScheduler).ObserveOn(RxApp.MainThreadScheduler);
    }

    private IObservable<Unit> Verification()
    {
        return Observable.FromAsync(async () =>
        {
            foreach (var stateMachine in _stateMachines)
            {
                await stateMachine.SetState<VerificationState>();
                var tcs = new TaskCompletionSource<FiniteState>();
                using var _ = stateMachine.StateChanged.Subscribe(x =>
                {
                    tcs.TrySetResult(x);
                });
                await tcs.Task;
            }
        }).SubscribeOn(RxApp.TaskpoolScheduler).ObserveOn(RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Finds the first machine that is flashing or verifying and asks the user to confirm. Only
    /// "Да" sets CancelOperationState on that machine. The method returns after that first match,
    /// whichever button was pressed.
    /// </summary>
    private IObservable<Unit> CancelOperation()
    {
        return Observable.FromAsync(async () =>
        {
            foreach (var stateMachine in _stateMachines)
            {
                var cur = stateMachine.CurrentState;
                if (cur is FirmwareState or VerificationState)
                {
                    var dialog = Locator.ServiceProvider.GetRequiredKeyedService<DialogManager>(nameof(BootloaderViewModel));
                    var tcs = new TaskCompletionSource<Unit>();
                    dialog.CreateDialog("Отмена операции",
                            "В данный момент производится прошивка/верификация устройств(а).\nОтменить операцию?")
                        .WithMaxWidth(355)
                        .WithButton("Да", () =>
                        {
                            stateMachine.SetState<CancelOperationState>();
                            tcs.TrySetResult(Unit.Default);
                        })
                        .WithCancelButton("Нет", () => { tcs.TrySetResult(Unit.Default); })
                        .Show();
                    await tcs.Task;
                    return;
                }
            }
        });
    }

    /// <summary>
    /// Requests the state on each machine without waiting for it to complete.
    /// </summary>
    private void StartMainProject()
    {
        foreach (var stateMachine in _stateMachines)
        {
            stateMachine.SetState<StartProjectState>();
        }
    }

    private void RestartProcessor()
    {
        foreach (var stateMachine in _stateMachines)
        {
            stateMachine.SetState<RestartProcessorState>();
        }
    }

    private IObservable<Unit> ClearFlash()
    {
        return Observable.FromAsync(async () =>
        {
            foreach (var stateMachine in _stateMachines)
            {
                await stateMachine.SetState<ClearMemoryState>();
                var tcs = new TaskCompletionSource<FiniteState>();
                using var _ = stateMachine.StateChanged.Subscribe(x =>
                {
                    tcs.TrySetResult(x);
                });
                await tcs.Task;
            }
        }).SubscribeOn(RxApp.TaskpoolScheduler).ObserveOn(RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Polls a machine until it is Idle, or has no state and is no longer running. For example, a
    /// machine that becomes Idle at 230 ms is seen on the check at 250 ms, after a 100 ms start
    /// delay and three 50 ms waits.
    /// </summary>
    private static async Task WaitForIdleOrStoppedAsync(
        BootloaderStateMachine stateMachine,
        CancellationToken token)
    {
        // Подождём, пока внутренние действия успеют отработать
        await Task.Delay(100, token);
        while (!token.IsCancellationRequested)
        {
            if (stateMachine.CurrentState is IdleState || stateMachine.CurrentState is null && stateMachine.IsRunning == false)
            {
                return;
            }

            await Task.Delay(50, token);
        }

        // Reached only when the loop ends through cancellation, so cancellation always ends in an
        // exception, either from here or from Task.Delay.
        token.ThrowIfCancellationRequested();
    }

    #endregion

    /// <summary>
    /// Creates a fresh token source, then connects devices one by one. Each
    /// RunAsync&lt;ConnectState&gt; runs on the thread pool without being awaited, and its progress
    /// is tracked only by polling.
    /// </summary>
    private async Task ConnectDevicesAsync()
    {
        _tokenSource?.Dispose();
        _tokenSource = new CancellationTokenSource();
        foreach (var stateMachine in _stateMachines)
        {
            // ConnectState: подключаем устройство
            _ = Task.Run(() =>
                stateMachine.RunAsync<ConnectState>(_tokenSource.Token));

            // Waiting here before the next iteration keeps connection attempts sequential; a
            // disconnect cancels this wait and stops the loop.
            await WaitForIdleOrStoppedAsync(stateMachine, _tokenSource.Token);
        }
    }
}
