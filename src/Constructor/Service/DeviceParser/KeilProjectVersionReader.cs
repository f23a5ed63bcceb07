/*
 * Finds the Keil project revision by searching the project folder tree for project_Version.h,
 * excluding copies under any Boot folder. It reads the newest remaining copy in its detected
 * encoding and returns the first REVISION number in it, or an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MViewer.Constructor.Service.DeviceParser;

internal static class KeilProjectVersionReader
{
    /// <summary>
    /// Matches a word ending in REVISION, then whitespace and digits; in "#define PROJECT_REVISION
    /// 42" the captured version is "42".
    /// </summary>
    private static readonly Regex RevisionPattern = new(
        @"\b\w*REVISION\s+(?<version>\d+)\b",
        RegexOptions.CultureInvariant);

    public static string Read(string projectPath)
    {
        // A file path or a missing folder yields an empty string, so callers fall back to their
        // own default.
        if (string.IsNullOrWhiteSpace(projectPath) || !Directory.Exists(projectPath))
            return string.Empty;

        // When several copies exist, the most recently written file wins.
        var versionFile = Directory
            .EnumerateFiles(projectPath, "project_Version.h", SearchOption.AllDirectories)
            .Where(path => !IsBootProjectFile(projectPath, path))
            .OrderByDescending(File.GetLastWriteTimeUtc)
            .FirstOrDefault();

        if (versionFile == null)
            return string.Empty;

        var encoding = EncodingDetectorHelper.DetectEncoding(versionFile);
        var content = File.ReadAllText(versionFile, encoding);
        var match = RevisionPattern.Match(content);

        return match.Success
            ? match.Groups["version"].Value
            : string.Empty;
    }

    /// <summary>
    /// Strips the project path prefix and checks every remaining segment case-insensitively. For
    /// project C:\P and file C:\P\boot\inc\project_Version.h, the segment "boot" matches, so the
    /// file is excluded.
    /// </summary>
    private static bool IsBootProjectFile(string projectPath, string filePath)
    {
        var basePath = Path.GetFullPath(projectPath).TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar);
        var relativePath = Path.GetFullPath(filePath)
            .Substring(basePath.Length)
            .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        return relativePath
            .Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .Any(segment => string.Equals(segment, "Boot", StringComparison.OrdinalIgnoreCase));
    }
}
