/*
 * Saves a parsed device in two forms under Documents\MViewer\Devices\<folder>: an indented UTF-8
 * XML .mvd file serialized from the context's save object, and an .xls parameter table built with
 * NPOI. Both methods pick the folder the same way, OutputFolderName when it isn't blank and
 * otherwise the device name, while the file itself is named after the device. The table path
 * flattens the device's node tree depth-first into parameters and writes one row per parameter
 * under a frozen header row. Each value goes through SetCell, which decides between a numeric and
 * a text cell.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using MViewer.Классы.Дерево;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;

namespace MViewer.Constructor.Service.DeviceParser.Model;

public abstract class DeviceParser
{
    /// <summary>
    /// Each derived parser supplies these four pattern strings.
    /// </summary>
    protected abstract string GroupPattern { get; }
    protected abstract string SubGroupPattern { get; }
    protected abstract string ParameterPattern { get; }
    protected abstract string DeviceNamePattern { get; }

    /// <summary>
    /// Serializes context.Сохранение and returns the full path written. Example: with
    /// OutputFolderName blank and Название "Pump" the file is
    /// Documents\MViewer\Devices\Pump\Pump.mvd; with OutputFolderName "Set1" it is
    /// ...\Devices\Set1\Pump.mvd.
    /// </summary>
    public async Task<string> SaveAsMvd(ParseContext context)
    {
        var xmlSerializer = new XmlSerializer(typeof(Сохранение));
        var deviceName = string.IsNullOrWhiteSpace(context.OutputFolderName)
            ? context.Устройство.Название : context.OutputFolderName;

        var savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "MViewer", "Devices", deviceName, context.Устройство.Название + ".mvd");

        var directoryPath = Path.GetDirectoryName(savePath);
        // FileStream does not create missing folders, and the whole chain down to the device
        // folder may be absent on the first save.
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath!);
        }

        var settings = new XmlWriterSettings
        {
            Encoding = Encoding.UTF8,
            Indent = true,
            Async = true
        };

        // FileMode.Create overwrites an existing .mvd, and FileShare.None keeps other handles off
        // the file until the stream is disposed.
        using var fileStream = new FileStream(
            savePath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 4096,
            useAsync: true);

        // The using declarations dispose in reverse order, so the writer is closed before the
        // stream it writes to.
        using var xmlWriter = XmlWriter.Create(fileStream, settings);
        xmlSerializer.Serialize(xmlWriter, context.Сохранение);

        // Pushes the writer's buffered XML to the stream before the path is returned; disposal
        // then closes both.
        await xmlWriter.FlushAsync();

        return savePath;
    }

    /// <summary>
    /// Column headers in sheet order; a header's index here is the column index SetCell writes to,
    /// e.g. 0 is the code, 2 the value, 13 the string values and 16 the parameter description.
    /// Every data row is given TableHeaders.Count (25) cells.
    /// </summary>
    private static readonly IReadOnlyList<string> TableHeaders =
	[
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
    ];

    /// <summary>
    /// Builds and writes the table synchronously and returns an already completed task. Failures
    /// inside the try are shown in a warning box and logged rather than thrown. The path and the
    /// parameter list are computed before the try, so errors there reach the caller.
    /// </summary>
    public Task SaveAsTable(ParseContext context)
    {
        var deviceName = context.Устройство.Название;
        var folderName = string.IsNullOrWhiteSpace(context.OutputFolderName)
            ? deviceName : context.OutputFolderName;

        var savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "MViewer", "Devices", folderName, deviceName + ".xls");

        // Rows follow the depth-first order produced by CollectParameters.
        Parameter[]? parameters = CollectParameters(context.Устройство.Ветви);

        try
        {
            var workbook = new HSSFWorkbook();
            var sheet = (HSSFSheet)workbook.CreateSheet();

            var font = workbook.CreateFont();
            font.FontName = "Arial";
            font.FontHeightInPoints = 10;

            // Header cells get the Arial 10 font and a solid fill; the data styles below set no
            // font.
            var headerStyle = workbook.CreateCellStyle();
            headerStyle.Alignment = HorizontalAlignment.Left;
            headerStyle.VerticalAlignment = VerticalAlignment.Center;
            headerStyle.SetFont(font);
            headerStyle.FillForegroundColor = 44;
            headerStyle.FillPattern = FillPattern.SolidForeground;

            IRow headerRow = sheet.CreateRow(0);
            for (int i = 0; i < TableHeaders.Count; i++)
            {
                headerRow.CreateCell(i).SetCellValue(TableHeaders[i]);
                headerRow.GetCell(i).CellStyle = headerStyle;
                // Fits each column to its header text; the data pass autosizes the columns again
                // afterwards.
                sheet.AutoSizeColumn(i);
            }

            headerRow.HeightInPoints = 26;
            // Freezes the first row so the headers stay visible while scrolling.
            sheet.CreateFreezePane(0, 1, 0, 1);

            // dataStyle goes on every cell of a data row; defaultStyle replaces it on columns 0, 1
            // and 16 only when SetCell writes them as text.
            var dataStyle = workbook.CreateCellStyle();
            dataStyle.Alignment = HorizontalAlignment.Left;
            dataStyle.VerticalAlignment = VerticalAlignment.Center;
            dataStyle.WrapText = true;

            var defaultStyle = workbook.CreateCellStyle();
            defaultStyle.Alignment = HorizontalAlignment.General;
            defaultStyle.VerticalAlignment = VerticalAlignment.Center;
            defaultStyle.WrapText = true;

            // A null or empty parameter list still produces a file holding only the header row.
            if (parameters is { Length: > 0 })
            {
                IRow? lastRow = null;

                for (var i = 0; i < parameters.Length; i++)
                {
                    Parameter parameter = parameters[i];
                    // Uses i + 1 because row 0 holds the headers.
                    IRow row = sheet.CreateRow(i + 1);

                    // Creates every column's cell first, because SetCell fills only cells that
                    // already exist and skips missing ones.
                    for (int j = 0; j < TableHeaders.Count; j++)
                    {
                        row.CreateCell(j).CellStyle = dataStyle;
                    }

                    SetCell(row, 0, parameter.Тэг, defaultStyle);
                    SetCell(row, 1, parameter.Название, defaultStyle);
                    SetCell(row, 16, parameter.Подсказка, defaultStyle);

                    // Only parameters whose Полный_параметр is Visible get columns 2 to 13; the
                    // rest keep just code, name and description.
                    if (parameter.Полный_параметр == Visibility.Visible)
                    {
                        // Line breaks are stripped so the value stays on one line, e.g. "12\r\n34"
                        // becomes "1234".
                        SetCell(row, 2, parameter.Значение_и_формат?.Значение?.Текущий_элемент
                            ?.Replace("\r", "")?.Replace("\n", ""));
                        SetCell(row, 3, parameter.Единица_измерения);
                        SetCell(row, 4, parameter.Значение_и_формат?.Формат?.Текущий_элемент);
                        SetCell(row, 5, parameter.Вид?.Текущий_элемент);
                        SetCell(row, 6, parameter.Адрес);
                        SetCell(row, 7, parameter.Запись ? "1" : null);
                        // NaN marks an absent value and leaves the cell empty; the coefficient
                        // column is also left empty for 0.
                        SetCell(row, 8, !double.IsNaN(parameter.Мин) ? parameter.Мин.ToString() : null);
                        SetCell(row, 9, !double.IsNaN(parameter.Макс) ? parameter.Макс.ToString() : null);
                        SetCell(row, 10, !double.IsNaN(parameter.Заводские) ? parameter.Заводские.ToString() : null);
                        SetCell(row, 11, !double.IsNaN(parameter.Коэффициент) && parameter.Коэффициент != 0
                            ? parameter.Коэффициент.ToString() : null);
                        SetCell(row, 12, parameter.Размер?.Текущий_элемент);
                        // Joins the entries that have a nonblank tag into tag-string pairs, e.g.
                        // ("0","Off") and ("1","On") give "0-Off;\r\n1-On;\r\n". The wrapping
                        // dataStyle shows each pair on its own line.
                        SetCell(row, 13, parameter.Строки is { Count: > 0 }
                            ? parameter.Строки.Where(s => s != null && !string.IsNullOrWhiteSpace(s.Тэг))
                                .Aggregate("", (acc, s) => acc + s.Тэг + "-" + s.Строка + ";\r\n")
                            : null);
                    }

                    lastRow = row;
                }

                // Every row has a cell in each column, so walking the last row's cells autosizes
                // all columns against the data.
                if (lastRow != null)
                {
                    foreach (var cell in lastRow)
                    {
                        sheet.AutoSizeColumn(cell.ColumnIndex);
                    }
                }
            }

            // CreateDirectory returns without error when the folder already exists, so no
            // existence check is needed here.
            Directory.CreateDirectory(Path.GetDirectoryName(savePath)!);
            // FileMode.Create truncates an existing file, so the new workbook replaces the old one.
            using var stream = new FileStream(savePath, FileMode.Create, FileAccess.Write);
            workbook.Write(stream);
            MessageBox.Show("Параметры устройства успешно записаны в excel файл.", "Конструктор устройства", MessageBoxButton.OK, MessageBoxImage.Information);
            Logger.Info("Параметры устройства успешно записаны в excel файл " + savePath);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Не удалось сохранить excel таблицу устройства.", "Конструктор устройства", MessageBoxButton.OK, MessageBoxImage.Warning);
            Logger.Warn($"Не удалось сохранить excel таблицу устройства. Произошла ошибка: {ex}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds a node's parameter before those of its children, so root A with child B and sibling C
    /// yields [A, B, C]. Null nodes and nodes without Параметр are skipped, and a null collection
    /// yields an empty array.
    /// </summary>
    static Parameter[]? CollectParameters(Нод_коллекция nodes)
    {
        if (nodes == null)
            return [];

        var result = new List<Parameter>();
        CollectRecursive(nodes, result);
        return result.ToArray();

        void CollectRecursive(Нод_коллекция collection, List<Parameter> list)
        {
            foreach (var node in collection)
            {
                if (node?.Параметр != null)
                    list.Add(node.Параметр);

                var children = node?.Nodes;
                if (children != null && children.Count > 0)
                    CollectRecursive(node.Nodes, list);
            }
        }
    }

    /// <summary>
    /// Writes a number when the value parses as a double and the column is past 1, otherwise text.
    /// Blank values, negative indexes and missing cells leave the cell untouched. Columns 0 and 1
    /// stay text, so a code such as "007" keeps its zeros, while "25" in column 8 becomes the
    /// number 25. The style is applied only to text cells.
    /// </summary>
    static void SetCell(IRow row, int cellIndex, string value, ICellStyle? style = null)
    {
        if (string.IsNullOrWhiteSpace(value) || cellIndex < 0) return;
        var cell = row.GetCell(cellIndex);
        if (cell == null) return;
        if (double.TryParse(value, out var number) && cellIndex > 1)
        {
            cell.SetCellType(CellType.Numeric);
            cell.SetCellValue(number);
        }
        else
        {
            cell.SetCellType(CellType.String);
            cell.SetCellValue(value);

            if (style != null)
                cell.CellStyle = style;
        }
    }
}
