/*
 * Reads a semicolon-separated journal file line by line on a thread-pool task and appends decoded
 * rows to the matching device view models. ProcessFileAsync gathers the first block of lines
 * without ';' as configuration text. It cleans every other line into its non-blank fields and
 * hands them to ProcessLine. ProcessLine finds the device by the hex id in the second field and
 * converts each of the device's data items with DataConverter. GetLineCountAsync counts lines the
 * same way, so a caller can run it first to learn the total that the progress reports count
 * toward.
 */
using MViewer.MrpJournal.Models;
using MViewer.MrpJournal.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MViewer.MrpJournal.Services.DataProcessing
{
    public class CsvDataProcessor : ICsvDataProcessor
    {
        /// <summary>
        /// The same read buffer size is used for both passes over the file.
        /// </summary>
        private const int BufferSize = 65536;
        private const int ProgressReportInterval = 200;

        /* Нужен для определения параметра Progress в методе ProcessFileAsync */
        public async Task<int> GetLineCountAsync(string filePath)
        {
            // Counts every line, empty ones included, with the same encoding and buffer as
            // ProcessFileAsync, so its total equals the final count reported there.
            return await Task.Run(() =>
            {
                int lineCount = 0;
                using (var reader = new StreamReader(filePath, System.Text.Encoding.UTF8, true, BufferSize))
                {
                    while (reader.ReadLine() != null)
                    {
                        lineCount++;
                    }
                }
                return lineCount;
            });
        }
        /* Чтение файла .csv построчно */
        public async Task<(bool, string)> ProcessFileAsync(
            string filePath,
            ObservableCollection<MrpDeviceDataViewModel> devices,
            IProgress<int> progress)
        {
            string deviceInfo = string.Empty;

            await Task.Run(() =>
            {
                int currentLine = 0;

                // Built once per file for lookup by id; ToDictionary throws if two devices share a
                // DeviceId.
                var deviceMap = devices.ToDictionary(d => d.DeviceId);

                using (var reader = new StreamReader(filePath, System.Text.Encoding.UTF8, true, BufferSize))
                {
                    while (reader.ReadLine() is { } line)
                    {
                        currentLine++;

                        // currentLine counts every physical line, including empty and header
                        // lines, so each report is comparable with GetLineCountAsync.
                        if (currentLine % ProgressReportInterval == 0)
                            progress?.Report(currentLine);

                        if (line == string.Empty)
                            continue;

                        // Для поиска строки с информацией о конфигурации МРП
                        if (deviceInfo == string.Empty && !line.Contains(';'))
                        {
                            // Only the first non-empty line without ';' starts this block, since
                            // deviceInfo is non-empty afterwards. The block runs to the next empty
                            // line or end of file, and that empty line is consumed here. Each line
                            // is prefixed with "\r\n", so the text begins with a line break.
                            while (!string.IsNullOrEmpty(line))
                            {
                                deviceInfo += "\r\n" + line;
                                line = reader.ReadLine();
                                if (line is not null)
                                {
                                    // Lines read inside the block still count toward progress; the
                                    // null at end of file does not.
                                    currentLine++;
                                    if (currentLine % ProgressReportInterval == 0)
                                        progress?.Report(currentLine);
                                }
                            }
                            continue;
                        }

                        // A trailing punctuation character is stripped along with every repeat of
                        // it at the end. So "…;0A;" loses its final ';', and no empty last field
                        // appears.
                        if (line[^1] is char c && char.IsPunctuation(c))
                            line = line.TrimEnd(c);

                        string[] columns = line.Split([';']);
                        // Blank fields are dropped rather than kept, so an empty field in the
                        // middle shifts every later field one position to the left.
                        var dataLine = columns
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .ToList();

                        ProcessLine(dataLine, deviceMap);
                    }

                    progress?.Report(currentLine);
                }
            });

            // Reports success whenever reading finishes; a conversion error instead surfaces as an
            // exception from the awaited task.
            return (true, deviceInfo);
        }
        /* Обработка строки с данными */
        private void ProcessLine(List<string> columns, Dictionary<uint, MrpDeviceDataViewModel> deviceMap)
        {
            // Ids above 0x1FFFFFFF, the 29-bit limit, and non-hex ids are skipped. A line with
            // fewer than two fields is skipped.
            if (columns.Count < 2)
                return;
            if (!uint.TryParse(columns[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint deviceId) || deviceId > 536870911) 
                return;

            // An unknown id is dropped unless the line is a power-on marker (a time plus an
            // all-zero id). A marker adds an event row with no data to every device. A device with
            // id 0 is matched first, so its lines are never treated as markers.
            if (!deviceMap.TryGetValue(deviceId, out MrpDeviceDataViewModel device))
            {
                if (IsServiceLine(columns))
                {
                    foreach (var dev in deviceMap.Values)
                    {
                        var serviceDataRow = new DataRow()
                        {
                            Time = TimeSpan.ParseExact(columns[0], @"hh\:mm\:ss\.fff", CultureInfo.CurrentCulture).ToString(),
                            Event = "Включение питания"
                        };
                        dev.DataRows.Add(serviceDataRow);
                    }
                }
                return;
            }

            // The first field must match hh:mm:ss.fff or ParseExact throws FormatException. The
            // stored text uses TimeSpan's constant format, such as 12:30:05.1230000.
            var time = TimeSpan.ParseExact(columns[0], @"hh\:mm\:ss\.fff", CultureInfo.CurrentCulture);

            // Item addresses count from the third field, so Address 3 with Size 2 takes fields 5
            // and 6 of the line, counting from 0.
            var dataParts = columns.Skip(2);

            var dataRow = new DataRow()
            {
                Time = time.ToString()
            };
            try 
            {
                for (int i = 0; i < device.DataItems.Count; i++)
                {
                    var item = device.DataItems[i];
                    // An item that runs past the end of the line is skipped. Data can then hold
                    // fewer entries than DataItems, and positions no longer line up with items.
                    if (item.Address + item.Size > dataParts.Count()) // Проверка, в случае если какая-то строка в файле повреждена
                        continue;

                    // Each field is parsed as a hex byte, and a non-hex field throws
                    // FormatException.
                    var result = DataConverter.ConvertBytes(
                        dataParts
                            .Skip(item.Address)
                            .Take(item.Size)
                            .Select(b => Convert.ToByte(b, 16))
                            .ToArray(),
                        item.Data);

                    dataRow.Data.Add(((double)result.Item1, result.Item2));
                }
            }
            catch (Exception ex)
            {
                // The error is written to the console and rethrown, which stops reading the whole
                // file. The current row is never added, so rows go in whole or not at all.
                Console.WriteLine(ex);
                throw;
            }

            device.DataRows.Add(dataRow);
        }
        private bool IsServiceLine(List<string> dataLine)
        {
            if (dataLine.Count != 2)
                return false;

            // Определяем строку на то, что она была записана при включении питания прибора (паттерн: "чч:мм:сс.ммм;00000000")
            if (!TimeSpan.TryParseExact(dataLine[0], @"hh\:mm\:ss\.fff", CultureInfo.CurrentCulture, out _))
                return false;
            // The id field must be non-empty and made only of '0' characters, of any length.
            string str = dataLine[1].Trim();
            if (str.Length == 0)
                return false;

            foreach (char ch in str)
            {
                if (ch != '0')
                    return false;
            }
            return true;
        }
    }
}
