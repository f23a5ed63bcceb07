/*
 * Holds one registered instance per state type and runs the current state's ExecuteAsync in a
 * loop. States switch through SetState, and StateChanged announces each new state, or null when
 * the run stops. Derived machines register their states with AddState before calling RunAsync.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MViewer.Core.Extensions;

namespace MViewer.Services.FSM;

public abstract class FiniteStateMachine : IDisposable
{
    private readonly Dictionary<Type, FiniteState> _states = [];
    private readonly Subject<FiniteState> _stateChangedSubject = new();

    public FiniteState? CurrentState { get; set; }
    public IObservable<FiniteState> StateChanged => _stateChangedSubject.AsObservable();
    public Guid Guid { get; } = Guid.NewGuid();
    public CancellationToken Token { get; set; }

    protected void AddState(FiniteState state)
    {
        // States are keyed by runtime type, so a second state of the same type is ignored.
        _states.TryAdd(state.GetType(), state);
    }

    public async Task SetState<TState>() where TState : FiniteState
    {
        Type type = typeof(TState);
        // Asking for the current state, or for an unregistered type, changes nothing and emits no
        // event. Otherwise the old state exits before the new one enters, and CurrentState
        // switches only after EnterAsync completes.
        if (CurrentState?.GetType() == type)
            return;

        if (_states.TryGetValue(type, out FiniteState? newState))
        {
            if (CurrentState != null)
                await CurrentState.ExitAsync();

            await newState.EnterAsync();
            CurrentState = newState;

            _stateChangedSubject.OnNext(CurrentState);
        }
    }

    public virtual async Task RunAsync<TState>(CancellationToken token = default) where TState : FiniteState
    {
        Token = token;

        await SetState<TState>();

        while (CurrentState != null)
        {
            await CurrentState.ExecuteAsync(Token);
            if (!CanExecute())
            {
                await CurrentState.ExitAsync();
                CurrentState = null;
                _stateChangedSubject.OnNext(null!);
            }
        }
    }

    public virtual bool CanExecute()
    {
        return true;
    }

    public virtual void Dispose()
    {
        if (CurrentState != null)
        {
            CurrentState.ExitAsync().GetAwaiter();
            CurrentState = null;
            _stateChangedSubject.OnCompleted();
        }

        _stateChangedSubject.Dispose();
    }
}
