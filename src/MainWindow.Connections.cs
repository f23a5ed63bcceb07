/*
 * Runs the background read and write workers of the main window. The read worker loops while
 * parameter updating is on. Each pass splits the pending read parameters by device, sorts them by
 * address, chains address-adjacent ones into groups, polls each group through a PollingService,
 * then stores per-parameter error text, collects bytes for the log and updates counters. The write
 * worker drains the queue of parameters to write one at a time. Both workers share the Данные
 * flags: reading waits while a write is running or exchange is paused, and Идёт_чтение /
 * Идёт_запись mark the active exchange.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using MViewer.Design.Styles.Controls;
using MViewer.LogService;
using MViewer.Protocols.Common.Mapping;
using MViewer.Классы.Журнал;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer
{
    public partial class MainWindow
    {
		/// <summary>
		/// Polls one group, taking the device from the group's first parameter. It returns silently
		/// when that device index is out of range, the connection is unchecked or there is no
		/// protocol. Each request key is the parameter's index in the group as an invariant string,
		/// so results are matched back by position.
		/// </summary>
		private void Считать_группу(List<Читаемый_Записываемый_параметр> группа, ref List<Лог_MViewer.Логируемый_параметр> Логируемые_параметры, ref double Процент, double Сто_процентов)
		{
			if (группа == null || группа.Count == 0 || Данные.Устройства == null)
			{
				return;
			}

			Parameter? interactiveParameter = группа[0]?.Параметр;
			Устройство device;
			MViewer.Services.Protocols.IApplicationProtocol protocol;

			if (interactiveParameter == null
				|| interactiveParameter.Номер_устройства < 0
				|| interactiveParameter.Номер_устройства >= Данные.Устройства.Count)
			{
				return;
			}

			device = Данные.Устройства[interactiveParameter.Номер_устройства];
			ConnectionViewModel? connection = device?.Connection;
			if (device == null || connection == null || !connection.HasCheckedConnect)
			{
				return;
			}

			protocol = connection.Protocol;
			if (protocol == null)
			{
				return;
			}

			// The address map holds every parameter of the device that has a valid range, not only
			// this group's. If none qualify, the group is not polled at all.
			var map = device.Параметры
				.Select(Преобразовать_в_диапазон)
				.Where(range => range.HasValue)
				.Select(range => range.Value)
				.ToArray();

			var pollingParameters = new List<MViewer.Services.Protocols.PollingParameter>();
			for (int parameterIndex = 0; parameterIndex < группа.Count; parameterIndex++)
			{
				// A parameter without a usable address gets the "Нет адреса" text and the
				// UnsupportedAddress kind, and is left out of the request. The other parameters
				// are still polled.
				Parameter parameter = группа[parameterIndex]?.Параметр!;
				string key = parameterIndex.ToString(CultureInfo.InvariantCulture);
				DeviceAddressRange? range = Преобразовать_в_диапазон(parameter);
				if (parameter == null || !range.HasValue)
				{
					if (parameter != null)
					{
						parameter.Ошибка_связи = "Нет адреса";
						parameter.Вид_ошибки_связи = MViewer.Services.Protocols.CommunicationErrorKind.UnsupportedAddress;
					}

					continue;
				}

				pollingParameters.Add(new MViewer.Services.Protocols.PollingParameter(
					key,
					range.Value.StartAddress,
					range.Value.RegisterCount));
			}

			if (pollingParameters.Count == 0 || map.Length == 0)
			{
				return;
			}

			// This can block for a long time, so cancellation is checked again afterwards, before
			// any exchange starts.
			Ожидать_завершения_других_процессов(connection);

			if (Поток_чтения == null || Поток_чтения.CancellationPending)
			{
				return;
			}

			// Идёт_чтение covers only the Poll call. The finally block clears it even when Poll
			// throws; the exception then reaches the per-group catch in Цикл_чтения_параметров.
			Данные.Идёт_чтение = true;
			MViewer.Services.Protocols.PollingBatchResult poll;
			try
			{
				var service = new MViewer.Services.Protocols.PollingService();
				// The merge limit is half of MaxReadBytes, with at least one register: 250 bytes
				// gives 125 registers, and 1 byte gives 0, raised to 1. The success-rate callback
				// reads the session metrics when the transport is a DeviceSession, and returns 1
				// otherwise.
				poll = service.Poll(
					protocol.CommunicationProtocol!,
					new DeviceAddressMap(map),
					pollingParameters,
					() =>
					{
						return connection.TransportClient is MViewer.Protocols.Common.Transport.DeviceSession session
							? session.Metrics.LogicalOperationSuccessRate
							: 1;
					},
					maximumMergedRegisters: (ushort)Math.Max(1, connection.Properties.MaxReadBytes / 2));
			}
			finally
			{
				Данные.Идёт_чтение = false;
			}

			Обновить_метрики_открытой_карты(poll);

			// Each parameter adds Размер entries to the log buffer, taken from its data on success
			// or filled with nulls on failure or a missing result. This keeps later parameters at
			// their expected offsets. A parameter whose size does not parse adds nothing.
			var valuesForLog = new List<byte?>();
			for (int parameterIndex = 0; parameterIndex < группа.Count; parameterIndex++)
			{
				Parameter parameter = группа[parameterIndex]?.Параметр!;
				if (parameter == null || !int.TryParse(parameter.Размер?.Текущий_элемент, out int parameterRegisterCount) || parameterRegisterCount <= 0)
				{
					continue;
				}

				string key = parameterIndex.ToString(CultureInfo.InvariantCulture);
				if (!poll.Parameters.TryGetValue(key, out MViewer.Services.Protocols.PollingParameterResult? parameterResult))
				{
					valuesForLog.AddRange(Enumerable.Repeat<byte?>(null, parameterRegisterCount));
					continue;
				}

				parameter.Ошибка_связи = MViewer.Services.Protocols.CommunicationErrorFormatter.Format(
					parameterResult.Error,
					connection.Properties.ConnectionTimeout,
					MViewer.Properties.Settings.Default.FullModbusErrorNames);
				parameter.Вид_ошибки_связи = MViewer.Services.Protocols.CommunicationErrorFormatter.Classify(parameterResult.Error);

				if (parameterResult.IsSuccess)
				{
					valuesForLog.AddRange(parameterResult.Data.Take(parameterRegisterCount).Select(value => (byte?)value));
				}
				else
				{
					valuesForLog.AddRange(Enumerable.Repeat<byte?>(null, parameterRegisterCount));
				}

				// Progress advances only for non-continuous parameters, and only in read-all mode.
				if (!группа[parameterIndex].Непрерывно && device.СчитатьЗаписатьВсё?.Режим == Режим_записи_чтения.Считать_всё)
				{
					Инкремент_прогресса(device, ref Процент, Сто_процентов);
				}
			}

			// Reports the exception of the first failed result, or null when every result
			// succeeded.
			connection.ReportPollingResult(poll.Parameters.Values.FirstOrDefault(item => !item.IsSuccess)?.Error?.Exception);

			Заполнить_значения_считанных_параметров(
				группа,
				valuesForLog.ToArray(),
				ref Логируемые_параметры);

			// The device's request pause is applied after each group, including ones that failed.
			Thread.Sleep(connection.Properties.RequestPause);
		}

		/// <summary>
		/// Counts one success or failure per batch, not per parameter. Batch time is recorded only
		/// when all parameters succeeded and the duration is positive. An empty batch changes
		/// nothing.
		/// </summary>
		private static void Обновить_метрики_открытой_карты(MViewer.Services.Protocols.PollingBatchResult poll)
		{
			if (poll == null || poll.Parameters.Count == 0)
			{
				return;
			}

			bool allParametersSucceeded = poll.Parameters.Values.All(result => result.IsSuccess);
			if (allParametersSucceeded && poll.Duration > TimeSpan.Zero)
			{
				Обновить_время_пакета(0, poll.Duration.Ticks);
			}

			Инкремент_удачных_неудачных_посылок(allParametersSucceeded);
		}

		/// <summary>
		/// Размер is a byte count, rounded up to 16-bit registers: 5 bytes give 3 registers.
		/// Parsing Адрес as ushort rejects negative addresses and those above 65535. A range ending
		/// past the register space returns null: address 65534 with 3 registers reaches 65537,
		/// which is over 0x10000.
		/// </summary>
		private static DeviceAddressRange? Преобразовать_в_диапазон(Parameter? parameter)
		{
			if (parameter == null
				|| !ushort.TryParse(parameter.Адрес, out ushort address)
				|| !int.TryParse(parameter.Размер?.Текущий_элемент, out int length)
				|| length <= 0)
			{
				return null;
			}

			int registerCount = (length + 1) / 2;
			if (registerCount > ushort.MaxValue || address + registerCount > 0x10000)
			{
				return null;
			}

			return new DeviceAddressRange(address, (ushort)registerCount);
		}

		/// <summary>
		/// Drops the skipped continuous parameters, then groups the rest by device number;
		/// parameters with no device number share the null key. Returns null when there are no
		/// devices or no skip list.
		/// </summary>
		private List<IGrouping<int?, Читаемый_Записываемый_параметр>>? Группы_считываемых_параметров_одного_устройства()
		{
			if (Данные.Устройства == null)
			{
				return null;
			}

			var Пропускаемые_параметры = Пропускаемые_непрерывные_параметры();
			if (Пропускаемые_параметры == null)
			{
				return null;
			}

			return Данные.Считываемые_параметры
				.Except(Пропускаемые_параметры)
				.GroupBy(параметр => параметр?.Параметр?.Номер_устройства)
				.ToList();
		}

		/// <summary>
		/// Adjacent means the previous address plus half the previous size equals the current
		/// address. Address 10 with size 4 links to 12. The division is integer, so size 3 at 10
		/// links to 11.
		/// </summary>
		private bool Текущий_параметр_относится_к_группе(Читаемый_Записываемый_параметр? предыдущий, Читаемый_Записываемый_параметр? текущий)
		{
			if (int.TryParse(предыдущий?.Параметр?.Адрес, out int Адрес_предыдущего)
				&& int.TryParse(текущий?.Параметр?.Адрес, out int Адрес_текущего)
				&& int.TryParse(предыдущий?.Параметр?.Размер?.Текущий_элемент, out int Размер_предыдущего))
			{
				return Адрес_предыдущего + Размер_предыдущего / 2 == Адрес_текущего;
			}

			return false;
		}

		/// <summary>
		/// Walks the sorted list from index 1 and compares each entry with the one before it. An
		/// adjacent entry joins the open group; otherwise the open group is closed and a new one
		/// starts. The last open group is left in новая_группа, for the caller to add.
		/// </summary>
		private void Цикл_заполнения_новых_групп_считываемых_параметров(List<Читаемый_Записываемый_параметр> параметры, ref List<Читаемый_Записываемый_параметр> новая_группа, ref List<List<Читаемый_Записываемый_параметр>> Новые_группы)
		{
			if (параметры == null || параметры.Count <= 1 || новая_группа == null)
			{
				return;
			}

			for (int индекс = 1; индекс < параметры.Count; индекс++)
			{
				var текущий = параметры[индекс];
				if (текущий == null)
				{
					continue;
				}

				if (Текущий_параметр_относится_к_группе(параметры[индекс - 1], текущий))
				{
					новая_группа.Add(текущий);
				}
				else
				{
					if (новая_группа.Count > 0)
					{
						Новые_группы?.Add(новая_группа);
					}

					новая_группа = new List<Читаемый_Записываемый_параметр> { текущий };
				}
			}
		}

		/// <summary>
		/// Only parameters whose address parses as an integer are kept, sorted numerically. The
		/// lowest one seeds the first group. Example: addresses 10 (size 4), 12 and 20 become the
		/// groups [10, 12] and [20].
		/// </summary>
		private void Добавить_новые_группы_из_параметров_группы_устройства(IGrouping<int?, Читаемый_Записываемый_параметр> группа, ref List<List<Читаемый_Записываемый_параметр>> Новые_группы)
		{
			if (группа == null || !группа.Any())
			{
				return;
			}

			var Упорядоченные_параметры = группа
				.Where(парам => !string.IsNullOrWhiteSpace(парам?.Параметр?.Адрес) && int.TryParse(парам!.Параметр!.Адрес, out _))
				.OrderBy(параметр => int.Parse(параметр.Параметр!.Адрес))
				.ToList();
			if (Упорядоченные_параметры.Count == 0)
			{
				return;
			}

			var новая_группа = new List<Читаемый_Записываемый_параметр> { Упорядоченные_параметры[0] };
			if (Упорядоченные_параметры.Count == 1)
			{
				Новые_группы?.Add(новая_группа);
				return;
			}

			Цикл_заполнения_новых_групп_считываемых_параметров(Упорядоченные_параметры, ref новая_группа, ref Новые_группы);
			if (новая_группа != null && новая_группа.Count > 0)
			{
				Новые_группы?.Add(новая_группа);
			}
		}

		/// <summary>
		/// Per-device groups are built separately and then joined, so one group never mixes
		/// devices.
		/// </summary>
		private List<List<Читаемый_Записываемый_параметр>>? Разбить_считываемые_параметры_по_группам()
		{
			var Группы_параметров_одного_устройства = Группы_считываемых_параметров_одного_устройства();
			if (Группы_параметров_одного_устройства == null)
			{
				return null;
			}

			List<List<Читаемый_Записываемый_параметр>> Новые_группы = new();
			foreach (var Группа in Группы_параметров_одного_устройства)
			{
				Добавить_новые_группы_из_параметров_группы_устройства(Группа, ref Новые_группы);
			}
			return Новые_группы;
		}

		/// <summary>
		/// Progress starts at -1, and the whole read list is 100 percent. The snapshot taken before
		/// reading decides what is removed afterwards. Parameters added during the pass, and
		/// continuous ones, stay for the next pass; null entries are dropped.
		/// </summary>
		private void Цикл_чтения_параметров(ref DoWorkEventArgs e, out List<Лог_MViewer.Логируемый_параметр> Логируемые_параметры)
		{
			var Процент = -1.0;
			Логируемые_параметры = new List<Лог_MViewer.Логируемый_параметр>();

			if (Данные.Считываемые_параметры == null)
			{
				return;
			}

			var requestedParameters = new HashSet<Читаемый_Записываемый_параметр>(Данные.Считываемые_параметры.ToList());
			var Новые_группы = Разбить_считываемые_параметры_по_группам();
			if (Новые_группы == null || Новые_группы.Count == 0)
			{
				return;
			}

			double Сто_процентов = Convert.ToDouble(Данные.Считываемые_параметры.Count);
			int i = 0;

			while (i < Новые_группы.Count)
			{
				var группа = Новые_группы[i];
				if (группа != null)
				{
					try
					{
						// The exit check runs before every group, so a stop request ends the pass
						// between groups, not inside one.
						if (Выход_из_цикла_чтения_параметров(ref e))
						{
							break;
						}

						Считать_группу(группа, ref Логируемые_параметры, ref Процент, Сто_процентов);
					}
					catch (Exception ex)
					{
						// A failed group is logged and the pass moves on to the next group,
						// keeping the log values gathered so far.
						Logger.Error($"Не удалось считать группу параметров. Исключение: {ex}");
					}
				}

				i++;
			}

			if (Данные.Считываемые_параметры.Count > 0)
			{
				Данные.Считываемые_параметры.RemoveAll(
					параметр => параметр is null
						|| (!параметр.Непрерывно && requestedParameters.Contains(параметр)));
			}
		}

		/// <summary>
		/// Graph updating is switched off first. Log parameters are then added to the read list, so
		/// one pass reads both. The log is written only after the pass, followed by the graph and
		/// the client reply.
		/// </summary>
		private void Выполнить_чтение_параметров(ref DoWorkEventArgs e)
		{
			if (Данные.Считываемые_параметры == null || Данные.Состояние_приложения == null
				|| Данные.Устройства == null || e == null)
			{
				return;
			}

			if (Данные.Данные_графика != null)
			{
				Данные.Данные_графика.Обновление_графика = false;
			}

			Добавить_параметры_лога_в_считываемые();
			Цикл_чтения_параметров(ref e, out var Логируемые_параметры);
			Записать_массив_параметров_в_лог(Логируемые_параметры);
			Обновить_график();
			Ответить_клиенту_после_чтения();
		}

		/// <summary>
		/// When there are no devices, or every device has no connection or a Default LED, counters
		/// are reset and the loop idles for 100 ms instead of polling. Buffer mode runs the
		/// oscilloscope instead of reading parameters. When the exit condition holds, updating is
		/// turned off, which ends this loop.
		/// </summary>
		private void Цикл_потока_чтения(ref DoWorkEventArgs e)
		{
			while (Данные.Обновление_параметров && Данные.Состояние_приложения != null
				&& Поток_чтения != null && !Поток_чтения.CancellationPending && e != null)
			{
				if (Данные.Устройства == null || Данные.Устройства.Count == 0
					|| Данные.Устройства.All(устройство => устройство?.Connection is not { } connection
						|| connection.LedState == LedState.Default))
				{
					Сброс_количества_удачных_посылок_и_времени_пакета();
					Thread.Sleep(100);
				}
				else
				{
					if (!Данные.Состояние_приложения.Работает_буфер)
					{
						Выполнить_чтение_параметров(ref e);
					}
					else
					{
						Работа_работа_осциллографа();
					}

					if (Поток_чтения != null && Поток_чтения.CancellationPending && e != null)
					{
						e.Cancel = true;
					}

					if (Условие_выхода_из_потока_чтения())
					{
						Данные.Обновление_параметров = false;
						Logger.Debug("Обновление параметров выключено");
					}
				}
			}
		}

		/// <summary>
		/// Waits MaxReportedFailures before the first check, then marks the run cancelled if a stop
		/// was already requested.
		/// </summary>
		private void Поток_чтения_DoWork(object? sender, DoWorkEventArgs? e)
		{
			Thread.Sleep(MaxReportedFailures);
			if (e == null || Поток_чтения == null)
			{
				return;
			}

			if (Поток_чтения.CancellationPending)
			{
				e.Cancel = true;
				return;
			}

			Logger.Debug("Запущен поток чтения");
			Цикл_потока_чтения(ref e);
		}

		/// <summary>
		/// Read-all/write-all is closed with true for the read side. The worker restarts itself
		/// when updating is still on and it is idle; otherwise counters are reset.
		/// </summary>
		private void Поток_чтения_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs? e)
		{
			Окончание_процесса_Считать_Записать_всё(true);
			if (e?.Error is Exception error)
			{
				Logger.Error($"Поток чтения параметров аварийно завершён. Исключение: {error}");
			}

			if (Данные.Обновление_параметров && Поток_чтения != null && !Поток_чтения.IsBusy)
			{
				Поток_чтения.RunWorkerAsync();
			}
			else
			{
				Logger.Debug("Поток чтения завершён");
				Сброс_количества_удачных_посылок_и_времени_пакета();
			}
		}

		/// <summary>
		/// Clears the reading flag and counts one failed exchange, so an error does not leave the
		/// read marked as running.
		/// </summary>
		private static void Ошибка_чтения_байт(Exception ex)
		{
			Logger.Error("Ошибка чтения байт: " + ex?.Message);
			Данные.Идёт_чтение = false;
			Инкремент_удачных_неудачных_посылок(false);
		}

		/// <summary>
		/// Sleeps in steps of the larger of RequestPause and MaxReportedFailures. It stops waiting
		/// as soon as the read worker is gone or cancellation is requested.
		/// </summary>
		private void Ожидать_завершения_других_процессов(ConnectionViewModel settings)
		{
			while (Поток_чтения is { CancellationPending: false }
				   && (Данные.Обмен_приостановлен || Данные.Идёт_запись))
			{
				Thread.Sleep(Math.Max(settings.Properties.RequestPause, MaxReportedFailures));
			}
		}

		/// <summary>
		/// In write-all mode, progress advances before the attempt, so it also counts parameters
		/// that fail. The write is tried only when Шрифт is set. The parameter is unfrozen, and the
		/// queue's first item is removed, whatever the outcome.
		/// </summary>
		private void Однократная_запись_параметра(Устройство Выбранное_устройство, Parameter? Текущий_параметр, ref double Процент, double Сто_процентов)
		{
			if (Данные.Записываемые_параметры == null || Данные.Записываемые_параметры.Count <= 0 || Выбранное_устройство == null)
			{
				return;
			}

			if (Выбранное_устройство.СчитатьЗаписатьВсё is { Режим: Режим_записи_чтения.Записать_всё })
			{
				Инкремент_прогресса(Выбранное_устройство, ref Процент, Сто_процентов);
			}

			if (Текущий_параметр?.Шрифт != null)
			{
				Попытка_записи_параметра(Выбранное_устройство, Текущий_параметр);
			}

			if (Текущий_параметр != null)
			{
				Текущий_параметр.Заморожена = false;
			}

			Данные.Записываемые_параметры.Remove(Данные.Записываемые_параметры.First());
		}

		/// <summary>
		/// When the queue is empty, the state is null or there is no parameter, only the log entry
		/// is made. The parameter is not unfrozen and no failure is counted.
		/// </summary>
		private static void Ошибка_потока_записи_параметров(Exception? ex, Parameter? текущий_параметр)
		{
			Logger.Error($"Ошибка записи параметра: {ex}.");
			if (Данные.Записываемые_параметры == null || Данные.Записываемые_параметры.Count == 0
				|| Данные.Состояние_приложения == null || текущий_параметр == null)
			{
				return;
			}

			текущий_параметр.Заморожена = false;
			Инкремент_удачных_неудачных_посылок(false);
			Данные.Идёт_запись = false;
		}

		/// <summary>
		/// A failed write in write-all mode stores its error text under the parameter. The head of
		/// the queue is then removed so the loop moves on. When the write condition fails, the head
		/// is dropped without writing. The request pause follows every attempt.
		/// </summary>
		private void Итерация_цикла_записи_параметров(ref double Процент, double Сто_процентов)
		{
			if (Условие_записи_цикла_чтения_параметров(out Устройство Выбранное_устройство, out Parameter? Текущий_параметр))
			{
				try
				{
					Однократная_запись_параметра(Выбранное_устройство, Текущий_параметр, ref Процент, Сто_процентов);
				}
				catch (Exception ex)
				{
					if (Выбранное_устройство.СчитатьЗаписатьВсё?.Режим == Режим_записи_чтения.Записать_всё)
					{
						BatchWriteErrors[Текущий_параметр!] = DescribeWriteError(ex);
					}

					Ошибка_потока_записи_параметров(ex, Текущий_параметр);
					if (Данные.Записываемые_параметры != null && Данные.Записываемые_параметры.Count > 0)
					{
						Данные.Записываемые_параметры.RemoveAt(0);
					}
				}

				Thread.Sleep(Выбранное_устройство.Connection.Properties.RequestPause);
			}
			else if (Данные.Записываемые_параметры != null && Данные.Записываемые_параметры.Count > 0)
			{
				Данные.Записываемые_параметры.RemoveAt(0);
			}
		}

		/// <summary>
		/// Runs until the queue is empty or cancellation is requested; the queue shrinks by one
		/// each iteration.
		/// </summary>
		private void Цикл_записи_параметров(ref DoWorkEventArgs e, ref double Процент, double Сто_процентов)
		{
			while (Данные.Записываемые_параметры != null && Данные.Записываемые_параметры.Count > 0
				&& Поток_записи != null && e != null)
			{
				if (Поток_записи.CancellationPending)
				{
					return;
				}

				Итерация_цикла_записи_параметров(ref Процент, Сто_процентов);
			}
		}

		/// <summary>
		/// Сто_процентов is fixed at the queue length when the worker starts.
		/// </summary>
		private void Поток_записи_DoWork(object? sender, DoWorkEventArgs? e)
		{
			Thread.Sleep(MaxReportedFailures);
			if (e == null || Поток_записи == null)
			{
				return;
			}

			if (Данные.Записываемые_параметры != null && Данные.Записываемые_параметры.Count > 0
				&& Данные.Состояние_приложения != null)
			{
				double Сто_процентов = Convert.ToDouble(Данные.Записываемые_параметры.Count);
				double Процент = -1.0;
				Цикл_записи_параметров(ref e, ref Процент, Сто_процентов);
			}
		}

		/// <summary>
		/// Counters are reset only when the read worker is idle, so a running read keeps its
		/// statistics.
		/// </summary>
		private void Поток_записи_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs? e)
		{
			Данные.Идёт_запись = false;
			Окончание_процесса_Считать_Записать_всё(false);
			Logger.Debug("Поток записи завершён");

			if (Поток_чтения != null && !Поток_чтения.IsBusy)
			{
				Сброс_количества_удачных_посылок_и_времени_пакета();
			}
		}

		/// <summary>
		/// Формирует массив байт для записи в параметр, если его длина совпадает с размером параметра.
		/// </summary>
		private byte[]? Массив_записи_параметра(Parameter Текущий_параметр, ConnectionViewModel? Настройки_устройства)
		{
			// Example: a Размер of "4" needs exactly 4 bytes. A size that does not parse as short,
			// or a negative device number, also returns null.
			if (Настройки_устройства == null || !Настройки_устройства.HasCheckedConnect)
			{
				return null;
			}

			var bytes = Байты_для_записи(Текущий_параметр, Настройки_устройства);
			if (bytes == null
				|| Текущий_параметр?.Размер is not { Текущий_элемент: { Length: > 0 } текущий_элемент }
				|| !short.TryParse(текущий_элемент, out short byteCount)
				|| bytes.Length != byteCount
				|| Текущий_параметр.Номер_устройства < 0)
			{
				return null;
			}

			return bytes;
		}

		/// <summary>
		/// Logs only when there is an exception, but always clears the writing flag and counts one
		/// failure.
		/// </summary>
		private static void Отчёт_об_ошибке_записи(string? название_параметра, Exception? ex)
		{
			if (ex is not null)
			{
				Logger.Error($"Не удалось записать регистры параметра {название_параметра}. Ошибка: {ex}");
			}

			Данные.Идёт_запись = false;
			Инкремент_удачных_неудачных_посылок(false);
		}
	}
}
