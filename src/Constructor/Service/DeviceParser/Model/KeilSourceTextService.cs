/*
 * Helpers for parsing source text. TryParseString pulls a quoted string and an optional numbered
 * comment out of one line and appends them as a TableString. ReadFileContentAsync finds a file by
 * name in a directory tree and returns its text, decoded with a detected charset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ude;

namespace MViewer.Constructor.Service.DeviceParser.Model;

internal static class KeilSourceTextService
{
    /// <summary>
    /// Group 1 is the text between a pair of double quotes.
    /// </summary>
    private const string StringValuePattern = "\"([^\"]*)\"";

    /// <summary>
    /// The comment patterns are tried in the order 1, 2, 3. Each expects an optional run of slashes
    /// and a bracketed number such as [3] before the comment text, which is captured in group 2.
    /// </summary>
    private const string CommentPattern1 = "\\s*/*\\s*\\[\\d+\\]\\s*" +
                                   "[A-Za-z0-9 \\t-_]*\\s*" +
                                   "([A-Za-zА-Яа-я0-9_.,/()\" \\t-]*)";

    private const string CommentPattern2 = "\\s*/*\\s*\\[\\d+\\]\\s*" +
                                   "([A-Za-zА-Яа-я0-9_., \\t]*)$";

    private const string CommentPattern3 = "\\s*/*\\s*\\[\\d+\\][\\s*\\w*]*/*" +
                                   "([A-Za-zА-Яа-я0-9_., \\t]*)";

    /// <summary>
    /// Adds at most one TableString and returns true when a quoted string was found, false
    /// otherwise. A pattern counts only when its comment group is nonblank, so a line falls through
    /// to the next pattern and finally to the quoted string alone with an empty comment. With
    /// isIncludeComma the quote must be followed directly by a comma, so a last list entry without
    /// a comma needs false.
    /// </summary>
    public static bool TryParseString(
        string line,
        ICollection<TableString> tableStrings,
        bool isIncludeComma = true)
    {
        var finalPattern = StringValuePattern + (isIncludeComma ? "," : "");

        var match = Regex.Match(line, finalPattern + CommentPattern1);
        if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[2].Value))
        {
            tableStrings.Add(new TableString(match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim()));
            return true;
        }

        // Pattern 1's first character class also takes Latin letters, so for "Off", // [0] Off
        // state it swallows the comment and captures nothing. This $-anchored pattern then yields
        // the tag "Off" with the comment "Off state".
        match = Regex.Match(line, finalPattern + CommentPattern2);
        if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[2].Value))
        {
            tableStrings.Add(new TableString(match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim()));
            return true;
        }

        match = Regex.Match(line, finalPattern + CommentPattern3);
        if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[2].Value))
        {
            tableStrings.Add(new TableString(match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim()));
            return true;
        }

        match = Regex.Match(line, finalPattern);
        if (match.Success)
        {
            tableStrings.Add(new TableString(match.Groups[1].Value.Trim(), string.Empty));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Searches the directory and all its subdirectories; when several files match, the most
    /// recently written one is read, and no match throws FileNotFoundException. fileName is passed
    /// to GetFiles as a search pattern, so wildcards work.
    /// </summary>
    public static async Task<string> ReadFileContentAsync(string directoryPath, string fileName)
    {
        var directory = new DirectoryInfo(directoryPath);
        var fileInfo = directory.GetFiles(fileName, SearchOption.AllDirectories)
                           .OrderByDescending(f => f.LastWriteTime)
                           .FirstOrDefault()
                       ?? throw new FileNotFoundException($"Файл {fileName} не найден в указанной директории и её поддиректориях.");

        using var fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        // Ude consumes the whole stream to guess the charset; when it reports none, windows-1251
        // is used.
        var detector = new CharsetDetector();
        detector.Feed(fileStream);
        detector.DataEnd();

        var encodingName = detector.Charset ?? "windows-1251";

        // Registering the code-pages provider makes encodings such as windows-1251 available to
        // Encoding.GetEncoding on .NET Core and later.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        // Reopens the file by path because the detector has already read the first stream to its
        // end. BOM detection is off, so the detected charset alone decides the decoding.
        using var reader = new StreamReader(fileInfo.FullName, Encoding.GetEncoding(encodingName), detectEncodingFromByteOrderMarks: false);

        return await reader.ReadToEndAsync();
    }
}
