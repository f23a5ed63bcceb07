/*
 * Finds a labelled spot in an NPOI workbook by its text and reads or writes the value beside it.
 * Each call rescans every sheet for the label. Тип chooses the label cell itself, a cell to its
 * right in the same row, or a cell below it in the same column, shifted by индекс and Отступ.
 * Reading uses the first match and converts it to text; writing goes to every match.
 */
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Пульт.Контролы.Excel
{
    public class Элемент_таблицы_Excel : INotifyPropertyChanged
    {
        public string Ключ
        {
            get => _ключ;
            set { _ключ = value; NotifyPropertyChanged("Ключ"); }
        }
        public Тип_элемента_Excel Тип
        {
            get => _тип;
            set { _тип= value; NotifyPropertyChanged("Тип"); }
        }
        public ushort Отступ
        {
            get => _отступ;
            set { _отступ = value; NotifyPropertyChanged("Отступ"); }
        }


        private string _ключ;
        private Тип_элемента_Excel _тип;
        private ushort _отступ;


        /// <summary>
        /// Returns null when the label is not found, when the target lies past the row's
        /// LastCellNum or the sheet's LastRowNum, or when the target row or cell is missing.
        /// Example for Строка: a label in column index 2 with индекс 0 and Отступ 1 gives column 2
        /// + 1 + 0 + 1 = 4.
        /// </summary>
        public string Считать_ячейку(IWorkbook книга, int индекс = 0)
        {
            var ячейки = ПоискЯчеек(книга);

            if (ячейки.Count == 0) return null;
            
            switch (Тип)
            {
                case Тип_элемента_Excel.Ячейка:
                    // This is the label cell's own text as written in the sheet, not the
                    // normalized key.
                    return ячейки[0].StringCellValue;
                
                case Тип_элемента_Excel.Строка:
                    var иксСт = ячейки[0].ColumnIndex + 1 + индекс + _отступ;
                    if (ячейки[0].Row.LastCellNum < иксСт) return null;
                    return СтроковоеЗначениеЯчейки(ячейки[0].Row.GetCell(иксСт));

                case Тип_элемента_Excel.Столбец:
                    var игрек = ячейки[0].RowIndex + 1 + индекс + _отступ;
                    if (ячейки[0].Sheet.LastRowNum < игрек) return null;
                    return СтроковоеЗначениеЯчейки(ячейки[0].Sheet.GetRow(игрек)?.GetCell(ячейки[0].ColumnIndex));

                default:
                    return null;
            }
        }
        /// <summary>
        /// Every matching label is written to, and true means at least one write got through.
        /// Targets stay within the existing extent (a column at most LastCellNum, a row at most
        /// LastRowNum), and missing rows or cells inside it are created. An exception for one
        /// label, including a null значение in the row or column case, is swallowed and only that
        /// label is skipped.
        /// </summary>
        public bool Записать_в_ячейку(IWorkbook книга, string значение, int индекс = 0)
        {
            var ячейки = ПоискЯчеек(книга);
            bool успешно_записано = false;

            foreach (var элемент in ячейки)
            {
                if (элемент == null) continue;
                try
                {
                    switch (Тип)
                    {
                        case Тип_элемента_Excel.Ячейка:
                            // After the label itself is overwritten, later searches no longer find
                            // it unless значение normalizes to Ключ.
                            элемент.SetCellValue(значение);
                            успешно_записано = true;
                            break;

                        case Тип_элемента_Excel.Строка:
                            var иксСт = элемент.ColumnIndex + 1 + индекс + _отступ;
                            // continue here moves on to the next label and leaves успешно_записано
                            // unchanged.
                            if (элемент.Row.LastCellNum < иксСт) continue;
                            var ячейкаСт = элемент.Row.GetCell(иксСт) ?? элемент.Row.CreateCell(иксСт, CellType.String);
                            ячейкаСт?.SetCellValue(значение.ToString());
                            успешно_записано = true;
                            break;

                        case Тип_элемента_Excel.Столбец:
                            var игрек = элемент.RowIndex + 1 + индекс + _отступ;
                            if (элемент.Sheet.LastRowNum < игрек) continue;
                            var ряд = элемент.Sheet.GetRow(игрек) ?? элемент.Sheet.CreateRow(игрек);
                            var ячейкаКл = ряд?.GetCell(элемент.ColumnIndex) ?? ряд?.CreateCell(элемент.ColumnIndex, CellType.String);
                            ячейкаКл?.SetCellValue(значение.ToString());
                            успешно_записано = true;
                            break;

                        default:
                            break;
                    }
                }
                catch { }
            }
            return успешно_записано;
        }

        private string СтроковоеЗначениеЯчейки(ICell ячейка)
        {
            if (ячейка == null) return null;

            switch (ячейка.CellType)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(ячейка))
                    {
                        DateTime date = ячейка.DateCellValue ?? default;
                        // Excel's hour code is mapped to the .NET 24-hour code: "hh:mm" becomes
                        // "HHHH:mm" after the first Replace and "HH:mm" after the second, while a
                        // single "h" becomes "HH".
                        var формат_ячейки = ячейка.CellStyle.GetDataFormatString()
                            .Replace("h", "HH")
                            .Replace("HHHH", "HH");
                        return date.ToString(формат_ячейки);
                    }
                    else
                        return ячейка.NumericCellValue.ToString();
                case CellType.Boolean:
                    return ячейка.BooleanCellValue.ToString();
                case CellType.String:
                    return ячейка.StringCellValue;
                case CellType.Blank:
                    return "";
                case CellType.Formula:
                    // A new evaluator is built for every formula read; result types not listed,
                    // such as errors, fall back to FormatAsString.
                    var значение = ячейка.Sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator().Evaluate(ячейка);
                    return значение.CellType switch
                    {
                        CellType.Numeric => значение.NumberValue.ToString(),
                        CellType.String => значение.StringValue,
                        CellType.Boolean => значение.BooleanValue.ToString(),
                        _ => значение.FormatAsString()
                    };

            }
            // Cell types not handled above, such as Error, give null.
            return null;
        }
        /// <summary>
        /// Scans rows 0 through LastRowNum on every sheet, and absent rows add nothing. Ключ must
        /// not be null once a string cell is compared, because it is trimmed for each comparison.
        /// Spaces, tabs and line breaks are removed from both sides, so the key "Temp Max" matches
        /// a cell holding " Temp\nMax ".
        /// </summary>
        private List<ICell> ПоискЯчеек(IWorkbook книга)
        {
            var результат = new List<ICell>();

            for (int id_книги = 0; id_книги < книга.NumberOfSheets; id_книги++)
            {
                var лист = книга.GetSheetAt(id_книги);

                for (int id_строки = 0; id_строки < лист.LastRowNum + 1; id_строки++)
                {
                    var строка = лист.GetRow(id_строки);

                    var ячейки_найденные = лист?.GetRow(id_строки)?.Cells?.Where(ячейка =>
                        ячейка.CellType == CellType.String && ячейка.StringCellValue?.Trim().Replace(" ", "").Replace("\r", "").Replace("\n", "").Replace("\t", "").Equals(Ключ.Trim().Replace(" ", "").Replace("\r", "").Replace("\n", "").Replace("\t", "")) == true
                    );

                    if (ячейки_найденные != null) результат.AddRange(ячейки_найденные);
                }
            }
            return результат;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
