/*
 * Number format markers; ParameterConfig uses Bin and Hex to set View.
 */
namespace MViewer.Constructor.Service.DeviceParser.Model;

public class NumberFormat
{
    public const string Dec = "NF_DEC";

    public const string Bin = "NF_BIN";

    public const string Hex = "NF_HEX";
}
