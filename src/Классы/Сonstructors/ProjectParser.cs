/*
 * Holds the outcome of parsing a project: either a success with a device file name and parameters,
 * or a failure with an error message, each carrying a list of issues. Issues pair a message with
 * an optional line number, and table strings pair text with a cleaned description.
 */
using System.Collections.Generic;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Сonstructors;

internal sealed class ProjectParseResult
{
    /// <summary>
    /// Private, so results come only from Success or Failed, which replace null lists and messages
    /// with empty ones.
    /// </summary>
    private ProjectParseResult(bool isSuccess, string deviceFileName, IReadOnlyList<Parameter> parameters,
        IReadOnlyList<ProjectParseIssue> issues, string errorMessage)
    {
        IsSuccess = isSuccess;
        DeviceFileName = deviceFileName;
        Parameters = parameters;
        Issues = issues;
        ErrorMessage = errorMessage;
    }

    public bool IsSuccess { get; }
    public string DeviceFileName { get; }
    public IReadOnlyList<Parameter> Parameters { get; }
    public IReadOnlyList<ProjectParseIssue> Issues { get; }
    public string ErrorMessage { get; }

    public static ProjectParseResult Success(string deviceFileName, IReadOnlyList<Parameter> parameters,
        IReadOnlyList<ProjectParseIssue> issues = null)
    {
        return new ProjectParseResult(true, deviceFileName, parameters ?? new List<Parameter>(),
            issues ?? new List<ProjectParseIssue>(), string.Empty);
    }

    public static ProjectParseResult Failed(string errorMessage, IReadOnlyList<ProjectParseIssue> issues = null)
    {
        // A failed result has an empty device file name and no parameters, so callers can read
        // them without null checks.
        return new ProjectParseResult(false, string.Empty, new List<Parameter>(), issues ?? new List<ProjectParseIssue>(), errorMessage ?? string.Empty);
    }
}

internal sealed class ProjectParseIssue
{
    public ProjectParseIssue(string message, int? lineNumber = null)
    {
        Message = message;
        LineNumber = lineNumber;
    }

    public string Message { get; }
    public int? LineNumber { get; }
}

public class TableString
{
    public TableString(string str, string description)
    {
        String = str;
        Description = string.Empty;

        // Tabs become spaces and the ends are trimmed; if the result is only an integer, such as "
        // 12\t" becoming "12", Description stays empty.
        var normalizedDescription = description.Replace("\t", " ").Trim();
        if (int.TryParse(normalizedDescription, out _))
            return;

        Description = normalizedDescription;
    }

    public string String { get; }
    public string Description { get; }
}
