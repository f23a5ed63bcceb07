/*
 * Converts a parameter value typed by the user into register bytes, writes them to the parameter's
 * device, and handles the connection, statistics and client-reply steps around that write.
 * Байты_для_записи picks a DEC, HEX or BIN path from the parameter's display kind. HEX and BIN
 * either pass through the DEC path or build bytes directly. Форматированная_запись then chooses an
 * encoder by value format, and Порядок_байт rearranges the result into register order.
 * Запись_регистров raises the shared Данные.Идёт_запись flag, waits for reading to pause, sends
 * WriteMultipleRegisters and updates the timing and success counters. Failure text is left in
 * _parameterWriteError for the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Классы.Сервер;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Приложение;
using MViewer.Design.Styles.Controls;
using MViewer.Connection.Views;
using MViewer.Connection.ViewModels;
using MViewer.Protocols.Common.Events;
using MViewer.Services;
using MViewer.Services.Protocols;
using MViewer.LogService;

namespace MViewer
{
	/// <summary>
	/// Представляет окно, отображающее графический интерфейс информационно-управляющей системы
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
				/// <summary>
				/// Gets the bytes from Массив_записи_параметра and passes them to Запись_регистров.
				/// It returns true only when the protocol reports success. Every failure path
				/// leaves a reason in _parameterWriteError.
				/// </summary>
				private bool Запись_параметров(Parameter текущий_параметр, ConnectionViewModel Настройки_устройства)
		{
			var byteArray = Массив_записи_параметра(текущий_параметр, Настройки_устройства);
			if (byteArray is null)
			{
				// A null byte array is explained only by the connection state: a missing or
				// unchecked connection is reported as no connection, and anything else as a
				// data-preparation failure.
				_parameterWriteError = Настройки_устройства == null || !Настройки_устройства.HasCheckedConnect
					? "Нет подключения"
					: "Не удалось подготовить данные для записи (значение, формат или размер)";
				return false;
			}

			try
			{
				return Запись_регистров(текущий_параметр, byteArray, Настройки_устройства);
			}
			catch (Exception ex)
			{
				// Exceptions from the write become the shared error text and are reported under
				// the parameter's name, and the method falls through to return false.
				_parameterWriteError = DescribeWriteError(ex);
				if (текущий_параметр != null)
					Отчёт_об_ошибке_записи(текущий_параметр.Название, ex);
			}

			return false;
		}

		/// <summary>
		/// Rearranges an encoded value into register order according to the parameter's size and
		/// byte-order setting. Input shorter than four bytes, or a parameter with no size, yields
		/// null. Sizes other than 2, 4 and 6, and a 4 or 6 size with no byte-order setting, return
		/// the input array unchanged.
		/// </summary>
		public byte[] Порядок_байт(Parameter текущий_параметр, byte[] Предв_массив)
		{
			if (Предв_массив == null || Предв_массив.Length <= 3)
				return null;

			if (текущий_параметр?.Размер == null)
				return null;

			// Worked example for size 4 with input {A,B,C,D}: order "Прямой" swaps the 16-bit
			// words into {C,D,A,B}, and any other order copies {A,B,C,D}. Size 2 keeps only {C,D}.
			// Size 6 reads indexes up to 5, so it needs at least six input bytes.
			return текущий_параметр.Размер.Текущий_элемент switch
			{
				"2" => new byte[] { Предв_массив[2], Предв_массив[3] },
				"4" when текущий_параметр.Порядок_байт != null && текущий_параметр.Порядок_байт.Текущий_элемент == "Прямой"
					=> new byte[] { Предв_массив[2], Предв_массив[3], Предв_массив[0], Предв_массив[1] },
				"4" when текущий_параметр.Порядок_байт != null
					=> new byte[] { Предв_массив[0], Предв_массив[1], Предв_массив[2], Предв_массив[3] },
				"6" when текущий_параметр.Порядок_байт != null && текущий_параметр.Порядок_байт.Текущий_элемент == "Прямой"
					=> new byte[] { Предв_массив[4], Предв_массив[5], Предв_массив[2], Предв_массив[3], Предв_массив[0], Предв_массив[1] },
				"6" when текущий_параметр.Порядок_байт != null
					=> new byte[] { Предв_массив[0], Предв_массив[1], Предв_массив[2], Предв_массив[3], Предв_массив[4], Предв_массив[5] },
				_ => Предв_массив,
			};
		}

		/// <summary>
		/// ARRAY formats skip Порядок_байт because their bytes are already laid out by
		/// ArrayValueParser. Every other format is reordered.
		/// </summary>
		private byte[] Байты_для_записи_DEC(Parameter текущий_параметр, ConnectionViewModel Настройки_устройства, string строка)
		{
			var Предв_массив = Форматированная_запись(текущий_параметр, Настройки_устройства, строка);

			if (!текущий_параметр.Значение_и_формат.Формат.Текущий_элемент.Contains("ARRAY"))
				return Порядок_байт(текущий_параметр, Предв_массив);

			return Предв_массив;
		}
		/// <summary>
		/// HEX input is turned into a decimal string and reuses the DEC path. For example, "1F"
		/// becomes "31" and is then encoded by the parameter's format. IP and MAC strings are
		/// passed through unchanged, because their encoder parses hex components itself.
		/// </summary>
		private byte[] Байты_для_записи_HEX(Parameter текущий_параметр, ConnectionViewModel Настройки_устройства, string строка)
		{
			if (STR_или_UNION_в_HEX(текущий_параметр))
				return Байты_STR_UNION_из_HEX(текущий_параметр, строка);

			var десятичная_строка = текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "IP" ||
				текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "MAC"
					? строка
					: Convert.ToInt64(строка, 16).ToString();

			return Байты_для_записи_DEC(текущий_параметр, Настройки_устройства, десятичная_строка);
		}

		/// <summary>
		/// Байты записываемого HEX-значения STR/UNION. Введённое значение — полное
		/// содержимое регистра; байт-порядок применяется как обычно.
		/// </summary>
		private byte[] Байты_STR_UNION_из_HEX(Parameter текущий_параметр, string строка)
		{
			// Spaces are removed and an optional "0x" prefix is stripped in any case, so "0x 00
			// FF" is parsed as "00FF".
			var hex = строка.Replace(" ", "").Trim();
			if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				hex = hex.Substring(2);

			// The value must fit the register size of 1 to 4 bytes. For size 2 the accepted range
			// is 0 to 0xFFFF (65535). A hex string with the top bit set parses as a negative long
			// and is rejected by the value < 0 check.
			if (!long.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out long value)
				|| !int.TryParse(текущий_параметр.Размер?.Текущий_элемент, out int bytes)
				|| bytes <= 0 || bytes > 4
				|| value < 0 || value > (1L << (bytes * 8)) - 1)
			{
				Logger.Warn($"Значение «{строка}» параметра {текущий_параметр.Название} не является HEX-числом подходящего размера");
				return null;
			}

			return Порядок_байт(текущий_параметр, RegisterInt64.ToByteArray(value));
		}

		/// <summary>
		/// An empty string or "NONE" writes zero. Otherwise spaces are removed and the rest is
		/// parsed as a base-2 Int32, so "0000 0101" gives 5 before byte ordering.
		/// </summary>
		private byte[] Байты_для_записи_BIN(Parameter текущий_параметр, string строка)
		{
			byte[] Массив;
			if (!string.IsNullOrWhiteSpace(строка) && строка != "NONE")
				Массив = RegisterInt64.ToByteArray(Convert.ToInt32(строка.Replace(" ", ""), 2));
			else
				Массив = RegisterInt64.ToByteArray(0);

			return Порядок_байт(текущий_параметр, Массив);
		}

		/// <summary>
		/// Entry point for encoding. Only the first entry in Данные.Записываемые_параметры is used,
		/// and it must carry a non-blank string value. An unknown display kind yields null.
		/// </summary>
		private byte[] Байты_для_записи(Parameter текущий_параметр, ConnectionViewModel Настройки_устройства)
		{
			if (текущий_параметр?.Вид == null || string.IsNullOrWhiteSpace(текущий_параметр.Вид.Текущий_элемент) ||
			Данные.Записываемые_параметры == null || Данные.Записываемые_параметры.Count <= 0)
				return null;

			var должнаБытьОДнаЗапись = Данные.Записываемые_параметры.First();
			if (должнаБытьОДнаЗапись == null || string.IsNullOrWhiteSpace(должнаБытьОДнаЗапись.Строковое_значение))
				return null;

			try
			{
				var строка = должнаБытьОДнаЗапись.Строковое_значение;
				// ARRAY-значения параметра всегда разбираются как DEC.
				if (ArrayValueParser.IsArrayFormat(текущий_параметр.Значение_и_формат?.Формат?.Текущий_элемент))
					return Байты_для_записи_DEC(текущий_параметр, Настройки_устройства, строка);

				return текущий_параметр.Вид.Текущий_элемент switch
				{
					"DEC" => Байты_для_записи_DEC(текущий_параметр, Настройки_устройства, строка),
					"HEX" => Байты_для_записи_HEX(текущий_параметр, Настройки_устройства, строка),
					"BIN" => Байты_для_записи_BIN(текущий_параметр, строка),
					_ => null,
				};
			}
			catch (Exception ex)
			{
				// Any parse failure, such as "ZZ" on the HEX path making Convert.ToInt64 throw, is
				// logged. The parameter's display kind is then forced back to DEC before null is
				// returned.
				Logger.Error($"Не удалось сформировать массив байт параметра {текущий_параметр.Название}. Ошибка: {ex}");
				//сбросить текущий вид записываемого параметра в "DEC"
				текущий_параметр.Вид.Текущий_элемент = "DEC";
			}

			return null;
		}
		/// <summary>
		/// Maps a value onto the two's-complement range of the target register. For example, UINT16
		/// -1 becomes 65535, and INT16 40000 becomes 40000 − 65536 = −25536. INT16 exactly 32768 is
		/// left as is. NaN, infinity and unknown formats are untouched.
		/// </summary>
		private static void Учёт_знака_записываемого_значения(ref double Значение, string формат)
		{
			if (double.IsNaN(Значение) || double.IsInfinity(Значение) || string.IsNullOrWhiteSpace(формат))
				return;

			switch (формат)
			{
				case "UINT16": if (Значение < 0) Значение += 0x10000; break;
				case "INT16": if (Значение > 0x8000) Значение -= 0x10000; break;
				case "UINT32": if (Значение < 0) Значение += 0x100000000L; break;
				case "INT32": if (Значение > (double)0x80000000L) Значение -= 0x100000000L; break;
			}
		}

		private static byte[] Массив_записи_INT(string строка, Parameter текущий_параметр, string формат)
		{
			// A comma is replaced by a decimal point and the value is parsed with the invariant
			// culture. Limits are checked on the entered value before scaling, and a NaN
			// limit means that side has no bound.
			if (string.IsNullOrWhiteSpace(строка) || !Double.TryParse(строка.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double Значение) ||
				текущий_параметр == null || (!double.IsNaN(текущий_параметр.Макс) && !(Значение <= текущий_параметр.Макс)) ||
				(!double.IsNaN(текущий_параметр.Мин) && !(Значение >= текущий_параметр.Мин)))
				return null;

			// Коэффициент is a power-of-ten scale applied after the limit check. With Коэффициент
			// 2, an input of 1.5 becomes 150.
			if (!double.IsNaN(текущий_параметр.Коэффициент) && !double.IsInfinity(текущий_параметр.Коэффициент))
				Значение *= Math.Pow(10, 1.0 * (текущий_параметр.Коэффициент));

			Учёт_знака_записываемого_значения(ref Значение, формат);

			// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
			Значение = Math.Round(Значение);
			// The long is parsed back from the double's current-culture text. A value large enough
			// to print in exponent form makes the parse fail, and the method returns null.
			if (!long.TryParse(Значение.ToString(), out var longValue))
				return null;

			return RegisterInt64.ToByteArray(longValue);
		}

		/// <summary>
		/// Builds IP or MAC bytes from dotted or colon-separated components. A display kind other
		/// than DEC or HEX leaves the component list empty and returns an empty array.
		/// </summary>
		private static byte[] Массив_записи_IP_MAC(string строка, Parameter текущий_параметр)
		{
			int[] Хосты = new int[0];
			if (текущий_параметр.Вид.Текущий_элемент == "DEC")
			{
				if (string.IsNullOrWhiteSpace(строка) || !Regex.IsMatch(строка, @"^[0-9.]+$"))
					return null;

				Хосты = строка.Split('.').
				Select(component => { return Int32.TryParse(component, out int result) ? result : 0; }).Reverse().ToArray();
			}
			if (текущий_параметр.Вид.Текущий_элемент == "HEX")
			{
				if (string.IsNullOrWhiteSpace(строка))
					return null;

				// HEX input splits on '.' for IP and on ':' for every other format. Each component
				// is parsed as hex, with failures becoming 0, and the list is reversed like the
				// DEC path.
				Хосты = строка.Split(текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "IP" ? '.' : ':').
				Select(component => { return Int32.TryParse(component, System.Globalization.NumberStyles.HexNumber, null, out int result) ? result : 0; }).Reverse().ToArray();
			}

			var list = new List<byte>();
			foreach (var Хост in Хосты)
			{
				// A component above 255 makes Convert.ToByte throw. Форматированная_запись catches
				// that and returns null.
				list.Add(Convert.ToByte(Хост));
			}

			return list.ToArray();
		}

		/// <summary>
		/// The input must exactly match one of the parameter's string entries written as
		/// "tag:text". For example, "3:Auto" matches Тэг "3" with Строка "Auto" and encodes the
		/// number 3. A tag that is not an integer yields null.
		/// </summary>
		private static byte[] Массив_записи_STR(Parameter текущий_параметр, string строка)
		{
			if (string.IsNullOrWhiteSpace(строка) || текущий_параметр?.Строки is null || текущий_параметр.Строки.Count <= 0)
				return null;

			var item = текущий_параметр.Строки.FirstOrDefault(строчка => строчка?.Тэг != null && строчка.Строка != null && строка == (строчка.Тэг + ":" + строчка.Строка));
			if (item is null || !long.TryParse(item.Тэг, out long longValue))
				return null;

			return RegisterInt64.ToByteArray(longValue);
		}

 /// <summary>
 /// Builds a bit mask that is 16 characters wide, or 32 when the size is "4". "NONE" skips
 /// Заменить_биты and encodes 0.
 /// </summary>
 private byte[] Массив_записи_UNION(Parameter текущий_параметр, string строка)
		{
			if (текущий_параметр?.Размер == null || string.IsNullOrWhiteSpace(строка))
				return null;

			string Биты = "0000000000000000";
			if (строка != "NONE")
			{
				if (текущий_параметр.Размер.Текущий_элемент == "4")
					Биты += "0000000000000000";

				Заменить_биты(текущий_параметр, ref Биты, строка);
				if (Биты == null)
					return null;

				// The characters are reversed so that index 0 of the mask becomes the last binary
				// digit, the least significant bit. A mask whose first character is '1' and the
				// rest '0' therefore encodes 1.
				var charArray = Биты.ToCharArray();
				Array.Reverse(charArray);
				Биты = new string(charArray);
			}

			return RegisterInt64.ToByteArray(Convert.ToInt32(Биты, 2));
		}

		/// <summary>
		/// Polls while a read is running or exchange is paused, sleeping RequestPause milliseconds
		/// with a floor of 10. It exits as soon as the write worker is missing or has a
		/// cancellation pending.
		/// </summary>
		private void Ожидание_завершения_процесса_чтения(ConnectionViewModel settings)
		{
			while ((Данные.Идёт_чтение || Данные.Обмен_приостановлен) && Поток_записи != null && !Поток_записи.CancellationPending)
				Thread.Sleep(Math.Max(settings.Properties.RequestPause, 10));
		}

		/// <summary>
		/// Reads the parameter's current registers under the write flag so polling does not
		/// interleave. It returns an empty string unless exactly four bytes come back.
		/// </summary>
		private string Считанные_32_бита_в_потоке_записи(Parameter текущий_параметр, ConnectionViewModel Настройки_устройства)
		{
			string Символы = "";

			if (текущий_параметр?.Размер == null || текущий_параметр.Номер_устройства < 0 ||
			!ushort.TryParse(текущий_параметр.Размер.Текущий_элемент, out ushort Размер_параметра))
				return Символы;

			Данные.Идёт_запись = true;
			Ожидание_завершения_процесса_чтения(Настройки_устройства);

			// Размер counts bytes and each register holds two, so a size of 4 requests two
			// registers.
			var Массив = Считанный_массив_байт((ushort)(Размер_параметра / 2),
			текущий_параметр.Адрес, Настройки_устройства);

			Данные.Идёт_запись = false;

			if (Массив != null && Массив.Length == 4)
				Упорядочить_32_бита(текущий_параметр, Массив, ref Символы);

			return Символы;
		}

		/// <summary>
		/// Dispatches the formats not handled by Форматированная_запись's own cases. A blank or
		/// unknown format yields null.
		/// </summary>
		private byte[] Массив_байт_записи_других_форматов(Parameter текущий_параметр,
			ConnectionViewModel Настройки_устройства, string строка, string формат)
		{
			if (string.IsNullOrWhiteSpace(формат))
				return null;

			return формат switch
			{
				"FLOAT" => Массив_записи_FLOAT(текущий_параметр, строка),
				"STR" => Массив_записи_STR(текущий_параметр, строка),
				"UNION" => Массив_записи_UNION(текущий_параметр, строка),
				"DATE" => Массив_даты_времени(текущий_параметр, Настройки_устройства, строка, формат),
				"TIME" => Массив_даты_времени(текущий_параметр, Настройки_устройства, строка, формат),
				_ => null,
			};
		}

		/// <summary>
		/// Chooses an encoder by the parameter's format string. Exceptions from any encoder are
		/// logged, and null is returned instead of being thrown.
		/// </summary>
		public byte[] Форматированная_запись(Parameter текущий_параметр, ConnectionViewModel Настройки_устройства, string строка)
		{
			var формат = текущий_параметр?.Значение_и_формат?.Формат;
			if (формат == null || string.IsNullOrWhiteSpace(формат.Текущий_элемент))
				return null;

			try
			{
				string выбранный_формат = формат.Текущий_элемент;
				switch (выбранный_формат)
				{
					case "INT16":
					case "UINT16":
					case "INT32":
					case "UINT32":
						return Массив_записи_INT(строка, текущий_параметр, выбранный_формат);
					case "IP":
					case "MAC":
						return Массив_записи_IP_MAC(строка, текущий_параметр);
					default:
						if (ArrayValueParser.IsArrayFormat(выбранный_формат))
						{
							// Validation errors are logged, but whatever bytes Validate produced
							// are still returned to the caller.
							var error = ArrayValueParser.Validate(текущий_параметр, строка, out byte[] bBytes);
							if (error != null)
								Logger.Warn($"Значение параметра {текущий_параметр.Название} не записано: {error}");
							return bBytes;
						}
						// Matches IQ2 through IQ24 in any letter case. For example, "iq15" goes to
						// the IQ encoder, while "IQ1" and "IQ25" fall through to the other
						// formats.
						if (Regex.IsMatch(выбранный_формат, @"^IQ([2-9]|1\d|2[0-4])$", RegexOptions.IgnoreCase))
							return Массив_записи_IQ(строка, выбранный_формат, текущий_параметр);
						else
							return Массив_байт_записи_других_форматов(текущий_параметр, Настройки_устройства, строка, выбранный_формат);
				}
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось записать параметр {текущий_параметр.Название}. Ошибка: {ex}");
				return null;
			}
		}

		/// <summary>
		/// Stores one packet duration in ticks at Крайний_индекс_элемента and advances the index.
		/// Nothing is stored once the index reaches the array length, or when the elapsed time is
		/// not positive.
		/// </summary>
		private static void Обновить_время_пакета(long Время_начала, long Время_окончания)
		{
			if (Время_окончания - Время_начала > 0)
			{
				var Время_пакета = Данные.Состояние_приложения?.Время_пакета;
				if (Время_пакета != null && Данные.Состояние_приложения.Крайний_индекс_элемента >= 0 &&
				Время_пакета.Length > Данные.Состояние_приложения.Крайний_индекс_элемента)
					Время_пакета[Данные.Состояние_приложения.Крайний_индекс_элемента++] = Время_окончания - Время_начала;
			}
		}

		/// <summary>
		/// Checks the connection, address and protocol in that order, each with its own error text,
		/// before sending. Every attempt that reaches the protocol call updates the success
		/// counters, but only a successful one records its duration.
		/// </summary>
		private static bool Успешная_запись_массива_байт(byte[] byteArray, string currentAddress, ConnectionViewModel connectionSettings)
		{
			if (connectionSettings == null || !connectionSettings.HasCheckedConnect)
			{
				_parameterWriteError = "Нет подключения";
				return false;
			}
			if (!ulong.TryParse(currentAddress, out var address))
			{
				_parameterWriteError = "Некорректный адрес";
				return false;
			}
			if (connectionSettings.Protocol == null)
			{
				_parameterWriteError = "Протокол не настроен";
				return false;
			}

			var Время_начала = DateTime.Now.Ticks;
			var OK = false;
			try
			{
				// The address has already parsed as ulong, so this separates out values above
				// 65535. For example, "70000" passes the first check and is rejected here.
				if (!ushort.TryParse(currentAddress, out var protocolAddress))
				{
					_parameterWriteError = "Адрес вне диапазона 0–65535";
					return false;
				}

				ProtocolEventArgs result = connectionSettings.Protocol.WriteMultipleRegisters(protocolAddress, byteArray);
				OK = result.IsSuccess;
				if (!OK)
				{
					_parameterWriteError = result.Exception != null
						? DescribeWriteError(result.Exception)
						: "Неизвестная ошибка записи";
					Logger.Debug($"Ошибка записи регистров. Адрес: {currentAddress}. " +
						$"Функция: 0x{result.FunctionCode:X2}. Причина: {result.Exception}");
				}
			}
			catch (Exception ex)
			{
				_parameterWriteError = DescribeWriteError(ex);
				Logger.Debug($"Ошибка записи регистров. Адрес: {currentAddress}. Исключение: {ex}");
				OK = false;
			}

			var Время_окончания = DateTime.Now.Ticks;
			if (OK)
				Обновить_время_пакета(Время_начала, Время_окончания);

			Инкремент_удачных_неудачных_посылок(OK);

			return OK;
		}

		/// <summary>
		/// The device is chosen by Номер_устройства from Данные.Устройства, and the write goes
		/// through that device's Connection. The settings argument only sets the polling pause. On
		/// success the written bytes are kept as the parameter's Байты_значения.
		/// </summary>
		private bool Запись_регистров(Parameter текущий_параметр, byte[] Массив, ConnectionViewModel settings)
		{
			if (текущий_параметр == null || текущий_параметр.Номер_устройства < 0 ||
			Данные.Устройства == null || Данные.Устройства.Count <= текущий_параметр.Номер_устройства)
				return false;

			Данные.Идёт_запись = true;
			bool OK = false;
			try
			{
				Ожидание_завершения_процесса_чтения(settings);
				OK = Успешная_запись_массива_байт(Массив, текущий_параметр.Адрес,
					Данные.Устройства[текущий_параметр.Номер_устройства]?.Connection);
			}
			catch (Exception ex)
			{
				_parameterWriteError = DescribeWriteError(ex);
				Logger.Error($"Не удалось записать регистры параметра {текущий_параметр.Название}. Ошибка: {ex}");
				Инкремент_удачных_неудачных_посылок(false);
			}
			// The flag is cleared after the try/catch, so it drops on both success and failure
			// paths.
			Данные.Идёт_запись = false;

			if (OK)
				текущий_параметр.Байты_значения = Массив;

			return OK;
		}

		/// <summary>
		/// Averages the stored ticks over the whole array length using integer division. For
		/// example, {100,200,301} gives 601 / 3 = 200 ticks.
		/// </summary>
		private static void Определить_время_пакета(Состояние state)
		{
			var Время_пакета = state?.Время_пакета;
			if (Время_пакета != null)
				state.Среднее_время = Время_пакета.Length == 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromTicks(Время_пакета.Sum() / Время_пакета.Length);
		}

		/// <summary>
		/// Percentage of true entries, rounded. For example, 3 successes out of 4 sends gives 75,
		/// and an empty list gives 0.
		/// </summary>
		private static void Определить_процент_удачных_посылок(Состояние state)
		{
			var Удачные_посылки = state?.Удачные_посылки;
			if (Удачные_посылки != null)
				state.Процент_удачных_посылок = Удачные_посылки.Count > 0 ? (int)Math.Round((((double)Удачные_посылки.Count(элемент => элемент))/ (double)Удачные_посылки.Count) * 100, 0) : 0;
		}

	/// <summary>
	/// Restores the window from minimized first, then copies every device into the settings view
	/// model, selects the highlighted device and saves, before showing either the add-device dialog
	/// or the window.
	/// </summary>
	private void ShowConnectionSettingsWindow(bool showAddDevice = false)
		{
			if (ConnectionSettingsWindow.WindowState == WindowState.Minimized)
				ConnectionSettingsWindow.WindowState = WindowState.Normal;

			var settings = Locator.ServiceProvider.GetRequiredService<SettingsWindowViewModel>();
			foreach (var device in Данные.Устройства)
				settings.AddDevice(device, false);

			settings.SelectDevice(Данные.Главное_окно.Выделенное_устройство);
			settings.SaveSettings();

			if (showAddDevice)
				ConnectionSettingsWindow.ShowAddDeviceDialog();
			else
				ConnectionSettingsWindow.Show();
			ConnectionSettingsWindow.Focus();
		}

		/// <summary>
		/// Toggles the device connection: it connects when the connection is not checked and
		/// disconnects otherwise.
		/// </summary>
		private void ConnectButtonClick(LedControl sender, Устройство device)
		{
			try
			{
				var connectionSettings = device.Connection;
				if (!connectionSettings.HasCheckedConnect)
					connectionSettings.Connect();
				else
					connectionSettings.Disconnect();
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось изменить состояние COM/USB-подключения для устройства '{device?.Название ?? "неизвестное устройство"}'. Ошибка: {ex}");
				// After a failure the connection is marked disconnected and disposed, so the next
				// click attempts a fresh connect.
				if (device?.Connection != null)
				{
					device.Connection.HasCheckedConnect = false;
					device.Connection.Dispose();
				}
			}
		}

		/// <summary>
		/// Acts only while a client is connected, a read is awaited and the answer is not yet
		/// ready. The parameter must also belong to the client's device. The value is written into
		/// the first list entry with the same address.
		/// </summary>
		private static void Заполнить_параметр_клиента(Parameter Выбранный_параметр)
		{
			if (Данные.Данные_клиента == null || !Данные.Данные_клиента.Клиент_подключен
				|| !Данные.Данные_клиента.Ждём_поток_чтения || Данные.Данные_клиента.Ответ_чтения_готов
				|| Данные.Считываемые_параметры == null)
				return;

			var Лист = Данные.Данные_клиента.Лист_считанных_значений;
			if (Лист == null || Лист.Count <= 0)
				return;

			if (Выбранный_параметр?.Значение_и_формат?.Формат == null
				|| Выбранный_параметр.Номер_устройства != Данные.Данные_клиента.Номер_устройства)
				return;

			var значение_по_адресу = Лист.FirstOrDefault(элемент =>
				элемент != null && string.Equals(элемент.Адрес, Выбранный_параметр.Адрес));
			if (значение_по_адресу != null)
				значение_по_адресу.Значение = Текстовое_значение_параметра_клиента(Выбранный_параметр);
		}

		private static string Ответ_клиенту_по_листу_считанных_значений()
		{
			if (Данные.Данные_клиента?.Лист_считанных_значений == null)
				return "";

			Данные.Данные_клиента.Лист_считанных_значений.RemoveAll(значение => значение == null);

			// Joins the entries as quoted address:value pairs. Two entries give "\"10\":\"5\" ,
			// \"11\":\"7\"" once the trailing separator is removed. An empty list gives "".
			var Ответ = Данные.Данные_клиента.Лист_считанных_значений
				.Aggregate("", (current, значение) => current + "\"" + значение?.Адрес +
				"\":\"" + значение?.Значение + "\" , ");

			if (Ответ != null && Ответ.LastIndexOf(" , ") > 0)
				Ответ = Ответ.Remove(Ответ.LastIndexOf(" , "));

			return Ответ;
		}

		/// <summary>
		/// Wraps the address/value pairs under the client's deviceId and data keys and stores the
		/// text in Ответ_чтения, under the same guard as Заполнить_параметр_клиента.
		/// </summary>
		private static void Ответить_клиенту_после_чтения()
		{
			if (Данные.Данные_клиента == null || !Данные.Данные_клиента.Клиент_подключен
				|| !Данные.Данные_клиента.Ждём_поток_чтения || Данные.Данные_клиента.Ответ_чтения_готов)
				return;

			Данные.Данные_клиента.Ответ_чтения = "{\"request\":[{\"deviceId\":" +
			Данные.Данные_клиента.Номер_устройства.ToString() + ", \"data\":{" + Ответ_клиенту_по_листу_считанных_значений() + " }}]";
		}

		private void Отключить_соединение(Устройство устройство)
		{
			var connectionSettings = устройство.Connection;
			if (connectionSettings.HasCheckedConnect)
				connectionSettings.Disconnect();
		}

		/// <summary>
		/// For each device, stops its worker threads and clears its read/write-all parameter
		/// collection.
		/// </summary>
		private void Остановить_чтение_устройств()
		{
			if (Данные.Устройства == null)
				return;

			foreach (var device in Данные.Устройства)
			{
				Остановить_потоки_записи_и_чтения(device);
				ClearCollection(device?.СчитатьЗаписатьВсё?.Параметры);
			}
			Logger.Debug("Остановлена работа проекта");
		}

		private void Кнопка_соединение_Click(object sender, RoutedEventArgs e)
		{
			Logger.Info("Нажата кнопка \"Соединение\"");
			ShowConnectionSettingsWindow();
		}

		/// <summary>
		/// Wraps a parameter for reading with table index -1 and continuous reading off. A null
		/// parameter gives null.
		/// </summary>
		public static Читаемый_Записываемый_параметр Новый_читаемый_параметр(Parameter параметр)
			=> параметр == null ? null : new Читаемый_Записываемый_параметр { Параметр = параметр, Индекс_в_таблице = -1, Непрерывно = false };
	}
}
