/*
 * Reads the first sheet of an .xlsx or .xls workbook into a new device and fills its parameter
 * list and branch tree. Rows are read from the second row onward until the first row whose tag
 * (column 0) or name (column 1) is missing or blank. A row's depth is the number of dots in its
 * tag. A dot-free row with no address in column 6 becomes a root branch. Any other row is attached
 * under the last node at the matching depth, and only if its tag prefix matches that node and
 * column 15 does not hide it. Attached rows get their properties from fixed columns through the
 * ParseParameter* helpers, which share GetStringCellValue and GetDecimalCellValue for cell
 * conversion.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using MViewer.LogService;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace MViewer.Устройства.Models
{
    public class ExcelDeviceFileParser : IFileDeviceParser
    {
        /// <summary>
        /// Shared instance; the constructor is private, so the parser is reached only through this
        /// property.
        /// </summary>
        public static IFileDeviceParser Instance { get; } = new ExcelDeviceFileParser();

        private ExcelDeviceFileParser()
        {
        }

        public Классы.Устройство.Устройство? ParseFileDevice(FileInfo fileInfo)
        {
            try
            {
                Logger.Debug("Парсинг нового excel устройства");
                // The stream is disposed when the method exits, after the workbook constructor has
                // read from it.
                using var stream = fileInfo.OpenRead();

                // The device takes the file name without its extension as its name, and UseDfiFile
                // is set before the final DFI/oscilloscope step.
                var device = new Классы.Устройство.Устройство
                {
                    FullName = fileInfo.FullName,
                    Осцилл =
                    {
                        UseDfiFile = true
                    },
                    Название = Path.GetFileNameWithoutExtension(fileInfo.Name)
                };

                IWorkbook xssfWorkbook;

                // .xlsx is tested first because Contains(".xls") would also match ".xlsx"; the
                // match is case-sensitive, so ".XLSX" falls through to the else branch.
                if (fileInfo.Extension.Contains(".xlsx"))
                {
                    xssfWorkbook = new XSSFWorkbook(stream);
                    // Only the sheet at index 0 is read; any other sheets are ignored.
                    FillTableTree(device, (XSSFSheet)xssfWorkbook.GetSheetAt(0));
                }
                else if (fileInfo.Extension.Contains(".xls"))
                {
                    xssfWorkbook = new HSSFWorkbook(stream);
                    FillTableTree(device, (HSSFSheet)xssfWorkbook.GetSheetAt(0));
                }
                else
                {
                    Logger.Debug("Не удалось прочитать Excel-файл устройства. Неверное расширение файла");
                    return null;
                }

                // Reached only when a sheet was read; an unknown extension has already returned
                // null.
                Осциллограф.DfiAndOscilloscopeParsing(device);
                return device;
            }
            catch (Exception exception)
            {
                // Any exception while opening or parsing the file ends in null, the same result as
                // a bad extension.
                Locator.Logger.Debug("{exception}", exception);
                return null;
            }
        }

        /// <summary>
        /// Walks the sheet row by row, starting at index 1 so header row 0 is skipped. Example:
        /// rows 1–5 filled and row 6 empty means five rows are processed. If an exception occurs,
        /// the nodes added before it stay in the device.
        /// </summary>
        private void FillTableTree(Классы.Устройство.Устройство device, ISheet sheet)
        {
            if (sheet == null)
                return;

            Logger.Debug("Заполнить таблицу устройства " + device.Название);
            int i = 1;
            try
            {
                while (true)
                {
                    var row = sheet.GetRow(i);

                    var tagCell = row?.GetCell(0);
                    if (tagCell == null)
                        break;

                    var nameCell = row.GetCell(1);
                    if (nameCell == null)
                        break;

                    var tag = GetStringCellValue(tagCell);
                    if (tag == null)
                        break;

                    var name = GetStringCellValue(nameCell);
                    // A cell that is neither non-blank text nor a number converts to an empty
                    // string, so this whitespace test is what stops the loop on such cells.
                    if (name == null || string.IsNullOrWhiteSpace(tag) || string.IsNullOrWhiteSpace(name))
                        break;

                    Заполнить_дерево_ветвями_и_параметрами(device, row, name, tag);
                    i++;
                }
            }
            catch (Exception exception)
            {
                Logger.Error($"Не удалось заполнить дерево устройства. Ошибка: {exception}");
                // i is the zero-based row index, so i + 1 is the row number Excel shows (i = 3 is
                // reported as row 4).
                Logger.Warn("Ошибка в строке " + (i + 1) + " таблицы Excel");
                MessageBox.Show("Ошибка в строке " + (i + 1) + " таблицы Excel", "Устройство", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// level is the dot count of the tag and index is the position of its last dot. A dot-free
        /// tag with an empty address cell becomes a root branch; every other row goes through tree
        /// insertion.
        /// </summary>
        private void Заполнить_дерево_ветвями_и_параметрами(Классы.Устройство.Устройство device, IRow row, string название, string tag)
        {
            GetParameterLevel(out var level, out var index, tag);

            if (IsNoAddress(row.GetCell(6)) && level == 0)
            {
                Добавить_корневую_ветвь_и_параметр(device, tag, название);
                return;
            }

            Добавить_в_дерево_ветви_и_параметры(device, level, row, index);
        }

        /// <summary>
        /// Example: "1.2.3" gives level 2 and dotIndex 3; "5" gives level 0 and dotIndex -1; a
        /// blank tag also gives 0 and -1.
        /// </summary>
        private static void GetParameterLevel(out int level, out int dotIndex, string tag)
        {
            level = 0;
            dotIndex = -1;
            int i = -1;

            if (string.IsNullOrWhiteSpace(tag))
                return;

            foreach (var symbol in tag)
            {
                i++;
                if (symbol != '.') 
                    continue;
                level++;
                dotIndex = i;
            }
        }

        /// <summary>
        /// A missing cell, a cell that is neither text nor a number, or text that is empty after
        /// MainWindow.Строка_без_пробелов_и_переносов all count as no address.
        /// </summary>
        private static bool IsNoAddress(ICell? cell)
        {
            if (cell == null)
                return true;
            string? value = GetStringCellValue(cell);
            if (value is null)
                return true;
            return string.IsNullOrWhiteSpace(MainWindow.Строка_без_пробелов_и_переносов(value));
        }

        private static void Добавить_корневую_ветвь_и_параметр(Классы.Устройство.Устройство device, string tag, string name)
        {
            if (string.IsNullOrWhiteSpace(tag) || string.IsNullOrWhiteSpace(name))
                return;

            // device.Параметры.Count becomes the parameter's index, which matches the position it
            // takes when it is added on the next line; the node shares this same parameter object.
            var parameter = new Классы.Устройство.Параметр.Parameter(name, tag, device.Параметры.Count);
            device.Параметры.Add(parameter);

            var node = new Классы.Дерево.Node
            {
                Имя = name,
                Тэг = tag,
                Параметр = parameter
            };
            device.Ветви.Add(node);
        }

        /// <summary>
        /// For level &gt; 0, GetLastNodes finds the collection that holds the intended parent.
        /// Level-0 rows that have an address go straight into the root collection unless column 15
        /// hides them.
        /// </summary>
        private static void Добавить_в_дерево_ветви_и_параметры(Классы.Устройство.Устройство device, int level, IRow row, int index)
        {
            if (level != 0)
            {
                var treeNode = GetLastNodes(device, level);
                Обход_дерева(device, treeNode, row, index);
                return;
            }

            if (IsNoHide(row.GetCell(15)))
                Добавить_ветвь_и_параметр(device, device.Ветви, row);
        }

        private static void Обход_дерева(Классы.Устройство.Устройство device, Классы.Дерево.Нод_коллекция treeNode, IRow row, int index)
        {
            var node = treeNode.Count > 0 ? treeNode.Last() : null;
            if (node == null)
                return;

            // The child collection is created even if the row is rejected below, so GetLastNodes
            // can later descend into it.
            node.Nodes ??= [];

            // If the tag does not match the parent or the row is hidden, the row is dropped
            // without a message.
            if (HasTagAndNoHide(row, index, node))
                Добавить_ветвь_и_параметр(device, node.Nodes!, row);
        }

        /// <summary>
        /// Unlike the main loop, this method accepts only a text name cell; a numeric name makes it
        /// return without adding anything.
        /// </summary>
        private static void Добавить_ветвь_и_параметр(Классы.Устройство.Устройство device, Классы.Дерево.Нод_коллекция treeNode, IRow row)
        {
            var nameCell = row.GetCell(1);
            if (nameCell == null || nameCell.CellType != CellType.String)
                return;

            var parameter = CreateParameter(device.Параметры, row);
            var node = new Классы.Дерево.Node
            {
                Имя = nameCell.StringCellValue,
                Параметр = parameter
            };
            var tagCell = row.GetCell(0);
            if (tagCell != null)
                node.Тэг = GetStringCellValue(tagCell);

            treeNode.Add(node);
            // The parameter is added after CreateParameter has used Параметры.Count, so its index
            // equals its list position.
            device.Параметры.Add(parameter);
        }

        /// <summary>
        /// Returns a bare parameter when column 15 hides the row or when the tag or name cell is
        /// missing. It returns a named parameter with an index when column 6 is absent or unusable.
        /// Otherwise it returns a full parameter with defaults applied and then overwritten from
        /// the row's columns.
        /// </summary>
        public static Классы.Устройство.Параметр.Parameter CreateParameter(ObservableCollection<Классы.Устройство.Параметр.Parameter> parameters, IRow row)
        {
            var parameter = new Классы.Устройство.Параметр.Parameter();

            var temp = row.GetCell(15);
            if (temp != null && !IsNoHide(temp))
                return parameter;

            if (row.GetCell(0) is not { } readCell)
                return parameter;
            if (row.GetCell(1) is not { } name)
                return parameter;

            parameter = new Классы.Устройство.Параметр.Parameter(GetStringCellValue(name), GetStringCellValue(readCell), parameters.Count);

            var cell = row.GetCell(6);
            if (cell == null || !IsStringCell(cell) && !IsDecimalCell(cell))
                return parameter;

            // Defaults go first so the column parsers can overwrite them. This also ensures
            // Значение_и_формат is not null, which ParseParameterFormat requires.
            Выставить_свойства_полного_параметра_по_умолчанию(ref parameter);
            ParseParameter(ref parameter, row);

            return parameter;
        }

        private static void Выставить_свойства_полного_параметра_по_умолчанию(ref Классы.Устройство.Параметр.Parameter parameter)
        {
            parameter.Шрифт = new Классы.Устройство.Параметр.Шрифт
            {
                Толщина = FontWeights.Normal,
                Цвет = new SolidColorBrush(Colors.White)
            };

            parameter.Полный_параметр = Visibility.Visible;
            parameter.Значение_и_формат = new Классы.Устройство.Параметр.Отображаемое_значение();
            // Byte order offers "Прямой" and "Обратный" and starts at "Прямой"; no column of the
            // row changes it.
            parameter.Порядок_байт = new Классы.Устройство.Параметр.Класс_Комбо
            {
                Элементы = ["Прямой", "Обратный"],
                Текущий_элемент = "Прямой"
            };
        }

        /// <summary>
        /// Never returns null. Text is trimmed, and numbers use invariant culture, so 12.5 gives
        /// "12.5" and 3.0 gives "3". Null, blank, boolean, formula and error cells give an empty
        /// string.
        /// </summary>
        public static string GetStringCellValue(ICell? cell)
        {
            if (cell == null)
                return string.Empty;

            if (IsStringCell(cell) || IsDecimalCell(cell))
            {
                return cell.CellType != CellType.String
                    ? cell.NumericCellValue.ToString(CultureInfo.InvariantCulture).Trim()
                    : cell.StringCellValue.Trim();
            }

            return string.Empty;
        }

        public static bool IsStringCell(ICell? cell)
        {
            // Text that is only whitespace does not count as a string cell.
            return cell is { CellType: CellType.String } && !string.IsNullOrWhiteSpace(cell.StringCellValue);
        }

        public static bool IsDecimalCell(ICell? cell)
        {
            return cell is { CellType: CellType.Numeric } && !double.IsNaN(cell.NumericCellValue);
        }

        /// <summary>
        /// Takes level − 1 steps down, each time following the last node of the current collection.
        /// Example: "1.2" (level 1) stays at device.Ветви; "1.2.3" (level 2) moves into the last
        /// root's Nodes. It stops early at an empty collection or a node with no children and
        /// returns the deepest collection reached.
        /// </summary>
        private static Классы.Дерево.Нод_коллекция GetLastNodes(Классы.Устройство.Устройство device, int level)
        {
            var currentTreeNode = device.Ветви;

            for (int i = 0; i < level - 1; i++)
            {
                if (currentTreeNode.Count <= 0)
                    break;

                var node = currentTreeNode.Last();
                if (node?.Nodes is not { } nodes)
                    break;

                currentTreeNode = nodes;
            }

            return currentTreeNode;
        }

        private static bool HasTagAndNoHide(IRow row, int index, Классы.Дерево.Node node)
        {
            return HasTag(row.GetCell(0), index, node) && IsNoHide(row.GetCell(15));
        }

        /// <summary>
        /// text.Remove(index) keeps the text before the last dot, so "1.2.3" (index 3) matches a
        /// parent tagged "1.2". A tag that starts with a dot gives index 0 and never matches.
        /// </summary>
        private static bool HasTag(ICell? cell, int index, Классы.Дерево.Node node)
        {
            if (cell == null || index <= 0 || string.IsNullOrEmpty(node.Тэг))
                return false;

            var text = GetStringCellValue(cell);

            return text is { Length: > 0 } && text.Length > index && text.Remove(index) == node.Тэг;
        }

        private static bool IsNoHide(ICell? cell)
        {
            if (cell == null)
                return true;

            var hideValue = GetStringCellValue(cell);
            // Any '1' or '+' in the text hides the row, so "10" and "21" hide it too; a missing or
            // blank cell shows it.
            return string.IsNullOrWhiteSpace(hideValue) || !hideValue.Contains('1') && !hideValue.Contains('+');
        }

        /// <summary>
        /// Column map: 2 value, 3 unit, 4 format, 5 view, 6 address, 7 write flag, 8–10
        /// min/max/factory, 11 coefficient, 12 size, 13 value strings, 16 hint.
        /// </summary>
        private static void ParseParameter(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            ParseParameterValue(ref parameter, row);
            ParseParameterUnit(ref parameter, row);
            ParseParameterFormat(ref parameter, row);
            ParseParameterView(ref parameter, row);
            ParseParameterAddress(ref parameter, row);
            ParseParameterReadOnly(ref parameter, row);
            ParseParameterRange(ref parameter, row);
            ParseParameterDescription(ref parameter, row);
            ParseParameterPrecision(ref parameter, row);
            ParseParameterSizeInBytes(ref parameter, row);
            ParseParameterStrings(ref parameter, row);
        }

        /// <summary>
        /// Numeric cells are returned as they are. Text has '.' replaced by ',' and is parsed with
        /// ',' as the decimal separator, so "1.5" and "1,5" both give 1.5. Unparseable text gives
        /// 0, because TryParse leaves value at 0 when it fails.
        /// </summary>
        public static double GetDecimalCellValue(ICell? cell)
        {
            if (cell == null)
                return 0;

            if (!IsStringCell(cell) && !IsDecimalCell(cell))
                return 0;

            if (cell.CellType != CellType.String)
                return cell.NumericCellValue;

            var text = cell.StringCellValue;
            if (text is null)
                return 0;

            double.TryParse(text.Replace(".", ","), NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," }, out var value);
            return value;
        }

        private static void ParseParameterValue(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            if (row.GetCell(2) is { } valueCell)
            {
                // Only sets the current item when a value combo already exists; line breaks are
                // removed from the text.
                if (parameter.Значение_и_формат?.Значение is { } valueComboClass)
                {
                    var textValue = GetStringCellValue(valueCell);
                    if (textValue is not null)
                        valueComboClass.Текущий_элемент = textValue.Replace("\n", "").Replace("\r", "");
                }
            }
        }

        private static void ParseParameterUnit(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            if (row.GetCell(3) is { } unitCell)
                parameter.Единица_измерения = GetStringCellValue(unitCell);
        }

        private static void ParseParameterFormat(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            if (parameter.Значение_и_формат is null)
                return;

            // The format combo is replaced with an empty item list on every call, so only the
            // current item comes from column 4.
            parameter.Значение_и_формат.Формат = new Классы.Устройство.Параметр.Класс_Комбо
            {
                Элементы = []
            };
            if (row.GetCell(4) is { } formatCell)
                parameter.Значение_и_формат.Формат.Текущий_элемент = GetStringCellValue(formatCell);
        }

        private static void ParseParameterView(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            parameter.Вид = new Классы.Устройство.Параметр.Класс_Комбо
            {
                Элементы = []
            };
            if (row.GetCell(5) is { } viewCell)
                parameter.Вид.Текущий_элемент = GetStringCellValue(viewCell);
        }

        private static void ParseParameterAddress(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            if (row.GetCell(6) is { } addressCell)
                parameter.Адрес = GetStringCellValue(addressCell);
        }

        private static void ParseParameterReadOnly(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            if (row.GetCell(7) is not { } readOnlyCell)
                return;

            var text = GetStringCellValue(readOnlyCell);
            // An exact match after trimming is required: "1" and "+" enable writing, while "11"
            // does not, unlike the Contains test in IsNoHide.
            parameter.Запись = text is "1" or "+";
        }

        private static void ParseParameterRange(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            const int from = 8;
            const int to = 11;
            // The upper bound is exclusive, so only columns 8, 9 and 10 are read; column 11
            // belongs to ParseParameterPrecision. A missing cell leaves its field unchanged.
            for (var i = from; i < to; i++)
            {
                if (i < 0)
                    continue;
                if (row.GetCell(i) is not { } minCell)
                    continue;

                switch (i)
                {
                    case 8:
                        parameter.Мин = GetDecimalCellValue(minCell);
                        break;
                    case 9:
                        parameter.Макс = GetDecimalCellValue(minCell);
                        break;
                    case 10:
                        parameter.Заводские = GetDecimalCellValue(minCell);
                        break;
                }
            }
        }

        private static void ParseParameterDescription(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            if (row.GetCell(16) is { } descriptionCell)
                parameter.Подсказка = GetStringCellValue(descriptionCell);
        }

        private static void ParseParameterPrecision(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            if (row.GetCell(11) is { } precisionCell)
                parameter.Коэффициент = GetDecimalCellValue(precisionCell);
        }

        private static void ParseParameterSizeInBytes(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            // The size combo always offers "2" and "4". Column 12 sets the current item without
            // checking it against that list; a numeric 4 gives "4".
            parameter.Размер = new Классы.Устройство.Параметр.Класс_Комбо
            {
                Элементы = ["2", "4"]
            };

            if (row.GetCell(12) is { } sizeInBytesCell)
                parameter.Размер.Текущий_элемент = GetStringCellValue(sizeInBytesCell);
        }

        private static void ParseParameterStrings(ref Классы.Устройство.Параметр.Parameter parameter, IRow row)
        {
            if (parameter.Значение_и_формат?.Значение is null)
                return;

            // Both lists are emptied even when column 13 is missing, so a row without strings ends
            // up with empty lists.
            parameter.Строки = [];
            parameter.Значение_и_формат.Значение.Элементы = [];

            if (row.GetCell(13) is not { } stringFormatCell)
                return;
            
            var textFormatField = GetStringCellValue(stringFormatCell);
            if (textFormatField is null)
                return;

            // Column 13 is split on ';', and pieces that are exactly "\n" or "\r" are removed
            // before parsing.
            var strings = textFormatField.Split(';').ToList();

            if (strings.Count > 0)
            {
                strings.RemoveAll(match =>
                {
                    return (match == "\n" || match == "\r");
                });
            }

            Наполнить_строки_параметра(ref parameter, strings);
        }

        private static void Наполнить_строки_параметра(ref Классы.Устройство.Параметр.Parameter parameter, List<string> strings)
        {
            if (parameter.Значение_и_формат?.Значение is null)
                return;

            parameter.Строки = [];
            parameter.Значение_и_формат.Значение.Элементы = [];

            // Only non-blank pieces that contain '-' are kept, with line breaks stripped.
            var formatLines = strings
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(line => line.Replace("\n", "").Replace("\r", ""))
                .Where(formatLine => formatLine != "" && formatLine.Contains("-") && formatLine.Length >= formatLine.IndexOf('-'));
            foreach (var formatLine in formatLines)
            {
                if (string.IsNullOrEmpty(formatLine))
                    return;

                // The piece is split at its first '-'. The key is the text before it with spaces
                // and tabs removed; the value is everything after it, untrimmed. Example: " 1 -
                // On" gives key "1" and value " On".
                var key = formatLine.Remove(formatLine.IndexOf('-'), formatLine.Length - formatLine.IndexOf('-')).Replace(" ", "").Replace("\t", "");
                var value = formatLine.Remove(0, formatLine.IndexOf('-') + 1);

                parameter.AddNewString(key, value);
            }
        }
    }
}
