/*
 * Sends the ProcessorReset boot command over the project's boot addresses, then moves to
 * DisconnectState whether or not the reset succeeded. Entering publishes this state to the
 * progress display.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MViewer.Bootloader.Services.Commands;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.Services.StateMachine.States
{
    public class RestartProcessorState : FiniteState<StateContext>
    {
        private BootloaderStateMachine StateMachine { get; }
        private ILogger Logger { get; }

        public RestartProcessorState(BootloaderStateMachine stateMachine, ILogger logger) : base(stateMachine)
        {
            StateMachine = stateMachine;
            Logger = logger;
        }
        public override StateContext Context => StateMachine.Context;

        public override Task EnterAsync()
        {
            Context.SetState(this);
            return base.EnterAsync();
        }

        public override async Task ExecuteAsync(CancellationToken token = default)
        {
            var data = Context.Data;
            var deviceName = data.Device.Model.Name;
            try
            {
                // A missing protocol throws into the catch below, which logs only at debug level.
                if (Context.Protocol is not {} protocol)
                {
                    Logger.LogError("Ошибка соединения с устройством \"{deviceName}\".", deviceName);
                    throw new InvalidOperationException();
                }

                Logger.LogInformation("Перезапуск процессора у устройства \"{deviceName}\".", deviceName);

                var addresses = data.Project.Model.BootAddresses;
                BootCommandEventArgs bootCommandEventArgs = new BootCommandEventArgs(protocol, addresses, Model.Core.BootCommands.ProcessorReset, 3000);
                // The command's result is not checked. Only an exception thrown by the call
                // reaches the catch.
                await new BootCommand().ExecuteAsync(bootCommandEventArgs, token);
            }
            catch (Exception e)
            {
                Logger.LogDebug("Ошибка - {message}", e.Message);
            }
            finally
            {
                // In finally, so the session ends after a reset attempt even when the attempt
                // failed.
                await StateMachine.SetState<DisconnectState>();
            }
        }
    }
}
