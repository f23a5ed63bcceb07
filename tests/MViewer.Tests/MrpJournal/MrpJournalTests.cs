/*
 * Tests the MRP journal pipeline. CsvDataProcessor decodes a CAN journal CSV into rows of the
 * devices described by a JSON configuration, and the configuration editor's commands change the
 * wrapped DeviceData lists. DataConverter turns raw bytes into a value and a text by data type,
 * and MrpJournalViewModel exports decoded rows to an .xlsx sheet. Config and Journal are shared by
 * the decoding and export tests. Journal holds a two-line header, a blank line, a power-on line, a
 * line for device 0x1A, a line for another id and a short line.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using MViewer.MrpJournal.Enums;
using MViewer.MrpJournal.Models;
using MViewer.MrpJournal.Services;
using MViewer.MrpJournal.Services.DataProcessing;
using MViewer.MrpJournal.ViewModels;
using NPOI.XSSF.UserModel;
using Xunit;

namespace MViewer.Tests.MrpJournal;

public class MrpJournalTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary directory, which Dispose removes with everything
    /// in it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("mrp").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// One device with id 26, which is 0x1A as the journal lines write it. Its items sit at byte
    /// addresses 0, 2 and 3, and Напряжение spans two bytes and is scaled by 0.5.
    /// </summary>
    private const string Config = """
        [
          {
            "deviceId": 26,
            "name": "МРП-1",
            "data": [
              { "name": "Напряжение", "dataType": "INT16", "address": 0, "size": 2, "unit": "V", "coefficient": 0.5, "offset": 0 },
              { "name": "Счётчик", "dataType": "UINT8", "address": 2, "size": 1, "unit": "-" },
              { "name": "Состояние", "dataType": "STR", "address": 3, "size": 1, "unit": "", "serviceLines": { "5": "Авария" } }
            ]
          }
        ]
        """;

    /// <summary>
    /// After the header and a blank line, each record is a time stamp followed by
    /// semicolon-separated hex bytes, the first being the device id.
    /// </summary>
    private const string Journal = """
        МРП УСЦ
        Версия 2

        10:00:00.000;00000000
        10:00:01.250;1A;02;02;07;05;
        10:00:02.000;2B;01;01;01;01
        10:00:03.500;1A;04;04;09
        """;

    [Fact]
    public async Task JournalFileIsDecodedIntoTheConfiguredDevicesRows()
    {
        var journalPath = Path.Combine(_dir, "17.12.2025_CAN.csv");
        File.WriteAllText(journalPath, Journal);

        // The configuration is read as the journal window reads it.
        var devices = new ObservableCollection<MrpDeviceDataViewModel>(
            JsonSerializer.Deserialize<List<DeviceData>>(Config).Select(device => new MrpDeviceDataViewModel(device)));
        var processor = new CsvDataProcessor();
        // ProcessFileAsync fills the passed devices' DataRows in place and returns a success flag
        // with the header text.
        var (ok, info) = await processor.ProcessFileAsync(journalPath, devices, null);

        Assert.True(ok);
        // The header comes back with each of its two lines preceded by CRLF.
        Assert.Equal("\r\nМРП УСЦ\r\nВерсия 2", info);
        // Seven lines in all: two header lines, the blank line and four records.
        Assert.Equal(7, await processor.GetLineCountAsync(journalPath));

        var device = Assert.Single(devices);
        Assert.Equal(26u, device.DeviceId);
        Assert.Equal(3, device.DataItems.Count);
        // Three rows: the power-on event and the two 0x1A lines, with none added for the 0x2B
        // line.
        Assert.Equal(3, device.DataRows.Count);

        // The power-on line reaches every device as an event row.
        Assert.Equal("Включение питания", device.DataRows[0].Event);
        // The power-on row keeps whole seconds only, while data rows keep the full time.
        Assert.Equal("10:00:00", device.DataRows[0].Time);

        var row = device.DataRows[1];
        // Data rows carry the time with seven fractional digits.
        Assert.Equal("10:00:01.2500000", row.Time);
        // Напряжение takes bytes 02 02 at address 0: 0x0202 = 514, times the coefficient 0.5 gives
        // 257, followed by its unit.
        Assert.Equal((257d, "257 V"), row.Data[0]);
        // Счётчик is the single byte 07 at address 2.
        Assert.Equal((7d, "7"), row.Data[1]);
        Assert.Equal((5d, "(5) Авария"), row.Data[2]);

        // The other device's line is skipped; a damaged line keeps only the items it still holds.
        var shortRow = device.DataRows[2];
        // Bytes 04 04 09 cover addresses 0 to 2 only, so Состояние at address 3 is dropped. 0x0404
        // = 1028, and 1028 times 0.5 gives 514.
        Assert.Equal(2, shortRow.Data.Count);
        Assert.Equal(514d, shortRow.Data[0].key);
    }

    [Fact]
    public void ItemsAddedInTheEditorReachTheSavedConfiguration()
    {
        var editor = new ConfigurationEditorViewModel();
        // A device must exist before items can be added to it.
        editor.AddDeviceCommand.Execute(null);
        editor.AddDataItemCommand.Execute(null);
        editor.AddDataItemCommand.Execute(null);
        // After the second add, SelectedDataItem is the second item, as saved[1] below shows.
        editor.SelectedDataItem.Name = "Ток";
        editor.SelectedDataItem.Coefficient = 0.1;

        // Saving serializes each wrapper's Device.
        var saved = editor.Devices[0].Device.Data;
        Assert.Equal(2, saved.Count);
        Assert.Equal("Ток", saved[1].Name);
        Assert.Equal(0.1, saved[1].Coefficient);

        // Removing drops the selected, renamed item and leaves the first one with its default
        // name.
        editor.RemoveDataItemCommand.Execute(null);
        Assert.Equal("New Item", Assert.Single(editor.Devices[0].Device.Data).Name);
    }

    [Fact]
    public void FixedPointUnionAndUnknownCodesDecodeByTheirRules()
    {
        // IQ8: the signed 32-bit number divided by 2^8; the offset is not applied.
        var iq8 = new DataItem { DataType = DataType.IQ8, ByteOrder = ByteOrder.BigEndian, Offset = 100, Unit = "A" };
        // Big-endian bytes 00 00 02 00 are 512, and 512 / 256 = 2. Offset 100 leaves the result
        // unchanged.
        Assert.Equal((2d, "2 A"), Convert(DataConverter.ConvertBytes([0x00, 0x00, 0x02, 0x00], iq8)));

        // UNION: each set bit names its own line, undefined bits say so.
        var union = new DataItem
        {
            DataType = DataType.UNION, ByteOrder = ByteOrder.BigEndian,
            ServiceLines = new Dictionary<int, string> { [0] = "Перегрев" }
        };
        // 0x05 sets bits 0 and 2. Bit 0 has a service line and bit 2 has none, and the entries are
        // joined with a newline.
        Assert.Equal("0) Перегрев\n2) (значение не определено)", DataConverter.ConvertBytes([0x05], union).Item2);

        // STR: code 0 is empty, an unknown code is shown with its number.
        var str = new DataItem { DataType = DataType.STR, ByteOrder = ByteOrder.BigEndian, ServiceLines = [] };
        Assert.Equal(string.Empty, DataConverter.ConvertBytes([0x00], str).Item2);
        Assert.Equal("(3) (Значение не определено)", DataConverter.ConvertBytes([0x03], str).Item2);

        // An empty byte array is rejected with ArgumentException instead of being decoded.
        Assert.Throws<ArgumentException>(() => DataConverter.ConvertBytes([], str));
    }

    /// <summary>
    /// Unboxes the decoded value as a double so the tuples compare by value. A value of any other
    /// type would throw InvalidCastException.
    /// </summary>
    private static (double, string) Convert((object, string) result) => ((double)result.Item1, result.Item2);

    /// <summary> The window's export of the selected device's rows after a journal file is processed. </summary>
    [Fact]
    public void ProcessedJournalIsExportedByTheWindowToExcel() => WpfLoadContext.Run(typeof(MrpJournalTests), nameof(Export));

    private static async Task Export()
    {
        // Uses its own directory because, as a static method run through WpfLoadContext.Run, it
        // cannot reach the instance's _dir.
        var dir = Directory.CreateTempSubdirectory("mrp").FullName;
        try
        {
            var journalPath = Path.Combine(dir, "17.12.2025_CAN.csv");
            File.WriteAllText(journalPath, Journal);
            // The window's model without its constructor, which reads the program's settings.
            var window = (MrpJournalViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MrpJournalViewModel));
            var device = new MrpDeviceDataViewModel(JsonSerializer.Deserialize<List<DeviceData>>(Config)[0]);
            await new CsvDataProcessor().ProcessFileAsync(journalPath, [device], null);
            // The export reads the device from this private field, which the uninitialized model
            // leaves null.
            typeof(MrpJournalViewModel).GetField("_selectedMrpDevice", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(window, device);

            // The save dialog answers with this file.
            var path = Path.Combine(dir, "outputMRP.xlsx");
            // The name is cleared in finally so a preset answer cannot stay behind when the export
            // throws.
            AppContext.SetData("WpfLoadContext.FileName", path);
            try
            {
                typeof(MrpJournalViewModel).GetMethod("SaveDataTableInExcel", BindingFlags.Instance | BindingFlags.NonPublic, [typeof(List<DataRow>)])!
                    .Invoke(window, [device.DataRows]);
            }
            finally
            {
                AppContext.SetData("WpfLoadContext.FileName", null);
            }

            using var stream = File.OpenRead(path);
            var sheet = new XSSFWorkbook(stream).GetSheet("МРП-1_1");
            // The header has a number column, a time column and one column per item. Units appear
            // in parentheses except the dash and the empty one.
            Assert.Equal(new[] { "№", "Время", "Напряжение (V)", "Счётчик", "Состояние" }, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
            var row = sheet.GetRow(2);
            // Sheet row 2 is the first data row, numbered 2 after the power-on row. Its time is
            // cut to milliseconds and its voltage is written as a number.
            Assert.Equal((2d, "10:00:01.250", 257d), (row.GetCell(0).NumericCellValue, row.GetCell(1).StringCellValue, row.GetCell(2).NumericCellValue));
            Assert.Equal("(5) Авария", row.GetCell(4).StringCellValue);
            // LastRowNum is zero-based, so the header plus three journal rows gives 3.
            Assert.Equal(3, sheet.LastRowNum);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
