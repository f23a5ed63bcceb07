using Microsoft.Extensions.Logging;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System;

namespace MViewer.Bootloader.Model.Logger
{
    /// <summary>
    /// Represents a single log entry in the UI.
    /// </summary>
    public class LogEntry : ReactiveObject
    {
        /// <summary>
        /// Local time of creation, displayed with millisecond precision.
        /// </summary>
        [Reactive] public DateTime Timestamp { get; set; }

        [Reactive] public LogLevel Level { get; set; }

        [Reactive] public string? Category { get; set; }

        [Reactive] public string? Message { get; set; }

        [Reactive] public Exception? Exception { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEntry"/> class.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <param name="category">Logger category name.</param>
        /// <param name="message">Log message.</param>
        /// <param name="exception">Exception (if any).</param>
        public LogEntry(LogLevel level, string? category, string? message, Exception? exception = null)
        {
            // The timestamp is taken when the entry is built, before it is dispatched to the UI
            // thread.
            Timestamp = DateTime.Now;
            Level = level;
            Category = category;
            Message = message;
            Exception = exception;
        }

        /// <summary>
        /// The category and exception are left out of the displayed text.
        /// </summary>
        public override string ToString()
        {
            return $"[{Timestamp:HH:mm:ss.fff}] [{Level}]: {Message}";
        }
    }
}
