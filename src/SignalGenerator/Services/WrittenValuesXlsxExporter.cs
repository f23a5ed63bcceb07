/*
 * Builds a one-sheet xlsx workbook in memory with NPOI and then writes it to disk. The sheet holds
 * a block of name–value rows, a blank row, a bold header row, and one row per history item in list
 * order. Columns are then auto-sized. All arguments are checked before any workbook is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MViewer.SignalGenerator.Models;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace MViewer.SignalGenerator.Services;

/// <summary>
/// Сохраняет записанные генератором значения в книгу .xlsx: сведения о генерации, затем таблица
/// значений в порядке записи.
/// </summary>
public sealed class WrittenValuesXlsxExporter
{
    /// <summary>
    /// The column order here must match the cell indices in the item loop; its length drives the
    /// header loop and the auto-size loop.
    /// </summary>
    private static readonly string[] Headers =
    [
        "№", "Время", "Прошло, с", "Значение", "Статус", "Примечание"
    ];

    public void Export(IReadOnlyList<SignalWriteHistoryItem> items, WrittenValuesExportContext context, string filePath)
    {
        if (items is null)
            throw new ArgumentNullException(nameof(items));
        if (context is null)
            throw new ArgumentNullException(nameof(context));
        if (string.IsNullOrWhiteSpace(filePath))
            throw new ArgumentException("Не задан путь к файлу экспорта.", nameof(filePath));

        using var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet("Записанные значения");

        var rowIndex = 0;
        AddInfoRow(sheet, rowIndex++, "Устройство", context.DeviceName);
        AddInfoRow(sheet, rowIndex++, "Параметр", context.ParameterName);
        AddInfoRow(sheet, rowIndex++, "Единица измерения", context.ParameterUnit);
        AddInfoRow(sheet, rowIndex++, "Тип сигнала", context.SignalTypeName);
        // Frequency and values count are written as numeric cells, so AddInfoRow, which takes a
        // string, is not used. rowIndex advances only on the GetRow line, so both cells land in
        // the same row.
        sheet.CreateRow(rowIndex).CreateCell(0).SetCellValue("Частота записи, Гц");
        sheet.GetRow(rowIndex++).CreateCell(1).SetCellValue(context.FrequencyHz);
        AddInfoRow(sheet, rowIndex++, "Дата экспорта", context.ExportedAt.ToString("dd.MM.yyyy HH:mm:ss"));
        sheet.CreateRow(rowIndex).CreateCell(0).SetCellValue("Количество значений");
        sheet.GetRow(rowIndex++).CreateCell(1).SetCellValue(context.ValuesCount);
        // Leaves one empty row between the information block and the table.
        rowIndex++;

        var bold = workbook.CreateFont();
        bold.IsBold = true;
        var headerStyle = workbook.CreateCellStyle();
        headerStyle.SetFont(bold);

        var header = sheet.CreateRow(rowIndex++);
        for (var column = 0; column < Headers.Length; column++)
        {
            var cell = header.CreateCell(column);
            cell.SetCellValue(Headers[column]);
            cell.CellStyle = headerStyle;
        }

        foreach (var item in items)
        {
            var row = sheet.CreateRow(rowIndex++);
            row.CreateCell(0).SetCellValue(item.Index);
            // The timestamp is stored as text holding only the time of day with milliseconds;
            // elapsed seconds and value stay numeric.
            row.CreateCell(1).SetCellValue(item.Timestamp.ToString("HH:mm:ss.fff"));
            row.CreateCell(2).SetCellValue(item.ElapsedSeconds);
            row.CreateCell(3).SetCellValue(item.Value);
            row.CreateCell(4).SetCellValue(item.Status ?? string.Empty);
            row.CreateCell(5).SetCellValue(item.Note ?? string.Empty);
        }

        for (var column = 0; column < Headers.Length; column++)
            sheet.AutoSizeColumn(column);

        // FileMode.Create overwrites an existing file. It is opened only after the sheet is fully
        // built in memory.
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        workbook.Write(stream);
    }

    private static void AddInfoRow(ISheet sheet, int rowIndex, string name, string? value)
    {
        var row = sheet.CreateRow(rowIndex);
        row.CreateCell(0).SetCellValue(name);
        // A null value becomes an empty cell text instead of reaching SetCellValue.
        row.CreateCell(1).SetCellValue(value ?? string.Empty);
    }
}
