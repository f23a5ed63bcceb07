/*
 * Exports a device's event configuration and its logged journal to Excel workbooks with NPOI, and
 * reads the configuration back. Export methods show a save dialog and pick .xlsx (XSSF) or .xls
 * (HSSF) from the chosen extension. They rebuild the shared static cell styles for the new
 * workbook, then fill the sheets: the journal is split into "Journal N" sheets of a fixed row
 * count, optionally with line charts, and the configuration goes into a "Configuration" sheet.
 * Import opens a workbook, finds that sheet and turns its rows back into events by matching
 * parameter names across all known devices. The static style fields are shared by the packing
 * methods, so they must be set for the current workbook before any sheet is packed; errors are
 * caught in the dialog-level methods and shown in message boxes.
 */
using MViewer.Connection.Models;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;
using MessageBox = System.Windows.MessageBox;

namespace MViewer.DeviceLogs.Models
{
    /// <summary>
    /// Менеджер для взаимодействия с Excel
    /// </summary>
    class DeviceLogExcelManager
    {
        /// <summary>
        /// Шаблон в фильтре диалога открытия/сохранения файла
        /// </summary>
        private const string ExcelFileFilter = "Файлы Excel (*.xls;*.xlsx)|*.xls;*.xlsx|Все файлы (*.*)|*.*";

        /// <summary>
        /// Имя шрифта в Excel
        /// </summary>
        private const string _fontName = "Arial";

        /// <summary>
        /// Размер шрифта в Excel
        /// </summary>
        private const int _fontSize = 11;

        /// <summary>
        /// Выравнивание выделенных ячеек по центру (Горизонтально и Вертикально)
        /// Стиль ячеек содержит в себе жирный шрифт
        /// Может переносить текст по словам
        /// </summary>
        private static ICellStyle _headerCellStyle;

        /// <summary>
        /// Выравнивание выделенных ячеек по центру (Горизонтально и Вертикально)
        /// Задает шрифт ячеек
        /// Может переносить текст по словам
        /// </summary>
        private static ICellStyle _stringCellStyle;

        /// <summary>
        /// Выравнивание выделенных ячеек по центру (Горизонтально и Вертикально)
        /// Задает шрифт ячеек
        /// Может переносить текст по словам
        /// </summary> 
        private static ICellStyle _stringCellStyleColor;

        /// <summary>
        /// Выравнивание выделенных ячеек по центру (Горизонтально и Вертикально)
        /// Задает шрифт ячеек
        /// </summary> 
        private static ICellStyle _numberedCellStyle;


        /// <summary>
        /// Выравнивание выделенных ячеек по центру (Горизонтально и Вертикально)
        /// Задает шрифт ячеек
        /// Может переносить текст по словам
        /// </summary>
        private static ICellStyle _numericCellStyle;


        /// <summary>
        /// Выравнивание выделенных ячеек по центру (Горизонтально и Вертикально)
        /// Задает шрифт ячеек
        /// Может переносить текст по словам
        /// Задает цвет шрифта в ячейках
        /// </summary>
        private static ICellStyle _numericCellStyleColor;

        /// <summary>
        /// Формирует стиль ячеек заголовка
        /// </summary>
        /// <param name="workbook"></param>
        public static ICellStyle GetHeaderCellStyle(IWorkbook workbook)
        {
            // Each call creates a new style and a new font in the given workbook, so the result
            // belongs to that workbook only; callers store it in the static fields before packing
            // a sheet.
            var cellStyle = workbook.CreateCellStyle();
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;

            // Arial 11 is used by every style in this class; only the header font is bold.
            var font = workbook.CreateFont();
            font.FontName = _fontName;
            font.FontHeightInPoints = _fontSize;
            font.IsBold = true;

            cellStyle.SetFont(font);

            // Wrapping lets two-line headers, such as the "(Original …)" journal column whose text
            // contains a line break, show on two lines.
            cellStyle.WrapText = true;

            return cellStyle;
        }

        /// <summary>
        /// Builds a centered, wrapped Arial style for text cells; when isColorFontStyle is set, the
        /// font uses indexed red.
        /// </summary>
        public static ICellStyle GetStringCellStyle(IWorkbook workbook, bool isColorFontStyle = false)
        {
            var cellStyle = workbook.CreateCellStyle();
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;

            var font = workbook.CreateFont();
            font.FontName = _fontName;
            font.FontHeightInPoints = _fontSize;
            if (isColorFontStyle)
            {
                font.Color = IndexedColors.Red.Index;
            }

            cellStyle.SetFont(font);

            cellStyle.WrapText = true;

            return cellStyle;
        }

        /// <summary>
        /// Builds the style for the row-number column; its settings match GetNumericStyle without
        /// colour, but it is a separate style object in the workbook.
        /// </summary>
        public static ICellStyle GetNumberedCellStyle(IWorkbook workbook)
        {
            var cellStyle = workbook.CreateCellStyle();
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;

            var font = workbook.CreateFont();
            font.FontName = _fontName;
            font.FontHeightInPoints = _fontSize;

            cellStyle.SetFont(font);

            cellStyle.WrapText = true;

            return cellStyle;
        }
        /// <summary>
        /// Builds the style for journal value cells; when isColorFontStyle is set, the font is red,
        /// and RecordingJournalInExcel keeps that variant in _numericCellStyleColor to mark values
        /// whose foreground is not white.
        /// </summary>
        public static ICellStyle GetNumericStyle(IWorkbook workbook, bool isColorFontStyle = false)
        {
            var cellStyle = workbook.CreateCellStyle();
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;

            var font = workbook.CreateFont();
            font.FontName = _fontName;
            font.FontHeightInPoints = _fontSize;
            if (isColorFontStyle)
            {
                font.Color = IndexedColors.Red.Index;
            }

            cellStyle.SetFont(font);

            cellStyle.WrapText = true;

            return cellStyle;
        }

        /// <summary>
        /// Возвращает диалог сохранения
        /// </summary>
        /// <param name="title">Заголовок диалога</param>
        /// <param name="filter">Фильтр для выбора файлов</param>
        /// <param name="filename">Имя файла для сохранения</param>
        /// <returns></returns>
        public static SaveFileDialog GetExportDialog(string title = "Экспортировать конфигурацию",
            string filter = ExcelFileFilter,
            string filename = "")
        {
            // AddExtension with DefaultExt "xlsx" saves a name typed without an extension as
            // .xlsx, so IsXlsxFile then selects the XSSF format; the dialog starts on the desktop
            // and the caller disposes it with using.
            var saveFileDialog = new SaveFileDialog
            {
                Title = title,
                Filter = filter,
                AddExtension = true,
                DefaultExt = "xlsx",
                FileName = filename,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            return saveFileDialog;
        }

        /// <summary>
        /// Возвращает диалог открытия
        /// </summary>
        /// <param name="title">Заголовок диалога</param>
        /// <param name="filter">Фильтр для выбора файлов</param>
        /// <param name="filename">Имя файла для открытия</param>
        /// <returns></returns>
        public static OpenFileDialog GetImportDialog(string title = "Импортировать конфигурацию",
            string filter = ExcelFileFilter,
            string filename = "")
        {
            // Uses the same settings as the export dialog; the returned dialog is owned and
            // disposed by the caller.
            var openFileDialog = new OpenFileDialog
            {
                Title = title,
                Filter = filter,
                AddExtension = true,
                DefaultExt = "xlsx",
                FileName = filename,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            return openFileDialog;
        }

        /// <summary>
        /// Возвращает признак является ли строка 
        /// названием файла с расширением .xlsx
        /// </summary>
        /// <param name="path">Название файла с расширением</param>
        public static bool IsXlsxFile(string path)
        {
            // Only a ".xlsx" extension, in any letter case, returns true; ".xls", any other
            // extension or none returns false, and callers then use the older HSSF format.
            // Example: "log.XLSX" gives true and "log.xls" gives false.
            return string.Equals(Path.GetExtension(path), ".xlsx", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Упаковывает конфигурацию в вкладку Configuration
        /// Сохраняет настройки событий в книге Excel
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="eventCollection"></param>
        public static void PackConfigurationInSheet(IWorkbook workbook,
            ObservableCollection<Класс_события> eventCollection)
        {
            // ReadConfigurationFromSheet looks this sheet up by this exact name, so renaming it
            // here stops the file from being importable.
            var sheet = workbook.CreateSheet("Configuration");

            var row = sheet.CreateRow(0);

            // The styles are rebuilt here even when the caller already set them, so this method
            // works on its own with a fresh workbook; it also replaces the shared static fields
            // for any later sheet in the same workbook.
            _headerCellStyle = GetHeaderCellStyle(workbook);
            _numberedCellStyle = GetNumberedCellStyle(workbook);
            _stringCellStyle = GetStringCellStyle(workbook);

            // The column order is the contract with GettingConfigurationFromSheet: column 1 is
            // read as the combined flag, 2 as the event type, 5 as the parameter name (a timer's
            // time in the first row), 6 as the value and 7 as the size.
            row.CreateCell(0).SetCellValue("№");
            row.CreateCell(1).SetCellValue("&");
            row.CreateCell(2).SetCellValue("Событие");
            row.CreateCell(3).SetCellValue("Название устройства");
            row.CreateCell(4).SetCellValue("ID");
            row.CreateCell(5).SetCellValue("Параметр");
            row.CreateCell(6).SetCellValue("Значение");
            row.CreateCell(7).SetCellValue("Размер, байты");

            // Only the eight header cells just created exist in this row, so each of them gets the
            // bold header style.
            foreach (var cell in row.Cells)
            {
                cell.CellStyle = _headerCellStyle;
            }

            // Sheet row i+1 holds eventCollection[i]; sheet row 1 is the first event, which the
            // reader treats as the global timer-or-none entry.
            for (int i = 0; i < eventCollection.Count; i++)
            {
                row = sheet.CreateRow(i + 1);

                row.RowStyle = _stringCellStyle;

                row.CreateCell(0);
                row.Cells[0].SetCellType(CellType.Numeric);
                // Номер_строки is text here: Convert.ToInt32 turns null into 0 and throws on
                // non-numeric text, which ends the whole export.
                row.Cells[0].SetCellValue(Convert.ToInt32(eventCollection[i].Номер_строки));
                row.Cells[0].CellStyle = _numberedCellStyle;

                // bool.ToString writes "True" or "False", which Convert.ToBoolean parses back on
                // import.
                row.CreateCell(1).SetCellValue(eventCollection[i].Совместно.ToString());

                // Underscores in the enum name become spaces for display, and import restores them
                // before matching, e.g. Любое_изменение_бита is written as "Любое изменение бита"
                // and read back as the same member.
                row.CreateCell(2).SetCellValue(eventCollection[i].Тип_события.ToString().Replace("_", " "));
                row.CreateCell(3).SetCellValue(eventCollection[i].Название_устройства);
                row.CreateCell(4).SetCellValue(eventCollection[i].ID_устройства);

                // A timer has no parameter: its column holds the time as hours:minutes:seconds.milliseconds.
                row.CreateCell(5).SetCellValue(eventCollection[i].Тип_события == Типы_событий.Таймер
                    ? eventCollection[i].Время.ToString(@"hh\:mm\:ss\.") + eventCollection[i].Миллисекунды.ToString("000")
                    : eventCollection[i].Параметр_события == null ? "" : eventCollection[i].Параметр_события.Название);
                row.CreateCell(6);

                // The value column becomes numeric only when the text parses as a double in the
                // current culture and the event is not one of the three bit events. For example,
                // "12.5" on any other event type is stored as the number 12.5, while "1" on a
                // Бит_1 event stays the string "1".
                if (double.TryParse(eventCollection[i].Значение.Текущий_элемент, out double result)
                    && eventCollection[i].Тип_события != Типы_событий.Бит_0
                    && eventCollection[i].Тип_события != Типы_событий.Бит_1
                    && eventCollection[i].Тип_события != Типы_событий.Любое_изменение_бита)
                {
                    row.GetCell(6).SetCellType(CellType.Numeric);
                    row.GetCell(6).SetCellValue(result);
                }
                else
                {
                    row.GetCell(6).SetCellType(CellType.String);
                    row.GetCell(6).CellStyle.WrapText = true;
                    row.GetCell(6).SetCellValue(eventCollection[i].Значение.Текущий_элемент);
                }

                // Only the first row, when its event type is numeric zero or a timer, gets size 0
                // without reading a parameter. Every other row reads Параметр_события.Размер.
                row.CreateCell(7).SetCellValue(((byte)eventCollection[i].Тип_события == 0 || eventCollection[i].Тип_события == Типы_событий.Таймер) && i == 0 ? 0 : Convert.ToInt32(eventCollection[i].Параметр_события.Размер.Текущий_элемент));
                // Import reads this cell's text with Convert.ToUInt16, so a size must fit in 0 to
                // 65535 to be read back.
                row.GetCell(7).SetCellType(CellType.Numeric);
            }

            // Only columns 0 to 5 are auto-sized, so the value and size columns keep their default
            // width; widths are in 1/256 of a character, so +500 adds roughly two characters of
            // padding.
            for (int i = 0; i < 6; i++)
            {
                sheet.AutoSizeColumn(i);
                sheet.SetColumnWidth(i, Convert.ToInt32(sheet.GetColumnWidth(i)) + 500);
            }

            // Freezes the first row so the header stays visible while scrolling; the journal
            // sheets do the same.
            sheet.CreateFreezePane(0, 1, 0, 1);
        }

        /// <summary>
        /// Упаковывает конфигурацию в вкладку Current status of parameters
        /// Сохраняет текущее состояние логгированных параметров
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="eventCollection"></param>
        private static void PackCurrentStatusOfLoggedParameters(IWorkbook workbook, ObservableCollection<Класс_события> eventCollection)
        {
            // Relies on the static styles already set for this workbook by a caller. Every event,
            // index 0 included, is read through Параметр_события, so each one must have a
            // parameter.
            ISheet sheet = workbook.CreateSheet("Current status of parameters");

            var row = sheet.CreateRow(0);

            row.CreateCell(0).SetCellValue("№");
            row.CreateCell(1).SetCellValue("Устройство");
            row.CreateCell(2).SetCellValue("Имя параметра");
            row.CreateCell(3).SetCellValue("Адрес");
            row.CreateCell(4).SetCellValue("Значение");

            // The header style is set as the row's default rather than on each header cell.
            row.RowStyle = _headerCellStyle;

            for (int i = 0; i < eventCollection.Count; i++)
            {
                var newRow = sheet.CreateRow(i + 1);

                var number = newRow.CreateCell(0);
                // The number is the 1-based position in the collection, not the event's
                // Номер_строки.
                number.SetCellValue(i + 1);
                number.CellStyle = _numberedCellStyle;

                var deviceName = newRow.CreateCell(1);
                deviceName.SetCellValue(eventCollection[i].Название_устройства);
                deviceName.CellStyle = _stringCellStyle;

                var parameterName = newRow.CreateCell(2);
                parameterName.SetCellValue(eventCollection[i].Параметр_события.Название);
                parameterName.CellStyle = _stringCellStyle;

                var address = newRow.CreateCell(3);
                address.SetCellValue(eventCollection[i].Параметр_события.Адрес);
                address.CellStyle = _stringCellStyle;

                var value = newRow.CreateCell(4);
                value.SetCellValue(eventCollection[i].Параметр_события.Числовое_значение);
                value.CellStyle = _numericCellStyle;
            }
        }

        /// <summary>
        /// Упаковывает вкладку Journal N в файл Excel
        /// Сохраняет логгированные сообщения в книге Excel
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="numSheet"></param>
        /// <param name="journalRows"></param>
        /// <param name="eventCollection"></param>
        /// <param name="columnCount"></param>
        /// <param name="startRowNumber"></param>
        /// <param name="endRowNumber"></param>
        private static async Task PackJournalInSheet(IWorkbook workbook, int numSheet, 
            List<JournalRow> journalRows, ObservableCollection<Класс_события> eventCollection,
            int columnCount,
            int startRowNumber, int endRowNumber,
            bool insertOriginalUnionValue = false,
            bool colorChangedValues = false, List<string> chartParameters = null)
        {
            // Sheets are named "Journal 1", "Journal 2" and so on from the 0-based numSheet.
            var sheetJournal = workbook.CreateSheet("Journal " + (numSheet + 1));

            var rowForJournal = sheetJournal.CreateRow(0);

            ICell cell;

            // columnOffset counts the extra "Original" columns inserted so far; every later column
            // is shifted right by that many.
            int columnOffset = 0;

            cell = rowForJournal.CreateCell(0);
            cell.CellStyle = _headerCellStyle;
            cell.SetCellValue("№");

            // Starts at 1 because eventCollection[0] is the global entry and has no journal
            // column; event j goes to column j plus the current offset.
            for (int j = 1; j < eventCollection.Count; j++)
            {
                cell = rowForJournal.CreateCell(j + columnOffset);
                cell.SetCellType(CellType.String);
                cell.CellStyle = _headerCellStyle;

                cell.SetCellValue(eventCollection[j].Параметр_события != null ? eventCollection[j].Параметр_события.Название : "");

                // UNION and STR parameters get a second header beside the first, e.g. events
                // [global, A, B(UNION), C] give the columns № | A | B | B (Original UNION) | C.
                if (insertOriginalUnionValue && eventCollection[j].Параметр_события != null &&
                    (eventCollection[j].Параметр_события.Значение_и_формат.Формат.Текущий_элемент == "UNION" ||
                    eventCollection[j].Параметр_события.Значение_и_формат.Формат.Текущий_элемент == "STR"))
                {
                    columnOffset++;
                    cell = rowForJournal.CreateCell(j + columnOffset);
                    cell.SetCellType(CellType.String);
                    cell.CellStyle = _headerCellStyle;

                    cell.SetCellValue(eventCollection[j].Параметр_события.Название + "\n(Original " + eventCollection[j].Параметр_события.Значение_и_формат.Формат.Текущий_элемент + ")");
                }
            }

            // The frozen header row matches the configuration sheet's behaviour.
            sheetJournal.CreateFreezePane(0, 1, 0, 1);

            // Entries startRowNumber to endRowNumber-1 of journalRows land on sheet rows 1, 2 and
            // onward; e.g. start 1000 and end 2000 fill sheet rows 1 to 1000.
            int startRowIndex = startRowNumber;
            int journalRowNumber = 1;

            while (startRowIndex < endRowNumber)
            {
                var onlyRowValues = journalRows[startRowIndex];

                rowForJournal = sheetJournal.CreateRow(journalRowNumber);

                cell = rowForJournal.CreateCell(0);
                cell.CellStyle = _numericCellStyle;
                // Column 0 keeps the journal row's own RowNumber, so numbering continues across
                // sheets instead of restarting at 1.
                cell.SetCellValue(onlyRowValues.RowNumber);

                // Reset for each row so that the row's extra columns line up with the header built
                // above.
                columnOffset = 0;

                // Cell k of the journal row belongs to eventCollection[k+1], matching the header
                // loop that skipped index 0.
                for (int j = 1; j <= onlyRowValues.Cells.Count; j++)
                {
                    cell = rowForJournal.CreateCell(j + columnOffset);

                    var rowString = onlyRowValues.Cells[j - 1].Value;
                    var rowNumeric = onlyRowValues.Cells[j - 1].NumericValue;

                    // A numeric cell is written only for values flagged for numeric export that
                    // have a finite NumericValue; NaN or infinity falls back to the display text
                    // in Value.
                    if (onlyRowValues.Cells[j - 1].IsNumericForExport && !Double.IsNaN(rowNumeric) && !Double.IsInfinity(rowNumeric))
                    {
                        cell.SetCellType(CellType.Numeric);
                        cell.SetCellValue(rowNumeric);
                    }
                    else
                    {
                        cell.SetCellValue(rowString);
                    }

                    // Any foreground other than white marks a changed value;
                    // _numericCellStyleColor is only created when colorChangedValues is true, and
                    // this check requires that same flag.
                    if (colorChangedValues && onlyRowValues.Cells[j - 1].Foreground.Color != Colors.White)
                    {
                        cell.CellStyle = _numericCellStyleColor;
                    }
                    else
                    {
                        cell.CellStyle = _numericCellStyle;
                    }

                    // The extra column stores NumericValue as a number beside the displayed text
                    // and follows the same colour rule.
                    if (insertOriginalUnionValue && eventCollection[j].Параметр_события != null &&
                        (eventCollection[j].Параметр_события.Значение_и_формат.Формат.Текущий_элемент == "UNION"
                        || eventCollection[j].Параметр_события.Значение_и_формат.Формат.Текущий_элемент == "STR"))
                    {
                        columnOffset++;
                        cell = rowForJournal.CreateCell(j + columnOffset);
                        cell.SetCellType(CellType.Numeric);
                        cell.SetCellValue(onlyRowValues.Cells[j - 1].NumericValue);

                        if (colorChangedValues && onlyRowValues.Cells[j - 1].Foreground.Color != Colors.White)
                        {
                            cell.CellStyle = _numericCellStyleColor;
                        }
                        else
                        {
                            cell.CellStyle = _numericCellStyle;
                        }
                    }
                }

                startRowIndex++;
                journalRowNumber++;
            }

            // columnOffset here is the value left by the last row written, or by the header when
            // no row was written; the +512 units add exactly two characters of width.
            for (int j = 0; j < columnCount + columnOffset; j++)
            {
                sheetJournal.AutoSizeColumn(j);
                sheetJournal.SetColumnWidth(j, Convert.ToInt32(sheetJournal.GetColumnWidth(j)) + 512);
            }

            // Charts are added only to .xlsx workbooks and only when at least one parameter name
            // is requested.
            if (chartParameters != null && chartParameters.Count != 0 && workbook is XSSFWorkbook)
            {
                Dictionary<string, int> namesNumbers = new Dictionary<string, int>();
                rowForJournal = sheetJournal.GetRow(0);
                // Columns are matched by exact header text, so an "(Original …)" column, whose
                // header differs from the plain name, is not picked up by that name.
                for (int i = 1; i < rowForJournal.Cells.Count; i++)
                {
                    if (chartParameters.Contains(rowForJournal.GetCell(i).StringCellValue))
                    {
                        namesNumbers.Add(rowForJournal.GetCell(i).StringCellValue, i);
                    }
                }

                // The drawing patriarch is the sheet's container for the chart shape created
                // below.
                var drawing = sheetJournal.CreateDrawingPatriarch();

                IClientAnchor anchor;

                // The anchor spans columns 0 to 15 and the 15 rows starting at row endRowNumber,
                // with no offsets inside the corner cells.
                anchor = drawing.CreateAnchor(0, 0, 0, 0, 0, endRowNumber, 15, endRowNumber + 15);
                // Passes the number of journal rows on this sheet, e.g. 1000, so the series cover
                // sheet rows 1 to 1000.
                CreateChart(drawing, sheetJournal, anchor, namesNumbers, endRowNumber - startRowNumber);
            }
        }

        /// <summary>
        /// Draws a line chart of the chosen columns: one series per dictionary entry, titled with
        /// the parameter name, all sharing sheet column 1 as category data, with both axes hidden
        /// and the legend at the top right.
        /// </summary>
        private static void CreateChart(IDrawing drawing, ISheet sheet, IClientAnchor anchor, Dictionary<string, int> dictionary, int countRowInSheet)
        {
            IChart chart = drawing.CreateChart(anchor);
            var legend = chart.GetOrCreateLegend();
            legend.Position = NPOI.SS.UserModel.Charts.LegendPosition.TopRight;
            var data = chart.ChartDataFactory.CreateLineChartData<double, double>();

            NPOI.SS.UserModel.Charts.IChartAxis bottomAxis = chart.ChartAxisFactory.CreateCategoryAxis(NPOI.SS.UserModel.Charts.AxisPosition.Bottom);
            bottomAxis.IsVisible = false;
            NPOI.SS.UserModel.Charts.IValueAxis leftAxis = chart.ChartAxisFactory.CreateValueAxis(NPOI.SS.UserModel.Charts.AxisPosition.Left);
            leftAxis.Crosses = NPOI.SS.UserModel.Charts.AxisCrosses.AutoZero;
            leftAxis.IsVisible = false;

            // Category values come from column 1, the first parameter column, over rows 1 to
            // countRowInSheet; CellRangeAddress takes first row, last row, first column and last
            // column, all inclusive.
            NPOI.SS.UserModel.Charts.IChartDataSource<double> xs = NPOI.SS.UserModel.Charts.DataSources.FromNumericCellRange(sheet, new CellRangeAddress(1, countRowInSheet, 1, 1));

            foreach (var item in dictionary)
            {
                NPOI.SS.UserModel.Charts.IChartDataSource<double> ys1 = NPOI.SS.UserModel.Charts.DataSources.FromNumericCellRange(sheet, new CellRangeAddress(1, countRowInSheet, item.Value, item.Value));
                var series1 = data.AddSeries(xs, ys1);
                series1.SetTitle(item.Key);
            }

            chart.Plot(data, bottomAxis, leftAxis);
        }

        /// <summary>
        /// Извлекает конфигурацию из вкладки Configuration
        /// Донастраивает событие по параметрам из книги Excel
        /// если параметра не существует то строка пропускается
        /// </summary>
        /// <param name="sheetConfiguration"></param>
        /// <param name="eventCollection"></param>
        /// <param name="selectedDevice"></param>
        private static void GettingConfigurationFromSheet(ISheet sheetConfiguration, ObservableCollection<Класс_события> eventCollection, Устройство selectedDevice)
        {
            // Sheet row 1 holds the global first event; only its type column and, for a timer, its
            // time column are read.
            var row = sheetConfiguration.GetRow(1);

            if (GetTypeEventByName(row.GetCell(2).ToString().Replace(" ", "_")) == Типы_событий.Таймер)
            {
                eventCollection[0].Тип_события = Типы_событий.Таймер;
                // The exported time text is split on ':' and '.', e.g. "00:01:05.007" gives [0, 1,
                // 5, 7] and TimeSpan(0 days, 0 h, 1 min, 5 s, 7 ms). Text in another shape throws
                // from int.Parse or the index access, and ReadConfigurationFromSheet shows that
                // message.
                var time = row.GetCell(5).ToString().Split(':', '.').Select(int.Parse).ToList();
                eventCollection[0].Время = new TimeSpan(0, time[0], time[1], time[2], time[3]);
            }
            else
            {
                // Any other first-row type resets the global entry to none; eventCollection must
                // already hold an element at index 0.
                eventCollection[0].Тип_события = Типы_событий.Отсутствует;
            }

            // A device without an event journal gets an empty one before any events are added.
            if (selectedDevice.ЖурналСобытий == null)
            {
                selectedDevice.ЖурналСобытий = new Класс_журнала();
            }

            // Reads from sheet row 2 until the first missing row; the writer creates one row per
            // event without gaps, so this walks every event it wrote.
            for (int i = 2; ; i++)
            {
                row = sheetConfiguration.GetRow(i);

                if (row == null)
                {

                    break;
                }

                // Rows with an empty parameter column are skipped, and that includes events
                // exported without a parameter.
                if (row.GetCell(5).ToString() == "")
                {
                    continue;
                }

                Parameter parameter = null;
                Устройство device = null;

                // The name is looked up across all devices in Данные.Устройства, not only
                // selectedDevice; the first device and parameter with a matching name win, and a
                // row whose name is not found is skipped.
                foreach (var item in Данные.Устройства)
                {
                    foreach (var item1 in item.Параметры)
                    {
                        if (item1.Название == row.GetCell(5).ToString())
                        {
                            parameter = item1;
                            device = item;

                            break;
                        }
                    }

                    if (parameter != null)
                    {
                        break;
                    }
                }

                if (parameter == null)
                {
                    continue;
                }

                // The unit ID stays 0 unless the matched device's selected protocol model is a
                // ModbusConfigModel.
                byte unitId = 0;
                var modbusConfig = device?.Connection.Properties.ProtocolConfig.GetSelectedModel() as ModbusConfigModel;
                if (modbusConfig != null)
                {
                    unitId = modbusConfig.UnitId;
                }

                // Номер_строки is rebuilt as the sheet row minus one, so row 2 becomes "1", and
                // the stored number column is not read. Convert.ToBoolean and Convert.ToUInt16
                // throw on text other than "True"/"False" or a number from 0 to 65535.
                Класс_события eventLine = new Класс_события()
                {
                    Первая_строка = System.Windows.Visibility.Collapsed,
                    Номер_строки = (i - 1).ToString(),
                    Совместно = Convert.ToBoolean(row.GetCell(1).ToString()),
                    Тип_события = GetTypeEventByName(row.GetCell(2).ToString().Replace(" ", "_")),
                    Название_устройства = device?.Название ?? string.Empty,
                    Параметр_события = parameter,
                    Значение = new Класс_Комбо
                    {
                        Текущий_элемент = row.GetCell(6).ToString()
                    },
                    Размер_параметра = Convert.ToUInt16(row.GetCell(7).ToString()),
                    ID = unitId
                };

                // A timer row replaces the global entry at index 0; every other row is appended
                // after whatever the collection already holds.
                if (eventLine.Тип_события == Типы_событий.Таймер)
                {
                    eventCollection[0] = eventLine;
                }
                else
                {
                    eventCollection.Add(eventLine);
                }
            }
        }

        /// <summary>
        /// Matches the exact enum member name, e.g. "Таймер", by comparing each member's ToString;
        /// an unknown or empty name yields Отсутствует.
        /// </summary>
        private static Типы_событий GetTypeEventByName(string Name)
        {
            foreach (var item in Enum.GetValues(typeof(Типы_событий)))
            {
                if (item.ToString() == Name)
                {
                    return (Типы_событий)item;
                }
            }

            return Типы_событий.Отсутствует;
        }

        /// <summary>
        /// Сохраняет конфигурацию событий в файл Excel
        /// </summary>
        /// <param name="eventCollection"></param>
        public static void RecordingConfigurationInExcel(ObservableCollection<Класс_события> eventCollection)
        {
            // The using disposes the dialog whether or not the export goes ahead.
            using (var saveFileDialog = GetExportDialog(filter: ExcelFileFilter))
            {
                try
                {
                    if (saveFileDialog != null && saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        IWorkbook workbook;

                        // The extension picks the format: XSSF writes .xlsx, and HSSF writes the
                        // older binary .xls.
                        if (IsXlsxFile(saveFileDialog.FileName))
                        {
                            workbook = new XSSFWorkbook();
                        }
                        else
                        {
                            workbook = new HSSFWorkbook();
                        }

                        // A cell style belongs to the workbook that created it, so the static
                        // styles are rebuilt for every new workbook.
                        _headerCellStyle = GetHeaderCellStyle(workbook);
                        _numericCellStyle = GetNumericStyle(workbook);
                        _numberedCellStyle = GetNumberedCellStyle(workbook);
                        _stringCellStyle = GetStringCellStyle(workbook);

                        PackConfigurationInSheet(workbook, eventCollection);

                        // FileMode.Create replaces an existing file; a file held open by another
                        // program makes this throw, and the catch below reports it.
                        using (var fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                        {
                            workbook.Write(fs);
                        }

                        if (MessageBox.Show("Конфигурация экспортирована\nОткрыть папку с файлом конфигурации?",
                            "Журнал устройств",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information) == MessageBoxResult.Yes)
                        {
                            // Opens Explorer on the folder by removing the file name from the full
                            // path, e.g. "D:\logs\cfg.xlsx" becomes "D:\logs\". The quotes keep a
                            // path with spaces as one argument.
                            Process.Start("explorer.exe", "\"" + saveFileDialog.FileName.Replace(saveFileDialog.FileName.Split('\\').Last(), "") + "\"");
                        }
                    }
                }
                catch (Exception)
                {
                    // Every exception in this block, not only file-sharing errors, ends here with
                    // the same message.
                    MessageBox.Show("Закройте, пожалуйста, приложения, использующие файл, и повторите попытку",
                                    "Ошибка доступа к файлу",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Сохраняет журнал событий в файл Excel
        /// как нескольких вкладок
        /// </summary>
        /// <param name="journalRows"></param>
        /// <param name="eventCollection"></param>
        /// <param name="countRowInSheet"></param>
        /// <param name="addConfigurationSheet"></param>
        public static async void RecordingJournalInExcel(List<JournalRow> journalRows, ObservableCollection<Класс_события> eventCollection,
            int countRowInSheet, bool addConfigurationSheet = false, bool colorChangedValues = false,
            bool insertOriginalUnionValue = false, List<string> chartParameters = null)
        {
            // As an async void method it cannot be awaited by the caller, so all errors are
            // handled inside and reported in message boxes.
            using (var saveFileDialog = GetExportDialog("Экспортировать конфигурацию", ExcelFileFilter))
            {
                try
                {
                    if (saveFileDialog == null) return;

                    var result = saveFileDialog.ShowDialog();

                    if (result != DialogResult.OK) return;

                    IWorkbook workbook;

                    if (IsXlsxFile(saveFileDialog.FileName))
                    {
                        workbook = new XSSFWorkbook();
                    }
                    else
                    {
                        workbook = new HSSFWorkbook();
                    }

                    _headerCellStyle = GetHeaderCellStyle(workbook);
                    _numericCellStyle = GetNumericStyle(workbook);
                    _numberedCellStyle = GetNumberedCellStyle(workbook);
                    _stringCellStyle = GetStringCellStyle(workbook);

                    // The red styles are created only when colouring is requested;
                    // PackJournalInSheet reads them only under the same flag.
                    if (colorChangedValues)
                    {
                        _numericCellStyleColor = GetNumericStyle(workbook, true);
                        _stringCellStyleColor = GetStringCellStyle(workbook, true);
                    }

                    // The count includes column 0: the header puts events 1 to Count-1 in columns
                    // 1 onward, giving Count columns before any extra columns.
                    int columnCount = eventCollection.Count;

                    int colDoubleValues = 0;

                    if (insertOriginalUnionValue)
                    {
                        // Adds one column per UNION parameter to the width count passed to
                        // PackJournalInSheet.
                        colDoubleValues = eventCollection.Count((e) => e.Параметр_события?.Значение_и_формат.Формат.Текущий_элемент == "UNION");
                    }

                    columnCount += colDoubleValues;

                    int rowOffset = 0;

                    int numSheet = 0;
                    // Splits the journal into sheets of countRowInSheet rows, with the end index
                    // clamped to journalRows.Count. For example, 2500 rows at 1000 per sheet give
                    // Journal 1 (0–999), Journal 2 (1000–1999) and Journal 3 (2000–2499);
                    // countRowInSheet must be positive for the loop to end.
                    while (rowOffset < journalRows.Count)
                    {
                        try
                        {
                            await PackJournalInSheet(workbook, numSheet, journalRows, eventCollection,
                                                     columnCount,
                                                     rowOffset, journalRows.Count < rowOffset + countRowInSheet ? journalRows.Count : rowOffset + countRowInSheet,
                                                     insertOriginalUnionValue, colorChangedValues, chartParameters);

                        }
                        catch (Exception ex)
                        {
                            // A failing sheet is reported with its exception message, and the
                            // export continues with the next sheet.
                            System.Windows.MessageBox.Show(ex.Message, "Журнал устройств");
                        }
                        
                        rowOffset += countRowInSheet;
                        numSheet++;
                    }

                    // The configuration sheet is added after all journal sheets; its own style
                    // setup replaces the static styles only after the journals are already
                    // written.
                    if (addConfigurationSheet)
                    {
                        try
                        {
                            PackConfigurationInSheet(workbook, eventCollection);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }

                    // The whole workbook is built in memory and written to disk only at this
                    // point.
                    using (var fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                    {
                        workbook.Write(fs);
                    }

                    MessageBox.Show("Журнал экспортирован в Excel",
                                    "Журнал устройств",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                }
                catch (Exception)
                {
                    MessageBox.Show("Закройте, пожалуйста, приложения, использующие файл, и повторите попытку",
                                    "Ошибка доступа к файлу",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Imports the event configuration: asks for a file, loads it in the format its extension
        /// implies, and applies its "Configuration" sheet to eventCollection and selectedDevice; a
        /// cancelled dialog changes nothing.
        /// </summary>
        public static void ReadConfigurationFromSheet(ObservableCollection<Класс_события> eventCollection, Устройство selectedDevice)
        {
            using (var openFileDialog = GetImportDialog())
            {
                if (openFileDialog == null || openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    IWorkbook workbook;

                    // The workbook is loaded inside the using, so the file is released before the
                    // sheet is processed.
                    using (var fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                    {
                        if (IsXlsxFile(openFileDialog.FileName))
                        {
                            workbook = new XSSFWorkbook(fs);
                        }
                        else
                        {
                            workbook = new HSSFWorkbook(fs);
                        }
                    }

                    // GetSheet returns null when no sheet has that name, which leads to the
                    // message below.
                    var sheetConfiguration = workbook.GetSheet("Configuration");

                    if (sheetConfiguration != null)
                    {
                        GettingConfigurationFromSheet(sheetConfiguration, eventCollection, selectedDevice);
                    }
                    else
                    {
                        MessageBox.Show("В книге отсутствует вкладка конфигурации", "Журнал устройств");
                    }
                }
                catch (Exception ex)
                {
                    // Any parse or lookup error raised inside GettingConfigurationFromSheet ends
                    // here; events added before the failure stay in the collection.
                    MessageBox.Show(ex.Message, "Ошибка чтения файла", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
