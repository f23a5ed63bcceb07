/*
 * Reads a text file and turns each line into a row of option-tagged cells. Parse decodes the file,
 * splits it on any line ending and tries the pattern groups in order on each line. The first group
 * whose GetRow returns cells supplies that line's row, and lines that no group matches are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ude;

namespace MViewer.Конструктор.Models;

public class TableParser(ParserParameters parameters)
{
    private readonly ParserParameters options = parameters;

    public async Task<IReadOnlyList<ParserRow>> Parse()
    {
        var text = await ReadFileContentAsync(options.Filename);

        var lines = text.Split(new [] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var rows = new List<ParserRow>();

        foreach (var line in lines)
        {
            foreach (var optionCollection in options.Patterns)
            {
                var row = GetRow(line, optionCollection);
                if (row.Count == 0) continue;
                rows.Add(row);
                break;
            }
        }

        return rows;
    }

    private static ParserRow GetRow(string line, RegexPattern[] patterns)
    {
        try
        {
            foreach (var pattern in patterns)
            {
                var match = Regex.Match(line, pattern.Pattern);
                if (!match.Success) continue;
                // Groups.Count includes group 0, so three options need exactly three capture
                // groups; otherwise the next pattern is tried.
                if (match.Groups.Count != pattern.Options.Count + 1) continue;
                var values = match.Groups.Cast<Group>().Skip(1).Take(pattern.Options.Count).ToArray();
                var row = new ParserRow();
                row.AddRange(pattern.Options.Select((option, index) => new ParserCell(values[index].Value.Trim(), option)));
                return row;
            }
        }
        catch
        {
            // A regex error yields an empty row, so Parse moves on to the next group.
            return new ParserRow();
        }

        return new ParserRow();
    }

    private static async Task<string> ReadFileContentAsync(string filePath)
    {
        using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        var universalDetector = new CharsetDetector();
        universalDetector.Feed(fileStream);
        universalDetector.DataEnd();
        // Falls back to windows-1251 when no charset is detected; registering the code-page
        // provider lets such names resolve.
        var encodingName = universalDetector.Charset ?? "windows-1251";
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        using var reader = new StreamReader(filePath, Encoding.GetEncoding(encodingName));
        return await reader.ReadToEndAsync();
    }
}
