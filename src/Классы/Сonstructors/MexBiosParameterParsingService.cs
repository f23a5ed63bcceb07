/*
 * Reads MexBIOS parameter rows from an Excel sheet and then sorts the resulting parameters into
 * numbered groups. For each row, Определить_настройки_параметра_MexBIOS fills the name, unit,
 * limits, format, address, group or option strings and write access in a fixed order, so a later
 * step can overwrite an earlier one. An option list, for example, forces the format to UNION. Each
 * accepted row's tag opens a group header the first time it appears. After parsing, headers are
 * sorted by name, rows are attached to their headers, and the collection is rebuilt with tags "i"
 * for headers and "i.j" for members. Problems are recorded in invalidParams, keyed by 1-based row
 * number.
 */
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace MViewer.Классы.Сonstructors
{
    internal static class MexBiosParameterParsingService
    {
        /// <summary>
        /// Normalizes a raw limit or default value before numeric parsing and changes the caller's
        /// string through ref. For example, "1.5:xx" becomes "1,5".
        /// </summary>
        private static void Удалить_лишние_символы_из_строки_MexBIOS(ref string строка_значения)
        {
            // Dots become commas, the decimal separator the parse below takes. The Cyrillic "х"
            // becomes a Latin "x" so a "0х" prefix is still seen as hex.
            // Null input yields an empty string.
            строка_значения = MexBiosTextHelperService.Строка_без_пробелов_и_переносов(строка_значения)?.Replace(".", ",").Replace("х", "x") ?? "";
            // Everything from the first colon on is dropped, so "10:20" becomes "10".
            if (строка_значения.Contains(":"))
                строка_значения = строка_значения.Remove(строка_значения.IndexOf(":"));
        }
        /// <summary>
        /// Returns the numeric value of a normalized string, or NaN when it is null or does not
        /// parse. When вид is non-null, a "0x" anywhere switches the display to HEX, and the text
        /// after the first "0x" is parsed as a 32-bit hex number: "0x1F" gives 31 and "0xFFFFFFFF"
        /// gives -1. Invalid hex digits make Convert throw, and the exception reaches the row
        /// loop's catch.
        /// </summary>
        private static double Проверка_параметра_MexBIOS_на_HEX(string строка_значения, Класс_Комбо вид)
        {
            if (строка_значения == null)
                return double.NaN;
            if (строка_значения.Contains("0x") && вид != null)
            {
                строка_значения = строка_значения.Remove(0, строка_значения.IndexOf("0x") + 2);
                // This is set before the emptiness check, so a bare "0x" still marks the view as
                // HEX but yields NaN.
                вид.Текущий_элемент = "HEX";
                if (!string.IsNullOrWhiteSpace(строка_значения))
                    return Convert.ToInt32(строка_значения, 16);
            }
            else
            {
                // When вид is null, a hex string lands here, fails this parse and gives NaN. A
                // comma is the decimal separator to match the normalization, so "1,5" gives 1.5.
                if (double.TryParse(строка_значения, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = " " }, out double result_double))
                    return result_double;
            }
            return double.NaN;
        }
        /// <summary>
        /// Symbolic limits are resolved first, and a minus sign anywhere picks the type's minimum:
        /// "-MAXINT" gives -2147483648 and "-MAXUINT" gives 0. Any other text is normalized and
        /// parsed as hex or decimal. Blank text gives NaN.
        /// </summary>
        private static double Значение_МИН_МАКС_ЗАВОДСКИЕ_параметра_MexBIOS(string строка_значения, ref Класс_Комбо вид)
        {
            if (string.IsNullOrWhiteSpace(строка_значения))
                return double.NaN;
            if (строка_значения.Contains("MAXFLOAT"))
                return строка_значения.Contains("-") ? float.MinValue : float.MaxValue;
            else if (строка_значения.Contains("MAXINT"))
                return строка_значения.Contains("-") ? int.MinValue : int.MaxValue;
            else if (строка_значения.Contains("MAXUINT"))
                return строка_значения.Contains("-") ? uint.MinValue : uint.MaxValue;
            else if (строка_значения.Contains("MAXSHORT"))
                return строка_значения.Contains("-") ? short.MinValue : short.MaxValue;
            else if (строка_значения.Contains("MAXUSHORT"))
                return строка_значения.Contains("-") ? ushort.MinValue : ushort.MaxValue; //65535
            else
            {
                Удалить_лишние_символы_из_строки_MexBIOS(ref строка_значения);
                return Проверка_параметра_MexBIOS_на_HEX(строка_значения, вид);
            }
        }

        private static double Значение_Мин_Макс_Заводские_MexBIOS(IRow Строка, int Номер_ячейки, Класс_Комбо вид)
        {
            return Значение_МИН_МАКС_ЗАВОДСКИЕ_параметра_MexBIOS(MexBiosTextHelperService.Строковое_значение_ячейки_без_пробелов_и_переносов(Строка, Номер_ячейки), ref вид);
        }
        /// <summary>
        /// Column 5 is the minimum, column 6 the maximum and column 1 the factory value. All three
        /// share the parameter's Вид, so a hex value in any of them switches its display to HEX.
        /// </summary>
        private static void Определить_МИН_МАКС_ЗАВОДСКИЕ_параметра_MexBIOS(IRow Строка, ref Parameter новый_параметр)
        {
            if (новый_параметр == null) return;
            новый_параметр.Мин = Значение_Мин_Макс_Заводские_MexBIOS(Строка, 5, новый_параметр.Вид);
            новый_параметр.Макс = Значение_Мин_Макс_Заводские_MexBIOS(Строка, 6, новый_параметр.Вид);
            новый_параметр.Заводские = Значение_Мин_Макс_Заводские_MexBIOS(Строка, 1, новый_параметр.Вид);
        }
        /// <summary>
        /// Column 3 names the storage format. Text containing "Integer" maps to INT32 and "Float"
        /// to FLOAT; otherwise any "Q" gives "I" plus the cell text, so "Q15" becomes "IQ15". A
        /// blank or unknown format is recorded against the 1-based row number, and Dictionary.Add
        /// throws if that row already has an entry.
        /// </summary>
        private static void Определить_формат_параметра_MexBIOS(IRow Строка, ref Parameter новый_параметр, Dictionary<int, string> invalidParams)
        {
            string value = MexBiosTextHelperService.Строковое_значение_ячейки_без_пробелов_и_переносов(Строка, 3);
            if (string.IsNullOrWhiteSpace(value) || новый_параметр == null)
                invalidParams.Add(Строка.RowNum + 1, "Отсутствует формат параметра (ячейка 3)");
            else
            {
                // This replaces any earlier value-and-format object. When the cell is blank,
                // Значение_и_формат stays null, and the row loop then drops the row unless an
                // option list creates the object.
                новый_параметр.Значение_и_формат = new Отображаемое_значение();
                if (новый_параметр.Значение_и_формат.Формат == null) return;
                if (value.Contains("Integer"))
                    новый_параметр.Значение_и_формат.Формат.Текущий_элемент = "INT32";
                else if (value.Contains("Float"))
                    новый_параметр.Значение_и_формат.Формат.Текущий_элемент = "FLOAT";
                else if (value.Contains("Q"))
                    новый_параметр.Значение_и_формат.Формат.Текущий_элемент = "I" + value;
                else
                    invalidParams.Add(Строка.RowNum + 1, "Неправильно указан формат параметра (ячейка 3)");
            }
        }
        /// <summary>
        /// Splits the group tag off option text of the form "tag;value-name,...": the tag is the
        /// text before the first ";", and the ref string keeps the rest from that ";" on. For
        /// example, "Mode;0-Off,1-On" gives Тэг "Mode" and leaves ";0-Off,1-On". Nothing changes
        /// when the first "-" comes before the first ";" or when the tag would be empty.
        /// </summary>
        private static void Поиск_группы_параметра_MexBIOS(ref string Строка_Группа_и_строки, ref Parameter новый_параметр)
        {
            if (string.IsNullOrWhiteSpace(Строка_Группа_и_строки) || новый_параметр == null ||
                    Строка_Группа_и_строки.IndexOf(";") >= Строка_Группа_и_строки.IndexOf("-") || string.IsNullOrEmpty(Строка_Группа_и_строки.Remove(Строка_Группа_и_строки.IndexOf(";"))))
                return;
            новый_параметр.Тэг = Строка_Группа_и_строки.Remove(Строка_Группа_и_строки.IndexOf(";"));
            Строка_Группа_и_строки = Строка_Группа_и_строки.Remove(0, Строка_Группа_и_строки.IndexOf(новый_параметр.Тэг) + новый_параметр.Тэг.Length);
        }

        /// <summary>
        /// Gives the parameter a fresh, empty Строки list on every call. The value combo and its
        /// item list are created only if missing, so existing value items are kept.
        /// </summary>
        private static void Инициализация_строк_и_значений_параметра(ref Parameter новый_параметр)
        {
            if (новый_параметр?.Значение_и_формат == null) return;
            новый_параметр.Строки = new List<Элемент_Комбо>();
            if (новый_параметр.Значение_и_формат.Значение == null)
                новый_параметр.Значение_и_формат.Значение = new Класс_Комбо();
            if (новый_параметр.Значение_и_формат.Значение.Элементы == null)
                новый_параметр.Значение_и_формат.Значение.Элементы = new ObservableCollection<string>();
        }

        /// <summary>
        /// Line breaks and every ";" are removed, then the text is split on commas, so
        /// ";0-Off,1-On" becomes ["0-Off", "1-On"]. The pieces go to the helper only after the
        /// target lists exist.
        /// </summary>
        private static void Выделить_строки_параметра_MexBIOS(string Строка_Группа_и_строки, ref Parameter новый_параметр)
        {
            if (MexBiosTextHelperService.Строка_без_переносов(Строка_Группа_и_строки) == null) return;
            Строка_Группа_и_строки = MexBiosTextHelperService.Строка_без_переносов(Строка_Группа_и_строки).Replace(";", "");
            List<string> array_строки = Строка_Группа_и_строки.Split(',').ToList();
            Инициализация_строк_и_значений_параметра(ref новый_параметр);
            MexBiosTextHelperService.Наполнить_строки_параметра_MexBIOS(array_строки, ref новый_параметр);
        }
        /// <summary>
        /// Handles option-list cells. The format is forced to UNION here, overwriting the Integer,
        /// Float or Q choice made earlier for the row, even when no tag is found.
        /// </summary>
        private static void Определить_Строки_параметра_MexBIOS(string Строка_Группа_и_строки, ref Parameter новый_параметр)
        {
            if (новый_параметр == null) return;
            if (новый_параметр.Значение_и_формат == null) новый_параметр.Значение_и_формат = new Отображаемое_значение();
            if (новый_параметр.Значение_и_формат.Формат == null) return;
            новый_параметр.Значение_и_формат.Формат.Текущий_элемент = "UNION";
            Поиск_группы_параметра_MexBIOS(ref Строка_Группа_и_строки, ref новый_параметр);
            if (Строка_Группа_и_строки == null) return;
            // If the tag search bailed out, the text before the first ";" is dropped here so only
            // option pairs remain. After a successful search the string already starts with ";".
            if (Строка_Группа_и_строки.Contains(";"))
                Строка_Группа_и_строки = Строка_Группа_и_строки.Remove(0, Строка_Группа_и_строки.IndexOf(";"));
            Выделить_строки_параметра_MexBIOS(Строка_Группа_и_строки, ref новый_параметр);
        }
        /// <summary>
        /// Column 7 holds the address in hex, which is stored as a decimal string, so "1A" becomes
        /// "26". A blank cell is recorded and leaves both address and size unset. A non-hex value
        /// makes Convert throw into the row loop's catch.
        /// </summary>
        private static void Определить_Адрес_параметра_MexBIOS(IRow Строка, ref Parameter новый_параметр, Dictionary<int, string> invalidParams)
        {
            if (новый_параметр == null) return;
            string Новый_Адрес = MexBiosTextHelperService.Строковое_значение_ячейки_без_пробелов_и_переносов(Строка, 7);
            if (string.IsNullOrWhiteSpace(Новый_Адрес))
            {
                invalidParams.Add(Строка.RowNum + 1, "Отсутствует адрес параметра (ячейка 8).");
                return;
            }
            else новый_параметр.Адрес = Convert.ToInt32(Новый_Адрес, 16).ToString();
            новый_параметр.Размер = new Класс_Комбо { Элементы = new ObservableCollection<string> { "2", "4" }, Текущий_элемент = "4" };
        }

        /// <summary>
        /// Column 8 decides grouping. Text without "-" is the group name and becomes the tag. Text
        /// with both "-" and ";" is an option list. Text with "-" but no ";" changes nothing and
        /// leaves the tag the caller set.
        /// </summary>
        private static void Определить_Группу_и_Строки_параметра_MexBIOS(IRow Строка, ref Parameter новый_параметр)
        {
            string Строка_Группа_и_строки = MexBiosTextHelperService.Строковое_значение_ячейки(Строка?.GetCell(8));
            if (string.IsNullOrWhiteSpace(MexBiosTextHelperService.Строка_без_пробелов_и_переносов(Строка_Группа_и_строки)) || новый_параметр == null)
                return;
            if (!Строка_Группа_и_строки.Contains("-"))
                новый_параметр.Тэг = MexBiosTextHelperService.Строка_без_переносов(Строка_Группа_и_строки.Trim());
            else if (Строка_Группа_и_строки.Contains(";"))
                Определить_Строки_параметра_MexBIOS(Строка_Группа_и_строки, ref новый_параметр);
        }
        /// <summary>
        /// Write access keeps the caller's value and is cleared only when column 9 contains "Только
        /// для чтения". Nothing here sets it back to true.
        /// </summary>
        private static void Определить_разрешение_на_Запись_параметра_MexBIOS(IRow Строка, ref Parameter новый_параметр)
        {
            if (новый_параметр == null) return;
            string Новый_Доступ = MexBiosTextHelperService.Строковое_значение_ячейки(Строка?.GetCell(9));
            if (!string.IsNullOrWhiteSpace(Новый_Доступ) && Новый_Доступ.Contains("Только для чтения"))
                новый_параметр.Запись = false;
        }
        /// <summary>
        /// Fills one parameter from its row. A name cell that reads exactly "" sets the caller's
        /// parameter to null and records the row. The group step runs after the format step, so an
        /// option list overrides the format with UNION.
        /// </summary>
        internal static void Определить_настройки_параметра_MexBIOS(IRow Строка, ref Parameter новый_параметр, Dictionary<int, string> invalidParams)
        {
            if (новый_параметр == null || MexBiosTextHelperService.Строковое_значение_ячейки(Строка?.GetCell(0)) == "")
            {
                новый_параметр = null;
                invalidParams.Add(Строка.RowNum + 1, "Отсутствует название параметра (ячейка 1)");
                return;
            }
            новый_параметр.Название = MexBiosTextHelperService.Строковое_значение_ячейки(Строка?.GetCell(0));
            новый_параметр.Единица_измерения = MexBiosTextHelperService.Строковое_значение_ячейки_без_пробелов_и_переносов(Строка, 2);
            Определить_МИН_МАКС_ЗАВОДСКИЕ_параметра_MexBIOS(Строка, ref новый_параметр);
            Определить_формат_параметра_MexBIOS(Строка, ref новый_параметр, invalidParams);
            Определить_Адрес_параметра_MexBIOS(Строка, ref новый_параметр, invalidParams);
            Определить_Группу_и_Строки_параметра_MexBIOS(Строка, ref новый_параметр);
            Определить_разрешение_на_Запись_параметра_MexBIOS(Строка, ref новый_параметр);
        }
        /// <summary>
        /// Builds a parameter with defaults: writable, a DEC view with DEC, HEX and BIN choices,
        /// and the placeholder tag "Создать новую группу". It then fills the parameter from the row
        /// and returns null when the row has no name. A row whose column 8 sets no tag keeps the
        /// placeholder and later becomes a group of its own.
        /// </summary>
        private static Parameter Новый_параметр_для_группы(IRow Строка, Dictionary<int, string> invalidParams)
        {
            Parameter новый_параметр = new Parameter { Запись = true, Тэг = "Создать новую группу", Единица_измерения = "", Полный_параметр = Visibility.Visible, Вид = new Класс_Комбо { Текущий_элемент = "DEC", Элементы = new ObservableCollection<string> { "DEC", "HEX", "BIN" } } };
            Определить_настройки_параметра_MexBIOS(Строка, ref новый_параметр, invalidParams);
            return новый_параметр;
        }

        /// <summary>
        /// Adds a header for a named tag the first time it appears; a group already exists when its
        /// first element's Название equals the tag. Placeholder tags never get a header here. The
        /// new header is built from the tag and the current group count, and the is pattern only
        /// binds it for the Add.
        /// </summary>
        private static void Создать_новую_группу_при_необходимости(Parameter Новый_параметр, ref List<List<Parameter>> группы)
        {
            if (Новый_параметр != null &&
                Новый_параметр.Тэг != "Создать новую группу" &&
                группы != null &&
                !группы.Any(группа => группа != null && группа.Count > 0 && группа[0] != null && группа[0].Название == Новый_параметр.Тэг) &&
                new Parameter(Новый_параметр.Тэг, группы.Count.ToString(), -1) is Parameter новая_группа)
                группы.Add(new List<Parameter>(1) { новая_группа });
        }
        /// <summary>
        /// Only parameters with a non-blank tag are kept. Each one is appended in row order and may
        /// open a new group.
        /// </summary>
        private static void Добавить_параметр_в_коллекцию_параметров_MexBIOS(ref ObservableCollection<Parameter> параметры, Parameter Новый_параметр, ref List<List<Parameter>> группы)
        {
            if (параметры == null || Новый_параметр == null || string.IsNullOrWhiteSpace(Новый_параметр.Тэг))
                return;
            параметры.Add(Новый_параметр);
            Создать_новую_группу_при_необходимости(Новый_параметр, ref группы);
        }

        /// <summary>
        /// Walks rows from index 1, skipping header row 0, and stops at the first missing row or
        /// blank column 0, so rows after a gap are never read. Rows with a blank address in column
        /// 7 are skipped without recording an issue. Any exception ends the loop, is logged and
        /// shows the 1-based row, and parameters already added are kept.
        /// </summary>
        private static void Парсинг_параметров_MexBIOS(HSSFSheet Лист, ref ObservableCollection<Parameter> параметры, ref List<List<Parameter>> группы, Dictionary<int, string> invalidParams)
        {
            int строка = 1;
            try
            {
                while (true)
                {
                    IRow row = Лист?.GetRow(строка);
                    if (row == null || string.IsNullOrWhiteSpace(MexBiosTextHelperService.Строковое_значение_ячейки_без_пробелов_и_переносов(row, 0)))
                        break;
                    if (!string.IsNullOrWhiteSpace(MexBiosTextHelperService.Строковое_значение_ячейки_без_пробелов_и_переносов(row, 7)))
                    {
                        Parameter new_параметр = Новый_параметр_для_группы(row, invalidParams);
                        // Полный_параметр is Visible from creation and nothing here changes it. In
                        // effect, a row is kept only if it got a Значение_и_формат, either from a
                        // format cell or from an option list.
                        if (new_параметр != null && (new_параметр.Полный_параметр != Visibility.Visible || new_параметр.Значение_и_формат != null))
                            Добавить_параметр_в_коллекцию_параметров_MexBIOS(ref параметры, new_параметр, ref группы);
                    }
                    строка++;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка парсинга параметров MexBIOS. Строка " + (строка + 1) + ". Ошибка: " + ex);
                MessageBox.Show("Ошибка в строке " + (строка + 1).ToString() + " таблицы Excel");
            }
        }
        /// <summary>
        /// Appends the parameter to the first group whose header Название equals its tag. A tag
        /// with no matching header is silently dropped.
        /// </summary>
        private static void Добавить_параметр_в_существующую_группу(ref List<List<Parameter>> группы, Parameter параметр)
        {
            if (группы == null || группы.Count == 0 || параметр == null)
                return;
            группы.FirstOrDefault(группа => группа != null && группа.Count > 0 && группа[0] != null && !string.IsNullOrWhiteSpace(группа[0].Название) && группа[0].Название == параметр.Тэг)?.Add(параметр);
        }
        /// <summary>
        /// Runs after headers are sorted. Each placeholder-tagged parameter becomes a one-element
        /// group appended after the named groups, in row order. Other parameters join their
        /// header's group.
        /// </summary>
        private static void Разобрать_параметры_по_группам(ObservableCollection<Parameter> параметры, ref List<List<Parameter>> группы)
        {
            if (параметры == null || группы == null) return;
            foreach (Parameter param in параметры)
            {
                if (string.IsNullOrWhiteSpace(param?.Тэг)) continue;
                if (группы == null) return;
                if (param.Тэг == "Создать новую группу")
                    группы.Add(new List<Parameter>(1) { param });
                else if (группы.Count > 0)
                    Добавить_параметр_в_существующую_группу(ref группы, param);
            }
        }

        private static void ClearCollection(System.Collections.IList коллекция)
        {
            if (коллекция != null && коллекция.Count > 0)
                коллекция.Clear();
        }
        private static void Добавить_параметр_в_список_с_новым_тэгом(ref ObservableCollection<Parameter> параметры, Parameter параметр, string тэг)
        {
            if (параметр == null || параметры == null) return;
            параметр.Тэг = тэг;
            параметры.Add(параметр);
        }

        /// <summary>
        /// Rebuilds the flat list from the groups: each header gets its group index i as its tag,
        /// and each member gets i.j counted from 1. For example, groups [A: p1, p2] and
        /// [placeholder q] give A "0", p1 "0.1", p2 "0.2" and q "1".
        /// </summary>
        private static void Упорядочить_параметры_в_соответствии_с_группами(ref ObservableCollection<Parameter> параметры, ref List<List<Parameter>> группы)
        {
            if (параметры == null || группы == null) return;
            for (int i = 0; i < группы.Count; i++)
            {
                List<Parameter> группа = группы[i];
                if (группа != null && группа.Count > 0)
                {
                    Parameter param = группа[0];
                    if (param != null)
                    {
                        Добавить_параметр_в_список_с_новым_тэгом(ref параметры, param, i.ToString());
                        if (string.IsNullOrWhiteSpace(param.Тэг) || param.Тэг != "Создать новую группу")
                            for (int j = 1; j < группа.Count; j++)
                                Добавить_параметр_в_список_с_новым_тэгом(ref параметры, группа[j], i + "." + j);
                    }
                }
            }
        }
        /// <summary>
        /// Distribution must read the parsed collection before it is cleared, because the
        /// collection is then rebuilt from the groups. An exception is only logged, which can leave
        /// the collection partly rebuilt.
        /// </summary>
        private static void Упорядочить_параметры_MexBIOS(ref List<List<Parameter>> группы, ref ObservableCollection<Parameter> параметры)
        {
            try
            {
                Разобрать_параметры_по_группам(параметры, ref группы);
                ClearCollection(параметры);
                Упорядочить_параметры_в_соответствии_с_группами(ref параметры, ref группы);
            }
            catch (Exception ex) { Logger.Error("Ошибка заполнения параметров MexBIOS. Ошибка: " + ex); }
        }

        /// <summary>
        /// Returns null for a null sheet. Headers are sorted before parameters are distributed, so
        /// group indexes follow name order.
        /// </summary>
        internal static ObservableCollection<Parameter> Заполнить_группы_параметров_MexBIOS(HSSFSheet Лист, Dictionary<int, string> invalidParams)
        {
            if (Лист != null)
            {
                List<List<Parameter>> группы = new List<List<Parameter>>();
                ObservableCollection<Parameter> параметры = new ObservableCollection<Parameter>();
                Парсинг_параметров_MexBIOS(Лист, ref параметры, ref группы, invalidParams);
                if (группы.Count > 0)
                    группы = группы.Where(группа => группа?[0] != null).OrderBy(группа => группа?[0]?.Название).ToList();
                Упорядочить_параметры_MexBIOS(ref группы, ref параметры);
                return параметры;
            }
            else Logger.Error("Не удалось заполнить параметры MexBIOS - лист таблицы пуст");
            return null;
        }
    }
}
