/*
 * Cancels the running operation and goes back to idle. Entering cancels the shared token source,
 * and execution moves to IdleState. Exiting replaces the cancelled source with a fresh one linked
 * to the base token and hands its token to the machine.
 */
using System.Threading;
using System.Threading.Tasks;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.Services.StateMachine.States
{
    public class CancelOperationState : FiniteState<StateContext>
    {
        private BootloaderStateMachine StateMachine { get; }
        public CancelOperationState(BootloaderStateMachine stateMachine) : base(stateMachine)
        {
            StateMachine = stateMachine;
        }
        public override StateContext Context => StateMachine.Context;

        public override Task EnterAsync()
        {
            Context.SetState(this);
            Context.TokenSource?.Cancel();
            return base.EnterAsync();
        }

        public override async Task ExecuteAsync(CancellationToken token = default)
        {
            await StateMachine.SetState<IdleState>();
        }

        public override Task ExitAsync()
        {
            Context.TokenSource?.Dispose();
            Context.TokenSource = CancellationTokenSource.CreateLinkedTokenSource(Context.BaseToken);
            // Without this step, later states would keep receiving the cancelled token.
            StateMachine.Token = Context.TokenSource.Token;
            return base.ExitAsync();
        }
    }
}
