/*
 * Base class for states that a FiniteStateMachine runs. Enter and exit only log the machine's Guid
 * and the state's type name, and execute does nothing unless a derived state overrides it.
 */
namespace MViewer.Services.FSM;

public abstract class FiniteState(FiniteStateMachine stateMachine)
{
    protected readonly FiniteStateMachine StateMachine = stateMachine;

    public virtual Task EnterAsync()
    {
        Locator.Logger.Debug("[{guid}].{typeName}.EnterAsync()", StateMachine.Guid, GetType().Name);
        return Task.CompletedTask;
    }

    public virtual Task ExitAsync()
    {
        Locator.Logger.Debug("[{guid}].{typeName}.ExitAsync()", StateMachine.Guid, GetType().Name);
        return Task.CompletedTask;
    }

    public virtual Task ExecuteAsync(CancellationToken token = default)
    {
        return Task.CompletedTask;
    }
}

public abstract class FiniteState<TContext>(FiniteStateMachine stateMachine) : FiniteState(stateMachine)
{
    public abstract TContext Context { get; }
}
