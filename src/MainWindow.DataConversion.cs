/*
 * Turns raw register bytes read from a device into display text and a numeric value, applies the
 * parameter's HEX or BIN view to that text, and turns entered text back into display text or
 * register bytes. Формат is the reading entry point: it handles 16-bit and array formats itself
 * and passes every other format to Значение_32_битных_переменных, which chooses between IQ, INT
 * and the named formats in Строка_остальных_форматов. Вид then rewrites the text for the chosen
 * view, and the HEX and BIN paths switch the parameter's view to DEC after a failed conversion. A
 * NaN numeric result marks values that Получить_числовое_значение_параметра neither stores nor
 * plots. The time and date helpers cut fields out of text into fixed-width bit strings.
 */
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;
using MViewer.Services.Protocols;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Appends "tag:text" plus CRLF for the first string entry whose tag equals тэг; blank tags
        /// never match, and the accumulator is left untouched when the parameter has no strings or
        /// no entry matches.
        /// </summary>
        private static void Итерация_накопления_строкового_значения_UNION(ref string Строковое_значение, Parameter Текущий_параметр, string тэг)
        {
            List<Элемент_Комбо> Строки = Текущий_параметр?.Строки;
            if (Строки == null) return;

            Элемент_Комбо Комбо = Строки.FirstOrDefault(Строка => !string.IsNullOrWhiteSpace(Строка?.Тэг) && Строка.Тэг == тэг);

            if (Комбо != null && !string.IsNullOrWhiteSpace(Комбо.Тэг) && Комбо.Строка != null)
                Строковое_значение += Комбо.Тэг + ":" + Комбо.Строка + "\r\n";
        }

        /// <summary>
        /// Treats the value as a bit set and lists one "tag:text" line for each set bit whose index
        /// has a matching tag. Example: 5 gives binary "101"; the loop walks from the rightmost
        /// character, so bit 0 is looked up as tag "0" and bit 2 as tag "2", giving "0:…\r\n2:…"
        /// once the final CRLF is trimmed. "NONE" means no set bit had a matching tag.
        /// </summary>
        private static string Строка_UNION(double значение, Parameter Текущий_параметр)
        {
            string Строковое_значение;
            string результат;

            // The double goes through text, so a fractional value such as 3.5 fails the parse and
            // yields "нет данных" rather than being truncated.
            if (!long.TryParse(значение.ToString(), out long Значение))
                return "нет данных";

            // For a negative value Convert.ToString(long, 2) gives the full 64-character two's
            // complement, so all 64 bit indices become candidate tags.
            Строковое_значение = Convert.ToString((long)Значение, 2);

            if (Текущий_параметр?.Строки == null || !Текущий_параметр.Строки.Any() || string.IsNullOrWhiteSpace(Строковое_значение))
                return "Строки отсутствуют";

            результат = "";

            // i counts down from the last character, and Length - 1 - i turns it into the bit
            // index counted from the least significant bit.
            for (int i = Строковое_значение.Length - 1; i > -1; i--)
            {
                if (Строковое_значение[i] == '1')
                    Итерация_накопления_строкового_значения_UNION(ref результат, Текущий_параметр, (Строковое_значение.Length - 1 - i).ToString());
            }

            // Only the trailing line break is removed; the separators between entries stay.
            if (результат != string.Empty && результат.Last() == '\n')
                результат = результат.TrimEnd('\r', '\n');

            if (результат != "")
                return результат;

            return "NONE";
        }

        /// <summary>
        /// Looks up the string whose tag equals the value's decimal text, so 3 matches tag "3" and
        /// returns "3:&lt;text&gt;". A fractional value fails the long check first and never
        /// reaches the lookup.
        /// </summary>
        private static string Строка_STR(double значение, Parameter Текущий_параметр)
        {
            if (!long.TryParse(значение.ToString(), out long _))
                return "нет данных";

            if (Текущий_параметр?.Строки == null || Текущий_параметр.Строки.Count <= 0)
                return "Строки отсутствуют";

            // The comparison is exact and ordinal, so a tag "03" does not match the value 3.
            Элемент_Комбо Комбо = Текущий_параметр.Строки.FirstOrDefault(Строка => Строка != null && !string.IsNullOrWhiteSpace(Строка.Тэг) && Строка.Тэг == значение.ToString());
            if (Комбо == null || string.IsNullOrWhiteSpace(Комбо.Тэг) || Комбо.Строка == null)
                return "NONE";

            return Комбо.Тэг + ":" + Комбо.Строка;
        }

        private static string Строка_IP(byte[] ArrayIP)
        {
            for (int i = 0; i < ArrayIP.Length; i += 2)
            {
                int temp = ArrayIP[i];
                ArrayIP[i] = ArrayIP[i + 1];
                ArrayIP[i + 1] = (byte)temp;
            }

            return string.Join(".", ArrayIP);
        }

        /// <summary>
        /// Same in-place pair swap as Строка_IP, joined with colons; the bytes stay decimal, so
        /// {17, 0} gives "0:17", and Преобразовать_в_HEX turns these parts into hex when the HEX
        /// view is chosen.
        /// </summary>
        private static string Строка_MAC(byte[] ArrayMAC)
        {
            for (int i = 0; i < ArrayMAC.Length; i += 2)
            {
                int temp = ArrayMAC[i];
                ArrayMAC[i] = ArrayMAC[i + 1];
                ArrayMAC[i + 1] = (byte)temp;
            }

            return string.Join(":", ArrayMAC);
        }

        /// <summary>
        /// Dispatches on the format name for formats that reach it from
        /// Значение_32_битных_переменных. FLOAT builds both parts of the tuple itself from the raw
        /// bytes; the other named formats keep the decoded number next to their text, and IP and
        /// MAC format the raw bytes instead of the number. A blank or unknown format yields "нет
        /// данных" with NaN.
        /// </summary>
        private static (string текущий_перевод, double Значение) Строка_остальных_форматов(byte[] Массив, double значение, Parameter curentParameter)
        {
            if (curentParameter?.Значение_и_формат?.Формат == null || string.IsNullOrWhiteSpace(curentParameter.Значение_и_формат.Формат.Текущий_элемент))
                return ("нет данных", double.NaN);

            return curentParameter.Значение_и_формат.Формат.Текущий_элемент switch
            {
                "FLOAT" => Строка_FLOAT(Массив, curentParameter),
                "TIME" => (Строка_TIME(значение), значение),
                "DATE" => (Строка_DATE(значение), значение),
                "UNION" => (Строка_UNION(значение, curentParameter), значение),
                "STR" => (Строка_STR(значение, curentParameter), значение),
                "IP" => (Строка_IP(Массив), значение),
                "MAC" => (Строка_MAC(Массив), значение),
                _ => ("нет данных", double.NaN)
            };
        }

        /// <summary>
        /// Reads the fraction-bit count from the format name after its first two characters, so
        /// "IQ15" divides by 2^15: 49152 / 32768 = 1.5. The quotient passes through float, is
        /// printed with at most five decimals, and the number returned is parsed back from that
        /// text, so it carries the same rounding as the display.
        /// </summary>
        private static (string, double) Значение_переменной_IQ(string текущий_формат, double значение)
        {
            // A tail that is not a short, such as an empty one for "IQ", gives "нет данных".
            if (short.TryParse(текущий_формат.Remove(0, 2), out short значение_iq))
            {
                string строка = float.Parse((значение / Math.Pow(2, значение_iq)).ToString()).ToString("0.#####");
                if (!double.TryParse(строка, out double Значение))
                    Значение = double.NaN;
                return (строка, Значение);
            }
            return ("нет данных", double.NaN);
        }

        /// <summary>
        /// Формирует строку значения INT32 с учетом коэффициента масштабирования и количества знаков после запятой.
        /// </summary>
        /// <param name="коэффициент">Коэффициент масштабирования из параметра устройства.</param>
        /// <param name="значение">Сырое числовое значение (например, 150).</param>
        /// <param name="Количество_знаков_после_запятой">Формат вывода для округления (например, "0.#####").</param>
        /// <returns>Кортеж с отформатированной строкой и исходным числом.</returns>
        private static (string, double) Значение_переменной_INT32(double коэффициент, double значение, string Количество_знаков_после_запятой)
        {
            if (!double.IsNaN(коэффициент) && !double.IsInfinity(коэффициент))
            {
                string Строка = (значение / Math.Pow(10, (1 * коэффициент))).ToString(Количество_знаков_после_запятой);
                if (!double.TryParse(Строка, out double Значение))
                    Значение = double.NaN;
                return (Строка, Значение);
            }
            return ("нет данных", double.NaN);
        }

        /// <summary>
        /// Decodes the 32-bit value once, then picks a formatter by substring test. IQ is tested
        /// before INT, and Contains matches anywhere in the name, so every format containing "INT"
        /// is scaled by the decimal coefficient; the rest go to Строка_остальных_форматов with both
        /// the bytes and the decoded number. A NaN or infinite decoded value stops every format, IP
        /// and MAC included, with "нет данных".
        /// </summary>
        private static (string, double) Значение_32_битных_переменных(byte[] Массив, Parameter Текущий_параметр, string текущий_формат, string Количество_знаков_после_запятой)
        {
            double значение = Значение_из_массива_32_байт(Массив, Текущий_параметр, текущий_формат);
            if (double.IsNaN(значение) || double.IsInfinity(значение) || string.IsNullOrWhiteSpace(текущий_формат) || Текущий_параметр == null)
                return ("нет данных", double.NaN);

            if (текущий_формат.Contains("IQ"))
                return Значение_переменной_IQ(текущий_формат, значение);
            else if (текущий_формат.Contains("INT"))
                return Значение_переменной_INT32(Текущий_параметр.Коэффициент, значение, Количество_знаков_после_запятой);
            else
                return Строка_остальных_форматов(Массив, значение, Текущий_параметр);
        }

        /// <summary>
        /// Массив UInt16 из сырых регистров NModbus для формата UINT16_ARRAY.
        /// </summary>
        private static ushort[] UInt16ArrayFromRegisters(NModbus.Data.RegisterCollection registerCollection)
        {
            var values = new ushort[registerCollection.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = registerCollection[i];

            return values;
        }

        /// <summary>
        /// Массив Int16 из сырых регистров NModbus для формата INT16_ARRAY.
        /// </summary>
        private static short[] Int16ArrayFromRegisters(NModbus.Data.RegisterCollection registerCollection)
        {
            var values = new short[registerCollection.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = (short)registerCollection[i];

            return values;
        }

        /// <summary>
        /// Склейка пар HBYTE/LBYTE (через ProtocolUtility.GetSingle) в массив float.
        /// </summary>
        private static float[] FloatArrayFromRegisters(NModbus.Data.RegisterCollection registerCollection)
        {
            // Two registers make one value; an odd trailing register is dropped by the integer
            // division, so 5 registers give 2 floats. The UInt32 and Int32 variants below pair
            // registers the same way.
            int length = registerCollection.Count / 2;
            var values = new float[length];
            for (int i = 0; i < length; i++)
            {
                ushort hbyte = registerCollection[i * 2];
                ushort lbyte = registerCollection[i * 2 + 1];
                // The first register of each pair is passed as the second argument and the next
                // register as the first; the parameter's byte order setting is not consulted here.
                values[i] = Protocols.Common.Utility.ProtocolUtility.GetSingle(lbyte, hbyte);
            }

            return values;
        }

        /// <summary>
        /// Склейка пар HBYTE/LBYTE (через ProtocolUtility.GetUInt32) в массив UInt32.
        /// </summary>
        private static uint[] UInt32ArrayFromRegisters(NModbus.Data.RegisterCollection registerCollection)
        {
            int length = registerCollection.Count / 2;
            var values = new uint[length];
            for (int i = 0; i < length; i++)
            {
                ushort hbyte = registerCollection[i * 2];
                ushort lbyte = registerCollection[i * 2 + 1];
                values[i] = Protocols.Common.Utility.ProtocolUtility.GetUInt32(lbyte, hbyte);
            }

            return values;
        }

        /// <summary>
        /// Склейка пар HBYTE/LBYTE (через ProtocolUtility.GetInt32) в массив Int32.
        /// </summary>
        private static int[] Int32ArrayFromRegisters(NModbus.Data.RegisterCollection registerCollection)
        {
            int length = registerCollection.Count / 2;
            var values = new int[length];
            for (int i = 0; i < length; i++)
            {
                ushort hbyte = registerCollection[i * 2];
                ushort lbyte = registerCollection[i * 2 + 1];
                values[i] = Protocols.Common.Utility.ProtocolUtility.GetInt32(lbyte, hbyte);
            }

            return values;
        }

        /// <summary>
        /// Форматирует массив целых чисел с учетом коэффициента и количества знаков после запятой,
        /// разделяя элементы точкой с запятой.
        /// </summary>
        private static string FormattingArrayOfIntegers<T>(IEnumerable<T> values, double coefficient, string numberFormat)
        {
            var builder = new StringBuilder();
            foreach (T value in values)
            {
                if (builder.Length > 0)
                    builder.Append("; ");

                builder.Append((Convert.ToDouble(value) / coefficient).ToString(numberFormat));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Форматирует массив float с фиксированным количеством знаков после запятой,
        /// разделяя элементы точкой с запятой.
        /// </summary>
        private static string FormattingArrayOfFloat(float[] values, int numberOfDecimalPlaces)
        {
            var fractionalFormat = numberOfDecimalPlaces > 0 ? "0." + new string('0', numberOfDecimalPlaces) : "0";
            var builder = new StringBuilder();
            foreach (float value in values)
            {
                if (builder.Length > 0)
                    builder.Append("; ");

                builder.Append(value.ToString(fractionalFormat));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Главный метод конвертации сырых байт в строку для отображения.
        /// Массивы разбираются из регистров NModbus и форматируются списком.
        /// </summary>
        /// <param name="arrayBytes">Сырые байты из регистра.</param>
        /// <param name="currentParameter">Конфигурация текущего параметра.</param>
        /// <returns>Кортеж: строку для UI и числовое значение для графиков/записи.</returns>
        public static (string? Строка, double Значение) Формат(byte[] arrayBytes, Parameter currentParameter)
        {
            if (currentParameter?.Значение_и_формат?.Формат == null)
                return ("нет данных", double.NaN);

            string? formatString = currentParameter.Значение_и_формат.Формат.Текущий_элемент;
            string Количество_знаков_после_запятой = Формат_Количество_знаков_после_запятой(currentParameter.Коэффициент);
            // For arrays the coefficient's truncated positive part is the count of decimal places
            // and 10 to that power is the divisor. Example: Коэффициент 2.7 gives 2 places and
            // divisor 100, so register 1234 becomes 12.34 before the pattern is applied; zero,
            // negative or NaN gives 0 places and divisor 1.
            var decimalPlaces = currentParameter.Коэффициент > 0
                ? Math.Max(0, (int)currentParameter.Коэффициент)
                : 0;
            double coefficient = decimalPlaces > 0
                ? Math.Pow(10, decimalPlaces)
                : 1;

            // RegisCollect starts null, so each array case below builds it from arrayBytes before
            // use.
            NModbus.Data.RegisterCollection RegisCollect = null;

            // A blank decimal pattern stops every format, arrays included, although FLOAT_ARRAY
            // does not use that pattern.
            if (string.IsNullOrWhiteSpace(formatString) || string.IsNullOrWhiteSpace(Количество_знаков_после_запятой))
                return ("нет данных", double.NaN);

            switch (formatString)
            {
                case "INT16":
                case "UINT16":
                    return Строка_формата_INT16_UINT16(arrayBytes, currentParameter, Количество_знаков_после_запятой, formatString);

                case "CHAR_ARRAY":
                    if (RegisCollect == null)
                        RegisCollect = new NModbus.Data.RegisterCollection(arrayBytes);
                    // Decodes the register bytes in network order as UTF-8 and strips trailing NUL
                    // padding.
                    return (Encoding.UTF8.GetString(RegisCollect.NetworkBytes).TrimEnd(new char[] { (char)0 }), double.NaN);

                case "UINT16_ARRAY":
                    if (RegisCollect == null)
                        RegisCollect = new NModbus.Data.RegisterCollection(arrayBytes);
                    return (FormattingArrayOfIntegers(
                        UInt16ArrayFromRegisters(RegisCollect),
                        coefficient,
                        Количество_знаков_после_запятой), double.NaN);

                case "INT16_ARRAY":
                    if (RegisCollect == null)
                        RegisCollect = new NModbus.Data.RegisterCollection(arrayBytes);
                    return (FormattingArrayOfIntegers(
                        Int16ArrayFromRegisters(RegisCollect),
                        coefficient,
                        Количество_знаков_после_запятой), double.NaN);

                case "FLOAT_ARRAY":
                    if (RegisCollect == null)
                        RegisCollect = new NModbus.Data.RegisterCollection(arrayBytes);
                    return (FormattingArrayOfFloat(
                        FloatArrayFromRegisters(RegisCollect),
                        decimalPlaces), double.NaN);

                case "UINT32_ARRAY":
                    if (RegisCollect == null)
                        RegisCollect = new NModbus.Data.RegisterCollection(arrayBytes);
                    return (FormattingArrayOfIntegers(
                        UInt32ArrayFromRegisters(RegisCollect),
                        coefficient,
                        Количество_знаков_после_запятой), double.NaN);

                case "INT32_ARRAY":
                    if (RegisCollect == null)
                        RegisCollect = new NModbus.Data.RegisterCollection(arrayBytes);
                    return (FormattingArrayOfIntegers(
                        Int32ArrayFromRegisters(RegisCollect),
                        coefficient,
                        Количество_знаков_после_запятой), double.NaN);

                default:
                    // Every other name, including the IQ and INT formats and those in
                    // Строка_остальных_форматов, is decoded as a 32-bit value.
                    return Значение_32_битных_переменных(arrayBytes, currentParameter, formatString, Количество_знаков_после_запятой);
            }
        }

        /// <summary>
        /// Allows the HEX view only when format and view are set, the format is not one of UNION,
        /// STR or STRING, and the displayed text parses as a long; число is 0 whenever false is
        /// returned. Text with decimals such as "1.5" fails the parse.
        /// </summary>
        private static bool Строка_может_быть_пребразована_в_HEX(out long число, Parameter Текущий_параметр, string Строковое_значение)
        {
            число = 0;

            if (Текущий_параметр?.Значение_и_формат?.Формат == null ||
                string.IsNullOrWhiteSpace(Текущий_параметр.Значение_и_формат?.Формат?.Текущий_элемент) ||
                Текущий_параметр.Вид == null ||
                string.IsNullOrWhiteSpace(Текущий_параметр.Вид.Текущий_элемент) ||
                Текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "UNION" ||
                Текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "STR" ||
                Текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "STRING" ||
                string.IsNullOrWhiteSpace(Строковое_значение)) return false;

            return long.TryParse(Строковое_значение, out число);
        }

        /// <summary>
        /// Rewrites the displayed text as hex. A parsable integer becomes uppercase hex without
        /// padding, so 255 gives "FF" and -1 gives "FFFFFFFFFFFFFFFF" because long formatting uses
        /// the 64-bit two's complement. When the text is not a plain integer, IP and MAC text is
        /// converted part by part and every other format shows "нет данных".
        /// </summary>
        private static void Преобразовать_в_HEX(ref Parameter Текущий_параметр, ref string Строковое_значение)
        {
            if (Текущий_параметр?.Вид == null ||
                !Строка_может_быть_пребразована_в_HEX(out long число, Текущий_параметр, Строковое_значение))
            {
                if (Текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "MAC" ||
                    Текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "IP")
                {
                    var parts = Строковое_значение.Split('.', ':');
                    List<string> hexParts = new List<string>();
                    string hexaddress;

                    foreach (var part in parts)
                    {
                        if (int.TryParse(part, out int num))
                        {
                            string hexPart = num.ToString("X");
                            hexParts.Add(hexPart);
                        }
                    }

                    hexaddress = string.Empty;
                    for (int i = 0; i < hexParts.Count; i++)
                    {
                        // Pads single-digit parts so every byte shows as two hex characters.
                        if (hexParts[i].Length == 1)
                        {
                            hexParts[i] = "0" + hexParts[i];
                        }
                    }

                    // The separator follows the format, colons for MAC and dots for IP, whatever
                    // separator the input text used.
                    if (Текущий_параметр.Значение_и_формат.Формат.Текущий_элемент == "MAC")
                        hexaddress = string.Join(":", hexParts);
                    else hexaddress = string.Join(".", hexParts);

                    Строковое_значение = hexaddress;

                    return;
                }

                Строковое_значение = "нет данных";
                return;
            }

            try
            {
                Строковое_значение = число.ToString("X");
            }
            catch (Exception ex)
            {
                Logger.Error($"Ошибка преобразования в HEX параметра {Текущий_параметр.Название}. Ошибка: {ex}.");
                // Switching the view to DEC on the parameter object makes later refreshes show
                // plain decimal instead of failing again.
                Текущий_параметр.Вид.Текущий_элемент = "DEC";
            }
        }

        /// <summary>
        /// Конвертирует строку десятичного значения в бинарную строку.
        /// Отрицательные числа переводятся в 32-битный дополнительный код.
        /// </summary>
        private static string Отметить_биты(string Строковое_значение)
        {
            // Проверка на null / пустую строку или невалидный формат числа
            if (string.IsNullOrWhiteSpace(Строковое_значение) || !long.TryParse(Строковое_значение, out _))
                return "";

            return Строковое_значение.Contains('-')
                ? Convert.ToString(Convert.ToInt32(Строковое_значение), 2) // Для знаковых значений
                : Convert.ToString((long)Convert.ToUInt32(Строковое_значение), 2); // Для беззнаковых значений
        }

        /// <summary>
        /// Форматирует 32-битную бинарную строку, разбивая её на группы по четыре разряда.
        /// </summary>
        public static string Форматированная_32_битная_строка(string binary)
        {
            if (string.IsNullOrWhiteSpace(binary))
                return "нет данных";

            if (binary.Length <= 16)
            {
                if (!long.TryParse(binary, out _))
                    return "нет данных";

                // Short input always prints as the full 32 digits, zeros first.
                return Convert.ToInt64(binary).ToString("0000 0000 0000 0000 0000 0000 0000 0000");
            }

            // The left part is everything before the last 16 characters: a 20-character string
            // gives 4 left and 16 right, and the left part is padded to 16 digits by its pattern.
            string левая_часть = binary.Remove(binary.Length - 16, 16);
            string правая_часть = binary.Remove(0, левая_часть.Length);

            if (!long.TryParse(левая_часть, out _) ||
                !long.TryParse(правая_часть, out _))
                return "нет данных";

            return Convert.ToInt64(левая_часть).ToString("0000 0000 0000 0000") +
                   Convert.ToInt64(правая_часть).ToString(" 0000 0000 0000 0000");
        }

        /// <summary>
        /// Blank size gives "нет данных". Size "2" keeps the low 16 bits, so the 32 ones that
        /// Отметить_биты makes from -1 become 16 ones; size "4" uses the 32-bit layout. Any other
        /// size, or a binary string that does not parse, such as the empty one from Отметить_биты,
        /// leaves the displayed text unchanged.
        /// </summary>
        private static void Получить_строковое_значение_BIN(Parameter Текущий_параметр, ref string Строковое_значение, string binary)
        {
            if (string.IsNullOrWhiteSpace(Текущий_параметр?.Размер?.Текущий_элемент))
            {
                Строковое_значение = "нет данных";
                return;
            }

            switch (Текущий_параметр.Размер.Текущий_элемент)
            {
                case "2":
                    if (binary != null && binary.Length > 16)
                        binary = binary.Substring(binary.Length - 16);
                    if (!long.TryParse(binary, out _))
                        break;
                    Строковое_значение = Convert.ToInt64(binary).ToString("0000 0000 0000 0000");
                    break;
                case "4":
                    Строковое_значение = Форматированная_32_битная_строка(binary);
                    break;
            }
        }

        /// <summary>
        /// Without a view nothing happens, and without a size the text stays as it is. Overflow
        /// from Отметить_биты or a format error is logged and switches the view to DEC.
        /// </summary>
        private static void Преобразовать_в_BIN(ref Parameter Текущий_параметр, ref string Строковое_значение)
        {
            if (Текущий_параметр?.Вид == null)
                return;

            try
            {
                if (Текущий_параметр.Размер != null)
                    Получить_строковое_значение_BIN(Текущий_параметр, ref Строковое_значение, Отметить_биты(Строковое_значение));
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось преобразовать в BIN параметр {Текущий_параметр.Название}. Ошибка {ex}.");
                Текущий_параметр.Вид.Текущий_элемент = "DEC";
            }
        }

        private static string Строка_выбранного_вида(string Строковое_значение, ref Parameter Текущий_параметр)
        {
            // Массивы не являются целочисленными значениями —
            // их вид (DEC/HEX/BIN) не применим. Строковое_значение содержит уже
            // отформатированный список и возвращается без конвертации вида.
            if (Текущий_параметр?.Вид == null || ArrayValueParser.IsArrayFormat(Текущий_параметр.Значение_и_формат?.Формат?.Текущий_элемент))
                return Строковое_значение;

            // Any view other than HEX or BIN, DEC included, returns the text unchanged. The
            // converters may set the parameter's view to DEC on failure, and that change persists
            // on the object for later calls.
            switch (Текущий_параметр.Вид.Текущий_элемент)
            {
                case "HEX":
                    Преобразовать_в_HEX(ref Текущий_параметр, ref Строковое_значение);
                    break;
                case "BIN":
                    Преобразовать_в_BIN(ref Текущий_параметр, ref Строковое_значение);
                    break;
            }

            return Строковое_значение;
        }

        /// <summary>
        /// The ref only passes a local copy of the reference, yet changes to the parameter's
        /// fields, such as the view reset, still reach the caller's object.
        /// </summary>
        public static string Вид(string Строка, Parameter Текущий_параметр) => Строка_выбранного_вида(Строка, ref Текущий_параметр);


        /// <summary>
        /// The BIN view is checked first, so a numeric entry becomes its binary digits whatever the
        /// format: 10 gives "1010", and a negative entry its 64-bit two's complement. Otherwise
        /// UNION, STR and STRING look up the string whose tag equals the entry and return
        /// "tag:text", or null when no tag matches. Without a view or format, and in every other
        /// case, the text comes back as entered.
        /// </summary>
        public static string Форматированное_значение(string записываемое_значение, Parameter параметр)
        {
            if (параметр?.Вид == null)
                return записываемое_значение;

            if (параметр.Значение_и_формат?.Формат == null)
                return записываемое_значение;

            Класс_Комбо их_формат = параметр.Значение_и_формат.Формат;
            if (параметр.Вид.Текущий_элемент == "BIN" &&
                long.TryParse(записываемое_значение, out long Значение))
            {
                return Convert.ToString(Значение, 2);
            }
            else if ((их_формат.Текущий_элемент == "STR" ||
                их_формат.Текущий_элемент == "UNION" ||
                их_формат.Текущий_элемент == "STRING") &&
                параметр.Строки != null &&
                параметр.Строки.Count > 0)
            {
                Элемент_Комбо Комбо = параметр.Строки.FirstOrDefault(строчка => строчка != null &&
                                      !string.IsNullOrWhiteSpace(строчка.Тэг) &&
                                      строчка.Тэг == записываемое_значение);

                if (Комбо == null)
                    return null;

                return Комбо.Тэг + ":" + Комбо.Строка;
            }

            return записываемое_значение;
        }

        /// <summary>
        /// Сохраняет числовое значение параметра и добавляет его на график.
        /// </summary>
        private void Получить_числовое_значение_параметра(double значение, Parameter параметр)
        {
            try
            {
                if (!double.IsNaN(значение))
                {
                    параметр.Числовое_значение = значение;

                    // Если параметр выведен на график, добавляет его значения в график
                    if (параметр.На_графике)
                        Отложить_значение_параметра_на_графике(параметр);
                }
            }
            catch (Exception ex)
            {
                string названиеПараметра = параметр?.Название ?? "неизвестный параметр";
                string адрес = параметр?.Адрес ?? "не указан";

                Logger.Error($"Не удалось обновить числовое значение параметра \"{названиеПараметра}\" (адрес: {адрес}) и добавить его на график. " +
                             $"Значение: {значение}. Исключение: {ex}");
            }
        }

        /// <summary>
        /// Преобразование в строку массива переменных.
        /// </summary>
        /// <param name="readArray">Массив байтов.</param>
        /// <param name="size">Ожидаемый размер массива.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="lastIndex">Последний индекс.</param>
        private string Строка_из_части_массива(byte?[] readArray, int size, Parameter parameter, int lastIndex)
        {
            // Only lastIndex itself is checked, so lastIndex + size must also fit within readArray
            // for the copy below. On a bad index the parameter's Байты_значения is set to null.
            if (lastIndex < 0 || readArray == null || readArray.Length <= lastIndex)
            {
                if (parameter != null)
                    parameter.Байты_значения = null;
                return "нет данных";
            }

            byte?[] arrayBytes = new byte?[size];
            Array.Copy(readArray, lastIndex, arrayBytes, 0, size);

            // UpdateByTypeAndFormat runs on the parameter before Получение_строки_из_массива
            // converts the copied slice.
            parameter.UpdateByTypeAndFormat();

            return Получение_строки_из_массива(parameter, arrayBytes, false);
        }

        /// <summary>
        /// Упорядочивает 32-битную переменную в зависимости от порядка байт.
        /// </summary>
        /// <param name="текущий_параметр">Текущий параметр.</param>
        /// <param name="Предв_массив">Массив байт.</param>
        /// <param name="binary">Возвращаемая бинарная строка.</param>
        private static void Упорядочить_32_бита(Parameter текущий_параметр, byte[] Предв_массив, ref string binary)
        {
            if (Предв_массив == null || Предв_массив.Length <= 3 || текущий_параметр?.Порядок_байт == null)
                return;

            string number32 = Строковое_значение_32_битного_массива(текущий_параметр, Предв_массив);

            if (number32 == null)
                return;

            binary = Convert.ToString(Convert.ToInt64(number32), 2);

            if (binary.Length < 32)
                binary = new string('0', 32 - binary.Length) + binary;
        }

        /// <summary>
        /// Десятичное значение 32-битной величины с учётом порядка байт.
        /// Для "Прямой" меняет местами пары байт (0-1 и 2-3);
        /// для остальных порядков использует байты как есть.
        /// </summary>
        /// <param name="текущий_параметр">Текущий параметр.</param>
        /// <param name="Предв_массив">Сырые байты в порядке, пришедшем с датчика, ≥ 4 байта.</param>
        private static string Строковое_значение_32_битного_массива(Parameter текущий_параметр, byte[] Предв_массив)
        {
            string порядок = текущий_параметр?.Порядок_байт?.Текущий_элемент;

            if (порядок == null || Предв_массив == null || Предв_массив.Length < 4)
                return null;

            var регистры = RegisterInt64.ToArray(порядок == "Прямой"
                ? new byte[] { Предв_массив[2], Предв_массив[3], Предв_массив[0], Предв_массив[1] }
                : new byte[] { Предв_массив[0], Предв_массив[1], Предв_массив[2], Предв_массив[3] });

            if (регистры == null || регистры.Length == 0)
                return null;

            return регистры[0].ToString();
        }

        /// <summary>
        /// Takes the text after its sixth character and writes it as a binary number of at least 6
        /// digits: "12:34:56" gives "56", i.e. 111000. Values needing more digits come back
        /// unpadded rather than cut, and non-digit text makes Convert.ToInt32 throw.
        /// </summary>
        private static string Секунда(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка) || строка.Length <= 6)
                return null;

            string Временная_строка = Convert.ToString(Convert.ToInt32(строка.Remove(0, 6)), 2);

            if (Временная_строка.Length >= 6)
                return Временная_строка;

            return new string('0', 6 - Временная_строка.Length) + Временная_строка;
        }

        /// <summary>
        /// Takes characters 3 and 4 (Remove(5), then Remove(0, 3)) as a 6-digit binary field:
        /// "12:34:56" gives "34", i.e. 100010.
        /// </summary>
        private static string Минута(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка) || строка.Length <= 5)
                return null;

            string Временная_строка = Convert.ToString(Convert.ToInt32(строка.Remove(5).Remove(0, 3)), 2);

            if (Временная_строка.Length >= 6)
                return Временная_строка;

            return new string('0', 6 - Временная_строка.Length) + Временная_строка;
        }

        /// <summary>
        /// Takes the first two characters as a 5-digit binary field: "12:34:56" gives "12", i.e.
        /// 01100.
        /// </summary>
        private static string Час(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка) || строка.Length <= 2)
                return null;

            string Временная_строка = Convert.ToString(Convert.ToInt32(строка.Remove(2)), 2);

            if (Временная_строка.Length >= 5)
                return Временная_строка;

            return new string('0', 5 - Временная_строка.Length) + Временная_строка;
        }

        /// <summary>
        /// Same extraction as Час, the first two characters as 5 binary digits: a leading "07"
        /// gives 00111.
        /// </summary>
        private static string День(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка) || строка.Length <= 2)
                return null;

            string Временная_строка = Convert.ToString(Convert.ToInt32(строка.Remove(2)), 2);

            if (Временная_строка.Length >= 5)
                return Временная_строка;

            return new string('0', 5 - Временная_строка.Length) + Временная_строка;
        }

        /// <summary>
        /// Characters 3 and 4 as 4 binary digits: "03" in that position gives 0011.
        /// </summary>
        private static string Месяц(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка) || строка.Length <= 5)
                return null;

            string Временная_строка = Convert.ToString(Convert.ToInt32(строка.Remove(5).Remove(0, 3)), 2);

            if (Временная_строка.Length >= 4)
                return Временная_строка;

            return new string('0', 4 - Временная_строка.Length) + Временная_строка;
        }

        /// <summary>
        /// Text after the eighth character as 7 binary digits: if "24" remains after those eight
        /// characters, the result is 0011000.
        /// </summary>
        private static string Год(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка) || строка.Length <= 8)
                return null;

            string Временная_строка = Convert.ToString(Convert.ToInt32(строка.Remove(0, 8)), 2);

            if (Временная_строка.Length >= 7)
                return Временная_строка;

            return new string('0', 7 - Временная_строка.Length) + Временная_строка;
        }

        /// <summary>
        /// True only for a 32-character binary string and three non-blank parts, the padded length
        /// that Упорядочить_32_бита produces.
        /// </summary>
        private static bool Корректные_аргументы_даты_времени(string binary, string аргумент_1, string аргумент_2, string аргумент_3)
        {
            return !string.IsNullOrWhiteSpace(binary) &&
                   binary.Length == 32 &&
                   !string.IsNullOrWhiteSpace(аргумент_1) &&
                   !string.IsNullOrWhiteSpace(аргумент_2) &&
                   !string.IsNullOrWhiteSpace(аргумент_3);
        }

        /// <summary>
        /// Переводит массив байт в массив 16-битных регистров.
        /// На выходе невозможно получить массив чисел со знаком.
        /// </summary>
        public static ushort[] HostToNetworkBytesUInt16(byte[] networkBytes)
        {
            if (networkBytes == null) throw new ArgumentNullException("networkBytes");
            if (networkBytes.Length % 2 != 0) throw new FormatException("Массив networkBytes должен содержать чётное число байтов.");
            ushort[] registers = new ushort[networkBytes.Length / 2];
            for (int i = 0; i < registers.Length; i++)
            {
                registers[i] = (ushort)BitConverter.ToInt16(networkBytes, i * 2);
            }

            return registers;
        }

        /// <summary>
        /// Turns the coefficient into the multiplier 10^Коэффициент, so 2 gives 100; a null
        /// parameter or a NaN or infinite coefficient gives 1 and the value stays unscaled.
        /// </summary>
        private static double Коэффициент_масштабирования(Parameter parameter)
        {
            if (parameter == null || double.IsNaN(parameter.Коэффициент) || double.IsInfinity(parameter.Коэффициент))
                return 1;

            return Math.Pow(10, parameter.Коэффициент);
        }

        /// <summary>
        /// Builds register bytes for an IQ value. The entry must parse, the format must start with
        /// "IQ" followed by an integer, and the value must lie within Мин and Макс where those are
        /// not NaN; any failure returns null. Example: "1,5" with "IQ15" and coefficient 0 gives
        /// 1.5 × 1 × 32768 = 49152 before RegisterInt64.ToByteArray.
        /// </summary>
        private static byte[] Массив_записи_IQ(string строка, string формат, Parameter текущий_параметр)
        {
            // Range checks and the value written both parse the text with InvariantCulture,
            // a comma being taken as the decimal point.
            if (string.IsNullOrWhiteSpace(строка) ||
                !float.TryParse(строка.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float float_значение) ||
                string.IsNullOrWhiteSpace(формат) ||
                формат.Length <= 2 ||
                формат.Remove(2) != "IQ" ||
                текущий_параметр == null ||
                (!double.IsNaN(текущий_параметр.Макс) && !(float_значение <= текущий_параметр.Макс)) ||
                (!double.IsNaN(текущий_параметр.Мин) && !(float_значение >= текущий_параметр.Мин)) ||
                !int.TryParse(формат.Remove(0, 2), out int iq))
            {
                return null;
            }

            float number = float.Parse(строка.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

            double kDevice = Коэффициент_масштабирования(текущий_параметр);
            double scaled = number * kDevice;
            if (double.IsNaN(scaled) || double.IsInfinity(scaled))
                return null;

            // Math.Round rounds halves to even by default, so 2.5 becomes 2. The rounded number is
            // parsed back from its text, so a product too large for long, or printed in exponent
            // form, returns null.
            if (!long.TryParse(Math.Round(scaled * Math.Pow(2, Convert.ToDouble(iq))).ToString(), out long register_long))
                return null;

            return RegisterInt64.ToByteArray(register_long);
        }

    }
}
