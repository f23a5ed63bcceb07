/*
 * Erases device memory by writing the command until the device reports an erase in progress, then
 * polling until the erase is finished, and returns the collected statuses. Both loops share a
 * 30-second limit, and errors come back inside the result.
 */
using MViewer.Bootloader.Model.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MViewer.Bootloader.Services.Commands;

public class ClearMemoryCommand : BootloaderProtocolImpl, IBootloaderCommand<BootCommandEventArgs, CommandResult>
{
    public async Task<CommandResult> ExecuteAsync(BootCommandEventArgs args, CancellationToken token = default)
    {
        var tokenSource = new CancellationTokenSource();
        // The 30-second limit is only checked between iterations, so a single slow status read can
        // run past it.
        tokenSource.CancelAfter(30000);

        try
        {
            token.ThrowIfCancellationRequested();

            do
            {
                token.ThrowIfCancellationRequested();

                if (tokenSource.IsCancellationRequested)
                {
                    throw new TimeoutException("Время ожидания статуса истекло.");
                }

                await WriteCommand(args);
            }
            while (args.RequestStatuses && !await HasStatus(args, BootStatusFlags.EraseInProgress));

            // This second loop sends nothing and only re-reads the status until the erase
            // completes.
            do
            {
                token.ThrowIfCancellationRequested();

                if (tokenSource.IsCancellationRequested)
                {
                    throw new TimeoutException("Время ожидания статуса истекло.");
                }
            }
            while (args.RequestStatuses && !await HasStatus(args, BootStatusFlags.EraseFinished));

            var statuses = await WaitStatuses(args);

            return new CommandResult(null, statuses);
        }
        catch (TimeoutException exception)
        {
            // A timeout is returned as it is; any other failure, cancellation included, is wrapped
            // in a general erase error below.
            return new CommandResult(exception);
        }
        catch (Exception exception)
        {
            return new CommandResult(new Exception("Возникла непредвиденная ошибка при попытке очистки памяти.",
                exception), null);
        }
    }
}
