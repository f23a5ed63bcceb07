/*
 * Writes a bootloader command once, or keeps resending it until the device reports the requested
 * status flags when RequestStatuses is set.
 */
using MViewer.Bootloader.Model.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MViewer.Bootloader.Services.Commands;

public class BootCommand : BootloaderProtocolImpl, IBootloaderCommand<BootCommandEventArgs, CommandResult>
{
    public async Task<CommandResult> ExecuteAsync(BootCommandEventArgs args, CancellationToken token = default)
    {
        do
        {
            token.ThrowIfCancellationRequested();

            await WriteCommand(args);
        }
        while (args.RequestStatuses && !await HasStatus(args, args.StatusFlags));

        // Success carries no exception and no statuses; write errors are not caught and reach the
        // caller.
        return CommandResult.Empty;
    }
}
