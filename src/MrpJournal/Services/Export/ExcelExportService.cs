/*
 * Writes a DataTable to an .xlsx file with NPOI, splitting its rows across sheets. Each sheet gets
 * a bold header row followed by its slice of rows, all written as text. Its columns are then
 * sized, and the finished sheet number is reported. After the last sheet, the workbook is saved.
 * ExportToExcel calls ExportMultipleSheets with 10000 rows per sheet.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Data;
using System.IO;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;

namespace MViewer.MrpJournal.Services.Export
{
    // Реализация конкретного сервиса
    public class ExcelExportService : IExcelExportService
    {
        public void ExportToExcel(DataTable dataTable, string filePath, Action<int> progressCallback)
        {
            ExportMultipleSheets(dataTable, filePath, 10000, progressCallback);
        }

        public void ExportMultipleSheets(DataTable dataTable, string filePath, int rowsPerSheet, Action<int> progressCallback)
        {
            // Создаем рабочую книгу
            IWorkbook workbook = new XSSFWorkbook();

            int totalRows = dataTable.Rows.Count;
            // Rounds up, so 25000 rows at 10000 per sheet give three sheets of 10000, 10000 and
            // 5000 rows. Zero rows give no sheet at all.
            int sheetCount = (int)Math.Ceiling(totalRows / (double)rowsPerSheet);

            // Создаем стиль для заголовков
            ICellStyle headerStyle = CreateHeaderStyle(workbook);

            // Создаем стиль для ячеек
            ICellStyle cellStyle = CreateCellStyle(workbook);

            // Sheets are named TableName_1, TableName_2 and so on. The two styles above are
            // created once and shared by every cell on every sheet.
            for (int sheetNum = 0; sheetNum < sheetCount; sheetNum++)
            {
                ISheet sheet = workbook.CreateSheet($"{dataTable.TableName}_{sheetNum + 1}");

                // Создаем заголовок
                CreateHeaderRow(sheet, dataTable, headerStyle);

                int startRow = sheetNum * rowsPerSheet;
                int endRow = Math.Min(startRow + rowsPerSheet, totalRows);

                // Записываем данные
                for (int i = startRow; i < endRow; i++)
                {
                    // Row 0 of each sheet holds the header, so table row i goes to sheet row i -
                    // startRow + 1. On the second sheet, table row 10000 lands on sheet row 1.
                    IRow row = sheet.CreateRow(i - startRow + 1);
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        ICell cell = row.CreateCell(j);
                        // Every value is stored as text through ToString, so numbers arrive as
                        // strings and DBNull becomes an empty string.
                        cell.SetCellValue(dataTable.Rows[i][j].ToString());
                        cell.CellStyle = cellStyle;
                    }
                }

                // Sizing runs after the rows exist because AutoSizeColumn measures the cells
                // present. Progress then reports sheet numbers 1 to sheetCount, not rows.
                AutoSizeColumns(sheet, dataTable.Columns.Count);

                // Обновляем прогресс
                progressCallback?.Invoke(sheetNum + 1);
            }

            // Сохраняем файл
            SaveWorkbook(workbook, filePath);
        }

        private ICellStyle CreateHeaderStyle(IWorkbook workbook)
        {
            ICellStyle style = workbook.CreateCellStyle();
            IFont font = workbook.CreateFont();
            font.IsBold = true;
            style.SetFont(font);
            style.Alignment = HorizontalAlignment.Center;
            return style;
        }

        private ICellStyle CreateCellStyle(IWorkbook workbook)
        {
            ICellStyle style = workbook.CreateCellStyle();
            style.Alignment = HorizontalAlignment.Left;
            return style;
        }

        private void CreateHeaderRow(ISheet sheet, DataTable dataTable, ICellStyle style)
        {
            IRow headerRow = sheet.CreateRow(0);
            for (int col = 0; col < dataTable.Columns.Count; col++)
            {
                ICell cell = headerRow.CreateCell(col);
                cell.SetCellValue(dataTable.Columns[col].ColumnName);
                cell.CellStyle = style;
            }
        }

        private void AutoSizeColumns(ISheet sheet, int columnCount)
        {
            for (int col = 0; col < columnCount; col++)
            {
                sheet.AutoSizeColumn(col);
            }
        }

        private void SaveWorkbook(IWorkbook workbook, string filePath)
        {
            // FileMode.Create overwrites an existing file, and the stream is closed when the
            // method returns.
            using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            workbook.Write(stream);
        }
    }
}
