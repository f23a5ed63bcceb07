/*
 * Turns an Excel parameter table in the binary .xls format, read with NPOI's HSSF classes, into a
 * device tree. TryParse scans a folder for workbooks whose first sheet starts with the expected
 * ten-column header. ParseAsync then reads one such workbook row by row. ParseParameter and
 * ParseParameterValue build a Parameter from each row, which is hung either directly on the device
 * or under a group node named by column 8. Every cell is read through GetCellValueAsString, so
 * header matching and value parsing see the same text form.
 */
using MViewer.Constructor.Service.DeviceParser.Model;
using MViewer.Классы.Дерево;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace MViewer.Constructor.Service.DeviceParser.Strategy;

public class MexBiosParser : Model.DeviceParser, IDeviceParser
{
    /// <summary>
    /// Columns are matched by position rather than by text patterns, so these overrides only return
    /// default.
    /// </summary>
    protected override string GroupPattern => default!;
    protected override string SubGroupPattern => default!;
    protected override string ParameterPattern => default!;
    protected override string DeviceNamePattern => default!;

    public (bool success, List<string> files) TryParse(string projectPath)
    {
        try
        {
            // A missing or inaccessible folder throws here and reaches the outer catch, giving
            // (false, null).
            var xlsFiles = Directory.GetFiles(projectPath, "*xls", SearchOption.AllDirectories);

            var parameterFiles = new List<string>();
            foreach (var filePath in xlsFiles)
            {
                try
                {
                using var reader = new StreamReader(filePath);
                using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // A file that cannot be opened as an HSSF workbook, such as one that is not a
                // spreadsheet, throws inside the loop and is skipped.
                var workbook = new HSSFWorkbook(fileStream);

                // Only the first row of the first sheet is checked. An empty sheet gives a null
                // row, and the exception falls to the catch at the end of this loop, which skips
                // the file and keeps scanning.
                var row = workbook.GetSheetAt(0).GetRow(0);
                // The header must match exactly, cell by cell and in this order; a renamed heading
                // or an extra leading column keeps the file out.
                if ("Имя" == GetCellValueAsString(row.GetCell(0)) &&
                    "Значение" == GetCellValueAsString(row.GetCell(1)) &&
                    "Ед.изм." == GetCellValueAsString(row.GetCell(2)) &&
                    "Формат" == GetCellValueAsString(row.GetCell(3)) &&
                    "Точность" == GetCellValueAsString(row.GetCell(4)) &&
                    "Минимум" == GetCellValueAsString(row.GetCell(5)) &&
                    "Максимум" == GetCellValueAsString(row.GetCell(6)) &&
                    "Адрес" == GetCellValueAsString(row.GetCell(7)) &&
                    "Группа" == GetCellValueAsString(row.GetCell(8)) &&
                    "Свойства" == GetCellValueAsString(row.GetCell(9)))
                {
                    parameterFiles.Add(filePath);
                }
                }
                catch (Exception)
                {
                }
            }

            // Callers get null, not an empty list, when nothing matched.
            return parameterFiles.Count switch
            {
                0 => (false, null),
                _ => (true, parameterFiles)
            };
        }
        catch (Exception)
        {
            return (false, null);
        }
    }

    /// <summary>
    /// Here projectPath is a single workbook file. Tags follow sheet order: with group "A" in rows
    /// 1–2, an ungrouped row 3 and group "B" in row 4, the tags are 0, 0.0, 0.1, then 1, then 2 and
    /// 2.0.
    /// </summary>
    public Task<ParseContext> ParseAsync(string projectPath)
    {
        var saveObject = ConstructorItemsBuilderHelper.InitializeSaveObject();
        var context = new ParseContext(saveObject, saveObject.Устройства[0]);

        using var fileStream = new FileStream(projectPath, FileMode.Open, FileAccess.Read);
        var workbook = new HSSFWorkbook(fileStream);
        // If the first sheet is not an HSSFSheet the cast yields null, the loop ends at once, and
        // the device comes back with only its name set.
        var worksheet = workbook.GetSheetAt(0) as HSSFSheet;
        context.Устройство.Название = Path.GetFileNameWithoutExtension(projectPath);

        var groupDictionary = new Dictionary<string, (Node node, int index)>();
        int groupIndex = 0;
        int i = 1;
        while (true)
        {
            var row = worksheet?.GetRow(i);
            // NPOI returns null for a row not stored in the sheet, so the first such gap ends
            // parsing even if rows follow; rows that exist but have an empty name are skipped
            // instead.
            if (row == null)
            {
                break;
            }

            var parameter = ParseParameter(row, i);

            if (parameter == null)
            {
                i++;
                continue;
            }

            var groupName = GetCellValueAsString(row.GetCell(8));
            if (string.IsNullOrWhiteSpace(groupName))
            {
                // Ungrouped parameters take their tag from groupIndex, so they share one numbering
                // with groups and every top-level node gets a distinct tag.
                parameter.Тэг = (groupIndex++).ToString();
                context.Устройство.Ветви.Add(new Node(parameter));
            }
            else
            {

                if (!groupDictionary.TryGetValue(groupName, out var group))
                {
                    var newGroup = new Node(new Parameter()
                    {
                        Название = groupName,
                        Тэг = groupIndex.ToString(),
                        Полный_параметр = Visibility.Hidden
                    });

                    group = (newGroup, 0);
                    groupDictionary.Add(groupName, group);
                    context.Устройство.Ветви.Add(newGroup);
                    groupIndex++;
                }

                parameter.Тэг = $"{group.node.Параметр.Тэг}.{group.index}";
                group.node.Nodes.Add(new Node(parameter));
                // The dictionary holds a value tuple, so the incremented child index must be
                // written back or every child would get the same tag.
                groupDictionary[groupName] = (group.node, group.index + 1);
            }

            i++;
        }

        return Task.FromResult(context);
    }

    /// <summary>
    /// Empty or whitespace text gives null, and callers then leave the field at its default.
    /// -MAXINT maps to the negation of int.MaxValue, one above int.MinValue.
    /// </summary>
    private double? ParseParameterValue(string cellValue)
    {
        if (string.IsNullOrWhiteSpace(cellValue)) return null;

        cellValue = cellValue.Trim();

        if (cellValue.Equals("MAXINT", StringComparison.OrdinalIgnoreCase)) return int.MaxValue;
        if (cellValue.Equals("-MAXINT", StringComparison.OrdinalIgnoreCase)) return -2147483647;
        if (cellValue.Equals("MAXFLOAT", StringComparison.OrdinalIgnoreCase)) return float.MaxValue;
        if (cellValue.Equals("-MAXFLOAT", StringComparison.OrdinalIgnoreCase)) return float.MinValue;
        if (cellValue.Equals("MAXDOUBLE", StringComparison.OrdinalIgnoreCase)) return double.MaxValue;
        if (cellValue.Equals("-MAXDOUBLE", StringComparison.OrdinalIgnoreCase)) return double.MinValue;

        // A comma decimal separator, as in "1,5", is read as a decimal point.
        if (double.TryParse(cellValue.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
        {
            return result;
        }

        // Text that is not a number after the comma swap ends here as null; for example "1,000.5"
        // becomes "1.000.5" and fails.
        return null;
    }

    /// <summary>
    /// Columns are read by fixed position; column 8, the group, is left to ParseAsync. A blank name
    /// returns null so the row is skipped.
    /// </summary>
    private Parameter ParseParameter(IRow row, int rowIndex)
    {
        var parameter = ConstructorItemsBuilderHelper.CreateFullParameter(false);

        parameter.Название = GetCellValueAsString(row.GetCell(0));
        if (string.IsNullOrWhiteSpace(parameter.Название)) return null;

        var value = ParseParameterValue(GetCellValueAsString(row.GetCell(1)));
        if (value.HasValue) parameter.Заводские = value.Value;

        parameter.Единица_измерения = GetCellValueAsString(row.GetCell(2));


        var typeFromat = GetCellValueAsString(row.GetCell(3));
        // Any other format text, including an empty cell, falls back to UINT32.
        parameter.Значение_и_формат.Формат.Текущий_элемент = typeFromat switch
        {
            "Integer" => "INT32",
            "Float" => "FLOAT",
            _ => "UINT32"
        };

        // A precision such as "2.5" is not an int and leaves the coefficient set by
        // CreateFullParameter unchanged.
        if (int.TryParse(GetCellValueAsString(row.GetCell(4)), out int res))
        {
            parameter.Коэффициент = res;
        }

        var min = ParseParameterValue(GetCellValueAsString(row.GetCell(5)));
        if (min.HasValue) parameter.Мин = min.Value;
        var max = ParseParameterValue(GetCellValueAsString(row.GetCell(6)));
        if (max.HasValue) parameter.Макс = max.Value;

        parameter.Адрес = GetCellValueAsString(row.GetCell(7));
        var visible = GetCellValueAsString(row.GetCell(9));

        // Only the read-only marker is acted on; any other text in this column leaves write access
        // as CreateFullParameter set it.
        if (visible.Contains("Только для чтения"))
        {
            parameter.Запись = false;
        }

        return parameter;
    }

    /// <summary>
    /// Numbers use invariant culture (3.0 gives "3"), and formula cells return the formula text,
    /// not its computed value. Any other cell type, such as an error cell, gives a fixed marker
    /// that matches no header and parses as no number.
    /// </summary>
    private static string GetCellValueAsString(ICell? cell)
    {
        if (cell == null) return string.Empty;

        switch (cell.CellType)
        {
            case CellType.String:
                return cell.StringCellValue;
            case CellType.Numeric:
                if (DateUtil.IsCellDateFormatted(cell))
                {
                    return cell.DateCellValue?.ToString("dd.MM.yyyy");
                }
                else
                {
                    return cell.NumericCellValue.ToString(CultureInfo.InvariantCulture);
                }
            case CellType.Boolean:
                return cell.BooleanCellValue.ToString();
            case CellType.Formula:
                return cell.CellFormula;
            case CellType.Blank:
                return string.Empty;
            default:
                return "Неизвестный тип";
        }
    }
}
