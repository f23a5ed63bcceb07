/*
 * State that tells the device to leave the bootloader and start its main program, then moves the
 * state machine to DisconnectState whatever the outcome. Entering records the state in the shared
 * context. Executing sends StartMainProgram without waiting for statuses and logs any failure only
 * at debug level.
 */
using Microsoft.Extensions.Logging;
using MViewer.Bootloader.Services.Commands;
using MViewer.Services.FSM;
using System;
using System.Threading;
using System.Threading.Tasks;
using MViewer.Services.Protocols;

namespace MViewer.Bootloader.Services.StateMachine.States;

public class StartProjectState : FiniteState<StateContext>
{
    private readonly BootloaderStateMachine stateMachine;
    private readonly ILogger logger;

    public StartProjectState(BootloaderStateMachine stateMachine, ILogger logger) : base(stateMachine)
    {
        this.stateMachine = stateMachine;
        this.logger = logger;
    }

    public override StateContext Context => this.stateMachine.Context;

    public override Task EnterAsync()
    {
        this.Context.SetState(this);

        return base.EnterAsync();
    }

    public override async Task ExecuteAsync(CancellationToken token = default)
    {
        var data = this.Context.Data;
        var deviceName = data.Device.Model.Name;

        try
        {
            // Binds the context's protocol to a local. With no protocol, the error is logged and
            // the throw lands in the catch, so the disconnect still follows.
            if (this.Context.Protocol is not { } protocol)
            {
                this.logger.LogError("Ошибка соединения с устройством \"{deviceName}\".", deviceName);

                throw new InvalidOperationException();
            }

            this.logger.LogInformation("Переход устройства \"{deviceName}\" в основную программу.", deviceName);

            var addresses = data.Project.Model.BootAddresses;
            // RequestStatuses stays false, so BootCommand writes once and returns.
            var dataBootArgs = new BootCommandEventArgs(protocol, addresses, Model.Core.BootCommands.StartMainProgram);

            var command = new BootCommand();

            await command.ExecuteAsync(dataBootArgs, token);
        }
        catch (Exception exception)
        {
            this.logger.LogDebug("Ошибка - {message}", exception.Message);
        }
        finally
        {
            // Runs on success, failure and cancellation alike.
            await this.stateMachine.SetState<DisconnectState>();
        }
    }
}
