using MViewer.Bootloader.Model.Core;
using System;
using System.Buffers.Binary;
using System.Reactive.Subjects;
using MViewer.Bootloader.Extensions;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MViewer.Bootloader.Model.Settings;

namespace MViewer.Bootloader.Services.Commands
{
    /// <summary>
    /// Command that performs verification of firmware or memory map against board's copy.
    /// </summary>
    public partial class VerificationCommand : FlashCommand<FlashCommandEventArgs, CommandResult>
    {
        /// <summary>
        /// Starts at zero so a late subscriber still sees the current verification progress.
        /// </summary>
        private readonly BehaviorSubject<int> _progressChangedSubject = new BehaviorSubject<int>(0);

        /// <summary>
        /// Exposes the subject as a read-only observable.
        /// </summary>
        public override IObservable<int> ProgressChanged => _progressChangedSubject;

        /// <summary>
        /// Writes the file size, starts a read and compares the board's copy with the image block by
        /// block (offset, wait for the data, read it). A difference fails with InvalidDataException.
        /// </summary>
        public override async Task<CommandResult> ExecuteAsync(FlashCommandEventArgs args, CancellationToken token = default)
        {
            IEnumerable<string> statuses = null;
            try
            {
                var fileSize = await WriteFileSize(args);
                await SendCommandAndWait(new BootCommandEventArgs(args, BootCommands.RunDataRead), BootStatusFlags.WaitShift,
                    ConnectTimeout, token);

                args.Stream.Seek(0, SeekOrigin.Begin);
                var expected = new byte[args.ChunkSize];
                uint checkedBytes = 0;
                while (checkedBytes < fileSize)
                {
                    var count = await args.Stream.ReadAsync(expected, 0, (int)Math.Min(expected.Length, fileSize - checkedBytes), token);
                    if (count == 0) throw new EndOfStreamException("Файл прошивки короче заявленного размера.");

                    await ReadWriteShift(args, checkedBytes);
                    var waiting = System.Diagnostics.Stopwatch.StartNew();
                    while (!(await TryReadStatus(args) is { } status && (status & BootStatusFlags.WaitReadData) != 0))
                    {
                        if (waiting.ElapsedMilliseconds > args.Timeout)
                            throw new TimeoutException($"Загрузчик не подготовил данные со сдвигом {checkedBytes} за {args.Timeout} мс.");
                        await Task.Delay(10, token);
                    }
                    var actual = (await ReadData(args.Protocol, count, args.Addresses.GetAddress(BootAddress.ReadBuffer))).ToArray();
                    for (var i = 0; i < count; i++)
                    {
                        if (i >= actual.Length || actual[i] != expected[i])
                            throw new InvalidDataException(
                                $"Верификация не пройдена: байт со сдвигом {checkedBytes + i} на устройстве не совпадает с файлом прошивки.");
                    }

                    checkedBytes += (uint)count;
                    _progressChangedSubject.OnNext((int)checkedBytes);
                }

                statuses = await SendCommandAndWait(new BootCommandEventArgs(args, BootCommands.ReadComplete), BootStatusFlags.ReadFinished,
                    ConnectTimeout, token);
                return new CommandResult(null, statuses);
            }
            catch (Exception exception)
            {
                if (exception is not OperationCanceledException)
                    statuses = await Abort(args);
                return new CommandResult(exception, statuses);
            }
        }
    }
}
