/*
 * Exports device parameters to a single-sheet .xls workbook through NPOI. Snapshots the
 * program-wide Данные state into a fresh Сохранение and writes it as indented UTF-8 XML. Builds a
 * parameter tree from source-file rows that regexes have matched. For export,
 * CreateExcelTablePattern makes the workbook and header row, then FillExcelTable adds one row per
 * parameter and writes the file. For saving, SaveData runs FillSavedData and then
 * SerializeSavedData, and a createDevice flag chooses defaults or the current state plus lenient
 * or strict error handling. For import, a Parse*Menu method yields rows, then Create*Parameters
 * walks them with group counters, prunes empty nodes and flattens the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using MViewer.Классы.Устройство.Параметр;
using MViewer.SimpleHelpers;
using NModbus.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using MViewer.Классы.Дерево;
using MViewer.Классы.График;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Карта_сети;
using MViewer.Классы.Осциллограф;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Редактор_кода;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство;
using MViewer.Конструктор.Models;
using MViewer.DeviceLogs.Models;
using MViewer.LogService;
using Serilog;
using MViewer.DeviceLogs.ViewModels;
using Ookii.Dialogs.Wpf;
using MoreLinq;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;

namespace MViewer.Классы.Сonstructors
{
    /// <summary>
    /// Holds no instance state; every member is static and reads or writes the shared static Данные
    /// holder.
    /// </summary>
    internal class FileDevice
    {
        #region Методы.

        #region Вспомогательные методы.

        /// <summary>
        /// Extra types handed to every XmlSerializer built here; XmlSerializer can only write an
        /// object whose runtime type differs from the declared member type when that type is known,
        /// so any new class stored in Сохранение this way must be added to the list.
        /// </summary>
        private static Type[] ClassesTypes()
        {
            // A new array is built on each call, and each serializer construction receives its own
            // copy.
            return new[]
            {
                typeof(Устройство),
                typeof(Класс_Комбо),
                typeof(Нод_коллекция),
                typeof(List<Элемент_Комбо>),
                typeof(Читаемый_Записываемый_параметр),
                typeof(Размер),
                typeof(Интерфейсы),
                typeof(Node),
                typeof(Parameter),
                typeof(Элемент_Комбо),
                typeof(Класс_Комбо),
                typeof(Шрифт),
                typeof(FontWeight),
                typeof(SolidColorBrush),
                typeof(MatrixTransform),
                typeof(Сохранение),
                typeof(Класс_графика),
                typeof(Класс_выделенная_линия),
                typeof(Класс_линии_графика),
                typeof(Сохраняемые_кнопки_графика),
                typeof(Класс_осциллографа),
                typeof(Класс_кейса),
                typeof(Класс_контрола),
                typeof(Point),
                typeof(Класс_параметра_пульта),
                typeof(MViewer.Классы.Пульт.Контролы.Состояние_индикатора),
                typeof(TimeSpan),
                typeof(Класс_события),
                typeof(Элемент_дерева_карты),
                typeof(Контрол_карты),
                typeof(Коллекция_элементов_карты),
                typeof(Класс_линии_связи_элементов),
                typeof(Класс_календаря),
                typeof(Класс_фильтра_лога),
                typeof(Класс_элемента_лога),
                typeof(Лог_Context),
                typeof(Логируемый_параметр),
                typeof(Строка_лога),
                typeof(DeviceLog),
                typeof(Адрес_журнала),
                typeof(Адреса_журнала),
                typeof(Класс_журнала),
                typeof(MViewer.Классы.Журнал.Журнал_устройства.Класс_события),
                typeof(JournalRow),
                typeof(JournalRowCollection),
                typeof(OxyPlot.DataPoint)
            };
        }

        /// <summary>
        /// Установка общих свойств для ячейки
        /// </summary>
        private static void FillTableHeaderRowCells(ISheet sheet, IRow row, IList<string> values, ICellStyle headerRowStyle = null)
        {
            // Header cell i receives values[i], so the order of the list passed in sets the column
            // order for the whole sheet.
            for (var i = 0; i < values.Count; i++)
            {
                row.CreateCell(i).SetCellValue(values[i]);
                // headerRowStyle is an optional argument and may be null.
                row.GetCell(i).CellStyle = headerRowStyle;
                // Autosizing here only fits the header text; AutosizeTableCollumns later refits
                // every column once the data rows exist.
                sheet.AutoSizeColumn(i);
            }
            // Sets the header row height to 26 points.
            row.HeightInPoints = 26;

            // Splits the sheet below row 0 with no column split, so the header stays visible while
            // scrolling; FillExcelTable sets the same pane again.
            sheet.CreateFreezePane(0, 1, 0, 1);
        }

        /// <summary>
        /// Шрифт для заголовка Excel
        /// </summary>
        private static IFont HeaderFontSheet(ref HSSFWorkbook workbook)
        {
            // With a null workbook no font is made and null is returned; HeaderRowCellStyle has
            // already returned null in that case, so this path is not reached from there.
            var font = workbook?.CreateFont();
            if (font == null) return null;

            font.FontName = "Arial";
            font.FontHeightInPoints = 10;
            return font;
        }

        /// <summary>
        /// Стиль для строки заголовка Excel
        /// </summary>
        private static ICellStyle HeaderRowCellStyle(ref HSSFWorkbook workbook)
        {
            var style = workbook?.CreateCellStyle();
            if (style == null) return null;

            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;
            style.SetFont(HeaderFontSheet(ref workbook));
            // The number is an index into the workbook's colour palette, not an RGB value.
            style.FillForegroundColor = 44;
            // The solid pattern is what makes the foreground fill colour appear in the cell.
            style.FillPattern = FillPattern.SolidForeground;
            return style;
        }

        /// <summary>
        /// Создание excel таблицы и заполнение заголовка по values
        /// </summary>
        private static void CreateExcelTablePattern(string fileName, IList<string> headerValues, ref HSSFWorkbook workbook)
        {
            // Precondition: the name must be non-blank and at least one header given; otherwise
            // ArgumentException, which SaveParametersTableInternal catches and reports as a failed
            // save.
            if (!string.IsNullOrWhiteSpace(fileName) && headerValues.Count > 0)
            {
                // Replaces the caller's workbook through the ref parameter;
                // SaveParametersTableInternal passes in null and gets the new workbook back.
                workbook = new HSSFWorkbook();
                // The one sheet created here is index 0, which FillExcelTable later fetches with
                // GetSheetAt(0).
                var sheet = workbook.CreateSheet();
                var headerRow = sheet.CreateRow(0);

                var headerRowStyle = HeaderRowCellStyle(ref workbook);

                FillTableHeaderRowCells(sheet, headerRow, headerValues, headerRowStyle);
            }
            else
            {
                throw new ArgumentException($@"Отсутствует файл с именем {fileName}");
            }
        }

        /// <summary>
        /// Стиль для обычной строки
        /// </summary>
        private static ICellStyle CommonRowCellStyle(ref HSSFWorkbook workbook)
        {
            var style = workbook?.CreateCellStyle();
            if (style == null) return null;

            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;
            // Wrapping lets the multi-line text from column 13, where entries are joined with line
            // breaks, show one entry per line.
            style.WrapText = true;
            return style;
        }

        /// <summary>
        /// Создание новой строки для таблицы параметров устройства
        /// </summary>
        private static IRow CreateCommonCells(ref HSSFSheet sheet, int i, ICellStyle style)
        {
            IRow row;

            // Negative indices give null; index i maps to sheet row i + 1 because row 0 holds the
            // header.
            if (i >= 0)
            {
                row = sheet.CreateRow(i + 1);
                if (row == null)
                    return null;
            }
            else return null;

            // Creates as many cells as the header row has (25 with DeviceHeaderCells), all with
            // the same style, so FillStringValue and FillParameterProperties find a cell at every
            // column index.
            for (int j = 0; j < sheet.GetRow(0).Cells.Count(); j++)
            {
                row.CreateCell(j).CellStyle = style;
            }

            return row;
        }

        /// <summary>
        /// Заполнение ячейки параметриализированным строковым значением
        /// </summary>
        private static void FillStringValue(string value, int cellNumber, ref IRow row, ICellStyle headerColumnStyle = null)
        {
            // Null or whitespace values are skipped, so the pre-created cell stays empty; that is
            // how null results from PropertiesStringValue become blank cells.
            if (!string.IsNullOrWhiteSpace(value) && cellNumber >= 0)
            {
                ICell cell = row.GetCell(cellNumber);

                if (cell != null)
                {
                    // double.TryParse without a culture uses the current culture, so whether text
                    // such as "1.5" counts as a number depends on the system's decimal separator.
                    var isDouble = double.TryParse(value, out double numValue);

                    // Columns 0 and 1 (tag and name) are always written as text, so a tag like "3"
                    // is not turned into a number; from column 2 on, "12.5" becomes the numeric
                    // 12.5.
                    if (cellNumber > 1 && isDouble)
                    {
                        cell.SetCellType(CellType.Numeric);
                        cell.SetCellValue(numValue);
                    }
                    else
                    {
                        cell.SetCellType(CellType.String);
                        cell.SetCellValue(value);

                        // The optional style is applied only on the text path; numeric cells and
                        // calls with a null style keep the style set when the row was created.
                        if (headerColumnStyle == null) return;

                        cell.CellStyle = headerColumnStyle;
                    }
                }
            }
        }

        /// <summary>
        /// Заполнить ячейки заголовочными параметрами установленными в устройстве
        /// </summary>
        /// <param name="row">Строка в таблице excel</param>
        /// <param name="parameter">Параметр, из которого беруться параметры</param>
        /// <param name="headerColumnStyle">Стиль ячейки</param>
        private static void FillParameterTagAndTitle(ref IRow row, Parameter parameter, ICellStyle headerColumnStyle)
        {
            if (parameter == null) return;

            // Tag, name and hint go to columns 0, 1 and 16 for every parameter, including the
            // group rows that get no other columns.
            FillStringValue(parameter.Тэг, 0, ref row, headerColumnStyle);
            FillStringValue(parameter.Название, 1, ref row, headerColumnStyle);
            FillStringValue(parameter.Подсказка, 16, ref row, headerColumnStyle);
        }

        /// <summary>
        /// Получить значение параметра parameter по индексу ячейки cellNumber
        /// </summary>
        private static string PropertiesStringValue(Parameter parameter, int cellNumber)
        {
            // Maps a column index to the text for that column; null means leave the cell blank.
            // Columns 14, 15 and 17–24 fall to default, so they always stay empty.
            if (parameter == null) return null;

            switch (cellNumber)
            {
                case 2: //Здначение параметра                                    
                    var parameterValue = parameter.Значение_и_формат?.Значение?.Текущий_элемент;

                    // Line breaks are stripped so the current value fits on one line in the sheet.
                    var value = parameterValue?.Replace("\r", "").Replace("\n", "");
                    return value;
                case 3: //Единица измерения
                    return parameter.Единица_измерения;
                case 4: //Тип параметра                        
                    return parameter.Значение_и_формат?.Формат?.Текущий_элемент;
                case 5: //Вид параметра                        
                    return parameter.Вид?.Текущий_элемент;
                case 6: //Адрес параметра                        
                    return parameter.Адрес;
                case 7: //Запись                        
                    // A writable parameter shows "1"; a read-only one leaves the cell empty rather
                    // than showing "0".
                    return parameter.Запись ? "1" : null;
                case 8: //Минимальное значение                        
                    // NaN marks an unset limit and gives a blank cell; otherwise ToString uses the
                    // current culture's format.
                    return !double.IsNaN(parameter.Мин) ? parameter.Мин.ToString() : null;
                case 9: //Максимальное значение
                    return !double.IsNaN(parameter.Макс) ? parameter.Макс.ToString() : null;
                case 10: //Заводское значение                                        
                    return !double.IsNaN(parameter.Заводские) ? parameter.Заводские.ToString() : null;
                case 11: //Коэффициент                        
                    // A zero coefficient is treated like an unset one and left blank.
                    return !double.IsNaN(parameter.Коэффициент) && parameter.Коэффициент != 0 ? parameter.Коэффициент.ToString() : null;
                case 12: //Размер параметра                        
                    return parameter.Размер?.Текущий_элемент;
                case 13: //Строковые значения параметра                        
                    // Joins each entry with a non-blank tag as "tag-text;" plus a line break, e.g.
                    // tags 0 and 1 with texts Выкл and Вкл give "0-Выкл;\r\n1-Вкл;\r\n". If every
                    // entry is skipped the result is "", which FillStringValue also leaves blank.
                    return parameter.Строки != null && parameter.Строки.Count > 0 ? parameter.Строки.Where(str => str != null && !string.IsNullOrWhiteSpace(str.Тэг)).Aggregate("", (current, str) => current + $"{str.Тэг}-{str.Строка};\r\n") : null;
                case 16:
                    // Writes the same hint as FillParameterTagAndTitle; the left-aligned style set
                    // there stays because no style is passed on this path.
                    return parameter.Подсказка;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Заполнить значениями из параметра parameter строку таблицы Excel
        /// </summary>
        private static void FillParameterProperties(ref IRow row, Parameter parameter)
        {
            if (parameter == null) return;

            // Starts at column 2 because tag and name are already filled, and runs to the last
            // created cell, so columns 2–24 are all visited.
            for (var i = 2; i < row.Cells.Count; i++)
            {
                FillStringValue(PropertiesStringValue(parameter, i), i, ref row);
            }
        }

        /// <summary>
        /// Создать ячейки у строки в таблице Excel
        /// </summary>
        private static void FillTableCommonCells(Parameter[] parameters, ref HSSFSheet sheet, ICellStyle style, ICellStyle headerColumnStyle)
        {
            // A null or empty array leaves only the header in the sheet.
            if (parameters == null || parameters.Length == 0) return;

            IRow tableRow = null;
            // Starts at -1 so the first parameter is index 0 and lands on sheet row 1, directly
            // under the header.
            int i = -1;
            foreach (var parameter in parameters)
            {
                i++;

                tableRow = CreateCommonCells(ref sheet, i, style);
                FillParameterTagAndTitle(ref tableRow, parameter, headerColumnStyle);

                // Only parameters marked Visible get value, type, address and limit columns; group
                // headers, which the Create*Parameters methods mark Hidden, show only tag, name
                // and hint.
                if (parameter.Полный_параметр == Visibility.Visible)
                    FillParameterProperties(ref tableRow, parameter);
            }

            // Uses the last row, which has every header column as a cell, so all columns are
            // autosized after all data is in place.
            AutosizeTableCollumns(ref sheet, tableRow);
        }

        private static void AutosizeTableCollumns(ref HSSFSheet sheet, IRow lastTableRow)
        {
            // Each cell in the row yields its column index, and that whole column is refitted to
            // its widest content.
            foreach (var columnCell in lastTableRow)
            {
                sheet.AutoSizeColumn(columnCell.ColumnIndex);
            }
        }

        /// <summary>
        /// Заполнить excel таблицу параметрами устройства
        /// </summary>
        private static void FillExcelTable(string fileName, Parameter[] parameters, ref HSSFWorkbook workbook)
        {
            // Returns early only when the name is blank and parameters is null at the same time; a
            // null or empty array alone still writes a header-only file.
            if (string.IsNullOrWhiteSpace(fileName) && parameters == null)
            {
                return;
            }

            // FileMode.Create truncates any existing file at this path.
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                var sheet = (HSSFSheet)workbook.GetSheetAt(0);
                var style = CommonRowCellStyle(ref workbook);

                // A second style instance is needed so that left-aligning the tag, name and hint
                // columns does not change the centred style of the data cells.
                var headerColummnStyle = CommonRowCellStyle(ref workbook);
                headerColummnStyle.Alignment = HorizontalAlignment.Left;

                sheet.CreateFreezePane(0, 1, 0, 1);
                FillTableCommonCells(parameters, ref sheet, style, headerColummnStyle);

                // The whole workbook is written to the stream only here, after every row has been
                // filled.
                workbook.Write(fs);
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Header texts for the 25 columns, indices 0–24. Their positions must match the indices
        /// used by FillParameterTagAndTitle (0, 1, 16) and PropertiesStringValue (2–13); reordering
        /// this list without changing those indices puts values under the wrong headers.
        /// </summary>
        private static readonly List<string> DeviceHeaderCells = new List<string>
        {
            "Код",
            "Название параметра",
            "Значение параметра",
            "Единица измерения",
            "Тип параметра",
            "Вид параметра",
            "Адрес параметра",
            "Запись",
            "Минимальное значение",
            "Максимальное значение",
            "Заводское значение",
            "Коэффициент",
            "Размер параметра",
            "Строковые значения параметра",
            "Описание строковых значений/битов",
            "Скрытый",
            "Описание параметра",
            "Комментарии для пользователя",
            "Методика проверки",
            "Комментарии для разработчика",
            "Рекомендации (если что-то не работает)",
            "Дополнительно",
            "Дата изменения",
            "Автор проекта",
            "Eeprom"
        };

        #endregion

        #region Сохранение проекта

        /// <summary>
        /// Сохранить параметры устройства в excel таблицу
        /// </summary>
        internal static void SaveParametersTableInternal(string fileName, Parameter[] parameters)
        {
            // Any failure while building or writing the workbook is caught here, shown to the user
            // as a warning and logged; nothing is rethrown.
            try
            {
                // Starts as null and is filled in by CreateExcelTablePattern through the ref
                // parameter before FillExcelTable uses it.
                var workbook = (HSSFWorkbook)null;

                CreateExcelTablePattern(fileName, DeviceHeaderCells, ref workbook);
                FillExcelTable(fileName, parameters, ref workbook);

                MessageBox.Show(@"Параметры устройства успешно записаны в excel файл.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                Logger.Info($"Параметры устройства успешно записаны в excel файл {fileName}");
            }
            catch (Exception ex)
            {
                MessageBox.Show(@"Не удалось сохранить excel таблицу устройства.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                Logger.Warn($@"Не удалось сохранить excel таблицу устройства. Произошла ошибка: {ex}");
            }
        }

        private static void Записать_DFI_в_файл(string dfiFilePath)
        {
            // Does nothing without a path or DFI lines.
            if (string.IsNullOrWhiteSpace(dfiFilePath) || Данные.Конструктор?.DFI == null)
                return;

            if (File.Exists(dfiFilePath))
                File.Delete(dfiFilePath);

            // Creates the file and closes the handle straight away, so WriteAllLines can open it;
            // WriteAllLines then writes one line per list entry.
            using (File.Create(dfiFilePath)) { }

            File.WriteAllLines(dfiFilePath, Данные.Конструктор.DFI);
        }

        /// <summary>
        /// Записать в DFI-файл информацию об устройстве
        /// </summary>
        internal static void WriteDfiInternal(string fileName)
        {
            // Works on the shared DFI list itself, not a copy, so the null removal below changes
            // Данные.Конструктор.DFI.
            var strings = Данные.Конструктор?.DFI;

            if (strings == null || string.IsNullOrWhiteSpace(Данные.Конструктор.Название))
            {
                Logger.Error("Не удалось записать DFI. Отсутствуют данные DFI, либо не задано название устройства.");
                return;
            }

            if (string.IsNullOrWhiteSpace(Данные.Конструктор.Версия))
                Данные.Конструктор.Версия = "1";

            // Null entries are removed before counting, so a list of only nulls ends up empty and
            // no file is written, with no log entry.
            strings.RemoveAll(строка => строка == null);

            if (strings.Count == 0)
                return;

            Записать_DFI_в_файл(fileName);
        }

        /// <summary>
        /// Leaves the saved device list as it is unless the constructor has a name, a version and a
        /// new device, and saved data exists.
        /// </summary>
        private static void Установить_сохраняемый_список_устройств_по_умолчанию()
        {
            // Предотвращает ошибкe при запуске "Новый - Прибор" не в режиме Конструктора
            if (Данные.Конструктор?.Название == null || Данные.Конструктор.Версия == null 
                || Данные.Конструктор.Новое_устройство == null || Данные.Сохраняемые_данные == null)
                return;
            
            var сохранение = Данные.Сохраняемые_данные;
            // The saved list holds only the device being built in the constructor.
            сохранение.Устройства = new ObservableCollection<Устройство> { Данные.Конструктор.Новое_устройство };
        }

        private static void Установить_сохраняемые_данные_по_умолчанию()
        {
            if (Данные.Сохраняемые_данные == null) 
                return;

            // Resets the console data and journal events to new empty objects, so a new project
            // carries none of the current ones.
            Данные.Сохраняемые_данные.Данные_для_пульта = new Класс_файла();
            Данные.Сохраняемые_данные.События_журнала = new ObservableCollection<Класс_события>();

            // The state object is created on the UI thread through the dispatcher; Invoke blocks
            // until it is done, so the steps below see it set.
            Application.Current.Dispatcher.Invoke(() => 
            {
                Данные.Сохраняемые_данные.Состояние_приложения = new Состояние();
            });

            Установить_сохраняемый_список_устройств_по_умолчанию();

            Данные.Сохраняемые_данные.Идёт_запись = false;
            Данные.Сохраняемые_данные.Идёт_чтение = false;
            Данные.Сохраняемые_данные.Обновление_параметров = false;
            Данные.Сохраняемые_данные.Данные_графика = new Класс_графика();
            Данные.Сохраняемые_данные.Меню_проекта = null;
            Данные.Сохраняемые_данные.Модель_лога = new Конфигуратор_лога_ViewModel();
            Данные.Сохраняемые_данные.DeviceLog_VM = new DeviceLogs_ViewModel();

            // The program's current version number is stored with the defaults when the update
            // component exists.
            if (Данные.Обновление_программы != null)
                Данные.Сохраняемые_данные.Номер_версии = Данные.Обновление_программы.Текущая_версия;
        }

        /// <summary>
        /// Turns each graph button into a serializable record. Buttons with no content, no tag, a
        /// tag that is not an integer, or a blank name are skipped.
        /// </summary>
        private static void Сохранить_кнопки_графика()
        {
            if (Данные.Данные_графика?.Кнопки_графика == null || Данные.Сохраняемые_данные == null) return;

            var сохранение = Данные.Сохраняемые_данные;
            // FillSavedData creates a fresh Сохранение just before this runs, so the list starts
            // as whatever a new Сохранение holds rather than building up across saves.
            if (сохранение.Кнопки_графика == null)
                сохранение.Кнопки_графика = new List<Сохраняемые_кнопки_графика>();

            foreach (var кнопка_графика in Данные.Данные_графика.Кнопки_графика)
            {
                if (кнопка_графика?.Content == null || кнопка_графика.Tag == null ||
                    !int.TryParse(кнопка_графика.Tag.ToString(), out var адрес) || string.IsNullOrWhiteSpace(кнопка_графика.Name))
                    continue;

                // The graph index comes from the button name with "Линия_" removed, e.g. a button
                // named "Линия_3" gets "3", which is matched below against each line's ID as text.
                var новая_кнопка = new Сохраняемые_кнопки_графика
                {
                    Адрес_параметра = адрес,
                    Название = кнопка_графика.Content.ToString(),
                    Индекс_на_графике = кнопка_графика.Name.Replace("Линия_", ""),
                    Точки_функции = new List<Сохраняемая_точка_линии>(),
                    Точки = new List<Сохраняемая_точка_линии>()
                };
                
                var линии_графика = Данные.Данные_графика?.Линии_графика;
                
                if (линии_графика != null && линии_графика.Count > 0)
                {
                    // Takes the first line whose ID text equals the button index; with no match
                    // the button is saved with empty point lists.
                    var линия_графика = линии_графика.FirstOrDefault(линия => линия != null && 
                            линия.ID.ToString() == новая_кнопка.Индекс_на_графике);
                    
                    if (линия_графика != null)
                    {
                        if (линия_графика.Точки != null && линия_графика.Точки.Count > 0)
                        {
                            // Points are copied into new X/Y records, so the saved list does not
                            // share objects with the live line.
                            новая_кнопка.Точки = линия_графика.Точки
                                .Select(точка => new Сохраняемая_точка_линии { X = точка.X, Y = точка.Y })
                                .ToList();
                        }
                        if (линия_графика.Точки_функции != null && линия_графика.Точки_функции.Count > 0)
                        {
                            новая_кнопка.Точки_функции = линия_графика.Точки_функции
                                .Select(точка => new Сохраняемая_точка_линии { X = точка.X, Y = точка.Y })
                                .ToList();
                        }
                    }
                }

                Данные.Сохраняемые_данные.Кнопки_графика.Add(новая_кнопка);
            }
        }

        private static void Сохранить_данные_графика()
        {
            if (Данные.Сохраняемые_данные == null) return;

            // The time limit is stored as its Ticks count; nothing is written when no limit is
            // set.
            if (Данные.Данные_графика?.Ограничение_времени != null)
                Данные.Сохраняемые_данные.Ограничение_по_времени = Данные.Данные_графика.Ограничение_времени.Value.Ticks;

            // Заменил сохранение отдельных параметров графика на сохранение всей модели, так как диапазоны значений не сохранялись.
            Данные.Сохраняемые_данные.Данные_графика = Данные.Данные_графика;
        }

        private static void Сохранить_данные_лога()
        {
            // The journal event list is stored by reference when the device log view model has
            // one.
            if (Данные.DeviceLog_VM != null && Данные.DeviceLog_VM.Список_событий != null && Данные.Сохраняемые_данные != null)
            {
                Данные.Сохраняемые_данные.События_журнала = Данные.DeviceLog_VM.Список_событий;
            }

            // Log settings go into Данные.Данные_для_пульта; they reach the saved object because
            // Сохранить_данные_пульта, which runs earlier, stored that same reference in
            // Сохраняемые_данные.
            if (Данные.Модель_лога == null) return;
            
            if (Данные.Данные_для_пульта == null) Данные.Данные_для_пульта = new Класс_файла();

            // The interval is stored in milliseconds as a double, e.g. a 2-second interval becomes
            // 2000.
            Данные.Данные_для_пульта.Интервал_лога = Данные.Модель_лога.Интервал_лога.TotalMilliseconds;
            Данные.Данные_для_пульта.Лог_по_таймеру = Данные.Модель_лога.Лог_по_времени;
            Данные.Данные_для_пульта.Лог_по_изменению = Данные.Модель_лога.Лог_по_изменению_пользователем;
            Данные.Данные_для_пульта.Лог_активен = Данные.Модель_лога.Лог_активен;
            // Filters are copied into a new list; a null filter collection stays null.
            Данные.Данные_для_пульта.Список_фильтров = Данные.Модель_лога.Список_фильтров?.ToList();
            Данные.Данные_для_пульта.Макс_размер_папки_лога = Данные.Модель_лога.Макс_размер_папки_лога;
            Данные.Данные_для_пульта.Остаток_места_лога = Данные.Модель_лога.Остаток_места_лога;
            Данные.Данные_для_пульта.Остаток_места_на_диске = Данные.Модель_лога.Остаток_места_на_диске;
            Данные.Данные_для_пульта.Отображать_изменённые_параметры = Данные.Модель_лога.Отображать_изменённые_параметры;
        }

        private static void Сохранить_размеры_окна()
        {
            if (MainWindow.Окно_пульта == null || Данные.Размеры_элементов == null) return;

            // Stores the console window's current rendered size; Сохранить_остальные_данные later
            // saves Размеры_элементов by reference, so these values go with it.
            Данные.Размеры_элементов.Высота_окна_пульта = MainWindow.Окно_пульта.ActualHeight;
            Данные.Размеры_элементов.Ширина_окна_пульта = MainWindow.Окно_пульта.ActualWidth;
        }

        private static void Сохранить_данные_пульта()
        {
            if (Данные.Сохраняемые_данные == null) return;

            // Console controls are stored by reference.
            Данные.Сохраняемые_данные.Контролы_пульта = Данные.Контролы_пульта;

            // Runs only when the console window is open.
            MainWindow.Окно_пульта?.Сохранить_вкладки_пульта();

            Данные.Сохраняемые_данные.Данные_для_пульта = Данные.Данные_для_пульта;

            Сохранить_размеры_окна();
        }

        /// <summary>
        /// Device list, current device and the indices of devices to delete are stored by
        /// reference, not copied.
        /// </summary>
        private static void Сохранить_устройства()
        {
            if (Данные.Сохраняемые_данные == null) return;

            Данные.Сохраняемые_данные.Индексы_удаляемых_устройств = Данные.Индексы_удаляемых_устройств;
            Данные.Сохраняемые_данные.Текущее_устройство = Данные.Текущее_устройство;
            Данные.Сохраняемые_данные.Устройства = Данные.Устройства;
        }

        private static void Сохранить_остальные_данные()
        {
            if (Данные.Сохраняемые_данные == null) return;

            // Application state, busy flags, element sizes and the project menu are copied into
            // the saved object as they are now.
            Данные.Сохраняемые_данные.Состояние_приложения = Данные.Состояние_приложения;
            Данные.Сохраняемые_данные.Идёт_запись = Данные.Идёт_запись;
            Данные.Сохраняемые_данные.Идёт_чтение = Данные.Идёт_чтение;
            Данные.Сохраняемые_данные.Обновление_параметров = Данные.Обновление_параметров;
            Данные.Сохраняемые_данные.Размеры_элементов = Данные.Размеры_элементов;
            Данные.Сохраняемые_данные.Меню_проекта = Данные.Меню_проекта;

            if (Данные.Обновление_программы != null)
                Данные.Сохраняемые_данные.Номер_версии = Данные.Обновление_программы.Текущая_версия;
        }

        /// <summary>
        /// Returns null when no code file is open. A folder is returned as the same object; a
        /// single file is wrapped in a new Файл_кода with its text and the path "\" + name, e.g.
        /// "Main.cs" gives "\Main.cs".
        /// </summary>
        public static Файл_кода Сохраняемый_файл_кода()
        {
            if (Данные.Модель_редактора_кода?.Текущий_файл == null) return null;

            return !Данные.Модель_редактора_кода.Текущий_файл.Папка ? new Файл_кода(Данные.Модель_редактора_кода.Текущий_файл.Наименование, false, null)
            {
                Текст_кода = Данные.Модель_редактора_кода.Текущий_файл.Текст_кода,
                Путь = "\\" + Данные.Модель_редактора_кода?.Текущий_файл.Наименование
            } : Данные.Модель_редактора_кода.Текущий_файл;
        }

        private static void Сохранить_данные_редактора_кода()
        {
            // Сохраняемые_данные is not checked here; Сохранить_все_данные has already returned
            // when it is null.
            if (Данные.Модель_редактора_кода == null) return;

            // Creates the console data object when Сохранить_данные_пульта stored a null one, so
            // the code settings below have somewhere to go.
            Данные.Сохраняемые_данные.Данные_для_пульта ??= new Класс_файла();
            Данные.Сохраняемые_данные.Данные_для_пульта.Компилировать_код = Данные.Модель_редактора_кода.Сохранять_код_в_проект;
            Данные.Сохраняемые_данные.Данные_для_пульта.Компилируемый_проект = Сохраняемый_файл_кода();
            Данные.Сохраняемые_данные.Данные_для_пульта.Название_стартового_класса = Данные.Модель_редактора_кода.Стартовый_класс;
        }

        private static void Сохранить_все_данные()
        {
            // The order matters: Сохранить_данные_пульта must run before Сохранить_данные_лога so
            // that the log settings written later land in the object the saved data already points
            // to.
            if (Данные.Сохраняемые_данные == null) return;

            Сохранить_устройства();
            Сохранить_данные_графика();
            Сохранить_данные_пульта();
            Сохранить_данные_редактора_кода();
            Сохранить_данные_лога();
            Сохранить_остальные_данные();
        }

        /// <summary>
        /// Each save starts from a fresh Сохранение. When Создание_проекта is true, defaults are
        /// stored instead of the current state. Errors are logged and passed on to the caller, so
        /// nothing is serialized.
        /// </summary>
        private static void FillSavedData(bool Создание_проекта)
        {
            try
            {
                Данные.Сохраняемые_данные = new Сохранение();

                if (Создание_проекта)
                    Установить_сохраняемые_данные_по_умолчанию();
                else
                {
                    // Graph buttons are saved here rather than in Сохранить_все_данные, so they
                    // are stored only for a real save, not when defaults are written.
                    Сохранить_кнопки_графика();
                    Сохранить_все_данные();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось заполнить сохраняемые данные. Ошибка: {ex}");
                // The rethrow reaches SaveData's catch, which shows the message to the user.
                throw;
            }
        }
        
        #endregion

        #region Сохранение xml и json

        /// <summary>
        /// Настройка сериализации
        /// </summary>
        private static XmlWriterSettings SetSerializerEncoding()
        {
            // UTF-8 with indented output, shared by both serialize methods.
            return new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                Indent = true
            };
        }

        /// <summary>
        /// Сериализовать модель 
        /// </summary>
        private static void JsonSerialize(string fileName)
        {
            // Writes the same XML as XMLSerialize, but Serialize errors are logged with only their
            // message and not rethrown, so the caller carries on as if writing succeeded.
            if (string.IsNullOrWhiteSpace(fileName) || Данные.Сохраняемые_данные == null) return;

            using (var writer = XmlWriter.Create(fileName, SetSerializerEncoding()))
            {
                // If building the serializer throws, for example because a type in the saved graph
                // is missing from ClassesTypes, that happens outside this try and goes up to
                // Serialize's catch.
                var formatterReestr = new XmlSerializer(typeof(Сохранение), ClassesTypes());
                try
                {
                    formatterReestr.Serialize(writer, Данные.Сохраняемые_данные);
                }
                catch (Exception ex)
                {
                    Logger.Warn($"При сейве файла что-то пошло не так^\n{ex.Message}");
                }
            }
        }

        /// <summary>
        /// Сериализовать модель
        /// </summary>
        private static void XMLSerialize(string fileName)
        {
            // Unlike JsonSerialize, any error here propagates to the caller.
            if (string.IsNullOrWhiteSpace(fileName) || Данные.Сохраняемые_данные == null) return;

            using (var writer = XmlWriter.Create(fileName, SetSerializerEncoding()))
            {
                var formatterReestr = new XmlSerializer(typeof(Сохранение), ClassesTypes());
                formatterReestr.Serialize(writer, Данные.Сохраняемые_данные);
            }
        }

        /// <summary>
        /// createDevice picks the lenient path (errors logged only) or the strict path (errors
        /// rethrown, then shown by SaveData). A blank name or missing data sets createDevice to
        /// true through ref, which makes SaveData skip its success message.
        /// </summary>
        private static void Serialize(ref bool createDevice, string fileName)
        {
            if (!string.IsNullOrWhiteSpace(fileName) && Данные.Сохраняемые_данные != null)
            {
                try
                {
                    if (createDevice)
                        JsonSerialize(fileName);
                    else
                        XMLSerialize(fileName);

                    Logger.Debug($"Файл \"{fileName}\" сериализован");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Не удалось сериализовать данные. Ошибка: {ex}");
                    if (!createDevice)
                        throw;
                }
            }
            else
            {
                createDevice = true;
            }
        }

        private static void SerializeSavedData(string fileName, ref bool createDevice)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return;

            // Any existing file is removed before the new XML is written.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            Serialize(ref createDevice, fileName);
        }

        /// <summary>
        /// Сохранить данные устройства в файл
        /// </summary>
        public static void SaveData(string fileName, ref bool createDevice)
        {
            // The flag marks that a project save is in progress; the finally block clears it
            // whatever the outcome.
            if (Данные.Состояние_приложения != null)
                Данные.Состояние_приложения.Открытие_сохранение_проекта = true;

            try
            {
                // createDevice true stores defaults and serializes leniently; false stores the
                // current state and serializes strictly.
                FillSavedData(createDevice);
                SerializeSavedData(fileName, ref createDevice);

                // Success is reported only for a normal save; it is also skipped when Serialize
                // switched createDevice to true because the name or data was missing.
                if (!createDevice)
                {
                    Logger.Info($"Файл устройства {fileName} сохранен");
                    MessageBox.Show(@"Файл успешно сохранён", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Shows only the part after the last backslash, e.g. "C:\proj\dev.xml" is shown as
                // "dev.xml".
                MessageBox.Show(@"Произошла ошибка при сохранении файла """ + fileName.Split('\\').Last() + "\":\n\n" + ex.Message, @"Сохранение проекта", MessageBoxButton.OK, MessageBoxImage.Warning);
                Logger.Warn($"Произошла ошибка при сохранении файла {fileName} :\n{ex.Message}");
            }
            finally
            {
                // Состояние_приложения is checked for null here, as at the start of the method.
                if (Данные.Состояние_приложения != null)
                    Данные.Состояние_приложения.Открытие_сохранение_проекта = false;
            }
        }
        #endregion

        #region Версия устройства

        /// <summary>
        /// Получить версию устройства
        /// </summary>
        internal static string GetDeviceVersion(string path)
        {
            // A missing file gives an empty string and an error log entry, while a file with no
            // match gives "0"; callers can tell these two cases apart.
            if (File.Exists(path))
            {
                // The file is read with the encoding that FileEncoding.DetectFileEncoding reports.
                using (var sr = new StreamReader(path, FileEncoding.DetectFileEncoding(path, null)))
                {  
                    var content = sr.ReadToEnd();

                    // Matches the first "REVISION" followed by optional whitespace and digits,
                    // with any word characters before it; "#define FW_REVISION 12" and "REVISION7"
                    // give "12" and "7". Group 3 holds the digits.
                    var regexStart = new Regex(@"(\w*)REVISION(\s*)(\d+)");
                    var matchVersion = regexStart.Match(content);
                    return matchVersion.Success ? matchVersion.Groups[3].Value : "0";
                }
            }

            Logger.Error("Не удалось получить версию устройства. Не задан путь к версии.");
            return string.Empty;
        }

        /// <summary>
        /// Walks the parsed rows once, keeping a group counter (id), a subgroup counter (subId) and
        /// a leaf counter (subSubId), and builds a tree in nodes. Parameters reach the result only
        /// through that tree, so a row never added to a collection is dropped.
        /// </summary>
        internal static List<Parameter> CreateNewestParameters(IReadOnlyList<ParserRow> rows, Нод_коллекция nodes, string content)
        {
            var id = (short)-1;
            var subId = (short)-1;
            var subSubId = (short)-1;
            Parameter pendingSubGroupParameter = null;
            Node pendingSubGroupNode = null;

            var tableSubStrings = new List<TableString>();

            var sr = content;

            // The raw text is split on all three line-ending styles so each source line is offered
            // on its own.
            var prms = sr.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            foreach (var line in prms)
            {
                // Every line is passed to TryParseString to gather the string tables; a line that
                // fails is passed again with false as the third argument, but only once at least
                // one table string has been gathered.
                if (!KeilSourceTextService.TryParseString(line, tableSubStrings))
                {
                    if (tableSubStrings.Count > 0)
                    {
                        KeilSourceTextService.TryParseString(line, tableSubStrings, false);
                    }
                }
            }


            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];

                var parameter = ConstructorParameterFactory.CreateFullParameter();

                // The set of options in a row decides its kind: Name is a group, LongName is a
                // subgroup, Address is a parameter.
                var options = row.Select(x => x.Option).ToArray();

                var configValue = row.FirstOrDefault(x => x.Option is Options.Config)?.Value ?? string.Empty;
                var config = string.IsNullOrEmpty(configValue) ? null : new ParameterConfig(configValue, typeof(Options));

                // Rows with an address whose config sets the hide flag are skipped whole, without
                // moving any counter, so the next visible leaf takes the index; leaves A, hidden
                // B, C get leaf indices 0 and 1.
                if (!options.Contains(Options.Address) || config == null || !config.Flags.IsHide)
                {
                    try
                    {
                        // A Name row opens a new top-level group and resets the subgroup state;
                        // e.g. the first Name row gets tag "0".
                        if (options.Contains(Options.Name))
                        {
                            id++;

                            subId = -1;
                            subSubId = -1;
                            
                            pendingSubGroupParameter = null;
                            pendingSubGroupNode = null;

                            parameter.Запись = false;
                            parameter.Тэг = id.ToString();
                            parameter.Вид.Текущий_элемент = null;
                            parameter.Размер.Текущий_элемент = null;
                            parameter.Название = row.FirstOrDefault(x => x.Option is Options.Name)?.Value ?? string.Empty;
                            // Group rows are Hidden, which limits their Excel row to tag, name and
                            // hint, and lets RemoveEmptyKeilNodes drop the group if it ends up
                            // with no children.
                            parameter.Полный_параметр = Visibility.Hidden;

                            nodes.Add(new Node(parameter));
                        }
                        else if (options.Contains(Options.LongName))
                        {
                            // A subgroup is only remembered here; its node is added to the tree
                            // when the first parameter under it appears, so a subgroup with no
                            // parameters never enters the tree.
                            subId++;
                            subSubId = -1;
                            
                            parameter.Запись = false;
                            // Gets tag "id.subId". After Name, Address, Address, LongName, Address
                            // the tags run "0", "0.0", "0.1", "0.0", "0.0.0", so the subgroup
                            // shares its tag with the group's first direct leaf.
                            parameter.Тэг = $"{id}.{subId}";
                            parameter.Вид.Текущий_элемент = null;
                            parameter.Размер.Текущий_элемент = null;
                            parameter.Название = row.FirstOrDefault(x => x.Option is Options.LongName)?.Value ?? string.Empty;
                            parameter.Полный_параметр = Visibility.Hidden;

                            pendingSubGroupParameter = parameter;
                            pendingSubGroupNode = null;
                        }
                        else if (options.Contains(Options.Address))
                        {
                            subSubId++;

                            Нод_коллекция collection;

                            // Once a subgroup has been seen in this group, every later leaf goes
                            // under it, and direct leaves are no longer possible until the next
                            // Name row.
                            if (subId >= 0)
                            {
                                // Creates and attaches the pending subgroup node on the first leaf
                                // only; later leaves get the same node back.
                                pendingSubGroupNode = EnsurePendingSubGroupNode(nodes[id], pendingSubGroupParameter, ref pendingSubGroupNode);
                                collection = pendingSubGroupNode?.Nodes;

                                parameter.Тэг = $"{id}.{subId}.{subSubId}";
                            }
                            else
                            {
                                var node = nodes[id];
                                // The group's child collection is created on demand, on the first
                                // direct leaf.
                                collection = node.Nodes ?? (node.Nodes = new Нод_коллекция());

                                parameter.Тэг = $"{id}.{subSubId}";
                            }

                            var description = row.FirstOrDefault(x => x.Option is Options.FullDescription)?.Value ?? string.Empty;

                            // Without a description the name, hint and unit keep their values from
                            // CreateFullParameter.
                            if (!string.IsNullOrEmpty(description))
                            {
                                var fullDescription = new FullDescription(description);
                                parameter.Название = fullDescription.Name;
                                parameter.Подсказка = fullDescription.Description;
                                parameter.Единица_измерения = fullDescription.Unit;
                            }

                            // A null collection means no subgroup node could be made, and the leaf
                            // is then left out of the tree.
                            collection?.Add(new Node(parameter));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while placing a row in the tree are only logged at debug level;
                        // the parameter is still filled below, but it reaches the result only if
                        // it was already added to the tree.
                        Log.Logger.Debug("{exception}", ex);
                    }

                    // The index counts all rows, including groups and hidden rows, not just the
                    // parameters kept.
                    parameter.Индекс_среди_всех_параметров = i;


                    if (config != null)
                    {
                        // Не из файла но по умолчанию 
                        parameter.Запись = !config.Flags.IsReadOnly;
                   
                        // Precision 0xFF is mapped to 0; any other precision becomes the
                        // coefficient used for the decimal scaling below.
                        parameter.Коэффициент = config.Flags.Precision == 0xFF ? 0 : config.Flags.Precision;

                        if (config.Flags.IsArray)
                        {
                            // Array size in bytes is length × 2, or × 4 for long elements; e.g. 8
                            // short elements give "16", which is also added to the selectable
                            // sizes.
                            var value = (config.Flags.ArrayLength * (!config.Flags.IsLong ? 2 : 4)).ToString();
                            parameter.Размер.Элементы.Add(value);
                            parameter.Размер.Текущий_элемент = value;
                        }
                        else
                        {
                            parameter.Размер.Текущий_элемент = !config.Flags.IsLong ? "2" : "4";
                        }

                        // Only the three known views change the display kind; any other view keeps
                        // the current one.
                        parameter.Вид.Текущий_элемент = config.View switch
                        {
                            ParameterView.Decimal => "DEC",
                            ParameterView.Hexadecimal => "HEX",
                            ParameterView.Binary => "BIN",
                            _ => parameter.Вид.Текущий_элемент
                        };

                        switch (config.Type)
                        {
                            case ParameterType.Number:
                                var flags = config.Flags;
                                // Signed and long flags pick one of four integer formats, e.g.
                                // signed and long gives INT32, unsigned and short gives UINT16.
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = flags.IsSigned ?
                                        flags.IsLong ? "INT32" : "INT16" :
                                        flags.IsLong ? "UINT32" : "UINT16";
                                break;
                            case ParameterType.String:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "STR";
                                break;
                            case ParameterType.CharArray:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "CHAR_ARRAY";
                                break;
                            case ParameterType.UInt16Array:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "UINT16_ARRAY";
                                break;
                            case ParameterType.Int16Array:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "INT16_ARRAY";
                                break;
                            case ParameterType.FloatArray:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "FLOAT_ARRAY";
                                break;
                            case ParameterType.Union:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "UNION";
                                break;
                            case ParameterType.Time:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "TIME";
                                break;
                            case ParameterType.Date:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "DATE";
                                break;
                            case ParameterType.Reserved:
                                // Reserved rows leave the rest of this row's loop body undone
                                // (address, limits, strings, notifications); the node already
                                // added to the tree stays in the result.
                                continue;
                            case ParameterType.Float:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "FLOAT";
                                break;
                            case ParameterType.Ip:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "IP";
                                // IP and MAC override the size set from the long flag with fixed
                                // sizes of 4 and 6.
                                parameter.Размер.Текущий_элемент = "4";
                                break;
                            case ParameterType.Mac:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "MAC";
                                parameter.Размер.Текущий_элемент = "6";
                                break;
                            default:
                                // An unknown type throws outside the try block, so it ends the
                                // whole build and reaches the caller.
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // Group rows have no address and get an empty string.
                    parameter.Адрес = row.FirstOrDefault(x => x.Option is Options.Address)?.Value ?? string.Empty;

                    // Raw values are divided by 10^Коэффициент; with Коэффициент 2 the factor is
                    // 0.01, so a raw minimum of 1500 becomes 15, and with Коэффициент 0 values
                    // stay unchanged.
                    var koeff = Math.Pow(10, (-1) * parameter.Коэффициент);

                    var minStr = row.FirstOrDefault(x => x.Option is Options.MinValue)?.Value ?? string.Empty;
                    // Values that do not parse (or are empty) leave the limit at its existing
                    // value; parsing uses the current culture.
                    if (double.TryParse(minStr, out var mn))
                    {
                        parameter.Мин = mn * koeff;
                    }


                    var maxStr = row.FirstOrDefault(x => x.Option is Options.MaxValue)?.Value ?? string.Empty;
                    if (double.TryParse(maxStr, out var mx))
                    {
                        parameter.Макс = mx * koeff;
                    }

                    var defStr = row.FirstOrDefault(x => x.Option is Options.DefaultValue)?.Value ?? string.Empty;
                    if (double.TryParse(defStr, out var def))
                    {
                        parameter.Заводские = def * koeff;
                    }


                    if (config != null)
                    {
                        // String tables collected from the whole text at the start are matched to
                        // this parameter using its config.
                        parameter.SetStrings(config, tableSubStrings);
                    }

                    // These nested objects were changed in place, so change notifications are
                    // raised by hand to let bindings refresh.
                    parameter.OnPropertyChanged(nameof(parameter.Вид));
                    parameter.OnPropertyChanged(nameof(parameter.Размер));
                    parameter.OnPropertyChanged(nameof(parameter.Значения_Строки));
                }
            }

            // Unfilled groups are pruned, and the tree is then flattened in depth-first order.
            return BuildKeilParametersFromNodes(nodes);
        }
        /// <summary>
        /// Follows the same counter and tree logic as CreateNewestParameters for the older row
        /// format. Name and unit come from separate columns, no array sizes are computed, and some
        /// types leave the format unchanged.
        /// </summary>
        internal static List<Parameter> CreateOldestParameters(IReadOnlyList<ParserRow> rows, Нод_коллекция nodes, string content)
        {
            var id = (short)-1;
            var subId = (short)-1;
            var subSubId = (short)-1;
            Parameter pendingSubGroupParameter = null;
            Node pendingSubGroupNode = null;

            var tableSubStrings = new List<TableString>();
            var sr = content;

            var prms = sr.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            foreach (var line in prms)
            {
                if (!KeilSourceTextService.TryParseString(line, tableSubStrings))
                {
                    if (tableSubStrings.Count > 0)
                    {
                        KeilSourceTextService.TryParseString(line, tableSubStrings, false);
                    }
                }
            }


            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];

                var parameter = ConstructorParameterFactory.CreateFullParameter();

                var options = row.Select(x => x.Option).ToArray();

                var configValue = row.FirstOrDefault(x => x.Option is OldestOptions.Config)?.Value ?? string.Empty;
                var config = string.IsNullOrEmpty(configValue) ? null : new ParameterConfig(configValue, typeof(OldestOptions));

                if (!options.Contains(OldestOptions.Address) || config == null || !config.Flags.IsHide)
                {
                    try
                    {
                        // Requires the Name option to be the only option in the row; the row
                        // pattern for parameters also yields LongName, and the length check keeps
                        // such rows out of the group branches.
                        if (options.Contains(OldestOptions.Name) && options.Length == 1)
                        {
                            id++;

                            subId = -1;
                            subSubId = -1;
                            
                            pendingSubGroupParameter = null;
                            pendingSubGroupNode = null;

                            parameter.Запись = false;
                            parameter.Тэг = id.ToString();
                            parameter.Вид.Текущий_элемент = null;
                            parameter.Размер.Текущий_элемент = null;
                            parameter.Название = row.FirstOrDefault(x => x.Option is OldestOptions.Name)?.Value ?? string.Empty;
                            parameter.Полный_параметр = Visibility.Hidden;

                            nodes.Add(new Node(parameter));
                        }
                        else if (options.Contains(OldestOptions.LongName) && options.Length == 1)
                        {
                            subId++;
                            subSubId = -1;
                            
                            parameter.Запись = false;
                            parameter.Тэг = $"{id}.{subId}";
                            parameter.Вид.Текущий_элемент = null;
                            parameter.Размер.Текущий_элемент = null;
                            parameter.Название = row.FirstOrDefault(x => x.Option is OldestOptions.LongName)?.Value ?? string.Empty;
                            parameter.Полный_параметр = Visibility.Hidden;

                            pendingSubGroupParameter = parameter;
                            pendingSubGroupNode = null;
                        }
                        else if (options.Contains(OldestOptions.Address))
                        {
                            subSubId++;

                            Нод_коллекция collection;

                            if (subId >= 0)
                            {
                                pendingSubGroupNode = EnsurePendingSubGroupNode(nodes[id], pendingSubGroupParameter, ref pendingSubGroupNode);
                                collection = pendingSubGroupNode?.Nodes;

                                parameter.Тэг = $"{id}.{subId}.{subSubId}";
                            }
                            else
                            {
                                var node = nodes[id];
                                collection = node.Nodes ?? (node.Nodes = new Нод_коллекция());

                                parameter.Тэг = $"{id}.{subSubId}";
                            }


                            // Unlike the newer format, name, unit and description are always set,
                            // even when they are empty strings.
                            var name = row.FirstOrDefault(x => x.Option is OldestOptions.LongName)?.Value ?? string.Empty;
                            var description = row.FirstOrDefault(x => x.Option is OldestOptions.Description)?.Value ?? string.Empty;
                            var unit = row.FirstOrDefault(x => x.Option is OldestOptions.Unit)?.Value ?? string.Empty;

                            var fullDescription = new FullDescription(name, description, unit);

                            parameter.Название = fullDescription.Name;
                            parameter.Подсказка = fullDescription.Description;
                            parameter.Единица_измерения = fullDescription.Unit;

                            collection?.Add(new Node(parameter));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Debug("{exception}", ex);
                    }

                    parameter.Индекс_среди_всех_параметров = i;

                    if (config != null)
                    {
                        // Не из файла но по умолчанию 
                        parameter.Запись = !config.Flags.IsReadOnly;

                        parameter.Коэффициент = config.Flags.Precision == 0xFF ? 0 : config.Flags.Precision;

                        // Size always comes from the long flag; arrays are not given a byte size
                        // in this format.
                        parameter.Размер.Текущий_элемент = !config.Flags.IsLong ? "2" : "4";

                        parameter.Вид.Текущий_элемент = config.View switch
                        {
                            ParameterView.Decimal => "DEC",
                            ParameterView.Hexadecimal => "HEX",
                            ParameterView.Binary => "BIN",
                            _ => parameter.Вид.Текущий_элемент
                        };

                        switch (config.Type)
                        {
                            case ParameterType.Number:
                                var flags = config.Flags;
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = flags.IsSigned ?
                                    flags.IsLong ? "INT32" : "INT16" :
                                    flags.IsLong ? "UINT32" : "UINT16";
                                break;
                            case ParameterType.String:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "STR";
                                break;
                            case ParameterType.CharArray:
                                // The four array types leave the format at its existing value.
                                break;
                            case ParameterType.UInt16Array:
                                break;
                            case ParameterType.Int16Array:
                                break;
                            case ParameterType.FloatArray:
                                break;
                            case ParameterType.Union:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "UNION";
                                break;
                            case ParameterType.Time:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "TIME";
                                break;
                            case ParameterType.Date:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "DATE";
                                break;
                            case ParameterType.Reserved:
                                continue;
                            case ParameterType.Float:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "FLOAT";
                                break;
                            case ParameterType.Ip:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "IP";
                                // IP keeps the size set from the long flag, while MAC is set to 6.
                                break;
                            case ParameterType.Mac:
                                parameter.Значение_и_формат!.Формат.Текущий_элемент = "MAC";
                                parameter.Размер.Текущий_элемент = "6";
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    parameter.Адрес = row.FirstOrDefault(x => x.Option is OldestOptions.Address)?.Value ?? string.Empty;

                    var koeff = Math.Pow(10, (-1) * parameter.Коэффициент);

                    var minStr = row.FirstOrDefault(x => x.Option is OldestOptions.MinValue)?.Value ?? string.Empty;
                    if (double.TryParse(minStr, out var mn))
                    {
                        parameter.Мин = mn * koeff;
                    }


                    var maxStr = row.FirstOrDefault(x => x.Option is OldestOptions.MaxValue)?.Value ?? string.Empty;
                    if (double.TryParse(maxStr, out var mx))
                    {
                        parameter.Макс = mx * koeff;
                    }

                    var defStr = row.FirstOrDefault(x => x.Option is OldestOptions.DefaultValue)?.Value ?? string.Empty;
                    if (double.TryParse(defStr, out var def))
                    {
                        parameter.Заводские = def * koeff;
                    }

                    if (config != null)
                    {
                        parameter.SetStrings(config, tableSubStrings);
                    }

                    parameter.OnPropertyChanged(nameof(parameter.Вид));
                    parameter.OnPropertyChanged(nameof(parameter.Размер));
                    parameter.OnPropertyChanged(nameof(parameter.Значения_Строки));
                }
            }

            return BuildKeilParametersFromNodes(nodes);
        }

        /// <summary>
        /// Returns the subgroup node that is already attached, if any. Otherwise it attaches a new
        /// node for the pending subgroup parameter to the group, creating the group's child list if
        /// needed. The result is also stored through ref, and callers assign the return value back
        /// to the same variable.
        /// </summary>
        private static Node EnsurePendingSubGroupNode(Node groupNode, Parameter pendingSubGroupParameter, ref Node pendingSubGroupNode)
        {
            if (pendingSubGroupNode != null
                || groupNode == null
                || pendingSubGroupParameter == null)
            {
                // Without a group node or a pending subgroup parameter the result is null, and the
                // caller's collection?.Add then leaves the leaf out.
                return pendingSubGroupNode;
            }

            groupNode.Nodes ??= new Нод_коллекция();

            pendingSubGroupNode = new Node(pendingSubGroupParameter);
            groupNode.Nodes.Add(pendingSubGroupNode);

            return pendingSubGroupNode;
        }

        private static List<Parameter> BuildKeilParametersFromNodes(Нод_коллекция nodes)
        {
            // A null tree gives an empty list rather than null.
            if (nodes == null)
                return new List<Parameter>();

            // Pruning runs first so that groups left without children do not appear in the flat
            // list.
            RemoveEmptyKeilNodes(nodes);

            var result = new List<Parameter>();
            CollectKeilParameters(nodes, result);
            return result;
        }

        private static void RemoveEmptyKeilNodes(Нод_коллекция nodes)
        {
            if (nodes == null)
                return;

            // Goes backwards so that RemoveAt does not shift entries that are yet to be visited.
            for (var i = nodes.Count - 1; i >= 0; i--)
            {
                var node = nodes[i];

                if (node == null)
                    continue;

                // Children are pruned before the parent is tested, so a group whose leaves were
                // all removed is removed as well.
                if (node.Nodes != null && node.Nodes.Count > 0)
                    RemoveEmptyKeilNodes(node.Nodes);

                var hasChildren = node.Nodes != null && node.Nodes.Count > 0;
                // A node with no parameter counts as hidden too; only nodes whose parameter is
                // Visible survive without children.
                var parameterHidden = node.Параметр?.Полный_параметр != Visibility.Visible;

                // Null entries are skipped and stay in the collection.
                if (parameterHidden && !hasChildren)
                {
                    nodes.RemoveAt(i);
                }
            }
        }

        private static void CollectKeilParameters(Нод_коллекция nodes, ICollection<Parameter> result)
        {
            if (nodes == null || result == null)
                return;

            // Pre-order walk: each parent comes before its children. A group holding leaf A and
            // subgroup S with leaf B gives group, A, S, B.
            foreach (var node in nodes)
            {
                if (node?.Параметр != null)
                    result.Add(node.Параметр);

                if (node?.Nodes != null && node.Nodes.Count > 0)
                    CollectKeilParameters(node.Nodes, result);
            }
        }
        internal static async Task<IReadOnlyList<ParserRow>> ParseLatestMenu(string selectedPath)
        {
            var offsetRegex = new RegexPattern(
                @"/\*\*<\s*([A-Za-zА-Яа-я. ]*\.[A-Za-zА-ЯЁа-яё0-9 &,/]+\s*)+",
                new List<Enum> { Options.Name });

            var longOffsetRegex = new RegexPattern(
                @"/\*\*<\s*([A-Za-zА-Яа-я]+[0-9]+\.\D(?:[A-Za-zА-ЯЁа-яё0-9 &,/-]+\s*)*)",
                new List<Enum> { Options.LongName });

            var parameterRegex = new RegexPattern(
                @"\([A-Za-z0-9 &._\[\]]+\s*,\s*([0-9-]+)\s*,\s*([0-9-]+)\s*,\s*([0-9-]+)\s*,\s*([A-Za-z0-9_| ()]*)\s*,\s*([0-9]+)\s*\),*\s*/\*\*<\s*(.*)\s*\*/",
                new List<Enum> { Options.MinValue, Options.MaxValue, Options.DefaultValue, Options.Config, Options.Address, Options.FullDescription });

            // The patterns are handed to TableParser as three groups: group, subgroup, parameter.
            var parser = new TableParser(new ParserParameters(selectedPath, new []
            {
                new[] { offsetRegex }, new[] { longOffsetRegex }, new[] { parameterRegex }
            }));


            var rows = await parser.Parse();

            return rows;
        }

        internal static async Task<IReadOnlyList<ParserRow>> ParseOldestMenu(string selectedPath)
        {
            // Group pattern: a "//" comment with a name in braces, optionally followed by <digits>
            // markers.
            var offsetRegex = new RegexPattern(
                @"//\s*\w*\s*\{([A-Za-zА-Яа-я. ]*)\}\s*(?:<[0-9]*>)*",
                new List<Enum> { OldestOptions.Name });

            // Subgroup pattern: a "//" comment whose braces hold letters, digits, a dot and more
            // text.
            var longOffsetRegex = new RegexPattern(
                @"//\s*\w*\s*\{([A-Za-zА-Яа-я _]+[0-9]+\.(?:[A-Za-zА-Яа-я0-9 &,/_]+\s*)*)\}",
                new List<Enum> { OldestOptions.LongName });
            

            var parameterRegex = new RegexPattern(
                @"\{([^}]*)\}\s*""*([A-Za-zА-Яа-я0-9 */%.,]*)""*\s*\*/\s*([0-9-]+)\s*,\s*([0-9-]+)\s*,\s*([0-9-]+)\s*,\s*([A-Za-z0-9_| ()]*)\s*,\s*([0-9]+),*(.*)",
                new List<Enum>
                    { OldestOptions.LongName, OldestOptions.Unit, OldestOptions.MinValue, OldestOptions.MaxValue, OldestOptions.DefaultValue, OldestOptions.Config, OldestOptions.Address, OldestOptions.Description });

            // Same three-group layout as ParseLatestMenu, but with the older option set.
            var parser = new TableParser(new ParserParameters(selectedPath, new[]
            {
                new[] { offsetRegex }, new[] { longOffsetRegex }, new[] { parameterRegex }
            }));


            var rows = await parser.Parse();

            return rows;
        }
        #endregion
        #endregion
    }
}
