/*
 * Helpers used by the device read and write loops of MainWindow. They keep a rolling record of
 * good and failed packets with per-packet timing, decide when the read loop should stop, and apply
 * the outcome of a parameter write to logs, error tables and font colours. They also build
 * register byte arrays for FLOAT, DATE and TIME writes and turn raw register bytes into display
 * strings and numbers. Packet statistics live in Данные.Состояние_приложения and are shared by the
 * counting, timing and reset methods. Write outcomes flow from Попытка_записи_параметра into the
 * success or error branch, and both feed BatchWriteErrors and WriteHighlights, which
 * Обновить_шрифт_параметра consults later so a read refresh does not cut a fresh write highlight
 * short. Decoding starts at Получение_значения_из_массива, which pads or word-swaps the bytes,
 * picks an unsigned, formatted, HEX or log-specific path, and stores both the shown value and the
 * corrected bytes on the parameter.
 */
using Microsoft.Win32;
using MViewer.LogService;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MViewer.Services.Protocols;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Threading;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Writes the outcome into slot Текущая_посылка of the shared list, overwriting an existing
        /// slot or appending, then advances the index. An index outside 0..100 makes the call do
        /// nothing, so once the index passes 100 nothing more is recorded here. When the current
        /// slot and the two before it are all failures, the list is emptied and the index restarts
        /// at 0. For example, index 5 with slots 3, 4 and 5 false resets the counter instead of
        /// moving to 6.
        /// </summary>
        private static void Инкремент_удачных_неудачных_посылок(bool удачная)
        {
            var посылки = Данные.Состояние_приложения?.Удачные_посылки;
            if (посылки == null || Данные.Состояние_приложения.Текущая_посылка < 0 || Данные.Состояние_приложения.Текущая_посылка > 100)
            {
                return;
            }

            if (посылки.Count > Данные.Состояние_приложения.Текущая_посылка)
            {
                посылки[(int)Данные.Состояние_приложения.Текущая_посылка] = удачная;
            }
            else
            {
                посылки.Add(удачная);
            }

            if (Данные.Состояние_приложения.Текущая_посылка >= 2 && посылки.Count >= Данные.Состояние_приложения.Текущая_посылка)
            {
                if (посылки.GetRange(Данные.Состояние_приложения.Текущая_посылка - 2, 3).All(посылка => !посылка))
                {
                    ClearCollection(Данные.Состояние_приложения?.Удачные_посылки);
                    if (Данные.Состояние_приложения != null)
                    {
                        Данные.Состояние_приложения.Текущая_посылка = 0;
                    }

                    return;
                }
            }

            Данные.Состояние_приложения.Текущая_посылка++;
        }

        /// <summary>
        /// Returns true when the caller should leave the read loop. If the worker is missing or
        /// cancelling, or the state is gone, true is returned only with a non-null e, which is also
        /// marked cancelled; with a null e the result is false. Otherwise the answer is the
        /// Работает_буфер flag, so a running buffer also ends the loop.
        /// </summary>
        private bool Выход_из_цикла_чтения_параметров(ref DoWorkEventArgs e)
        {
            if (Поток_чтения == null || Поток_чтения.CancellationPending ||
                Данные.Состояние_приложения == null)
            {
                if (e == null)
                {
                    return false;
                }
                else
                {
                    e.Cancel = true;
                    return true;
                }
            }

            return Данные.Состояние_приложения.Работает_буфер;
        }

        /// <summary>
        /// Finds continuous read entries for a parameter that is also queued for a one-off read.
        /// Entries are grouped by a RefenceEqutality key over Параметр, and only groups with two or
        /// more entries are kept. From each group holding at least one non-continuous entry, the
        /// first continuous entry is returned. Example: parameter P queued as {continuous, one-off}
        /// yields the continuous entry, while a group of only continuous entries yields nothing. No
        /// readable parameters gives an empty list, never null.
        /// </summary>
        private List<Читаемый_Записываемый_параметр> Пропускаемые_непрерывные_параметры()
        {
            var непрерывные_параметры_не_выбранные_для_чтения = new List<Читаемый_Записываемый_параметр>();
            List<IGrouping<RefenceEqutality<Parameter>, Читаемый_Записываемый_параметр>> группировка_непрерывно = null;
            if (Данные.Считываемые_параметры != null && Данные.Считываемые_параметры.Count > 0)
            {
                группировка_непрерывно =
                    Данные.Считываемые_параметры
                        .Where(элемент => элемент != null)
                        .GroupBy(элемент => new RefenceEqutality<Parameter>(элемент.Параметр))
                        .Where(элемент => элемент.Count() > 1).ToList();
            }
            if (группировка_непрерывно == null || группировка_непрерывно.Count <= 0)
            {
                return непрерывные_параметры_не_выбранные_для_чтения;
            }
            foreach (var элемент in группировка_непрерывно)
            {
                if (элемент == null)
                {
                    continue;
                }
                if (элемент.Any(элемент_одного_непрерывного_параметра => !элемент_одного_непрерывного_параметра.Непрерывно))
                {
                    var первый_непрерывный = элемент.FirstOrDefault(
                        элемент_одного_непрерывного_параметра => элемент_одного_непрерывного_параметра.Непрерывно);
                    if (первый_непрерывный != null)
                    {
                        непрерывные_параметры_не_выбранные_для_чтения.Add(первый_непрерывный);
                    }
                }
            }

            return непрерывные_параметры_не_выбранные_для_чтения;
        }

        /// <summary>
        /// Grows the length of a contiguous read block. A blank start address means a new block,
        /// which takes the parameter's address and this size; otherwise the size is added. Example:
        /// sizes 2 then 4 give a block of 6 at the first parameter's address. A null parameter
        /// leaves the address null, so the next call starts a new block again.
        /// </summary>
        private void Инкремент_размера_считываемого_массива(Parameter параметр, ref string начальный_адрес, ref int текущий_размер, int размер)
        {
            if (string.IsNullOrWhiteSpace(начальный_адрес))
            {
                начальный_адрес = параметр?.Адрес;
                текущий_размер = размер;
                return;
            }

            текущий_размер += размер;
        }

        /// <summary>
        /// Does nothing while a log is active, so logged statistics are not wiped. Packet flags are
        /// set to false rather than removed, which keeps the list length and the Текущая_посылка
        /// slots valid. Every packet time entry is zeroed.
        /// </summary>
        private static void Сброс_количества_удачных_посылок_и_времени_пакета()
        {
            if (Данные.Состояние_приложения == null ||
                Данные.Модель_лога != null && Данные.Модель_лога.Лог_активен)
            {
                return;
            }
            var посылки = Данные.Состояние_приложения.Удачные_посылки;
            if (посылки != null)
            {
                for (int i = 0; i < посылки.Count; i++)
                {
                    посылки[i] = false;
                }
            }

            var время = Данные.Состояние_приложения.Время_пакета;
            if (время == null)
            {
                return;
            }
            for (int i = 0; i < время.Length; i++)
            {
                время[i] = 0;
            }
        }

        /// <summary>
        /// Acts only when the parameter has a font and a device is given: it logs a warning naming
        /// both and paints the value orange.
        /// </summary>
        private void Ошибка_записи_параметра(Устройство Выбранное_устройство, Parameter Текущий_параметр)
        {
            if (Текущий_параметр?.Шрифт == null || Выбранное_устройство == null)
            {
                return;
            }

            Logger.Warn("Параметр " + Текущий_параметр.Название +
                                " НЕ записан (устройство " +
                                Выбранное_устройство.Название + ").");
            Текущий_параметр.Шрифт.Цвет = Оранжевый_цвет;
        }

        /// <summary>
        /// The first entry of Записываемые_параметры supplies the written string, which becomes the
        /// combo's current item and is passed with its Без_лога_записи flag to the log. The
        /// parameter is then highlighted and taken out of the read/write-all set. Any batch error
        /// recorded for it is dropped, so a retry that succeeds clears an earlier failure.
        /// </summary>
        private void Успешная_запись_параметра(ref Устройство Выбранное_устройство, Parameter Текущий_параметр, Класс_Комбо значение)
        {
            if (значение == null || Данные.Записываемые_параметры == null || Данные.Записываемые_параметры.Count <= 0)
            {
                return;
            }

            var первый_записываемый = Данные.Записываемые_параметры.First();
            if (первый_записываемый == null || Текущий_параметр?.Шрифт == null)
            {
                return;
            }

            значение.Текущий_элемент = первый_записываемый.Строковое_значение;
            Зафиксировать_в_логе_запись_параметра(Выбранное_устройство, Текущий_параметр, значение.Текущий_элемент, первый_записываемый.Без_лога_записи);
            HighlightSuccessfulWrite(Текущий_параметр);
            Удалить_текущий_параметр_из_считать_записать_всё(Выбранное_устройство, Текущий_параметр);
            BatchWriteErrors.TryRemove(Текущий_параметр, out _);
        }

        /// <summary>
        /// _parameterWriteError is cleared before the write so a message left by an earlier attempt
        /// is not filed against this one. A failed write records that message, or a fixed fallback
        /// text, in BatchWriteErrors only in Записать_всё mode, then colours the value orange. A
        /// successful write is applied only when the parameter has a combo value. The client report
        /// runs after either branch.
        /// </summary>
        private void Попытка_записи_параметра(Устройство Выбранное_устройство, Parameter Текущий_параметр)
        {
            if (Выбранное_устройство == null)
            {
                return;
            }

            _parameterWriteError = null;
            if (!(Запись_параметров(Текущий_параметр, Выбранное_устройство.Connection)))
            {
                if (Выбранное_устройство.СчитатьЗаписатьВсё?.Режим == Режим_записи_чтения.Записать_всё)
                {
                    BatchWriteErrors[Текущий_параметр] = _parameterWriteError ?? "Неизвестная ошибка записи";
                }
                Ошибка_записи_параметра(Выбранное_устройство, Текущий_параметр);
            }
            else
            {
                Класс_Комбо значение = Текущий_параметр?.Значение_и_формат?.Значение;
                if (значение != null)
                {
                    Успешная_запись_параметра(ref Выбранное_устройство, Текущий_параметр, значение);
                }
            }

            Отчёт_клиента_о_записи(Выбранное_устройство, Текущий_параметр);
        }

        /// <summary>
        /// Colour priority: a recorded communication error kind wins, then orange for "нет данных"
        /// or typeErrorModBus, then the write-success brush while a highlight is pending for this
        /// parameter, else white. The pending check keeps a read refresh from cutting a write
        /// highlight short.
        /// </summary>
        private void Обновить_шрифт_параметра(Parameter параметр, string значение)
        {
            var шрифт_значения_параметра = параметр?.Шрифт;
            if (шрифт_значения_параметра == null)
            {
                return;
            }

            шрифт_значения_параметра.Цвет = параметр.Вид_ошибки_связи.HasValue
                ? Цвет_ошибки_связи(параметр.Вид_ошибки_связи.Value)
                : значение == "нет данных" || значение == typeErrorModBus
                    ? Оранжевый_цвет
                    : !WriteHighlights.ContainsKey(параметр)
                        ? Белый_цвет
                        : WriteSuccessBrush;
        }

        /// <summary>
        /// Each highlight stores a new Guid token for the parameter. When the delay ends, the pair
        /// is removed only if the token is still the same, so a newer highlight started in the
        /// meantime keeps its own timer and the older one does nothing. The colour is reset to
        /// white only if it is still the success brush, which leaves any error colour set in
        /// between untouched. The continuation runs on the default scheduler, not the UI
        /// dispatcher.
        /// </summary>
        private void HighlightSuccessfulWrite(Parameter parameter)
        {
            var font = parameter?.Шрифт;
            if (font == null)
            {
                return;
            }

            var highlight = Guid.NewGuid();
            WriteHighlights[parameter] = highlight;
            font.Цвет = WriteSuccessBrush;

            Task.Delay(WriteHighlightDuration).ContinueWith(_ =>
            {
                if (!((ICollection<KeyValuePair<Parameter, Guid>>)WriteHighlights).Remove(new KeyValuePair<Parameter, Guid>(parameter, highlight)))
                {
                    return;
                }

                if (ReferenceEquals(font.Цвет, WriteSuccessBrush))
                {
                    font.Цвет = Белый_цвет;
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Freezing makes the brush immutable, so WPF lets it be shared across threads.
        /// </summary>
        private static SolidColorBrush Замороженная_кисть(Color цвет)
        {
            var кисть = new SolidColorBrush(цвет);
            кисть.Freeze();
            return кисть;
        }

        /// <summary>
        /// Maps each communication error kind to its colour; any kind not listed falls back to
        /// Цвет_прочей_ошибки.
        /// </summary>
        private static SolidColorBrush Цвет_ошибки_связи(CommunicationErrorKind вид)
        {
            return вид switch
            {
                CommunicationErrorKind.Timeout => Цвет_таймаута,
                CommunicationErrorKind.NoConnection => Цвет_нет_связи,
                CommunicationErrorKind.DeviceError => Цвет_ошибки_устройства,
                CommunicationErrorKind.InvalidResponse => Цвет_неверного_ответа,
                CommunicationErrorKind.UnsupportedAddress => Цвет_нет_адреса,
                _ => Цвет_прочей_ошибки
            };
        }

        /// <summary>
        /// A packet counts as good only when exactly текущий_размер values arrived and none is
        /// null; only then is the time from Время_начала to now stored through
        /// Обновить_время_пакета. Example: expecting 4 and receiving 4 with one null records a
        /// failure. A null array or a non-positive size records nothing at all.
        /// </summary>
        private static void Подсчёт_удачных_посылок(byte?[] Массив, int текущий_размер, long Время_начала)
        {
            if (Массив == null)
            {
                return;
            }
            if (текущий_размер <= 0)
            {
                return;
            }

            var удачная = false;
            if (Массив != null && Массив.Length == текущий_размер && Массив.All(a => a != null))
            {
                var Время_конца = DateTime.Now.Ticks;
                Обновить_время_пакета(Время_начала, Время_конца);
                удачная = true;
            }

            Инкремент_удачных_неудачных_посылок(удачная);
        }

        /// <summary>
        /// Adds one step and shows Процент as a share of Сто_процентов, so after the third of
        /// twelve steps the value is 3 / 12 * 100 = 25. A device without Прогресс, or a NaN or
        /// infinite input, leaves both the counter and the bar unchanged.
        /// </summary>
        private static void Инкремент_прогресса(Устройство Выбранное_устройство, ref double Процент, double Сто_процентов)
        {
            if (Выбранное_устройство?.Прогресс == null || double.IsNaN(Процент) || double.IsInfinity(Процент) || double.IsNaN(Сто_процентов) || double.IsInfinity(Сто_процентов))
            {
                return;
            }

            Выбранное_устройство.Прогресс.Видимость = Visibility.Visible;
            Процент += 1;
            Выбранное_устройство.Прогресс.Значение = Процент / Сто_процентов * 100;
        }

        /// <summary>
        /// Matches строка_бита as a whole item of a comma-separated list. The lookbehind requires
        /// the start of text, whitespace or a comma before it, and the lookahead requires the end,
        /// a line break or a comma after it. So "0:A" is found in "1:B, 0:A" but not in "10:A" or
        /// "0:AB", and a space before the next comma also prevents a match. Escape makes the tag
        /// text literal.
        /// </summary>
        private static bool Строка_UNION_выбрана(string значение, string строка_бита)
        {
            var разделитель = @"(?<![^\s,])";
            var конец = @"(?![^\r\n,])";
            var регулярное_выражение = разделитель + Regex.Escape(строка_бита) + конец;
            return Regex.IsMatch(значение, регулярное_выражение);
        }

        /// <summary>
        /// Sets to '1' the character at index Тэг of binary for every list entry whose "Тэг:Строка"
        /// is selected in строка. Bits are only set here, never cleared. The index counts from the
        /// left of the string, so binary "0000" with selected tag 2 becomes "0010". Entries with a
        /// non-numeric tag or an index beyond the string are skipped.
        /// </summary>
        private static void Заменить_биты(Parameter текущий_параметр, ref string binary, string строка)
        {
            if (текущий_параметр?.Строки == null || string.IsNullOrWhiteSpace(строка) || string.IsNullOrWhiteSpace(binary))
            {
                return;
            }

            foreach (var элемент in текущий_параметр.Строки)
            {
                if (элемент?.Строка == null ||
                    string.IsNullOrWhiteSpace(элемент.Тэг) ||
                    !Строка_UNION_выбрана(строка, элемент.Тэг + ":" + элемент.Строка))
                {
                    continue;
                }
                var успешное_приведение = short.TryParse(элемент.Тэг, out var младший_бит);
                if (!успешное_приведение || binary.Length <= младший_бит)
                {
                    continue;
                }
                binary = binary.Remove(младший_бит, 1).Insert(младший_бит, "1");
            }
        }

        /// <summary>
        /// Commas are turned into points so "1,5" and "1.5" both parse as 1.5 under the invariant
        /// culture. A value above Макс or below Мин is rejected unless that bound is NaN, as are
        /// NaN and infinity; for example, Макс 10 with "12,5" gives null.
        /// </summary>
        private static byte[] Массив_записи_FLOAT(Parameter текущий_параметр, string строка)
        {
            if (текущий_параметр == null || string.IsNullOrWhiteSpace(строка))
            {
                return null;
            }

            var стиль = NumberStyles.Float;
            var формат = CultureInfo.InvariantCulture.NumberFormat;
            var значение_из_строки = строка.Replace(',', '.');
            if (!float.TryParse(значение_из_строки, стиль, формат, out var значение))
            {
                return null;
            }

            if (!double.IsNaN(текущий_параметр.Макс) && значение > текущий_параметр.Макс ||
                !double.IsNaN(текущий_параметр.Мин) && значение < текущий_параметр.Мин ||
                double.IsNaN(значение) || double.IsInfinity(значение))
            {
                return null;
            }

            return RegisterSingle.ToByteArray(значение);
        }

        /// <summary>
        /// Starts from the 32 bits currently held for the parameter, so fields the edit does not
        /// touch keep their values. Format "DATE" rewrites the date fields and any other format the
        /// time fields. The bit string is then read as base 2 and encoded through RegisterInt64.
        /// </summary>
        private byte[] Массив_даты_времени(Parameter текущий_параметр, ConnectionViewModel Настройки_устройства, string строка, string формат)
        {
            var binary = Считанные_32_бита_в_потоке_записи(текущий_параметр, Настройки_устройства);
            if (string.IsNullOrWhiteSpace(binary) || string.IsNullOrWhiteSpace(формат))
            {
                return null;
            }

            if (формат == "DATE")
            {
                Обновить_дату_в_строке(ref binary, строка);
            }
            else
            {
                Обновить_время_в_строке(ref binary, строка);
            }

            var число = Convert.ToInt64(binary, 2);
            return RegisterInt64.ToByteArray(число);
        }

        /// <summary>
        /// Day fills index 27 to the end, month indexes 23-26 and year indexes 16-22 of the bit
        /// string. Nothing is changed unless Корректные_аргументы_даты_времени accepts the string
        /// and all three parts.
        /// </summary>
        private static void Обновить_дату_в_строке(ref string binary, string строка)
        {
            var день = День(строка);
            var месяц = Месяц(строка);
            var год = Год(строка);
            if (!Корректные_аргументы_даты_времени(binary, день, месяц, год))
            {
                return;
            }

            binary = binary.Remove(27).Insert(27, день);
            binary = binary.Remove(23, 4).Insert(23, месяц);
            binary = binary.Remove(16, 7).Insert(16, год);
        }

        /// <summary>
        /// Hour goes to indexes 11-15, minute to 16-21 and second to 22-27, the same positions
        /// Часы_минуты_секунды_из_строки reads back. These overlap the date field positions.
        /// Invalid parts leave binary unchanged.
        /// </summary>
        private static void Обновить_время_в_строке(ref string binary, string строка)
        {
            var час = Час(строка);
            var минута = Минута(строка);
            var секунда = Секунда(строка);
            if (!Корректные_аргументы_даты_времени(binary, час, минута, секунда))
            {
                return;
            }

            binary = binary.Remove(11, 5).Insert(11, час);
            binary = binary.Remove(16, 6).Insert(16, минута);
            binary = binary.Remove(22, 6).Insert(22, секунда);
        }

        /// <summary>
        /// RegisterInt16 gives signed values, so a negative first value is shifted by 65536 into
        /// the unsigned range: -1 becomes 65535. An empty conversion gives "нет данных".
        /// </summary>
        private static (string, double) Строка_UINT_из_двух_байт(byte[] Массив)
        {
            var целое = RegisterInt16.ToArray(Массив);
            if (целое != null && целое.Length > 0)
            {
                var целое_для_деления = целое[0] < 0 ? целое[0] + 65536 : целое[0];
                return (целое_для_деления.ToString(), целое_для_деления);
            }
            return ("нет данных", double.NaN);
        }

        /// <summary>
        /// "Прямой" swaps the two 16-bit words before conversion; other orders use the bytes as
        /// given. A negative result is shifted by 2^32, so -2 becomes 4294967294. Anything but
        /// exactly 4 bytes gives "нет данных".
        /// </summary>
        private static (string, double) Строка_UINT_из_четырёх_байт(byte[] Массив, string Порядок_байт)
        {
            if (Массив == null || Массив.Length != 4)
            {
                return ("нет данных", double.NaN);
            }

            var младшие = new byte[] { Массив[2], Массив[3], Массив[0], Массив[1] };
            var целое = Порядок_байт == "Прямой" ? RegisterInt64.ToArray(младшие) : RegisterInt64.ToArray(Массив);
            if (целое != null && целое.Length > 0)
            {
                var целое_для_деления = целое[0] < 0 ? целое[0] + (long)uint.MaxValue + 1 : целое[0];
                return (целое_для_деления.ToString(), целое_для_деления);
            }
            return ("нет данных", double.NaN);
        }

        /// <summary>
        /// Picks the unsigned decoder by byte count, 2 or 4. Other lengths, a null array or a blank
        /// byte order give "нет данных", even though the 2-byte path ignores the order.
        /// </summary>
        public static (string, double) Строка_UINT(byte[] Массив, string Порядок_байт)
        {
            if (Массив == null || string.IsNullOrWhiteSpace(Порядок_байт))
            {
                return ("нет данных", double.NaN);
            }

            return Массив.Length switch
            {
                2 => Строка_UINT_из_двух_байт(Массив),
                4 => Строка_UINT_из_четырёх_байт(Массив, Порядок_байт),
                _ => ("нет данных", double.NaN)
            };
        }

        /// <summary>
        /// Returns the shown text and the number for one parameter. Any null byte, or a missing Вид
        /// or byte order, clears Байты_значения and gives "нет данных".
        /// </summary>
        public (string, double) Получение_значения_из_массива(Parameter Текущий_параметр, byte?[] Массив, bool callFromDeviceLog = false)
        {
            if (Текущий_параметр?.Вид == null || Текущий_параметр.Порядок_байт == null || Массив == null || Массив.Any(a => a == null))
            {
                if (Текущий_параметр != null)
                {
                    Текущий_параметр.Байты_значения = null;
                }
                return ("нет данных", double.NaN);
            }

            var массив_байт = Массив.Select(a => a.Value).ToArray();
            // For size "2" this pads массив_байт to four bytes, and for "4" or "6" it returns a
            // word-swapped copy. The returned bytes are what Байты_значения keeps at the end.
            var поправка_размера = Текущий_параметр.Размер is Класс_Комбо размер_байт ? Поправка_массива_на_размер(ref массив_байт, размер_байт.Текущий_элемент) : null;
            (string, double) результат = ("нет данных", double.NaN);
            // For the device log, a BIN parameter keeps its raw unsigned text here while the
            // number still comes from Формат below. That text replaces the formatted string later.
            string результат_без_масштабирования = callFromDeviceLog && Текущий_параметр.Вид.Текущий_элемент == "BIN" ? Строка_UINT(массив_байт, Текущий_параметр.Порядок_байт.Текущий_элемент).Item1 : null;
            // Outside the log, BIN goes straight to the unsigned decoder. Other kinds are
            // formatted only while the read worker is running and not cancelling, or for the log;
            // if neither holds, the result stays "нет данных".
            if (!callFromDeviceLog && Текущий_параметр.Вид.Текущий_элемент == "BIN")
            {
                результат = Строка_UINT(массив_байт, Текущий_параметр.Порядок_байт.Текущий_элемент);
            }
            else if (Поток_чтения != null && !Поток_чтения.CancellationPending || callFromDeviceLog)
            {
                результат = Формат(массив_байт, Текущий_параметр);
            }
            var value_format = Текущий_параметр.Значение_и_формат?.Формат?.Текущий_элемент;
            // Log values in UNION or STR format are divided by 10^Коэффициент here, so with
            // Коэффициент 2, 1234 becomes 12.34.
            var масштабировать_лог_без_коэффициента = callFromDeviceLog &&
                                                      (value_format == "UNION" || value_format == "STR");
            if (масштабировать_лог_без_коэффициента &&
                !double.IsNaN(результат.Item2))
            {
                результат.Item2 /= Math.Pow(10, Текущий_параметр.Коэффициент);
            }
            // The text is post-processed only for the log or an active read worker. Outside the
            // log, STR or UNION shown as HEX is rebuilt from the number; everything else goes
            // through Вид.
            if (!callFromDeviceLog && (Поток_чтения != null && !Поток_чтения.CancellationPending) ||
                callFromDeviceLog)
            {
                if (результат_без_масштабирования != null)
                {
                    результат.Item1 = результат_без_масштабирования;
                }

                результат.Item1 = !callFromDeviceLog && STR_или_UNION_в_HEX(Текущий_параметр)
                    ? HEX_значение_STR_UNION(результат.Item2, Текущий_параметр)
                    : Вид(результат.Item1, Текущий_параметр);
            }

            // A blank string also becomes "нет данных" with NaN, and in that case Байты_значения
            // is cleared below.
            if (string.IsNullOrWhiteSpace(результат.Item1))
            {
                результат = ("нет данных", double.NaN);
            }
            Получить_числовое_значение_параметра(результат.Item2, Текущий_параметр);
            Текущий_параметр.Байты_значения = результат.Item1 == "нет данных" ? null : поправка_размера;
            return (результат.Item1, результат.Item2);
        }

        public static bool STR_или_UNION_в_HEX(Parameter параметр)
        {
            var формат = параметр?.Значение_и_формат?.Формат?.Текущий_элемент;
            return формат == "STR" || формат == "UNION" ? параметр.Вид?.Текущий_элемент == "HEX" : false;
        }

        /// <summary>
        /// Keeps the low 8 bits per byte of Размер (1 to 4), so -1 with size 2 becomes 0xFFFF.
        /// UNION pads to two digits per byte and STR does not: 10 with size 2 is "000A" for UNION
        /// and "A" for STR. Other sizes, NaN or infinity give "нет данных".
        /// </summary>
        private static string HEX_значение_STR_UNION(double значение, Parameter параметр)
        {
            if (double.IsNaN(значение) || double.IsInfinity(значение) || !int.TryParse(параметр.Размер?.Текущий_элемент, out var байты) || байты <= 0 || байты > 4)
            {
                return "нет данных";
            }

            var целое = (long)значение & ((1L << (байты * 8)) - 1);
            return параметр.Значение_и_формат.Формат.Текущий_элемент == "UNION"
                ? целое.ToString("X" + (байты * 2))
                : целое.ToString("X");
        }

        /// <summary>
        /// Text part of Получение_значения_из_массива, with the same side effects on the parameter.
        /// </summary>
        public string Получение_строки_из_массива(Parameter Текущий_параметр, byte?[] Массив, bool callFromDeviceLog = false)
        {
            return Получение_значения_из_массива(Текущий_параметр, Массив, callFromDeviceLog).Item1;
        }

        /// <summary>
        /// Builds a custom numeric format with as many decimal places as a positive whole
        /// Коэффициент, so 3 yields a pattern ending in 0.000. A fractional or non-positive value
        /// gives no decimals. The whole-number check parses Коэффициент.ToString() in the current
        /// culture.
        /// </summary>
        private static string Формат_Количество_знаков_после_запятой(double Коэффициент)
        {
            if (Коэффициент > 0 && int.TryParse(Коэффициент.ToString(), out var текущий_коэффициент))
            {
                return @"####################################0." + new string('0', текущий_коэффициент);
            }
            return @"####################################0";
        }

        /// <summary>
        /// Uses the first 16-bit value, and the guard requires the format string to contain the
        /// base pattern from Формат_Количество_знаков_после_запятой. For a format containing U, a
        /// negative value is shifted by 65536; the value is then divided by 10^Коэффициент and
        /// formatted. Example: bytes giving -1 with Коэффициент 2 show 655.35 for UINT16 and -0.01
        /// for INT16. The number is parsed back from that text, so it carries the same rounding.
        /// </summary>
        private static (string, double) Строка_формата_INT16_UINT16(byte[] Массив, Parameter Текущий_параметр, string Количество_знаков_после_запятой, string текущий_формат)
        {
            short[] значение;
            if (Массив == null || Массив.Length == 0 || Текущий_параметр == null || double.IsNaN(Текущий_параметр.Коэффициент) || double.IsInfinity(Текущий_параметр.Коэффициент) || string.IsNullOrWhiteSpace(Количество_знаков_после_запятой) || !Количество_знаков_после_запятой.Contains(@"####################################0") || string.IsNullOrWhiteSpace(текущий_формат) || (значение = RegisterInt16.ToArray(Массив)) == null || значение.Length == 0)
            {
                return ("нет данных", double.NaN);
            }
            string выводимая_строка_формата = текущий_формат.Contains("U") && значение[0] < 0 ? (Convert.ToDouble(значение[0] + 65536) / Math.Pow(10, 1 * Текущий_параметр.Коэффициент)).ToString(Количество_знаков_после_запятой) : (Convert.ToDouble(значение[0]) / Math.Pow(10, 1 * Текущий_параметр.Коэффициент)).ToString(Количество_знаков_после_запятой);
            double выводимое_числовое_значение = double.TryParse(выводимая_строка_формата, out double целочисленный_формат) ? целочисленный_формат : double.NaN;
            return (выводимая_строка_формата, выводимое_числовое_значение);
        }

        /// <summary>
        /// Reinterprets a 32-bit value read with the wrong sign. For UINT32, a negative value gains
        /// 2^32; for INT32 or any IQ format, a value above int.MaxValue loses 2^32, so 4294967295
        /// becomes -1. A blank format, NaN or infinity gives NaN.
        /// </summary>
        private static double Поправка_значения_на_знак(double значение, string текущий_формат)
        {
            if (string.IsNullOrWhiteSpace(текущий_формат) || double.IsNaN(значение) || double.IsInfinity(значение))
            {
                return double.NaN;
            }

            if (текущий_формат == "UINT32" && значение < 0)
            {
                return значение + (double)uint.MaxValue + 1;
            }
            else if ((текущий_формат == "INT32" || текущий_формат.Contains("IQ")) && значение > int.MaxValue)
            {
                return значение - ((double)uint.MaxValue + 1);
            }

            return значение;
        }

        /// <summary>
        /// Size "2" with at least two bytes replaces the caller's array with the two bytes followed
        /// by two zeros, and returns them placed after two zeros instead. Size "4" or "6" with at
        /// least four bytes returns the first four bytes with their 16-bit words swapped and leaves
        /// the array alone; only four bytes are used even for "6". Any other case returns null.
        /// </summary>
        private static byte[] Поправка_массива_на_размер(ref byte[] Массив, string размер)
        {
            if (Массив == null || string.IsNullOrWhiteSpace(размер))
            {
                return null;
            }

            byte[] выход = null;
            switch (размер)
            {
                case "2" when Массив.Length > 1:
                    выход = new byte[] { 0, 0, Массив[0], Массив[1] };
                    Массив = new byte[] { Массив[0], Массив[1], 0, 0 };
                    return выход;
                case "4" when Массив.Length > 3:
                case "6" when Массив.Length > 3:
                    return new byte[] { Массив[2], Массив[3], Массив[0], Массив[1] };
            }

            return null;
        }

        /// <summary>
        /// Needs both Размер and Порядок_байт, else returns NaN. The size correction may replace
        /// Массив first. The original and the corrected copy both go to
        /// Поправка_значения_на_порядок_байт, whose result is sign-fixed for текущий_формат.
        /// </summary>
        public static double Значение_из_массива_32_байт(byte[] Массив, Parameter Текущий_параметр, string текущий_формат)
        {
            if (Текущий_параметр?.Размер == null)
            {
                return double.NaN;
            }
            if (Текущий_параметр.Порядок_байт == null)
            {
                return double.NaN;
            }

            var поправка = Поправка_массива_на_размер(ref Массив, Текущий_параметр.Размер.Текущий_элемент);
            return Поправка_значения_на_знак(Поправка_значения_на_порядок_байт(Текущий_параметр.Порядок_байт.Текущий_элемент, поправка, Массив), текущий_формат);
        }

        /// <summary>
        /// Only exactly four bytes are decoded, and the two 16-bit words are swapped before the
        /// float is built. Decimals follow Коэффициент, or 5 when it is zero or negative, and the
        /// number is parsed back from the shown text.
        /// </summary>
        private static (string, double) Строка_FLOAT(byte[] Массив, Parameter parameter)
        {
            if (Массив == null || Массив.Length != 4 || parameter == null || double.IsNaN(parameter.Коэффициент) || double.IsInfinity(parameter.Коэффициент))
            {
                return ("нет данных", double.NaN);
            }

            var целое = RegisterSingle.FromByteArray(new byte[] { Массив[2], Массив[3], Массив[0], Массив[1] });
            var выводимая_строка_формата = целое.ToString(Формат_Количество_знаков_после_запятой(parameter.Коэффициент <= 0 ? 5 : parameter.Коэффициент));
            double выводимое_числовое_значение = double.TryParse(выводимая_строка_формата, out double значение_с_плавающей_запятой) ? значение_с_плавающей_запятой : double.NaN;
            return (выводимая_строка_формата, выводимое_числовое_значение);
        }

        /// <summary>
        /// Expects a 32-character bit string and reads hour from indexes 11-15, minute from 16-21
        /// and second from 22-27, each shown with two digits. For example, bits 01010 at 11-15 give
        /// hour 10. Any other length gives "нет данных".
        /// </summary>
        public static string Часы_минуты_секунды_из_строки(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка) || строка.Length != 32)
            {
                return "нет данных";
            }
            var часы = Convert.ToInt64(строка.Remove(0, 11).Remove(5), 2).ToString("D2");
            var минуты = Convert.ToInt64(строка.Remove(0, 16).Remove(6), 2).ToString("D2");
            var секунды = Convert.ToInt64(строка.Remove(0, 22).Remove(6), 2).ToString("D2");
            return часы + ":" + минуты + ":" + секунды;
        }

        /// <summary>
        /// Turns the value into its bit string with Битовая_строка and decodes the time fields from
        /// it.
        /// </summary>
        private static string Строка_TIME(double значение)
        {
            return Часы_минуты_секунды_из_строки(Битовая_строка(значение));
        }
    }
}
