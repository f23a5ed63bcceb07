/*
 * Formats values for the bootloader view: elapsed time, a file name taken from a path, and a
 * percentage built from a progress value and a maximum.
 */
using MViewer.Design.Converters;
using System;
using System.IO;
using System.Globalization;

namespace MViewer.Bootloader.Converters;

public static class StringConverters
{
    public static readonly FuncValueConverter<TimeSpan, string> ToProgressTime = new(time =>
        time.ToString(@"mm\:ss", CultureInfo.InvariantCulture));

    /// <summary>
    /// Gives only the tenths of a second with a leading dot, so 83.47 s gives ".4" next to "01:23"
    /// from ToProgressTime.
    /// </summary>
    public static readonly FuncValueConverter<TimeSpan, string> ToProgressTimeFraction = new(time =>
        time.ToString(@"\.f", CultureInfo.InvariantCulture));

    /// <summary>
    /// Null, empty or whitespace paths are returned unchanged.
    /// </summary>
    public static readonly FuncValueConverter<string, string> ToFileName =
        new(path => string.IsNullOrWhiteSpace(path) ? path : Path.GetFileName(path));


    /// <summary>
    /// Вариант конвертера для <see cref="ViewModels.BootloaderViewModel">прогрессбара</see> для отображения действующего процента в строковом формате
    /// </summary>
    public static readonly FuncMultiValueConverter<double, double, string, string> ToPercentage =
        new((value, maximum, format) =>
        {
            // A maximum of 0.01 or less gives 0 instead of dividing by it. For example, value 30
            // over maximum 120 gives 25.
            var percentage = maximum <= 0.01 ? 0.0 : value / maximum * 100.0;
            return percentage.ToString(format) + @"%";
        });
}
