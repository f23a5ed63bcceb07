/*
 * Carries a command's outcome: an exception on failure, optional bootloader status strings, and
 * diagnostics text that can be set.
 */
using System;
using System.Collections.Generic;

namespace MViewer.Bootloader.Services.Commands;

public class CommandResult
{
    public CommandResult(Exception exception = null, IEnumerable<string> statuses = null)
    {
        this.Exception = exception;
        this.Statuses = statuses;
    }

    public Exception Exception { get; set; }

    public IEnumerable<string> Statuses { get; }

    public string Diagnostics { get; set; }

    /// <summary>
    /// A single shared instance with neither an exception nor statuses.
    /// </summary>
    public static CommandResult Empty = new(null, null);
}
