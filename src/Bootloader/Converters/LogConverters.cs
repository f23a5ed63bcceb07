/*
 * Maps a logging level to text and colour for the log view. ToShortLogLevel gives a short
 * uppercase label, and ToBrushLogLevel gives a brush that runs from grey for Trace through gold
 * for Warning to red for Critical, with None transparent. Both use a switch and throw
 * ArgumentOutOfRangeException for a value outside the defined LogLevel members.
 */
using Serilog.Events;
using MViewer.Design.Converters;
using Microsoft.Extensions.Logging;
using System;
using System.Windows.Media;

namespace MViewer.Bootloader.Converters;

public static class LogConverters
{
    public static readonly FuncValueConverter<LogLevel, string> ToShortLogLevel =
        new(x => x switch
        {
            LogLevel.Trace => "TRACE",
            LogLevel.Debug => "DEBUG",
            LogLevel.Information => "INFO",
            LogLevel.Warning => "WARN",
            LogLevel.Error => "ERROR",
            LogLevel.Critical => "CRIT",
            LogLevel.None => "NONE",
            _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
        });

    public static readonly FuncValueConverter<LogLevel, Brush> ToBrushLogLevel =
        new(x => x switch
        {
            LogLevel.Trace => Brushes.Gray,
            LogLevel.Debug => Brushes.DarkGray,
            LogLevel.Information => Brushes.White,
            LogLevel.Warning => Brushes.Gold,
            LogLevel.Error => Brushes.OrangeRed,
            LogLevel.Critical => Brushes.Red,
            LogLevel.None => Brushes.Transparent,
            _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
        });
}
