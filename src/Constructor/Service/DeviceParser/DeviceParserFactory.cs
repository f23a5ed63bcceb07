/*
 * Chooses the device parser, either by probing the project path or from an explicit
 * DeviceParserType.
 */
using MViewer.Constructor.Service.DeviceParser.Model;
using MViewer.Constructor.Service.DeviceParser.Strategy;
using System;

namespace MViewer.Constructor.Service.DeviceParser;

public static class DeviceParserFactory
{    
    /// <summary>
    /// Tries MexBios, then OldKeil, then NewKeil, and returns the first whose TryParse reports
    /// success. The order decides the winner when more than one accepts the path.
    /// </summary>
    public static IDeviceParser CreateDeviceParser(string projectPath)
    {
        var parser = (IDeviceParser)new MexBiosParser();

        if (parser.TryParse(projectPath).Item1)
            return parser;

        parser = new OldKeilParser();

        if (parser.TryParse(projectPath).Item1)
            return parser;

        parser = new NewKeilParser();

        // If none of the three accepts the path, it throws ArgumentOutOfRangeException carrying
        // the last candidate.
        if (!parser.TryParse(projectPath).Item1)
            throw new ArgumentOutOfRangeException(nameof(parser), parser, null);

        return parser;
    }

    /// <summary> Создать парсер для типа устройства </summary>
    /// <param name="parserType"> Тип устройства </param>
    /// <returns> Сконфигурированный под тип устройства EngineParser </returns>
    public static IDeviceParser CreateDeviceParser(DeviceParserType parserType) => parserType switch
    {
        DeviceParserType.MexBios => new MexBiosParser(),
        DeviceParserType.OldKeil => new OldKeilParser(),
        DeviceParserType.NewKeil => new NewKeilParser(),
        _ => throw new ArgumentOutOfRangeException(nameof(parserType), parserType, null),
    };
}
