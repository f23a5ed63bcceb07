
/*
 * Three device parser kinds, numbered 0 to 2 in declaration order.
 */
namespace MViewer.Constructor.Service.DeviceParser.Model;

public enum DeviceParserType
{
    MexBios,
    OldKeil,
    NewKeil
}
