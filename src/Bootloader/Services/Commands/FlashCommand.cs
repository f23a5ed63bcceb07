using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model.Core;
using MViewer.Services.Protocols;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("MViewer.Bootloader.Tests")]

namespace MViewer.Bootloader.Services.Commands
{
    /// <summary>
    /// Base class for commands that perform write from file to board.
    /// </summary>
    public abstract class FlashCommand<TArgs, TResult> : BootloaderProtocolImpl, IBootloaderCommand<TArgs, TResult>
        where TArgs : FlashCommandEventArgs
        where TResult : CommandResult
    {
        /// <summary>
        /// Lower bound for the abort wait; a shorter timeout in the caller's arguments is raised to
        /// this value.
        /// </summary>
        const int AbortTimeoutMilliseconds = 3000;

        public abstract IObservable<int> ProgressChanged { get; }

        public abstract Task<TResult> ExecuteAsync(TArgs args, CancellationToken token = default);

        /// <summary>
        /// Writes the stream length to the file size register and returns the value the device
        /// echoed back, converted to host order.
        /// </summary>
        protected static async Task<uint> WriteFileSize(FlashCommandEventArgs args)
        {
            // The cast keeps only the low 32 bits, so a stream of 4 GiB or more is reported with a
            // truncated size.
            var fileSize = (uint)args.Stream.Length;

            using (var tokenSource = new CancellationTokenSource())
            {
                var token = tokenSource.Token;
                // The timeout covers the whole retry loop, not a single attempt, so repeated
                // failures end in OperationCanceledException.
                tokenSource.CancelAfter(args.Timeout);

                uint fileSizeTemp;
                (uint, Exception?) writeResult;

                // Retries until the write reports no error and the echoed value matches what was
                // sent.
                do
                {
                    token.ThrowIfCancellationRequested();
                    var endianSize1 = (ushort)(fileSize & 0xFFFF);
                    var endianSize2 = (ushort)((fileSize >> 16) & 0xFFFF);
                    // Swaps the bytes inside each 16-bit half while keeping the half order. For
                    // example, 0x00012345 is sent as 0x01004523.
                    endianSize1 = BinaryPrimitives.ReverseEndianness(endianSize1);
                    endianSize2 = BinaryPrimitives.ReverseEndianness(endianSize2);
                    fileSizeTemp = (uint)endianSize2 << 16 | endianSize1;
                    writeResult = await ReadWriteAddress<uint>(args.Protocol, fileSizeTemp, args.Addresses.GetAddress("Размер файла"), args.Timeout);
                } while (writeResult.Item2 is not null || writeResult.Item1 != fileSizeTemp);

                // Applies the same swap again to undo the device order, which yields the original
                // file size.
                var endianTemp1 = (ushort)(fileSizeTemp & 0xFFFF);
                var endianTemp2 = (ushort)((fileSizeTemp >> 16) & 0xFFFF);
                endianTemp1 = BinaryPrimitives.ReverseEndianness(endianTemp1);
                endianTemp2 = BinaryPrimitives.ReverseEndianness(endianTemp2);

                return (uint)endianTemp2 << 16 | endianTemp1;
            }
        }

        /// <summary>
        /// Reads 32-bit file chunk offset from the specified address.
        /// </summary>
        /// <remarks>The device returns the value in little-endian order, and the bytes are reversed in 16-bit groups.
        /// This method reverses the byte order within each 16-bit group to restore the correct value.</remarks>
        /// <param name="args">Connections arguments containing protocol connection reference and protocol memory map object of connected board.</param>
        /// <exception cref="OperationCanceledException">Thrown if the file chunk offset cannot be read within the timeout.</exception>
        protected static async Task<uint> ReadShift(CommandEventArgs args)
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                var token = tokenSource.Token;
                tokenSource.CancelAfter(args.Timeout);

                uint? shift;

                // Retries until a read succeeds or the shared timeout cancels the token.
                do
                {
                    token.ThrowIfCancellationRequested();
                    shift = await TryReadShift(args);
                }
                while (!shift.HasValue);

                return shift.Value;
            }
        }

        /// <summary>
        /// Reads 32-bit file chunk offset from the specified address.
        /// </summary>
        /// <remarks>The device returns the value in little-endian order, and the bytes are reversed in 16-bit groups.
        /// This method reverses the byte order within each 16-bit group to restore the correct value.</remarks>
        /// <param name="args">Connections arguments containing protocol connection reference and protocol memory map object of connected board.</param>
        /// <returns>The offset, or <c>null</c> if the client cannot communicate with the server to get file chunk offset.</returns>
        protected static async Task<uint?> TryReadShift(CommandEventArgs args)
        {
            // Accepts the result only when a value is present and the error part is null.
            if (await ReadAddress<uint>(args.Protocol, args.Addresses.GetAddress("Сдвиг")) is ({ } shift, null))
            {
                // The swap is its own inverse, so 0x01004523 read from the device gives
                // 0x00012345.
                var endianShift1 = (ushort)(shift & 0xFFFF);
                var endianShift2 = (ushort)((shift >> 16) & 0xFFFF);

                endianShift1 = BinaryPrimitives.ReverseEndianness(endianShift1);
                endianShift2 = BinaryPrimitives.ReverseEndianness(endianShift2);

                return (uint)endianShift2 << 16 | endianShift1;
            }

            return null;
        }

        /// <summary>
        /// Writes the offset to the shift register in device byte order and retries until the
        /// echoed value matches.
        /// </summary>
        protected static async Task<uint> ReadWriteShift(CommandEventArgs args, uint shift)
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                var token = tokenSource.Token;
                tokenSource.CancelAfter(args.Timeout);

                uint shiftTemp;
                (uint, Exception?) writeResult;

                do
                {
                    token.ThrowIfCancellationRequested();
                    var endianShift1 = (ushort)(shift & 0xFFFF);
                    var endianShift2 = (ushort)((shift >> 16) & 0xFFFF);
                    endianShift1 = BinaryPrimitives.ReverseEndianness(endianShift1);
                    endianShift2 = BinaryPrimitives.ReverseEndianness(endianShift2);
                    shiftTemp = (uint)endianShift2 << 16 | endianShift1;
                    writeResult = await ReadWriteAddress<uint>(args.Protocol, shiftTemp, args.Addresses.GetAddress("Сдвиг"), args.Timeout);
                } while (writeResult.Item2 is not null || writeResult.Item1 != shiftTemp);

                var endianTemp1 = (ushort)(shiftTemp & 0xFFFF);
                var endianTemp2 = (ushort)((shiftTemp >> 16) & 0xFFFF);
                endianTemp1 = BinaryPrimitives.ReverseEndianness(endianTemp1);
                endianTemp2 = BinaryPrimitives.ReverseEndianness(endianTemp2);

                return (uint)endianTemp2 << 16 | endianTemp1;
            }
        }

        /// <summary>
        /// Sends an abort command to the board and waits for its statuses.
        /// </summary>
        public static async Task<IEnumerable<string>> Abort(CommandEventArgs args)
        {
            // Builds new arguments so the abort gets at least the minimum wait while the caller's
            // arguments stay unchanged.
            var abortArgs = new CommandEventArgs(args.Protocol, args.Addresses, Math.Max(args.Timeout, AbortTimeoutMilliseconds));
            try
            {
                await WriteCommand(new BootCommandEventArgs(abortArgs, BootCommands.AbortOperation));
                return await WaitStatuses(abortArgs);
            }
            catch (Exception ex)
            {
                // Any failure is reported as a status line instead of being thrown, so callers can
                // always show the result.
                return ["Не удалось отменить операцию загрузчика: " + ex.Message];
            }
        }
    }
}
