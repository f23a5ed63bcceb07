/*
 * Writes a firmware image to the device. EnterAsync opens the firmware stream: from the selected
 * file name when one is set, otherwise from the device data. It then picks a chunk size, counts
 * the chunks and builds the flash arguments; on failure it returns with Arguments still null.
 * ExecuteAsync runs the firmware command with a progress subscription and moves to ConnectState on
 * success, or to CancelOperationState on cancellation or error. ProgressChanged moves the progress
 * bar and rewrites one log entry in place instead of adding a line per chunk. ExitAsync clears the
 * per-run fields and cancels the command's token.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MViewer.Base;
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model.Logger;
using MViewer.Bootloader.Services.Commands;
using MViewer.Bootloader.ViewModels.Controls;
using MViewer.Connection.ViewModels.Protocol;
using MViewer.LogService;
using MViewer.Services.FSM;
using MViewer.Protocols.Common.Transport;
using NModbus.IO;

namespace MViewer.Bootloader.Services.StateMachine.States
{
    public partial class FirmwareState : FiniteState<StateContext>
    {
        private BootloaderStateMachine StateMachine { get; }
        private ILogger Logger { get; }

        public override StateContext Context => StateMachine.Context;
        private Stream Stream { get; set; }
        /// <summary>
        /// The chunk total, rounded up. It is used only in the progress messages.
        /// </summary>
        private long ChunksCount { get; set; }
        /// <summary>
        /// The log entry that ProgressChanged overwrites. It is cleared on each entry, so every run
        /// starts a new line.
        /// </summary>
        private LogEntry LastMessage { get; set; }
        private LogViewModel LogViewModel { get; }
        private FlashCommandEventArgs Arguments { get; set; }
        /// <summary>
        /// Linked to the execute token, so ExitAsync can cancel a command that is still running
        /// when the state is left.
        /// </summary>
        private CancellationTokenSource TokenSource { get; set; }

        public FirmwareState(BootloaderStateMachine stateMachine, ILogger logger, IServiceProvider provider) : base(stateMachine)
        {
            StateMachine = stateMachine;
            Logger = logger;
            // Used to find the log entry just written, so that later progress can overwrite it.
            LogViewModel = provider.GetRequiredService<LogViewModel>();
        }

        public override async Task EnterAsync()
        {
            string deviceName = Context.Data.Device.Model.Name;
            try
            {
                LastMessage = null;
                // Without a protocol, the machine moves to DisconnectState. The throw then lands
                // in the catch below, which logs and returns.
                if (Context.Protocol is null)
                {
                    Logger.LogError("Ошибка соединения с устройством \"{deviceName}\".", deviceName);
                    await StateMachine.SetState<DisconnectState>();
                    throw new InvalidOperationException();
                }
                Stream = !string.IsNullOrEmpty(Context.Data.Device.Information.FirmwareName) ?
                    await Context.Data.Device.Information.FirmwareName.GetStreamAsync() : await Context.Data.GetStreamAsync();
            }
            catch (Exception e) when (e is InvalidOperationException or OperationCanceledException)
            {
                Logger.LogWarning("Не удалось запустить загрузку программного обеспечения для устройства \"{deviceName}\".\nОшибка - {exception}", deviceName, e.Message);
                // Returning early leaves Arguments null, and ExecuteAsync reads that as nothing to
                // flash.
                return;
            }
            catch (Exception e)
            {
                Logger.LogError("Возникла необработанная ошибка при попытке загрузки программного обеспечения на устройство \"{deviceName}\".", deviceName);
                Logger.LogDebug("Ошибка - {exception}", e.Message);
                return;
            }

            // Chunk size: default 100, 4 for CAN configurations, overridden by PackageSize when
            // one is set, then rounded down to even. PackageSize 7 gives 6; a PackageSize below 2
            // keeps the default.
            byte maxChunkSize = 100;
            if (Context.Data.Device.SelectedProtocol?.Protocol is CanConfigBaseViewModel)
            {
                maxChunkSize = 4;
            }
            maxChunkSize = Context.Data.Device.SelectedProtocol?.PackageSize is byte packageSize and >= 2 ? packageSize : maxChunkSize;
            if (maxChunkSize % 2 != 0)
            {
                maxChunkSize--;
            }
            long fileSize = Stream.Length;

            // The maximum is the file size in bytes, which matches the bytes-sent value that
            // ProgressChanged reports.
            Context.SetMaximum(fileSize);
            Context.SetProgress(0);

            // Ceiling division: a 1001-byte file in chunks of 100 gives 10 whole chunks plus one
            // for the remainder, so 11.
            ChunksCount = fileSize / maxChunkSize;
            if (fileSize % maxChunkSize != 0)
            {
                ChunksCount++;
            }

            var bootAddresses = Context.Data.Project.Model.BootAddresses;
            Arguments = new FlashCommandEventArgs(Context.Protocol, bootAddresses, maxChunkSize, Stream, 3000);

            Logger.LogInformation("Запущен процесс загрузки программного обеспечения на устройство \"{deviceName}\".", deviceName);
            LogFirmwareFileName();
            Logger.LogInformation("Размер бинарного файла: {fileSize} байт.", fileSize);
            Logger.LogInformation("Размер одной посылки: {chunkSize} байт.", maxChunkSize);
            Logger.LogInformation("Количество посылок: {ChunksCount}.", ChunksCount);
            Context.SetState(this);
        }

        /// <summary>
        /// Logs only the file part of the path, and nothing at all when no file name is set.
        /// </summary>
        private void LogFirmwareFileName()
        {
            string firmwareName = Context.Data.Device.Information.FirmwareName;
            if (string.IsNullOrWhiteSpace(firmwareName))
            {
                return;
            }

            Logger.LogInformation(
                "Файл прошивки: \"{fileName}\".",
                Path.GetFileName(firmwareName));
        }

        /// <summary>
        /// Cancelling TokenSource stops a flash that is still running when another state is
        /// entered.
        /// </summary>
        public override Task ExitAsync()
        {
            Stream = null;
            ChunksCount = 0;
            Arguments = null;
            TokenSource?.Cancel();
            return base.ExitAsync();
        }

        public override async Task ExecuteAsync(CancellationToken token = default)
        {
            var deviceName = Context.Data.Device.Model.Name;
            CommandResult result = null;
            IDisposable subscribe = null;
            try
            {
                // Arguments is null when EnterAsync failed, and the state then goes straight back
                // to idle.
                if (Arguments is null)
                {
                    await StateMachine.SetState<IdleState>();
                    return;
                }
                Context.StartTimer();

                // A new linked source is created for each run, so ExitAsync can cancel just this
                // command.
                TokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);

                FirmwareCommand command = new FirmwareCommand();
                // The subscription is disposed in finally, after the last state change.
                subscribe = command.ProgressChanged.Subscribe(ProgressChanged);

                result = await command.ExecuteAsync(Arguments, TokenSource.Token);
                if (result.Exception is not null)
                {
                    throw result.Exception;
                }

                Logger.LogInformation("Загрузка программного обеспечения на устройство \"{deviceName}\" успешно завершена.", deviceName);
                Logger.LogInformation("{diagnostics}", result.Diagnostics);
                MViewer.LogService.Logger.Info($"Загрузка программного обеспечения на устройство \"{deviceName}\" завершена. {result.Diagnostics}");
            }
            catch (OperationCanceledException)
            {
                Logger.LogWarning("Загрузка программного обеспечения на устройство \"{deviceName}\" прервана.", deviceName);
                // Cancellation can come from ExitAsync after the machine has already moved on.
                // Only a cancel that arrives while this state is still current leads to
                // CancelOperationState.
                if (StateMachine.CurrentState == this)
                {
                    await StateMachine.SetState<CancelOperationState>();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Возникла непредвиденная ошибка. Загрузка программного обеспечения на устройство \"{deviceName}\" не удалась.", deviceName);
                Logger.LogDebug("Ошибка - {message}", e.Message);
                MViewer.LogService.Logger.Error($"Загрузка программного обеспечения на устройство \"{deviceName}\" не удалась. Исключение: {e}");
                // The transport settings go to the application log, so the error record shows
                // which connection failed.
                MViewer.LogService.Logger.Error($"Контекст подключения при ошибке прошивки: {GetTransportDiagnostics()}");
                await StateMachine.SetState<CancelOperationState>();
            }
            finally
            {
                if (result?.Statuses is not null)
                {
                    Logger.LogInformation("Статусы загрузчика:\n{statuses}.", string.Join("\n", result.Statuses));
                    // Statuses are written to the application log only when the command reported
                    // an exception.
                    if (result.Exception is not null)
                    {
                        MViewer.LogService.Logger.Error($"Статусы загрузчика после ошибки прошивки: {string.Join("; ", result.Statuses)}");
                    }
                }
                // After a cancel or error, the machine is already in CancelOperationState, so this
                // branch runs mainly on success. ConnectState then sees IsConnected and moves to
                // idle.
                if (StateMachine.CurrentState == this)
                {
                    await StateMachine.SetState<ConnectState>();
                }
                Context.StopTimer();
                subscribe?.Dispose();
            }
        }

        /// <summary>
        /// The chunk number is bytesSent rounded up to whole chunks. With ChunkSize 100, 250 bytes
        /// gives 2, plus 1 for the remainder, so 3. Calls are ignored once ExitAsync has cleared
        /// Stream or Arguments.
        /// </summary>
        private void ProgressChanged(int bytesSent)
        {
            if (Stream is null || Arguments is null)
            {
                return;
            }

            long fileLength = Stream.Length;

            long chunk = bytesSent / Arguments.ChunkSize;
            if (bytesSent % Arguments.ChunkSize != 0)
            {
                chunk++;
            }

            Context.SetProgress(bytesSent);

            string message = $"Отправлено ({chunk} / {ChunksCount}) пакетов. " +
                             $"({bytesSent} / {fileLength} байт).";
            // A new line is logged when there is none yet or when the last one has been removed
            // from the log. LastOrDefault then picks up the entry just written as the one to
            // reuse.
            if (LastMessage is null || !LogViewModel.LogEntries.Contains(LastMessage))
            {
                Logger.LogInformation("{message}", message);
                LastMessage = LogViewModel.LogEntries.LastOrDefault();
                return;
            }

            // Otherwise the existing entry is edited in place, with a fresh timestamp.
            LastMessage.Message = message;
            LastMessage.Timestamp = DateTime.Now;
        }

        /// <summary>
        /// Describes the transport for the error log. Serial settings are listed field by field;
        /// other settings use ToString. Placeholders are used when the transport or its settings
        /// are missing.
        /// </summary>
        private string GetTransportDiagnostics()
        {
            ITransportClient transport = Context.TransportClient;
            if (transport is null)
            {
                return "транспорт не создан";
            }

            string settings = transport.Settings is SerialPortSettings serialPortSettings
                ? $"COM={serialPortSettings.PortName}; baud={serialPortSettings.BaudRate}; parity={serialPortSettings.Parity}; dataBits={serialPortSettings.DataBits}; stopBits={serialPortSettings.StopBits}; configuredTimeout={serialPortSettings.Timeout} мс"
                : transport.Settings?.ToString() ?? "нет настроек";
            return $"transport={transport.Transport.GetType().FullName}; connected={transport.IsConnected}; " +
                   $"readTimeout={transport.ReadTimeout} мс; writeTimeout={transport.WriteTimeout} мс; " +
                   $"{settings}";
        }
    }
}
