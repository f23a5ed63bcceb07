/*
 * Reads oscilloscope settings out of a Keil project's C sources and turns them into DFI text
 * lines. FillOscilloscopeSettings picks a header and a source file, taking buffer_graph_config.*
 * ahead of data_log.*. FillAddresses then copies numeric #define values from the header into the
 * device's oscilloscope object, and FillCases groups commented lines after the first switch into
 * numbered screens. CreateDfi renders those same fields and screens as [General] and [DataLog]
 * sections. All steps read and write the shared Данные.Конструктор instance, whose project path
 * must exist before the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MViewer.Классы.Приложение;
using MViewer.Классы.Осциллограф;
using MViewer.SimpleHelpers;

namespace MViewer.Классы.Сonstructors
{
    internal static class KeilOscilloscopeMetadataService
    {
        /// <summary>
        /// Each pattern needs decimal digits after the name and whitespace; GetValueAddress keeps
        /// only the number from the matched text.
        /// </summary>
        private const string StartAddr1Pattern = "#define STARTADDR1\\s+[0-9]+";
        private const string StartAddr2Pattern = "#define STARTADDR2\\s+[0-9]+";
        private const string StartAddr3Pattern = "#define STARTADDR3\\s+[0-9]+";
        private const string StartAddr4Pattern = "#define STARTADDR4\\s+[0-9]+";
        private const string StartAddr5Pattern = "#define STARTADDR5\\s+[0-9]+";
        private const string StartAddr6Pattern = "#define STARTADDR6\\s+[0-9]+";
        private const string BuffSizePattern = "#define BUFFSIZE\\s+[0-9]+";
        private const string SelectGraphPattern = "#define SELECT_GRAPH\\s+[0-9]+";
        private const string DecimationPattern = "#define DECIMATION\\s+[0-9]+";
        private const string BufferSizeAddressPattern = "#define BUFFER_SIZE_ADDRESS\\s+[0-9]+";
        private const string BufferReadyAddressPattern = "#define BUFFER_READY_ADDRESS\\s+[0-9]+";
        private const string TriggerActivationAddressPattern = "#define TRIGGER_ACTIVATION_ADDRESS\\s+[0-9]+";
        private const string TriggerChannelAddressPattern = "#define TRIGGER_CHANNEL_ADDRESS\\s+[0-9]+";
        private const string TriggerShiftAddressPattern = "#define TRIGGER_SHIFT_ADDRESS\\s+[0-9]+";
        private const string TriggerMinLevelAddressPattern = "#define TRIGGER_MIN_LEVEL_ADDRESS\\s+[0-9]+";
        private const string TriggerMaxLevelAddressPattern = "#define TRIGGER_MAX_LEVEL_ADDRESS\\s+[0-9]+";
        private const string TriggerModeAddressPattern = "#define TRIGGER_MODE_ADDRESS\\s+[0-9]+";

        public static void FillOscilloscopeSettings()
        {
            // Without a constructor instance nothing is read and DFI is left untouched.
            if (Данные.Конструктор == null)
            {
                return;
            }

            // Prefers buffer_graph_config.h and falls back to data_log.h anywhere under the
            // project folder; an empty name means neither exists.
            string sourceFileName = Directory.GetFiles(
                    Данные.Конструктор.Путь_к_проекту,
                    "buffer_graph_config.h",
                    SearchOption.AllDirectories).Any()
                ? "buffer_graph_config.h"
                : Directory.GetFiles(
                        Данные.Конструктор.Путь_к_проекту,
                        "data_log.h",
                        SearchOption.AllDirectories).Any()
                    ? "data_log.h"
                    : string.Empty;

            // The source file is chosen independently of the header, so a project can pair
            // buffer_graph_config.h with data_log.c.
            string caseSourceFileName = Directory.GetFiles(
                    Данные.Конструктор.Путь_к_проекту,
                    "buffer_graph_config.c",
                    SearchOption.AllDirectories).Any()
                ? "buffer_graph_config.c"
                : Directory.GetFiles(
                        Данные.Конструктор.Путь_к_проекту,
                        "data_log.c",
                        SearchOption.AllDirectories).Any()
                    ? "data_log.c"
                    : string.Empty;

            // Both files are required. If either is missing, the oscilloscope keeps its previous
            // addresses and screens, but DFI is still rebuilt below.
            if (sourceFileName != string.Empty && caseSourceFileName != string.Empty)
            {
                FillAddresses(sourceFileName);
                FillCases(caseSourceFileName);
            }

            // DFI is replaced on every call: either the full generated text, or an empty list when
            // Создать_таблицу_Excel is false.
            Данные.Конструктор.DFI = Данные.Конструктор.Создать_таблицу_Excel
                ? CreateDfi(
                    Данные.Конструктор.Название,
                    Данные.Конструктор.Версия,
                    Данные.Конструктор.Описание,
                    Данные.Конструктор.Новое_устройство.Осцилл)
                : new List<string>();
        }

        /// <summary>
        /// Returns the last run of digits in the first matching line, so digits in the macro name
        /// do not leak into the result. For example, "#define STARTADDR1  200" yields the runs "1"
        /// and "200" and returns 200. A missing definition, or a value above 65535 where TryParse
        /// fails, returns 0.
        /// </summary>
        private static ushort GetValueAddress(string text, string pattern)
        {
            Match match = Regex.Match(text, pattern);
            if (!match.Success)
            {
                return 0;
            }

            MatchCollection valueMatches = Regex.Matches(match.Value, @"[0-9]+");
            string valueText = valueMatches.Count > 0
                ? valueMatches[valueMatches.Count - 1].Value
                : string.Empty;
            return ushort.TryParse(valueText, out ushort value)
                ? value
                : (ushort)0;
        }

        /// <summary>
        /// Reads the first file found with this name under the project folder, using its detected
        /// encoding. It overwrites every oscilloscope address field from that file, and each absent
        /// #define resets its field to 0.
        /// </summary>
        private static void FillAddresses(string fileName)
        {
            string filePath = Directory.GetFiles(
                Данные.Конструктор.Путь_к_проекту,
                fileName,
                SearchOption.AllDirectories).FirstOrDefault();
            string text;
            using (StreamReader reader = new StreamReader(filePath, FileEncoding.DetectFileEncoding(filePath, null)))
            {
                text = reader.ReadToEnd();
            }

            Класс_осциллографа oscilloscope = Данные.Конструктор.Новое_устройство.Осцилл;
            oscilloscope.Адрес_первого_канала = GetValueAddress(text, StartAddr1Pattern);
            oscilloscope.Адрес_второго_канала = GetValueAddress(text, StartAddr2Pattern);
            oscilloscope.ThirdChannelAddress = GetValueAddress(text, StartAddr3Pattern);
            oscilloscope.FourthChannelAddress = GetValueAddress(text, StartAddr4Pattern);
            oscilloscope.FifthChannelAddress = GetValueAddress(text, StartAddr5Pattern);
            oscilloscope.SixthChannelAddress = GetValueAddress(text, StartAddr6Pattern);
            oscilloscope.Размер_буфера = GetValueAddress(text, BuffSizePattern);
            // The screen-select and decimation addresses are stored as strings, so an absent
            // define becomes "0".
            oscilloscope.Адрес_кейса = GetValueAddress(text, SelectGraphPattern).ToString();
            oscilloscope.Адрес_децимации = GetValueAddress(text, DecimationPattern).ToString();
            oscilloscope.BufferSizeAddress = GetValueAddress(text, BufferSizeAddressPattern);
            oscilloscope.BufferReadyAddress = GetValueAddress(text, BufferReadyAddressPattern);
            oscilloscope.TriggerActivationAddress = GetValueAddress(text, TriggerActivationAddressPattern);
            oscilloscope.TriggerChannelAddress = GetValueAddress(text, TriggerChannelAddressPattern);
            oscilloscope.TriggerShiftAddress = GetValueAddress(text, TriggerShiftAddressPattern);
            oscilloscope.TriggerMinLevelAddress = GetValueAddress(text, TriggerMinLevelAddressPattern);
            oscilloscope.TriggerMaxLevelAddress = GetValueAddress(text, TriggerMaxLevelAddressPattern);
            oscilloscope.TriggerModeAddress = GetValueAddress(text, TriggerModeAddressPattern);
        }

        private static void FillCases(string fileName)
        {
            string filePath = Directory.GetFiles(
                Данные.Конструктор.Путь_к_проекту,
                fileName,
                SearchOption.AllDirectories).FirstOrDefault();
            List<string> lines = new List<string>();
            List<string> resultList = new List<string>();
            if (filePath != null)
            {
                using (StreamReader reader = new StreamReader(filePath, FileEncoding.DetectFileEncoding(filePath, null)))
                {
                    lines = reader.ReadToEnd().Split('\n').ToList();
                }
            }

            bool caseDetected = false;
            // Where is evaluated lazily, so setting caseDetected inside the loop affects later
            // lines. The first line containing "switch" turns the filter on, and every following
            // line passes. If the file is not found, the list is empty and no screens are added.
            foreach (var item in lines.Where(line => line.Contains("switch") | caseDetected))
            {
                caseDetected = true;
                // Keeps only lines with code followed by a trailing // comment; tabs and carriage
                // returns become spaces.
                if (Regex.IsMatch(item, @"\S+\s*//\s*\S+"))
                {
                    resultList.Add(item.Replace('\t', ' ').Replace('\r', ' '));
                }
            }

            // caseNumber stays 0 until the first case line parses.
            short caseNumber = 0;
            Класс_осциллографа oscilloscope = Данные.Конструктор.Новое_устройство.Осцилл;
            List<string> caseLineName = new List<string>();
            // Example: the lines "case 2: // Currents", "x = a; // Phase A" and "case 3: // Volt"
            // give case 2 with names Currents and Phase A, then case 3 with Volt.
            foreach (var item in resultList)
            {
                // A line whose comment starts with "case" is treated as commented-out code and
                // dropped.
                if (!Regex.IsMatch(item, @"//\s*case"))
                {
                    // Any kept line containing the text "case", not only a case label, closes the
                    // current group and starts a new one.
                    if (item.Contains("case"))
                    {
                        if (caseLineName.Count > 0)
                        {
                            oscilloscope.Кейсы.Add(new Класс_кейса(caseNumber, caseLineName));
                            caseLineName = new List<string>();
                        }

                        // When the line has no "case N" form, TryParse fails and the number
                        // becomes 0.
                        short.TryParse(Regex.Match(item, @"case\s+(\d+)").Groups[1].Value, out caseNumber);
                    }

                    // The case line's own comment becomes the first name of its group.
                    caseLineName.Add(GetNameLine(item));
                }
            }

            // Flushes the last group. Cases are appended to the existing Кейсы list, which nothing
            // here clears, and Текущий_кейс is set only when at least one line was kept.
            if (caseLineName.Count > 0)
            {
                oscilloscope.Кейсы.Add(new Класс_кейса(caseNumber, caseLineName));
                oscilloscope.Текущий_кейс = oscilloscope.Кейсы.First();
            }
        }

        /// <summary>
        /// Returns the trimmed text after the first "//"; callers pass only lines that contain one.
        /// </summary>
        private static string GetNameLine(string lineText)
        {
            int index = lineText.IndexOf("//", StringComparison.Ordinal);
            return lineText.Substring(index + 2).Trim();
        }

        /// <summary>
        /// Produces INI-style lines: 29 fixed header lines, matching the list's initial capacity,
        /// followed by one "Scr[case.index] = name" line for each non-empty screen name.
        /// </summary>
        private static List<string> CreateDfi(
            string deviceName,
            string version,
            string description,
            Класс_осциллографа oscilloscope)
        {
            List<string> fileList = new List<string>(29)
            {
                "[General]",
                string.Empty,
                "DeviceName = " + deviceName,
                "SoftVersion = " + version,
                "Description = " + description,
                string.Empty,
                string.Empty,
                "[DataLog]",
                string.Empty,
                string.Format("Ch1_StartAddress = {0}", oscilloscope.Адрес_первого_канала),
                string.Format("Ch2_StartAddress = {0}", oscilloscope.Адрес_второго_канала),
                string.Format("Ch3_StartAddress = {0}", oscilloscope.ThirdChannelAddress),
                string.Format("Ch4_StartAddress = {0}", oscilloscope.FourthChannelAddress),
                string.Format("Ch5_StartAddress = {0}", oscilloscope.FifthChannelAddress),
                string.Format("Ch6_StartAddress = {0}", oscilloscope.SixthChannelAddress),
                string.Format("BufferSize = {0}", oscilloscope.Размер_буфера),
                "AddressSetScreen = " + oscilloscope.Адрес_кейса,
                "AddressSetPeriod = " + oscilloscope.Адрес_децимации,
                string.Format("NumberOfScreens = {0}", oscilloscope.Кейсы.Count),
                string.Empty,
                string.Format("BufferReadyAddress = {0}", oscilloscope.BufferReadyAddress),
                string.Format("TriggerActivationAddress = {0}", oscilloscope.TriggerActivationAddress),
                string.Format("TriggerChannelAddress = {0}", oscilloscope.TriggerChannelAddress),
                string.Format("TriggerShiftAddress = {0}", oscilloscope.TriggerShiftAddress),
                string.Format("TriggerMinLevelAddress = {0}", oscilloscope.TriggerMinLevelAddress),
                string.Format("TriggerMaxLevelAddress = {0}", oscilloscope.TriggerMaxLevelAddress),
                string.Format("TriggerModeAddress = {0}", oscilloscope.TriggerModeAddress),
                string.Empty,
                string.Empty
            };

            // Screen lines follow the order of Кейсы. For case 4 with the names "U", "" and "I",
            // the output is Scr[4.0] = U and Scr[4.2] = I.
            foreach (Класс_кейса currentCase in oscilloscope.Кейсы)
            {
                int lineIndex = 0;
                // Empty names are skipped; the index stays positional.
                while (lineIndex < currentCase.LineNames.Count)
                {
                    if (currentCase.LineNames[lineIndex] != string.Empty)
                        fileList.Add(string.Format("Scr[{0}.{1}] = {2}",
                            currentCase.Номер_кейса,
                            lineIndex,
                            currentCase.LineNames[lineIndex]));
                    lineIndex++;
                }
            }

            return fileList;
        }
    }
}
