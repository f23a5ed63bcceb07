/*
 * Turns each log call into a LogEntry and appends it to the view model's LogEntries on the
 * configured dispatcher's thread, keeping only the newest entries. The dispatcher and the view
 * model are read from the shared configuration object at every call.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Windows.Threading;
using MViewer.Bootloader.ViewModels.Controls;
namespace MViewer.Bootloader.Model.Logger
{
    /// <summary>
    /// Logger that adds log entries to the view model.
    /// </summary>
    public class ViewLogger : ILogger
    {
        private readonly string _categoryName;
        private readonly ViewLoggerProviderConfiguration _config;

        public ViewLogger(string categoryName, ViewLoggerProviderConfiguration config)
        {
            _categoryName = categoryName;
            _config = config;
        }
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state,
            Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            var message = formatter(state, exception);
            var logEntry = new LogEntry(logLevel, _categoryName, message, exception);
            // Invoke runs the add synchronously on the dispatcher's thread, so the logging caller
            // waits for it. With no dispatcher or no view model set, the entry is not shown.
            _config.Dispatcher?.Invoke(() =>
            {
                _config.ViewModel?.LogEntries.Add(logEntry);
                // Caps the list at 500: adding entry 501 removes the oldest, so the count returns
                // to 500.
                if (_config.ViewModel?.LogEntries.Count > 500)
                {
                    _config.ViewModel.LogEntries.RemoveAt(0);
                }
            });
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level except None is logged; there is no minimum-level filter.
            return logLevel != LogLevel.None;
        }

        public IDisposable? BeginScope<TState>(TState state)
        {
            return null;
        }
    }
}
