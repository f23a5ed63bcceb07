/*
 * Erases the device's flash through the bootloader. It requires a protocol and sends the
 * ClearFlash boot command over the project's boot addresses, with status reporting requested. Any
 * returned statuses are then logged, and the machine returns to IdleState. Failures are logged,
 * never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MViewer.Bootloader.Services.Commands;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.Services.StateMachine.States
{
    public class ClearMemoryState : FiniteState<StateContext>
    {
        private BootloaderStateMachine StateMachine { get; }
        private ILogger Logger { get; }

        public ClearMemoryState(BootloaderStateMachine stateMachine, ILogger logger) : base(stateMachine)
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
            CommandResult result = null;
            try
            {
                // A missing protocol throws into the general catch. That catch logs only at debug
                // level, after the error logged here.
                if (Context.Protocol is not {} protocol)
                {
                    Logger.LogError("Ошибка соединения с устройством \"{deviceName}\".", deviceName);
                    throw new InvalidOperationException();
                }

                Logger.LogInformation("Очистка памяти у устройства \"{deviceName}\".", deviceName);

                List<Model.Settings.BootAddressModel> addresses = data.Project.Model.BootAddresses;
                BootCommandEventArgs bootCommandEventArgs = new BootCommandEventArgs(protocol, addresses, Model.Core.BootCommands.ClearFlash, 3000)
                {
                    RequestStatuses = true
                };

                ClearMemoryCommand command = new ClearMemoryCommand();
                result = await command.ExecuteAsync(bootCommandEventArgs, token);
                if (result.Exception is not null)
                {
                    // A failure reported in the result is rethrown so the catch blocks below can
                    // log it according to its type.
                    throw result.Exception;
                }
            }
            catch (TimeoutException e)
            {
                // Only timeouts are logged as errors. Every other failure, cancellation included,
                // is logged at debug level.
                Logger.LogError("Ошибка очистки памяти у устройства \"{deviceName}\".\nОшибка - {message}", deviceName, e.Message);
            }
            catch (Exception e)
            {
                Logger.LogDebug("Ошибка - {message}", e.Message);
            }
            finally
            {
                if (result?.Statuses is not null)
                {
                    Logger.LogInformation("Статусы загрузчика:\n{statuses}.", string.Join("\n", result.Statuses));
                }
                // Runs after both success and failure, so the machine leaves this state whatever
                // the outcome.
                await StateMachine.SetState<IdleState>();
            }
        }
    }
}
