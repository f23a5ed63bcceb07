/*
 * Waits between operations and does no work of its own. It does not call SetState on entry, so the
 * progress display keeps whatever state was last published.
 */
using System.Threading.Tasks;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.Services.StateMachine.States
{
    public class IdleState : FiniteState<StateContext>
    {
        private BootloaderStateMachine StateMachine { get; }

        public IdleState(BootloaderStateMachine stateMachine) : base(stateMachine)
        {
            StateMachine = stateMachine;
        }
        public override StateContext Context => StateMachine.Context;
        public override Task EnterAsync() => base.EnterAsync();
    }
}
