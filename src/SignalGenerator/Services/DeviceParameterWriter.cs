/*
 * Passes a single numeric value for a device parameter to MViewer's parameter-write routine and
 * reports the outcome as a SignalWriteResult. Every outcome comes back as an already completed
 * task, including invalid input, a disconnected device and exceptions; nothing is thrown to the
 * caller.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using MViewer.SignalGenerator.Models;
using Parameter = MViewer.Классы.Устройство.Параметр.Parameter;

namespace MViewer.SignalGenerator.Services
{
    public sealed class DeviceParameterWriter
    {
        public const string DeviceNotConnectedMessage = "Устройство не подключено.";

        /// <summary>
        /// Checks run in a fixed order: null parameter, then cancellation, then the device
        /// connection. The value is written only when all three pass, and cancellation is checked
        /// once, before the write.
        /// </summary>
        public Task<SignalWriteResult> EnqueueWriteAsync(Parameter? parameter, double value, CancellationToken cancellationToken)
        {
            if (parameter is null)
            {
                return Task.FromResult(new SignalWriteResult(SignalWriteStatus.Rejected, "Параметр не задан."));
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromResult(new SignalWriteResult(SignalWriteStatus.Rejected, "Генерация остановлена."));
            }

            var device = ResolveDevice(parameter);
            // A missing device, a missing connection, or a connection whose HasCheckedConnect is
            // false or null all produce the not-connected result.
            if (device?.Connection?.HasCheckedConnect != true)
            {
                return Task.FromResult(new SignalWriteResult(SignalWriteStatus.Rejected, DeviceNotConnectedMessage));
            }

            try
            {
                // Invariant culture keeps a decimal point whatever the UI locale, so 2.5 is passed
                // as "2.5" and not "2,5". Enqueued is reported as soon as this call returns
                // without throwing.
                MViewer.MainWindow.Записать_значение_параметра(parameter,
                    value.ToString(CultureInfo.InvariantCulture), true);
                return Task.FromResult(new SignalWriteResult(
                    SignalWriteStatus.Enqueued,
                    "Значение записано через очередь записи MViewer."));
            }
            catch (Exception ex)
            {
                // Any exception from the write becomes a Rejected result that carries the
                // exception's message.
                return Task.FromResult(new SignalWriteResult(SignalWriteStatus.Rejected, ex.Message));
            }
        }

        /// <summary>
        /// Uses the parameter's device number as an index into the application's device list; a
        /// negative or out-of-range index or a null list gives null.
        /// </summary>
        private static MViewer.Классы.Устройство.Устройство? ResolveDevice(Parameter parameter)
        {
            var devices = MViewer.Классы.Приложение.Данные.Устройства;
            if (parameter is null || devices is null)
            {
                return null;
            }

            var index = parameter.Номер_устройства;
            return index >= 0 && index < devices.Count
                ? devices[index]
                : null;
        }
    }
}
