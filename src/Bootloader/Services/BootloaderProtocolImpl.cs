/*
 * Drives a bootloader through holding registers. Commands go to the "Команды" register and the
 * status bitmask is read from "Статус". Whenever the status shows the WaitKey flag, the WaitKey
 * value is written to "Ключ". WriteCommand polls after sending until any status text appears
 * within args.Timeout, while SendCommandAndWait polls until every bit of an expected flag is set,
 * resending when nothing changes. Decoded statuses are published through one shared static
 * subject, so subscribers see the latest list from any caller. Lower helpers turn primitives into
 * register bytes in either byte order and back, padding odd byte counts to whole 16-bit registers.
 */
using MViewer.Bootloader.Services.Commands;
using MViewer.Protocols.Modbus;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MViewer.Services.Protocols;
using NModbus;
using MViewer.Bootloader.Model.Core;
using MViewer.Bootloader.Extensions;

namespace MViewer.Bootloader.Services
{
    public abstract partial class BootloaderProtocolImpl
    {
        protected const ushort PasswordKey = 31415;
        protected const ushort CheckBootKey = 12345;
        /// <summary>
        /// Written to "Ключ" whenever a status read shows the WaitKey flag, both in WriteCommand
        /// and in TryReadStatus.
        /// </summary>
        protected const ushort WaitKey = 0x141; // 321
        public const int Timeout = 3000;
        public const int ConnectTimeout = 10000;
        public const int ReadWriteTimeout = 300;
        /// <summary>
        /// Together with the next constant this allows at most five writes with 100 ms pauses, so
        /// four transient failures are retried and a fifth propagates.
        /// </summary>
        private const int CommandWriteAttempts = 5;
        private const int CommandWriteRetryDelayMilliseconds = 100;
        private const int StatusPollDelayMilliseconds = 50;
        /// <summary>
        /// Resend interval in SendCommandAndWait after a write that failed transiently; an
        /// acknowledged write waits args.Timeout instead.
        /// </summary>
        private const int UnacknowledgedCommandResendDelayMilliseconds = 1000;

        /// <summary>
        /// Every status-to-text conversion indexes this by flag, so a BootStatusFlags value missing
        /// here throws KeyNotFoundException once its bits appear in a status.
        /// </summary>
        public static readonly Dictionary<BootStatusFlags, string> StatusBitsList = new Dictionary<BootStatusFlags, string>
        {
            { BootStatusFlags.NoDefinition, "НЕ ОПРЕДЕЛЕН" },
            { BootStatusFlags.WaitKey, "ОЖИДАНИЕ КЛЮЧА" },
            { BootStatusFlags.WaitShift, "ОЖИДАНИЕ АДРЕСА ЗАПИСИ/ЧТЕНИЯ" },
            { BootStatusFlags.WaitData, "ОЖИДАНИЕ ДАННЫХ" },
            { BootStatusFlags.WaitReadData, "ДАННЫЕ ГОТОВЫ ДЛЯ ЧТЕНИЯ" },
            { BootStatusFlags.WriteInProgress, "ИДЕТ ПРОШИВКА" },
            { BootStatusFlags.ReadInProgress, "ИДЕТ ЧТЕНИЕ" },
            { BootStatusFlags.WriteFinished, "ЗАГРУЗКА УСПЕШНО ЗАВЕРШЕНА" },
            { BootStatusFlags.ReadFinished, "ЧТЕНИЕ УСПЕШНО ЗАВЕРШЕНО" },
            { BootStatusFlags.ReadWriteStopped, "ЗАГРУЗКА/ЧТЕНИЕ ОСТАНОВЛЕНО" },
            { BootStatusFlags.EraseInProgress, "ИДЕТ ОЧИСТКА ПАМЯТИ" },
            { BootStatusFlags.EraseFinished, "ОЧИСТКА ЗАВЕРШЕНА" },
            { BootStatusFlags.OversizeFile, "ПРЕВЫШЕН РАЗМЕР ПРОШИВКИ" },
            { BootStatusFlags.WriteOversize, "НЕВЕРНЫЙ АДРЕС ДЛЯ ПРОШИВКИ" },
            { BootStatusFlags.MainProgramReady, "ОСНОВНАЯ ПРОГРАММА ГОТОВА" },
            { BootStatusFlags.LoadingMainProgram, "ПЕРЕХОД В ОСНОВНУЮ ПРОГРАММУ" },
        };
        protected const uint WaitShiftKey = 4111111111;

        /// <summary>
        /// A BehaviorSubject replays its latest value to each new subscriber, so they get the
        /// NoDefinition text until the first status is published.
        /// </summary>
        private static readonly BehaviorSubject<IEnumerable<string>> StatusChangedSubject = new BehaviorSubject<IEnumerable<string>>([
            StatusBitsList[BootStatusFlags.NoDefinition]]);
        /// <summary>
        /// Read-only view, so outside code can observe status lists but not push them.
        /// </summary>
        public static IObservable<IEnumerable<string>> StatusChanged => StatusChangedSubject.AsObservable();

        /// <summary>
        /// Sends args.Command and polls the status until at least one text is produced, all bounded
        /// by args.Timeout. Cancellation surfaces as OperationCanceledException, from
        /// ThrowIfCancellationRequested or from the retry delay.
        /// </summary>
        protected static async Task<IEnumerable<string>> WriteCommand(BootCommandEventArgs args)
        {
            using var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            tokenSource.CancelAfter(args.Timeout);
            var statusStrings = new List<string>();
            // A None command means poll only: treating it as already sent skips the write.
            var commandSent = args.Command == BootCommands.None;
            try
            {
                do
                {
                    if (!commandSent)
                    {
                        token.ThrowIfCancellationRequested();
                        // The command is written once per call; later passes only read status.
                        await WriteCommandWithRetry(args, token);
                        commandSent = true;
                    }

                    token.ThrowIfCancellationRequested();
                    // A failed read leaves statusStrings as it was (empty on the first pass), so
                    // the loop simply reads again.
                    var (status, ex) = await ReadAddress<short>(args.Protocol, args.Addresses.GetAddress("Статус"));
                    if (ex == null)
                    {
                        var readStatus = (BootStatusFlags)status;
                        statusStrings.Clear();
                        foreach (BootStatusFlags flag in Enum.GetValues(typeof(BootStatusFlags)))
                        {
                            // A flag matches only when all of its bits are set, so a multi-bit
                            // enum value needs every bit.
                            if ((readStatus & flag) == flag)
                            {
                                // Answering the key ends this pass: flags later in enum order are
                                // not listed, and if nothing was listed before it, the loop reads
                                // again.
                                if (flag == BootStatusFlags.WaitKey)
                                {
                                    // Если ждёт ключ - отправим его
                                    token.ThrowIfCancellationRequested();
                                    await WriteAddress(args.Protocol, WaitKey, args.Addresses.GetAddress("Ключ"), !args.StupidCanFlag);
                                    break;
                                }
                                else statusStrings.Add(StatusBitsList[flag]);
                            }
                        }
                    }
                }
                while (statusStrings.Count == 0);
                return statusStrings;
            }
            finally
            {
                // The NoDefinition text is dropped only when other texts exist, so an undecided
                // status is still reported alone.
                if (statusStrings.Count > 1)
                    statusStrings.Remove(StatusBitsList[BootStatusFlags.NoDefinition]);
                // Also runs on timeout, publishing whatever was collected, possibly an empty list.
                StatusChangedSubject.OnNext(statusStrings); // Обновить в любом случае
            }
        }

        /// <summary>
        /// The exception filter is false on the last attempt or for non-transient errors, so those
        /// propagate unchanged to the caller.
        /// </summary>
        private static async Task WriteCommandWithRetry(BootCommandEventArgs args, CancellationToken token)
        {
            for (var attempt = 1; attempt <= CommandWriteAttempts; attempt++)
            {
                try
                {
                    await WriteAddress(args.Protocol, (ushort)args.Command, args.Addresses.GetAddress("Команды"));
                    return;
                }
                catch (Exception ex) when (attempt < CommandWriteAttempts && IsTransientFailure(ex))
                {
                    // The delay observes the token, so the caller's timeout also cancels a pending
                    // retry.
                    await Task.Delay(CommandWriteRetryDelayMilliseconds, token);
                }
            }
        }

        /// <summary>
        /// Modbus slave exception codes 4, 6 and 11 are device failure, device busy and gateway
        /// target not responding. Callers retry or swallow these errors and let anything else
        /// propagate.
        /// </summary>
        protected static bool IsTransientFailure(Exception exception)
            => exception is TimeoutException or IOException or ModbusAcknowledgeException or SlaveException { SlaveExceptionCode: 4 or 6 or 11 };

        /// <summary>
        /// Example: after an unacknowledged send at t=0 with no progress, the first status read at
        /// or after 1000 ms triggers a resend. After an acknowledged send it waits args.Timeout
        /// instead. On deadline the exception reports the send count, the acknowledgement and the
        /// last status.
        /// </summary>
        protected static async Task<IEnumerable<string>> SendCommandAndWait(
            BootCommandEventArgs args, BootStatusFlags expected, int deadlineMilliseconds, CancellationToken token)
        {
            var total = Stopwatch.StartNew();
            var sinceSend = new Stopwatch();
            var acknowledged = false;
            var sendCount = 0;
            var resend = true;
            BootStatusFlags? lastStatus = null;
            while (true)
            {
                token.ThrowIfCancellationRequested();
                // Checked only at the top of each pass, so the call can overrun the deadline by
                // one poll delay plus I/O time.
                if (total.ElapsedMilliseconds > deadlineMilliseconds)
                {
                    var lastStatusSummary = lastStatus is { } lastKnownStatus ? string.Join("; ", ToStatusStrings(lastKnownStatus)) : "нет ответа";
                    throw new TimeoutException(
                        $"Загрузчик не перешёл в состояние \"{StatusBitsList[expected]}\" за {deadlineMilliseconds} мс " +
                        $"после команды {args.Command}. Отправок команды: {sendCount}; " +
                        $"последняя отправка подтверждена: {acknowledged}; последний статус: {lastStatusSummary}.");
                }

                if (resend)
                {
                    // False only on a transient failure; other write errors leave this method.
                    acknowledged = await TrySendCommand(args);
                    sendCount++;
                    resend = false;
                    sinceSend.Restart();
                }

                // A null status (failed read) leaves resend false, so resends are decided only
                // from successful reads.
                var status = await TryReadStatus(args);
                if (status is { } readStatus)
                {
                    lastStatus = readStatus;
                    if ((readStatus & expected) == expected) return ToStatusStrings(readStatus);

                    // Unacknowledged command writes are resent after a short grace period.
                    var resendDelay = acknowledged ? args.Timeout : UnacknowledgedCommandResendDelayMilliseconds;
                    // No resend happens while EraseInProgress is set, however long it has been
                    // since the last send.
                    resend =
                        (readStatus & BootStatusFlags.EraseInProgress) == 0 &&
                        sinceSend.ElapsedMilliseconds >= resendDelay;
                }

                await Task.Delay(StatusPollDelayMilliseconds, token);
            }
        }

        /// <summary>
        /// True if the write went through, false on a transient failure; any other exception
        /// propagates.
        /// </summary>
        private static async Task<bool> TrySendCommand(BootCommandEventArgs args)
        {
            try
            {
                await WriteAddress(args.Protocol, (ushort)args.Command, args.Addresses.GetAddress("Команды"));
                return true;
            }
            catch (Exception ex) when (IsTransientFailure(ex))
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the read fails transiently or cannot be decoded. Otherwise it answers
        /// a WaitKey request, ignoring transient write failures, and publishes the decoded texts.
        /// </summary>
        protected static async Task<BootStatusFlags?> TryReadStatus(CommandEventArgs args)
        {
            var (status, ex) = await ReadAddress<short>(args.Protocol, args.Addresses.GetAddress("Статус"));
            if (ex != null) return null;
            // The ushort step keeps a negative register value from sign-extending into a wider
            // flags type; for example, -32768 becomes 0x8000.
            var bootStatus = (BootStatusFlags)(ushort)status;
            if ((bootStatus & BootStatusFlags.WaitKey) == BootStatusFlags.WaitKey)
            {
                try
                {
                    // The key's byte order follows !StupidCanFlag, the same choice WriteCommand
                    // makes.
                    await WriteAddress(args.Protocol, WaitKey, args.Addresses.GetAddress("Ключ"), !args.StupidCanFlag);
                }
                catch (Exception writeException) when (IsTransientFailure(writeException)) { }
            }
            StatusChangedSubject.OnNext(ToStatusStrings(bootStatus));
            return bootStatus;
        }

        /// <summary>
        /// A status equal to NoDefinition gives that text alone. Otherwise every other flag with
        /// all bits present is listed in enum order, and a status matching none gives an empty
        /// list.
        /// </summary>
        private static List<string> ToStatusStrings(BootStatusFlags status)
        {
            if (status == BootStatusFlags.NoDefinition)
                return [StatusBitsList[BootStatusFlags.NoDefinition]];

            var statusStrings = new List<string>();
            foreach (BootStatusFlags flag in Enum.GetValues(typeof(BootStatusFlags)))
            {
                if (flag != BootStatusFlags.NoDefinition && (status & flag) == flag)
                    statusStrings.Add(StatusBitsList[flag]);
            }
            return statusStrings;
        }

        /// <summary>
        /// Writes the value, then reads the same address back in the same byte order. Write
        /// failures throw instead of coming back in the tuple.
        /// </summary>
        protected static async Task<(T data, Exception ex)> ReadWriteAddress<T>(IApplicationProtocol protocol, T data, ushort address, int timeout,
            bool isBigEndian = true) where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>
        {
            await WriteAddress(protocol, data, address, isBigEndian);
            return await ReadAddress<T>(protocol, address, isBigEndian);
        }

        /// <summary>
        /// Pads an odd length with one zero byte, so 5 bytes become 6 (three registers), then hands
        /// the write result to ThrowIfFailed. Runs synchronously and returns a completed task.
        /// </summary>
        protected static Task WriteData(IApplicationProtocol protocol, IEnumerable<byte> data, ushort address)
        {
            // Reuses the caller's array when data already is one; Array.Resize then makes a padded
            // copy, leaving the caller's array untouched.
            var buffer = data as byte[] ?? data.ToArray();
            if (buffer.Length % 2 != 0)
            {
                Array.Resize(ref buffer, buffer.Length + 1);
            }
            protocol.WriteMultipleRegisters(address, buffer).ThrowIfFailed();
            return Task.CompletedTask;
        }

        protected static Task<IEnumerable<byte>> ReadData(IApplicationProtocol protocol, int bytesCount, ushort address)
        {
            // Rounds an odd byte count up to whole registers: 7 bytes become 8, read as 4
            // registers.
            if (bytesCount % 2 != 0) bytesCount++;
            return Task.FromResult<IEnumerable<byte>>(protocol.ReadHoldingRegisters(address, (ushort)(bytesCount >> 1)));
        }

        /// <summary>
        /// Serializes in the chosen byte order and writes whole registers; a one-byte value gets a
        /// trailing zero byte.
        /// </summary>
        protected static Task WriteAddress<T>(IApplicationProtocol protocol, T data, ushort address, bool isBigEndian = true)
            where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>
        {
            var buffer = SerializeToBytes(data, isBigEndian);
            if (buffer.Length % 2 != 0)
                Array.Resize(ref buffer, buffer.Length + 1);
            protocol.WriteMultipleRegisters(address, buffer).ThrowIfFailed();
            return Task.CompletedTask;
        }

        protected static Task<(T Value, Exception Exception)> ReadAddress<T>(IApplicationProtocol protocol, ushort address, bool isBigEndian = true)
            where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>
        {
            // Rounds T's size up to registers: byte and short need 1, int and float 2, double 4.
            var regCount = (ushort)((Marshal.SizeOf<T>() + 1) / 2);
            // Brief read faults and decoding failures come back in the tuple. Other exceptions
            // thrown by the read itself propagate to the caller.
            byte[] buffer;
            try
            {
                buffer = protocol.ReadHoldingRegisters(address, regCount);
            }
            catch (Exception ex) when (IsTransientFailure(ex))
            {
                return Task.FromResult((default(T), ex));
            }
            try
            {
                // Decoding errors arrive wrapped in InvalidOperationException and are returned in
                // the tuple here.
                return Task.FromResult((DeserializeFromBytes<T>(buffer, isBigEndian), (Exception)null));
            }
            catch (Exception ex)
            {
                return Task.FromResult((default(T), ex));
            }
        }

        /// <summary>
        /// Returns false on any exception, including the timeouts of this method, WaitStatuses and
        /// WriteCommand. Each inner call has its own args.Timeout and this token is checked only
        /// between calls, so the total wait can exceed args.Timeout.
        /// </summary>
        protected static async Task<bool> HasStatus(CommandEventArgs args, BootStatusFlags status)
        {
            using var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            tokenSource.CancelAfter(args.Timeout);
            try
            {
                IEnumerable<string> res;
                do
                {
                    token.ThrowIfCancellationRequested();
                    res = await WaitStatuses(args);
                }
                while (!res.Contains(StatusBitsList[status]));
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Reads status without sending anything by passing BootCommands.None to WriteCommand,
        /// repeating until a non-empty list arrives; cancellation from here or from WriteCommand
        /// propagates.
        /// </summary>
        protected static async Task<IEnumerable<string>> WaitStatuses(CommandEventArgs args)
        {
            using var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            tokenSource.CancelAfter(args.Timeout);
            string[] parts;
            do
            {
                token.ThrowIfCancellationRequested();
                parts = ((await WriteCommand(new BootCommandEventArgs(args, BootCommands.None))).ToArray());
            }
            while (!parts.Any());
            return parts;
        }

        /// <summary>
        /// The reverse of DeserializeFromBytes: the value's bytes in register order.
        /// </summary>
        private static byte[] SerializeToBytes<T>(T data, bool isBigEndian) where T : struct, IConvertible
        {
            // Byte and SByte go through ToInt64 with an unchecked cast, so sbyte -1 becomes 0xFF.
            // BitConverter yields host byte order, and the reverse below runs only when that
            // differs from the requested order. Example: ushort 0x0141 on a little-endian host
            // gives [0x41, 0x01], reversed to [0x01, 0x41] for big-endian.
            var bytes = Type.GetTypeCode(typeof(T)) switch
            {
                TypeCode.Byte or TypeCode.SByte => new[] { unchecked((byte)data.ToInt64(null)) },
                TypeCode.Int16 => BitConverter.GetBytes(data.ToInt16(null)),
                TypeCode.UInt16 => BitConverter.GetBytes(data.ToUInt16(null)),
                TypeCode.Int32 => BitConverter.GetBytes(data.ToInt32(null)),
                TypeCode.UInt32 => BitConverter.GetBytes(data.ToUInt32(null)),
                TypeCode.Int64 => BitConverter.GetBytes(data.ToInt64(null)),
                TypeCode.UInt64 => BitConverter.GetBytes(data.ToUInt64(null)),
                TypeCode.Single => BitConverter.GetBytes(data.ToSingle(null)),
                TypeCode.Double => BitConverter.GetBytes(data.ToDouble(null)),
                _ => throw new NotSupportedException($"Тип {typeof(T)} не поддерживается.")
            };
            if (BitConverter.IsLittleEndian == isBigEndian) Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// Reads T from the start of the buffer. Any failure, such as a buffer shorter than T or an
        /// unsupported type, is rethrown as InvalidOperationException with the original as inner
        /// exception.
        /// </summary>
        private static T DeserializeFromBytes<T>(byte[] buffer, bool isBigEndian) where T : struct
        {
            object data;
            try
            {
                switch (Type.GetTypeCode(typeof(T)))
                {
                    case TypeCode.Byte:
                        data = buffer[0];
                        break;
                    case TypeCode.SByte:
                        data = (sbyte)buffer[0];
                        break;
                    case TypeCode.Int16:
                        data = isBigEndian ? BinaryPrimitives.ReadInt16BigEndian(buffer) : BinaryPrimitives.ReadInt16LittleEndian(buffer);
                        break;
                    case TypeCode.UInt16:
                        data = isBigEndian ? BinaryPrimitives.ReadUInt16BigEndian(buffer) : BinaryPrimitives.ReadUInt16LittleEndian(buffer);
                        break;
                    case TypeCode.Int32:
                        data = isBigEndian ? BinaryPrimitives.ReadInt32BigEndian(buffer) : BinaryPrimitives.ReadInt32LittleEndian(buffer);
                        break;
                    case TypeCode.UInt32:
                        data = isBigEndian ? BinaryPrimitives.ReadUInt32BigEndian(buffer) : BinaryPrimitives.ReadUInt32LittleEndian(buffer);
                        break;
                    case TypeCode.Int64:
                        data = isBigEndian ? BinaryPrimitives.ReadInt64BigEndian(buffer) : BinaryPrimitives.ReadInt64LittleEndian(buffer);
                        break;
                    case TypeCode.UInt64:
                        data = isBigEndian ? BinaryPrimitives.ReadUInt64BigEndian(buffer) : BinaryPrimitives.ReadUInt64LittleEndian(buffer);
                        break;
                    case TypeCode.Single:
                        {
                            // Copies the first 4 bytes and reverses them only on a little-endian
                            // host asked for big-endian; a little-endian request is read as is.
                            // Double below does the same with 8 bytes.
                            var bs = buffer.AsSpan(0, 4).ToArray();
                            if (BitConverter.IsLittleEndian && isBigEndian) Array.Reverse(bs);
                            data = BitConverter.ToSingle(bs, 0);
                            break;
                        }
                    case TypeCode.Double:
                        {
                            var bs = buffer.AsSpan(0, 8).ToArray();
                            if (BitConverter.IsLittleEndian && isBigEndian) Array.Reverse(bs);
                            data = BitConverter.ToDouble(bs, 0);
                            break;
                        }
                    default:
                        throw new NotSupportedException($"Тип {typeof(T)} не поддерживается.");
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Ошибка десериализации.", ex);
            }
            // data holds a boxed value of exactly T's type, so this unboxing cast succeeds.
            return (T)data;
        }
    }
}
