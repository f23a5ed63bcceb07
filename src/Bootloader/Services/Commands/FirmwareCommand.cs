using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model.Core;
using System;
using System.Buffers.Binary;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MViewer.Bootloader.Model.Settings;

namespace MViewer.Bootloader.Services.Commands
{
    public partial class FirmwareCommand : FlashCommand<FlashCommandEventArgs, CommandResult>
    {
        private const int StartTimeoutMilliseconds = 30000;
        private const int CompleteTimeoutMilliseconds = 15000;
        private const int NoProgressTimeoutMilliseconds = 10000;
        private const int MaxConsecutiveBlockFailures = 10;
        private const int FailedReadDelayMilliseconds = 10;

        /// <summary>
        /// Starts at zero so a subscriber that attaches before the first block is sent still
        /// receives a value at once.
        /// </summary>
        private readonly BehaviorSubject<int> _progressChangedSubject = new BehaviorSubject<int>(0);

        /// <summary>
        /// Exposes the subject as a plain observable so callers can observe progress but cannot
        /// push values into it.
        /// </summary>
        public override System.IObservable<int> ProgressChanged => _progressChangedSubject;

        /// <summary>
        /// Writes the file size, starts the write (the device may erase first), sends the image block
        /// by block (offset, then data; the device moves its offset past each block it takes) and
        /// completes the upload. Failures come back in the result, with the statuses after an abort.
        /// </summary>
        public override async Task<CommandResult> ExecuteAsync(FlashCommandEventArgs args, CancellationToken token = default)
        {
            var elapsed = Stopwatch.StartNew();
            var repeats = 0;
            uint sent = 0;
            IEnumerable<string> statuses = null;
            try
            {
                var fileSize = await WriteFileSize(args);
                await SendCommandAndWait(new BootCommandEventArgs(args, BootCommands.RunDataWrite), BootStatusFlags.WaitShift,
                    StartTimeoutMilliseconds, token);

                args.Stream.Seek(0, SeekOrigin.Begin);
                var buffer = new byte[args.ChunkSize];
                while (sent < fileSize)
                {
                    var count = await args.Stream.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, fileSize - sent), token);
                    if (count == 0) throw new EndOfStreamException("Файл прошивки короче заявленного размера.");
                    var block = new byte[count];
                    Array.Copy(buffer, block, count);

                    var failures = 0;
                    while (!await TrySendBlock(args, sent, block, token))
                    {
                        repeats++;
                        if (++failures >= MaxConsecutiveBlockFailures)
                            throw new TimeoutException($"Загрузчик не принял посылку со сдвигом {sent} после {failures} попыток.");
                    }

                    sent += (uint)count;
                    _progressChangedSubject.OnNext((int)sent);
                }

                statuses = await SendCommandAndWait(new BootCommandEventArgs(args, BootCommands.UploadComplete), BootStatusFlags.WriteFinished,
                    CompleteTimeoutMilliseconds, token);
                return new CommandResult(null, statuses) { Diagnostics = Diagnostics(sent, repeats, elapsed) };
            }
            catch (Exception exception)
            {
                if (exception is not OperationCanceledException)
                    statuses = await Abort(args);
                return new CommandResult(exception, statuses) { Diagnostics = Diagnostics(sent, repeats, elapsed) };
            }
        }

        /// <summary>
        /// One attempt at a block: false when a brief fault hits it or the device does not take it
        /// within NoProgressTimeoutMilliseconds; a status that stops the write throws.
        /// </summary>
        private static async Task<bool> TrySendBlock(FlashCommandEventArgs args, uint shift, byte[] block, CancellationToken token)
        {
            try
            {
                await ReadWriteShift(args, shift);
                await WriteData(args.Protocol, block, args.Addresses.GetAddress(BootAddress.WriteBuffer));
            }
            catch (Exception exception) when (IsTransientFailure(exception) ||
                                              exception is OperationCanceledException && !token.IsCancellationRequested)
            {
                return false;
            }

            var expected = shift + (uint)block.Length;
            var waiting = Stopwatch.StartNew();
            while (waiting.ElapsedMilliseconds < NoProgressTimeoutMilliseconds)
            {
                token.ThrowIfCancellationRequested();
                uint? deviceShift = null;
                try
                {
                    deviceShift = await TryReadShift(args);
                }
                catch (Exception exception) when (IsTransientFailure(exception)) { }

                if (deviceShift == expected) return true;
                if (deviceShift is null)
                {
                    await Task.Delay(FailedReadDelayMilliseconds, token);
                    continue;
                }

                if (await TryReadStatus(args) is { } status &&
                    (status & (BootStatusFlags.OversizeFile | BootStatusFlags.WriteOversize | BootStatusFlags.ReadWriteStopped)) != 0)
                    throw new InvalidOperationException($"Загрузчик остановил запись на сдвиге {shift}: {status}.");
            }

            return false;
        }

        private static string Diagnostics(uint sent, int repeats, Stopwatch elapsed)
            => $"Отправлено байт: {sent}; повторов посылок: {repeats}; время: {elapsed.Elapsed:mm\\:ss\\.fff}.";
    }
}
