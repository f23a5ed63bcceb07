/*
 * Text helpers for Keil sources: one reads a file after detecting its encoding, the other splits a
 * table line into its quoted value and trailing comment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MViewer.Классы.Сonstructors
{
    internal static class KeilSourceTextService
    {
        private const string StringValuePattern = "\"([^\"]*)\"";
        private const string CommentPattern1 = @"\s*/*\s*\[\d+\]\s*[A-Za-z0-9 \t-_]*\s*([A-Za-zА-Яа-я0-9_.,/()"" \t-]*)";
        private const string CommentPattern2 = @"\s*/*\s*\[\d+\]\s*([A-Za-zА-Яа-я0-9_., \t]*)$";
        private const string CommentPattern3 = @"\s*/*\s*\[\d+\][\s*\w*]*/*([A-Za-zА-Яа-я0-9_., \t]*)";

        /// <summary>
        /// Tries three comment shapes in order, accepting each only if it captures non-blank
        /// comment text. Otherwise it falls back to the quoted value with an empty comment. Only a
        /// line without a quoted string returns false and adds nothing. With isIncludeComma, a
        /// comma must follow the closing quote directly.
        /// </summary>
        public static bool TryParseString(string line, ICollection<TableString> tableStrings, bool isIncludeComma = true)
        {
            string pattern = StringValuePattern + (isIncludeComma ? "," : string.Empty);

            Match match = Regex.Match(line, pattern + CommentPattern1);
            if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[2].Value))
            {
                tableStrings.Add(new TableString(match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim()));
                return true;
            }

            // Needed when the first pattern's Latin-only prefix class swallows the comment. For
            // the line "Speed", // [3] Motor speed, pattern 1 leaves group 2 empty, while this
            // pattern, anchored at the line end, captures Motor speed.
            match = Regex.Match(line, pattern + CommentPattern2);
            if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[2].Value))
            {
                tableStrings.Add(new TableString(match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim()));
                return true;
            }

            match = Regex.Match(line, pattern + CommentPattern3);
            if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[2].Value))
            {
                tableStrings.Add(new TableString(match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim()));
                return true;
            }

            match = Regex.Match(line, pattern ?? "");
            if (!match.Success)
            {
                return false;
            }

            tableStrings.Add(new TableString(match.Groups[1].Value.Trim(), string.Empty));
            return true;
        }

        /// <summary>
        /// Picks the most recently written file with this name anywhere below directoryPath, and
        /// throws FileNotFoundException when none exists.
        /// </summary>
        public static async Task<string> ReadFileContentAsync(string directoryPath, string fileName)
        {
            FileInfo selectedFile = new DirectoryInfo(directoryPath)
                .GetFiles(fileName, SearchOption.AllDirectories)
                .OrderByDescending(f => f.LastWriteTime)
                .FirstOrDefault();
            if (selectedFile == null)
            {
                throw new FileNotFoundException("Файл " + fileName + " не найден в указанной директории и её поддиректориях.");
            }

            using (FileStream fileStream = new FileStream(selectedFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Ude guesses the charset from the whole stream; windows-1251 is used when it
                // cannot decide.
                Ude.CharsetDetector detector = new Ude.CharsetDetector();
                detector.Feed(fileStream);
                detector.DataEnd();
                string detectedEncoding = detector.Charset ?? "windows-1251";

                // Registering the code-pages provider makes legacy code pages such as windows-1251
                // available to Encoding.GetEncoding on .NET Core and later.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // The file is reopened by path with the chosen encoding and BOM detection off, so
                // the detected charset alone decides decoding.
                using (StreamReader reader = new StreamReader(selectedFile.FullName, Encoding.GetEncoding(detectedEncoding), false))
                {
                    return await reader.ReadToEndAsync();
                }
            }
        }
    }
}
