/*
 * Two string converters that take the first COMn token from a value and look it up in the current
 * serial port lists, falling back to a "not available" label or to the bare token when no entry
 * matches.
 */
using System.Linq;
using System.Text.RegularExpressions;
using MViewer.Design.Converters;
using MViewer.Protocols.Common.Utility;

namespace MViewer.Connection.Converters;

public static class SerialPortNamesConverters
{
    public static FuncValueConverter<string, string> ToComName { get; } = new(x =>
    {
        var comMatch = Regex.Match(x ?? string.Empty, @"(COM[0-9]+)\s*\.*");
        if (!comMatch.Success) return string.Empty;

        var comPortNumber = comMatch.Groups[1].Value.Trim();

        // Searching for the token followed by a space keeps COM1 from matching an entry that
        // begins with COM10.
        return SerialPortExtensions.ComNames.FirstOrDefault(comName => comName.Contains($"{comPortNumber} ")) ?? $"{comPortNumber} (Не доступен)";
    });

    public static FuncValueConverter<string, string> ToPortName { get; } = new(x =>
    {
        var comMatch = Regex.Match(x ?? string.Empty, @"(COM[0-9]+)\s*\.*");
        if (!comMatch.Success) return string.Empty;

        var comPortNumber = comMatch.Groups[1].Value.Trim();

        return SerialPortExtensions.Ports.FirstOrDefault(portName => portName.Contains($"{comPortNumber} ")) ?? comPortNumber;
    });
}
