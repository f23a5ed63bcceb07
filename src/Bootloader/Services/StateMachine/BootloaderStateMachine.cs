/*
 * Runs one device's bootloader session as a finite state machine. The constructor registers one
 * instance of each state, and every state reads and writes the same StateContext. RunAsync resets
 * the connection flags and runs the base loop under a token linked to the caller's. When the loop
 * returns, it disposes the protocol, the transport and the token source, then logs the disconnect.
 * CanExecute turns false once a state sets ForceDisconnect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MViewer.Bootloader.Services.StateMachine.States;
using MViewer.Bootloader.ViewModels;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.Services.StateMachine
{
    public class BootloaderStateMachine : FiniteStateMachine
    {
        public bool IsRunning { get; private set; }

        public StateContext Context { get; }
        private ILogger Logger { get; }

        public BootloaderStateMachine(DeviceData data, ILogger logger, IServiceProvider provider) : base()
        {
            Logger = logger;
            Context = new StateContext(data);
            AddState(new IdleState(this));
            AddState(new ConnectState(this, logger));
            AddState(new DisconnectState(this));
            AddState(new FirmwareState(this, logger, provider));
            AddState(new VerificationState(this, logger, provider));
            AddState(new CancelOperationState(this));
            AddState(new StartProjectState(this, logger));
            AddState(new RestartProcessorState(this, logger));
            AddState(new ClearMemoryState(this, logger));
        }

        public override async Task RunAsync<TState>(CancellationToken token = default)
        {
            Context.BaseToken = token;
            // A linked source lets CancelOperationState cancel the current operation without
            // cancelling the caller's token. BaseToken is stored so that a fresh linked source can
            // be built after a cancel.
            Context.TokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            IsRunning = true;
            Context.HasProject = false;
            Context.IsConnected = false;
            Context.ForceDisconnect = false;
            await base.RunAsync<TState>(Context.TokenSource.Token);
            // Teardown starts only after the base loop has returned. The protocol is disposed
            // before the transport it was created over.
            Context.Protocol?.Dispose();
            Context.TransportClient?.Dispose();
            Context.TokenSource?.Cancel();
            Context.TokenSource?.Dispose();
            Context.TokenSource = null;
            Logger.LogInformation("Устройство \"{deviceName}\" отключено.", Context.Data.Device.Model.Name);
            IsRunning = false;
        }

        /// <summary>
        /// DisconnectState sets ForceDisconnect when it is entered, and that turns this to false.
        /// </summary>
        public override bool CanExecute() => !Context.ForceDisconnect;
    }
}
