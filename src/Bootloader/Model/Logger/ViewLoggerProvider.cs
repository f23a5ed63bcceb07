/*
 * Creates a new ViewLogger for each category and passes it the configuration the options monitor
 * holds at that moment. A logger keeps that configuration object, so options replaced later do not
 * reach loggers that already exist.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using lg = Microsoft.Extensions.Logging;

namespace MViewer.Bootloader.Model.Logger
{
    /// <summary>
    /// Logger provider that returns view loggers.
    /// </summary>
    public class ViewLoggerProvider : ILoggerProvider
    {
        private readonly IOptionsMonitor<ViewLoggerProviderConfiguration> _config;

        public ViewLoggerProvider(IOptionsMonitor<ViewLoggerProviderConfiguration> config)
        {
            _config = config;
        }

        public lg.ILogger CreateLogger(string categoryName)
        {
            return new ViewLogger(categoryName, _config.CurrentValue);
        }

        public void Dispose()
        {
        }
    }
}
