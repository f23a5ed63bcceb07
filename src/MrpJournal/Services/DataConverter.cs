/*
 * Turns the raw bytes of one journal field into a number and a display string, following the
 * field's DataItem settings. ConvertBytes puts the bytes in little-endian order, copies up to four
 * of them into a zeroed buffer and picks a decoding by DataType. The decodings cover scaled
 * integers and floats, fixed-point IQ values, packed dates and times, a code looked up in
 * ServiceLines, and a bit set listed line by line. DecodeDate, DecodeTime and BuildStringFromBits
 * are helpers called only from ConvertBytes, and the class keeps no state.
 */
using MViewer.MrpJournal.Enums;
using MViewer.MrpJournal.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MViewer.MrpJournal.Services
{
    public static class DataConverter
    {
        // Метод декодирования
        public static (object, string) ConvertBytes(byte[] data, DataItem dataItem)
        {
            // Any() rejects an empty array. A null array makes Any throw ArgumentNullException
            // instead of reaching this message.
            if (!data.Any()) throw new ArgumentException("Data array is empty or null");
            // The reversal is done in place, so the caller's array changes. On a little-endian
            // host, a big-endian pair 01 02 becomes 02 01, and INT16 then reads 0x0102 = 258.
            if (dataItem.ByteOrder != ByteOrder.LittleEndian)
                Array.Reverse(data);

            // Делаем буфер на 4 байта для дальнейшей конвертации
            byte[] tmp = new byte[4];
            Array.Clear(tmp, 0, tmp.Length);
            // Fewer than four bytes are zero-extended at the high end, so a one-byte INT16 is
            // never sign-extended. Bytes past the fourth are dropped; after a reversal, this keeps
            // the last four bytes of the original.
            Array.Copy(data, 0, tmp, 0, Math.Min(data.Length, tmp.Length));

            double? first = 0;
            object result;
            string resultString;
            switch (dataItem.DataType)
            {
                // Every numeric case computes (raw - Offset) * (Coefficient ?? 1) and appends the
                // unit after a space unless the unit is empty or "-". For example, UINT16 raw 1234
                // with offset 0, coefficient 0.5 and unit "V" gives 617 and "617 V". The number is
                // formatted by the current culture.
                case DataType.INT8:
                    first = (sbyte)tmp[0] - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);
                    resultString = result + (dataItem.Unit != string.Empty && dataItem.Unit != "-" ? " " + dataItem.Unit : string.Empty);
                    break;
                case DataType.UINT8:
                    first = tmp[0] - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);
                    resultString = result + (dataItem.Unit != string.Empty && dataItem.Unit != "-" ? " " + dataItem.Unit : string.Empty);
                    break;
                case DataType.INT16:
                    first = BitConverter.ToInt16(tmp, 0) - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);
                    resultString = result + (dataItem.Unit != string.Empty && dataItem.Unit != "-" ? " " + dataItem.Unit : string.Empty);
                    break;
                case DataType.UINT16:
                    first = BitConverter.ToUInt16(tmp, 0) - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);
                    resultString = result + (dataItem.Unit != string.Empty && dataItem.Unit != "-" ? " " + dataItem.Unit : string.Empty);
                    break;
                // DATE and TIME ignore Offset, Coefficient and Unit and return their own number
                // and text.
                case DataType.DATE:
                    (result, resultString) = DecodeDate(tmp);
                    break;
                case DataType.TIME:
                    (result, resultString) = DecodeTime(tmp);
                    break;
                case DataType.INT32:
                    first = BitConverter.ToInt32(tmp, 0) - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);
                    resultString = result + (dataItem.Unit != string.Empty && dataItem.Unit != "-" ? " " + dataItem.Unit : string.Empty);
                    break;
                case DataType.UINT32:
                    first = BitConverter.ToUInt32(tmp, 0) - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);
                    resultString = result + (dataItem.Unit != string.Empty && dataItem.Unit != "-" ? " " + dataItem.Unit : string.Empty);
                    break;
                case DataType.FLOAT:
                    first = BitConverter.ToSingle(tmp, 0) - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);
                    resultString = result + (dataItem.Unit != string.Empty && dataItem.Unit != "-" ? " " + dataItem.Unit : string.Empty);
                    break;
                // Новая логика для записи данных в строковый вид
                case DataType.STR:
                    // STR treats the scaled value as a code, rounded by Convert.ToInt32. Code 0
                    // gives an empty string; any other code is shown as "(code) text", so 5 mapped
                    // to "Fault" gives "(5) Fault". A code without an entry gets the placeholder
                    // text instead.
                    first = BitConverter.ToInt32(tmp, 0) - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);

                    if (Convert.ToInt32(result) == 0)
                    {
                        resultString = string.Empty;
                    }
                    else
                    {
                        resultString = dataItem.ServiceLines.ContainsKey(Convert.ToInt32(result))
                            ? dataItem.ServiceLines[Convert.ToInt32(result)]
                            : "(Значение не определено)";
                        resultString = $"({Convert.ToInt32(result)}) {resultString}";
                    }
                    break;
                // UNION treats the scaled value as a bit set and lists one line per set bit
                // through BuildStringFromBits; a value of 0 gives an empty string.
                case DataType.UNION:
                    first = BitConverter.ToInt32(tmp, 0) - dataItem.Offset;
                    result = first * (dataItem.Coefficient ?? 1);

                    resultString = Convert.ToInt32(result) == 0 ? string.Empty : BuildStringFromBits(dataItem.ServiceLines, Convert.ToInt32(result));
                    break;
                default:
                    // Тип IQ: от IQ1 до IQ30
                    if (dataItem.DataType >= DataType.IQ1 && dataItem.DataType <= DataType.IQ30)
                    {
                        int qValue = (int)dataItem.DataType - (int)DataType.IQ1 + 1; // получаем значение Q (1-30)
                        // IQ15 divides by 2^15 = 32768, so raw 49152 becomes 1.5 before the
                        // coefficient. This relies on IQ1 to IQ30 being consecutive enum values.
                        double divisor = Math.Pow(2, qValue);

                        // The raw value is read as a signed 32-bit number, and unlike the other
                        // numeric types, Offset is not subtracted.
                        first = (double)BitConverter.ToInt32(tmp, 0) / divisor;
                        result = first * (dataItem.Coefficient ?? 1);
                        resultString = result + (dataItem.Unit != string.Empty && dataItem.Unit != "-" ? " " + dataItem.Unit : string.Empty);
                    }
                    else
                    {
                        throw new ArgumentException($"Unsupported DataType: {dataItem.DataType}");
                    }
                    break;
            }

            // When the offset is not null, Item1 is a boxed double in every case, which the
            // caller's (double) cast depends on.
            return (result, resultString);
        }
        // Получение значения строки из варианта 
        private static string BuildStringFromBits(Dictionary<int, string> dictionary, int bitmask)
        {
            // Walks bits 0 to 31 from the lowest up and emits "bit) text" for each set bit, with a
            // placeholder when the bit has no entry. Mask 5 with entries A for bit 0 and C for bit
            // 2 gives "0) A\n2) C". Bit 31 is tested through 1 << 31, the sign bit, so negative
            // masks list it too.
            var res = new List<string>();
            for (int i = 0; i < 32; i++)
            {
                if ((bitmask & (1 << i)) != 0)
                {
                    string parsed = dictionary.TryGetValue(i, out var value) ? $"{i}) {value}" : $"{i}) (значение не определено)";
                    res.Add(parsed);
                }
            }
            return res.Count == 0 ? string.Empty : string.Join("\n", res);
        }
        private static (object, string) DecodeTime(byte[] data)
        {
            if (data == null || data.Length < 3)
            {
                throw new ArgumentException("Input data must contain at least 3 bytes");
            }
            // The first three bytes form a 24-bit little-endian value: bits 0-3 hold tenths of a
            // second, bits 4-9 seconds, bits 10-15 minutes and bits 16-20 hours.
            int value = data[0] | (data[1] << 8) | (data[2] << 16);
            int msec = value & 0xF ;
            int sec = (value >> 4) & 0x3F;
            int min = (value >> 10) & 0x3F;
            int h = (value >> 16) & 0x1F;
            // The number is milliseconds since midnight, with each tenth counting 100 ms. Value
            // 67636 (1 h, 2 min, 3 s, 4 tenths) gives 3723400 and "01:02:03.4".
            double result = h * 3600 * 1000 + min * 60 * 1000 + sec * 1000 + msec * 100;
            string strResult = $"{h:D2}:{min:D2}:{sec:D2}.{msec}";
            return (result, strResult);
        }
        private static (object, string) DecodeDate(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                throw new ArgumentException("Input data must contain at least 4 bytes");
            }
            // Bits 0-4 hold the day, bits 5-8 the month and bits 9-15 the year counted from 2000;
            // higher bits are ignored.
            uint value = BitConverter.ToUInt32(data, 0);

            int dd = (int)(value & 0x1F);        // 5 бит
            int mm = (int)((value >> 5) & 0x0F); // 4 бита
            int yy = (int)((value >> 9) & 0x7F); // 7 битов

            // A zero day or month is raised to 1, so an all-zero field still decodes to a valid
            // date instead of failing.
            if (dd == 0)
                dd = 1;

            if (mm == 0)
                mm = 1;

            if (dd < 0 || dd > 31)
                throw new ArgumentException("Invalid day value (1-31 expected)");

            // Months 13 to 15 fit in four bits and are rejected here. A day past the end of its
            // month, such as 31 in a 30-day month, makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            if (mm < 0 || mm > 12)
                throw new ArgumentException("Invalid month value (1-12 expected)");

            if (yy > 127)
                throw new ArgumentException("Year value too large (0-127 expected)");

            int year = 2000 + yy;

            DateTime date = new(year, mm, dd);
            // Dividing the tick difference by 864000000000 ticks per day gives whole days since
            // the start of 1970, since the decoded date has no time part.
            double result = (date.Ticks - new DateTime(1970, 1, 1).Ticks) / 864000000000.00; // Количество суток от 1970 года
            string resultString = date.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            return (result, resultString);
        }
    }
}
