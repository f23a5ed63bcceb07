/*
 * Locates an oscilloscope header and source file in a project and fills the oscilloscope settings
 * of the first device in a save object. TryParse picks the files. ParseAsync stores the target in
 * a field that FillAddresses and FillCases both read, so it must be set before either runs.
 * Addresses come from #define values in the header. Cases come from the commented lines of the
 * switch in the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MViewer.Constructor.Service.DeviceParser.Model;
using MViewer.SimpleHelpers;
using MViewer.Классы.Осциллограф;
using MViewer.Классы.Сохраняемые_данные;

namespace MViewer.Constructor.Service.DeviceParser.Strategy
{
    public class OscilloscopeParser : IOscilloscopeParser
    {
        /// <summary>
        /// Returns the header path first and the source path second, the same order ParseAsync
        /// takes them in.
        /// </summary>
        public (bool Result, List<string> FilePath) TryParse(string projectPath)
        {
            var fileAddressesMatches = Directory.GetFiles(projectPath, "buffer_graph_config.h", SearchOption.AllDirectories);
            var fileCasesMatches = Directory.GetFiles(projectPath, "buffer_graph_config.c", SearchOption.AllDirectories);

            // The fallback to data_log is decided separately for each file, so
            // buffer_graph_config.h paired with data_log.c is accepted. The result is a success
            // only when exactly one header and one source are found.
            if (fileAddressesMatches.Length == 0)
                fileAddressesMatches = Directory.GetFiles(projectPath, "data_log.h", SearchOption.AllDirectories);
            if (fileCasesMatches.Length == 0)
                fileCasesMatches = Directory.GetFiles(projectPath, "data_log.c", SearchOption.AllDirectories);
            
            return fileAddressesMatches.Length == 1 && fileCasesMatches.Length == 1
                ? (true, new List<string> {fileAddressesMatches[0], fileCasesMatches[0]})
                : (false, null);
        }

        /// <summary>
        /// Each pattern requires whitespace right after the name, so "#define STARTADDR10 5" does
        /// not match the STARTADDR1 pattern. Regex.Match takes the first occurrence in the text.
        /// </summary>
        private const string StartAddr1Pattern = @"#define STARTADDR1\s+[0-9]+";
        private const string StartAddr2Pattern = @"#define STARTADDR2\s+[0-9]+";
        private const string StartAddr3Pattern = @"#define STARTADDR3\s+[0-9]+";
        private const string StartAddr4Pattern = @"#define STARTADDR4\s+[0-9]+";
        private const string StartAddr5Pattern = @"#define STARTADDR5\s+[0-9]+";
        private const string StartAddr6Pattern = @"#define STARTADDR6\s+[0-9]+";
        private const string BuffSizePattern = @"#define BUFFSIZE\s+[0-9]+";
        private const string SelectGraphPattern = @"#define SELECT_GRAPH\s+[0-9]+";
        private const string DecimationPattern = @"#define DECIMATION\s+[0-9]+";
        private const string BufferSizeAddressPattern = @"#define BUFFER_SIZE_ADDRESS\s+[0-9]+";
        private const string BufferReadyAddressPattern = @"#define BUFFER_READY_ADDRESS\s+[0-9]+";
        private const string TriggerActivationAddressPattern = @"#define TRIGGER_ACTIVATION_ADDRESS\s+[0-9]+";
        private const string TriggerChannelAddressPattern = @"#define TRIGGER_CHANNEL_ADDRESS\s+[0-9]+";
        private const string TriggerShiftAddressPattern = @"#define TRIGGER_SHIFT_ADDRESS\s+[0-9]+";
        private const string TriggerMinLevelAddressPattern = @"#define TRIGGER_MIN_LEVEL_ADDRESS\s+[0-9]+";
        private const string TriggerMaxLevelAddressPattern = @"#define TRIGGER_MAX_LEVEL_ADDRESS\s+[0-9]+";
        private const string TriggerModeAddressPattern = @"#define TRIGGER_MODE_ADDRESS\s+[0-9]+";

        private Сохранение _device;

        public Task ParseAsync(string addressesFilePath, string casesFilePath, Сохранение device)
        {
            // The null check runs before the field is set, so a failed call leaves the previous
            // target in place.
            _device = device ?? throw new ArgumentNullException(nameof(device));
            FillAddresses(addressesFilePath);
            FillCases(casesFilePath);

            return Task.CompletedTask;
        }

        private void FillAddresses(string addressesPath)
        {
            using (var sr = new StreamReader(addressesPath, FileEncoding.DetectFileEncoding(addressesPath)))
            {
                var txt = sr.ReadToEnd();
                var scope = _device.Устройства[0].Осцилл;
                scope.Адрес_первого_канала = GetValueAddress(txt, StartAddr1Pattern);
                scope.Адрес_второго_канала = GetValueAddress(txt, StartAddr2Pattern);
                scope.ThirdChannelAddress = GetValueAddress(txt, StartAddr3Pattern);
                scope.FourthChannelAddress = GetValueAddress(txt, StartAddr4Pattern);
                scope.FifthChannelAddress = GetValueAddress(txt, StartAddr5Pattern);
                scope.SixthChannelAddress = GetValueAddress(txt, StartAddr6Pattern);
                // Buffer size is stored as a number, but the case-select and decimation addresses
                // are stored as strings.
                scope.Размер_буфера = GetValueAddress(txt, BuffSizePattern);
                scope.Адрес_кейса = GetValueAddress(txt, SelectGraphPattern).ToString();
                scope.Адрес_децимации = GetValueAddress(txt, DecimationPattern).ToString();

                scope.BufferSizeAddress = GetValueAddress(txt, BufferSizeAddressPattern);
                scope.BufferReadyAddress = GetValueAddress(txt, BufferReadyAddressPattern);
                scope.TriggerActivationAddress = GetValueAddress(txt, TriggerActivationAddressPattern);
                scope.TriggerChannelAddress = GetValueAddress(txt, TriggerChannelAddressPattern);
                scope.TriggerShiftAddress = GetValueAddress(txt, TriggerShiftAddressPattern);
                scope.TriggerMinLevelAddress = GetValueAddress(txt, TriggerMinLevelAddressPattern);
                scope.TriggerMaxLevelAddress = GetValueAddress(txt, TriggerMaxLevelAddressPattern);
                scope.TriggerModeAddress = GetValueAddress(txt, TriggerModeAddressPattern);
            }
        }

        /// <summary>
        /// Takes the last run of digits in the first matching #define, so "#define STARTADDR3 120"
        /// yields runs "3" and "120" and returns 120. It returns 0 when the define is missing or
        /// the value does not fit in a ushort, for example 70000.
        /// </summary>
        private static ushort GetValueAddress(string text, string pattern)
        {
            var matchString = Regex.Match(text, pattern);
            if (!matchString.Success)
                return 0;

            var addressMatches = Regex.Matches(matchString.Value, "[0-9]+");
            var match = addressMatches.Count > 0 ? addressMatches[^1] : null;

            if (!ushort.TryParse(match?.Value, out var address))
                return 0;
 
            return address;
        }

        /// <summary>
        /// Builds the case list from the commented lines after the first "switch". Each line
        /// containing "case" closes the previous group and starts a new one, numbered from "case
        /// N". Every kept line contributes its comment text as a name. The collected cases are
        /// appended to Кейсы.
        /// </summary>
        private void FillCases(string casesPath)
        {
            bool caseDetected;
            using (var sr = new StreamReader(casesPath, FileEncoding.DetectFileEncoding(casesPath)))
            {
                var allText = sr.ReadToEnd().Split('\n').ToList();
                var receivedString = new List<string>();
                caseDetected = false;
                // Where is evaluated lazily, so setting caseDetected inside the loop lets every
                // later line through. Keeping a line also requires a token followed by a //
                // comment.
                foreach (var line in allText.Where(line => line.Contains("switch") | caseDetected))
                {
                    caseDetected = true;
                    if (Regex.IsMatch(line, @"\S+\s*//\s*\S+"))
                        receivedString.Add(line.Replace('\t', ' ').Replace('\r', ' '));
                }

                short caseState = 0;
                var scope = _device.Устройства[0].Осцилл;
                var caseList = new List<string>();
                // Lines whose comment itself begins with "case" are dropped.
                foreach (var caseString in receivedString.Where(caseString => !Regex.IsMatch(caseString, "//\\s*case")))
                {
                    if (caseString.Contains("case"))
                    {
                        // Commented lines before the first case, such as a commented switch line,
                        // collect under caseState 0 and are flushed as case 0 when the first case
                        // line appears.
                        if (caseList.Count > 0)
                        {
                            scope.Кейсы.Add(new Класс_кейса(caseState, caseList));
                            caseList = new List<string>();
                        }
                        
                        // If no number follows "case", TryParse leaves caseState at 0. The case
                        // line's own comment then becomes the first name of the new group, so
                        // "case 1: x = a; // Current" starts case 1 with "Current".
                        short.TryParse(Regex.Match(caseString, @"case\s+(\d+)").Groups[1].Value, out caseState);
                    }
                    caseList.Add(GetNameLine(caseString));
                }

                // With no named lines at all, nothing is added and the current case is left
                // unchanged.
                if (caseList.Count <= 0)
                    return;
                
                scope.Кейсы.Add(new Класс_кейса(caseState, caseList));
                // The current case becomes the first entry of Кейсы after the last group is
                // appended.
                scope.Текущий_кейс = scope.Кейсы.First();
            }
        }

        /// <summary>
        /// Returns the trimmed text after the first "//". The callers only pass lines already
        /// matched against a // comment pattern.
        /// </summary>
        private static string GetNameLine(string lineText)
        {
            var index = lineText.IndexOf("//", StringComparison.Ordinal);
            return lineText[(index + 2)..].Trim();
        }
    }
}
