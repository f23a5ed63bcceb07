/*
 * State that verifies device firmware against a local image. Entering opens the firmware stream,
 * derives chunk size and count, builds FlashCommandEventArgs and logs the plan; a failure leaves
 * Arguments unbuilt. Executing runs VerificationCommand, reports progress through one log line
 * updated in place, then moves to ConnectState, or to CancelOperationState on errors. Exiting
 * clears per-run fields and cancels the linked token source.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model.Logger;
using MViewer.Bootloader.Services.Commands;
using MViewer.Bootloader.ViewModels;
using MViewer.Bootloader.ViewModels.Controls;
using MViewer.Services.FSM;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MViewer.Connection.ViewModels.Protocol;

namespace MViewer.Bootloader.Services.StateMachine.States;

public class VerificationState : FiniteState<StateContext>
{
    private BootloaderStateMachine stateMachine;
    private readonly ILogger logger;

    public override StateContext Context => this.stateMachine.Context;

    private Stream Stream { get; set; }
    private long ChunksCount { get; set; }
    /// <summary>
    /// Log entry that holds the progress line; later progress updates edit it instead of appending
    /// new lines.
    /// </summary>
    private LogEntry LastMessage { get; set; }
    private LogViewModel LogViewModel { get; }
    private FlashCommandEventArgs Arguments { get; set; }
    /// <summary>
    /// Created per run from the execute token and cancelled in ExitAsync; the command itself is
    /// passed the original token.
    /// </summary>
    private CancellationTokenSource TokenSource { get; set; }

    public VerificationState(BootloaderStateMachine stateMachine, ILogger logger, IServiceProvider provider) : base(stateMachine)
    {
        this.stateMachine = stateMachine;
        this.logger = logger;
        this.LogViewModel = provider.GetRequiredService<LogViewModel>();
    }

    public override async Task EnterAsync()
    {
        var deviceName = this.Context.Data.Device.Model.Name;

        try
        {
            // Reset so the first progress update of this run writes a new log line.
            this.LastMessage = null;

            if (this.Context.Protocol == null)
            {
                this.logger.LogError("Ошибка соединения с устройством \"{deviceName}\".", deviceName);

                // Switches to DisconnectState first; the throw then lands in the catch below,
                // which logs a warning and skips the rest of setup.
                await this.stateMachine.SetState<DisconnectState>();

                throw new InvalidOperationException();
            }

            this.Stream = !string.IsNullOrEmpty(this.Context.Data.Device.Information.FirmwareName)
                ? await BootloaderExtensions.GetStreamAsync(this.Context.Data.Device.Information.FirmwareName)
                : await BootloaderExtensions.GetStreamAsync(this.Context.Data);
        }
        catch (Exception exception)
        {
            // Expected failures log a warning, and anything else logs an error with details at
            // debug level. Either way the return skips building Arguments.
            if (exception is InvalidOperationException or OperationCanceledException)
            {
                this.logger.LogWarning(
                    "Не удалось запустить верификацию программного обеспечения для устройства \"{deviceName}\".\nОшибка - {exception}",
                    deviceName, exception.Message);
            }
            else
            {
                this.logger.LogError(
                    "Возникла необработанная ошибка при попытке верификации программного обеспечения устройства \"{deviceName}\".",
                    deviceName);

                this.logger.LogDebug("Ошибка - {exception}", exception.Message);
            }
            
            return;
        }
        
        // Default of 100 bytes, 4 for CAN configurations; a package size of 2 or more set on the
        // selected protocol overrides both.
        byte chunkSize = 100;

        if (this.Context.Data.Device.SelectedProtocol?.Protocol is CanConfigBaseViewModel)
        {
            chunkSize = 4;
        }

        // A package size of 2 or more overrides the default; 7, for example, is taken and then
        // trimmed below.
        chunkSize = this.Context.Data.Device.SelectedProtocol?.PackageSize is byte packageSize and >= 2 ? packageSize : chunkSize;

        // Chunks are kept even-sized, so an odd size such as 7 drops to 6.
        if (chunkSize % 2 != 0)
        {
            --chunkSize;
        }

        var length = this.Stream.Length;

        // Ceiling division: a 1000-byte file in 6-byte chunks gives 166 full chunks plus one
        // partial, 167.
        this.ChunksCount = length / chunkSize;

        if (length % chunkSize != 0)
        {
            ++this.ChunksCount;
        }

        var addresses = this.Context.Data.Project.Model.BootAddresses;

        this.Arguments = new FlashCommandEventArgs(this.Context.Protocol, addresses, chunkSize, this.Stream, 3000); 

        this.logger.LogInformation(
            "Запущен процесс верификации программного обеспечения на устройстве \"{deviceName}\".",
            deviceName);

        this.LogFirmwareFileName();

        this.logger.LogInformation("Размер бинарного файла: {fileSize} байт.", length);
        this.logger.LogInformation("Размер одной посылки: {chunkSize} байт.", chunkSize);
        this.logger.LogInformation("Количество посылок: {ChunksCount}.", this.ChunksCount);

        // Recorded last, so the context shows this state only once setup has succeeded.
        this.Context.SetState(this);
    }

    /// <summary>
    /// Logs only the file-name part, and nothing when no firmware name is set, in which case the
    /// stream came from the context data.
    /// </summary>
    private void LogFirmwareFileName()
    {
        var firmwareFileName = this.Context.Data.Device.Information.FirmwareName;

        if (string.IsNullOrWhiteSpace(firmwareFileName))
        {
            return;
        }

        this.logger.LogInformation(
            "Файл прошивки: \"{fileName}\".",
            Path.GetFileName(firmwareFileName));
    }

    /// <summary>
    /// With Stream and Arguments cleared, late progress callbacks return early, and ExecuteAsync
    /// without a fresh EnterAsync goes straight to IdleState.
    /// </summary>
    public override Task ExitAsync()
    {
        this.Stream = null;
        this.ChunksCount = 0;
        this.Arguments = null;

        this.TokenSource?.Cancel();

        return base.ExitAsync();
    }

    public override async Task ExecuteAsync(CancellationToken token = default)
    {
        var deviceName = this.Context.Data.Device.Model.Name;
        CommandResult result = null;
        IDisposable subs = null;

        try
        {
            // Null when EnterAsync failed or after ExitAsync, so there is nothing to verify.
            if (this.Arguments == null)
            {
                await this.stateMachine.SetState<IdleState>();

                return;
            }

            this.Context.StartTimer();

            this.TokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);

            var command = new VerificationCommand();

            // Subscribed before execution starts and disposed in finally.
            subs = command
                .ProgressChanged
                .Subscribe(this.ProgressChanged);

            result = await command.ExecuteAsync(this.Arguments, token);

            if (result.Exception != null)
            {
                // Turns a failed result into an exception so the catch blocks below choose the
                // next state.
                throw result.Exception;
            }

            this.logger.LogInformation(
                "Верификация программного обеспечения устройства \"{deviceName}\" успешно завершена.", deviceName);
        }
        catch (OperationCanceledException)
        {
            // Cancellation does not switch state here; finally then moves to ConnectState if this
            // state is still current.
            this.logger.LogWarning(
                "Верификация программного обеспечения устройства \"{deviceName}\" прервана.",
                deviceName);
        }
        catch (InvalidDataException exception)
        {
            this.logger.LogWarning("{message}", exception.Message);

            await this.stateMachine.SetState<CancelOperationState>();
        }
        catch (Exception exception)
        {
            this.logger.LogError("Возникла непредвиденная ошибка. Верификация программного обеспечения устройства \"{deviceName}\" не удалась.", deviceName);
            this.logger.LogDebug("Ошибка - {message}", exception.Message);

            await this.stateMachine.SetState<CancelOperationState>();
        }
        finally
        {
            if (result?.Statuses != null)
            {
                this.logger.LogInformation("Статусы загрузчика:\n{statuses}.", string.Join("\n", result.Statuses));
            }

            // Only if no catch or other path has already moved the machine elsewhere; success and
            // cancellation end in ConnectState.
            if (this.stateMachine.CurrentState == this)
            {
                await this.stateMachine.SetState<ConnectState>();
            }

            this.Context.StopTimer();

            subs?.Dispose();
        }
    }

    /// <summary>
    /// Converts bytes sent into chunks by ceiling division, so 13 bytes with chunk size 6 gives 3.
    /// It then updates the progress range and value and writes the message.
    /// </summary>
    private void ProgressChanged(int bytesSent)
    {
        if (this.Stream == null || this.Arguments == null)
        {
            return;
        }

        var length = this.Stream.Length;
        long chunksCount = bytesSent / this.Arguments.ChunkSize;

        if (bytesSent % this.Arguments.ChunkSize != 0)
        {
            ++chunksCount;
        }

        this.Context.SetMaximum(length);
        this.Context.SetProgress(bytesSent);

        var message =
            $"Отправлено ({chunksCount} / {this.ChunksCount}) пакетов. " +
            $"({bytesSent} / {length} байт).";

        // Writes a new log line when none exists yet or the previous one is no longer in the log
        // view. Otherwise it edits that entry in place with a fresh timestamp.
        if (this.LastMessage == null || !this.LogViewModel.LogEntries.Contains(this.LastMessage))
        {
            this.logger.LogInformation("{message}", message);

            // Takes the newest entry as the one just written, to reuse on later updates.
            this.LastMessage = this.LogViewModel.LogEntries.LastOrDefault();
        }
        else
        {
            this.LastMessage.Message = message;
            this.LastMessage.Timestamp = DateTime.Now;
        }
    }
}
