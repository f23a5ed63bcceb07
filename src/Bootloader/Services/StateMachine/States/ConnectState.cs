/*
 * Opens a bootloader session. If the context is already connected, it only publishes itself and
 * returns to IdleState. Otherwise it builds the transport and protocol through the context and
 * runs the connect command. It then logs the boot version, the maximum file size, the statuses and
 * firmware file information, and moves to IdleState. Any failure moves to DisconnectState instead,
 * which sets ForceDisconnect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Services.Commands;
using MViewer.Connection.ViewModels.Protocol;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.Services.StateMachine.States
{
    public class ConnectState : FiniteState<StateContext>
    {
        private BootloaderStateMachine StateMachine { get; }
        private ILogger Logger { get; }

        public ConnectState(BootloaderStateMachine stateMachine, ILogger logger) : base(stateMachine)
        {
            StateMachine = stateMachine;
            Logger = logger;
        }
        public override StateContext Context => StateMachine.Context;

        public override async Task ExecuteAsync(CancellationToken token = default)
        {
            // There is no EnterAsync override, so this state publishes itself to the progress
            // display only in the branches that call SetState.
            if (Context.IsConnected)
            {
                Context.SetState(this);
                await StateMachine.SetState<IdleState>();
                return;
            }

            var data = Context.Data;
            var deviceName = data.Device.Model.Name;
            try
            {
                Logger.LogInformation("Подключение к устройству - \"{deviceName}\".", deviceName);
                // CreateTransport stores the transport in Context.TransportClient, so the return
                // value can be discarded after the null check.
                _ = Context.CreateTransport() ?? throw new InvalidOperationException("Ошибка настроек соединения.");
                if (Context.CreateProtocol(Context.TransportClient) is not { } protocol)
                {
                    throw new InvalidOperationException("Ошибка настроек соединения.");
                }
                // The retry count is set to zero on the protocol used for this session.
                protocol.RetriesCount = 0;
                protocol.WaitToRetryMilliseconds = 300;
                CommandEventArgs eventArgs = new CommandEventArgs(protocol, data.Project.Model.BootAddresses, 10000);

                ConnectCommand command = new ConnectCommand();
                var result = await command.ExecuteAsync(eventArgs, token);
                if (result.Exception is not null)
                {
                    throw result.Exception;
                }

                Logger.LogInformation("Устройство \"{deviceName}\" подключено.", deviceName);
                Logger.LogInformation("Версия загрузчика: {bootVersion}.", result.BootVersion);
                Logger.LogInformation("Максимальный размер файла: {fileSize} байт.", result.MaxFileSize);
                if (result.Statuses is not null)
                {
                    Logger.LogInformation("Статусы загрузчика:\n{statuses}.", string.Join("\n", result.Statuses));
                }
                // This check is informational only. A missing firmware file does not fail the
                // connection.
                if (data.FindFilePaths().Length == 0)
                {
                    Logger.LogInformation("Для устройства \"{deviceName}\" не найдено бинарных файлов по шаблону прошивки.", deviceName);
                }
                if (!string.IsNullOrWhiteSpace(data.Device.Information.FirmwareName))
                {
                    Logger.LogInformation("Для устройства \"{deviceName}\" выбран файл прошивки \"{fileName}\".", deviceName, data.Device.Information.FirmwareName);
                }

                // IsConnected and the progress state are set after moving to IdleState. A later
                // connect request then takes the early-return branch above.
                await StateMachine.SetState<IdleState>();
                Context.IsConnected = true;
                Context.SetState(this);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Не удалось подключиться к устройству - \"{deviceName}\".", deviceName);
                Logger.LogDebug("Ошибка - {message}", e.Message);
                // Any exception, including cancellation, ends the session through DisconnectState.
                await StateMachine.SetState<DisconnectState>();
            }
        }
    }
}
