/*
 * Brings the device into bootloader mode and reads its parameters. It polls a heartbeat address,
 * writing a switch request until the expected value appears, then sends an abort, reads the
 * bootloader version and maximum file size, and collects statuses. Each polling step gets its own
 * timeout of args.Timeout milliseconds. Any failure yields a result holding the exception and
 * whichever values were read, with the rest left at MaxValue.
 */
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model.Core;
using System;
using System.Buffers.Binary;
using System.Threading;
using System.Threading.Tasks;

namespace MViewer.Bootloader.Services.Commands;

public class ConnectCommand : BootloaderProtocolImpl, IBootloaderCommand<CommandEventArgs, ConnectCommandResult>
{
    private const int SwitchToBootRetryDelayMilliseconds = 100;

    public async Task<ConnectCommandResult> ExecuteAsync(CommandEventArgs args, CancellationToken token = default)
    {
        ushort versionBoot = ushort.MaxValue;
        uint maxFileSize = uint.MaxValue;

        try
        {
            await CheckActivationBoot(args);
            
            await WriteCommand(new BootCommandEventArgs(args, BootCommands.AbortOperation));

            versionBoot = await ReadVersionBoot(args);

            maxFileSize = await ReadMaxFileSize(args);

            var statuses = await WaitStatuses(args);

            return new ConnectCommandResult(versionBoot, maxFileSize, null, statuses);
        }
        catch (Exception exception)
        {
            // Values read before the failure are still reported; unread ones stay MaxValue.
            return new ConnectCommandResult(versionBoot, maxFileSize, exception);
        }
    }

    /// <summary>
    /// Loops until the heartbeat reads the expected value, requesting the switch to bootloader mode
    /// after each miss. A transient write error waits briefly before retrying, other write errors
    /// escape, and the timeout ends the loop with OperationCanceledException.
    /// </summary>
    private static async Task CheckActivationBoot(CommandEventArgs args)
    {
        using var tokenSource = new CancellationTokenSource();

        var token = tokenSource.Token;

        tokenSource.CancelAfter(args.Timeout);

        while (true)
        {
            token.ThrowIfCancellationRequested();

            // A failed read counts as a miss, the same as a wrong value.
            var (heartbeat, exception) = await ReadAddress<short>(args.Protocol, args.Addresses.GetAddress("Проверка загрузчика"));

            if (exception == null && heartbeat == 12345)
            {
                break;
            }

            try
            {
                await WriteAddress<ushort>(args.Protocol, 31415,
                    args.Addresses.GetAddress("Переход в режим загрузчика"));
            }
            catch (Exception writeException) when (IsTransientFailure(writeException))
            {
                await Task.Delay(SwitchToBootRetryDelayMilliseconds, token);
            }
        }
    }

    /// <summary>
    /// Retries the read until it succeeds or the timeout throws; read errors are discarded.
    /// </summary>
    private static async Task<ushort> ReadVersionBoot(CommandEventArgs args)
    {
        using var tokenSource = new CancellationTokenSource();

        var token = tokenSource.Token;

        tokenSource.CancelAfter(args.Timeout);

        while (true)
        {
            token.ThrowIfCancellationRequested();

            var result = await ReadAddress<ushort>(args.Protocol, args.Addresses.GetAddress("Версия загрузчика"));

            if (result.Exception == null)
            {
                return result.Value;
            }
        }
    }

    private static async Task<uint> ReadMaxFileSize(CommandEventArgs args)
    {
        using var tokenSource = new CancellationTokenSource();

        var token = tokenSource.Token;

        tokenSource.CancelAfter(args.Timeout);

        while (true)
        {
            token.ThrowIfCancellationRequested();
            
            var result = await ReadAddress<uint>(args.Protocol, args.Addresses.GetAddress("Максимальный размер файла"),
                false);

            if (result.Exception == null)
            {
                // Swaps the bytes inside each 16-bit word and keeps the word order, so raw
                // 0x12345678 becomes 0x34127856; the variable named upper holds the low word.
                var upper = (ushort)(result.Value & 0xFFFF);
                var lower = (ushort)((result.Value >> 16) & 0xFFFF);

                upper = BinaryPrimitives.ReverseEndianness(upper);

                var lowerFixed = BinaryPrimitives.ReverseEndianness(lower);

                return ((uint)lowerFixed << 16) | upper;

            }
        }
    }

    /// <summary>
    /// Resends ClearFlash until the device reports EraseFinished. Unlike ClearMemoryCommand, it has
    /// no time limit or token.
    /// </summary>
    public static async Task ClearMemory(CommandEventArgs args)
    {
        do
        {
            await WriteCommand(new BootCommandEventArgs(args, BootCommands.ClearFlash));
        }
        while (!await HasStatus(args, BootStatusFlags.EraseFinished));
    }
}
