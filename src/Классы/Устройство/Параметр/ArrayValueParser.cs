using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MViewer.Классы.Устройство.Параметр
{
    /// <summary>
    /// Значения параметров-массивов (форматы *_ARRAY): элементы вводятся в DEC через запятую,
    /// точку с запятой или пробел; CHAR_ARRAY вводится строкой.
    /// </summary>
    public static class ArrayValueParser
    {
        /// <summary>
        /// Case-insensitive suffix test; a null format is never an array.
        /// </summary>
        public static bool IsArrayFormat(string format) =>
            format != null && format.EndsWith("_ARRAY", System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Разбирает строку в байты для записи (регистры старшим байтом вперёд). Возвращает текст
        /// ошибки или null; при ошибке bytes равен null.
        /// </summary>
        public static string Validate(Parameter parameter, string text, out byte[] bytes)
        {
            bytes = null;
            var format = parameter?.Значение_и_формат?.Формат?.Текущий_элемент?.ToUpperInvariant();
            if (!IsArrayFormat(format)) return "формат параметра не является массивом";
            if (text == null) return "значение не задано";

            // Text is encoded in code page 1251 and padded with one zero byte to an even length so
            // it fills whole 16-bit registers. For example, "abc" gives 3 bytes plus 0, which is 2
            // registers.
            if (format == "CHAR_ARRAY")
            {
                var символы = new List<byte>(Encoding.GetEncoding(1251).GetBytes(text));
                if (символы.Count % 2 != 0) символы.Add(0);
                bytes = символы.ToArray();
                return null;
            }

            var результат = new List<byte>();
            // Empty entries are dropped, so "1,,2" and "1 ; 2" both give two elements.
            var элементы = text.Split(new[] { ',', ';', ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var элемент in элементы)
            {
                byte[] байты;
                switch (format)
                {
                    // A parse failure or out-of-range value matches no guard and falls to default,
                    // which rejects the whole text. For example, 70000 for UINT16_ARRAY is
                    // rejected.
                    case "UINT16_ARRAY" when ushort.TryParse(элемент, NumberStyles.Integer, CultureInfo.InvariantCulture, out var u16):
                        байты = System.BitConverter.GetBytes(u16); break;
                    case "INT16_ARRAY" when short.TryParse(элемент, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i16):
                        байты = System.BitConverter.GetBytes(i16); break;
                    case "UINT32_ARRAY" when uint.TryParse(элемент, NumberStyles.Integer, CultureInfo.InvariantCulture, out var u32):
                        байты = System.BitConverter.GetBytes(u32); break;
                    case "INT32_ARRAY" when int.TryParse(элемент, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i32):
                        байты = System.BitConverter.GetBytes(i32); break;
                    case "FLOAT_ARRAY" when float.TryParse(элемент.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var f):
                        байты = System.BitConverter.GetBytes(f); break;
                    default:
                        return $"элемент \"{элемент}\" не подходит к формату {format}";
                }
                // Reversing the BitConverter bytes puts the high byte first. For example, UINT16
                // 258 becomes 0x01 0x02, and a 32-bit value puts its high register first.
                System.Array.Reverse(байты);
                результат.AddRange(байты);
            }

            // Text made only of separators ends here with bytes still null.
            if (результат.Count == 0) return "массив пуст";
            bytes = результат.ToArray();
            return null;
        }
    }
}
