/*
 * Number base for showing a parameter: decimal, hexadecimal or binary.
 */
namespace MViewer.Constructor.Service.DeviceParser.Model;

public enum ParameterView
{
    Decimal,
    Hexadecimal,
    Binary
}
