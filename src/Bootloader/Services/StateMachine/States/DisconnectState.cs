/*
 * Ends the session. Entering sets ForceDisconnect, which makes the machine's CanExecute return
 * false. It then resets the progress timer, sets progress to zero and publishes this state.
 */
using System.Threading.Tasks;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.Services.StateMachine.States
{
    public class DisconnectState : FiniteState<StateContext>
    {
        private BootloaderStateMachine StateMachine { get; }
        public DisconnectState(BootloaderStateMachine stateMachine) : base(stateMachine)
        {
            StateMachine = stateMachine;
        }
        public override StateContext Context => StateMachine.Context;

        public override Task EnterAsync()
        {
            Context.ForceDisconnect = true;
            Context.ResetTimer();
            Context.SetProgress(0);
            Context.SetState(this);
            return base.EnterAsync();
        }
    }
}
