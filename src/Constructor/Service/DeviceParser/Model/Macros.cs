/*
 * Macro name strings as constants; ParameterConfig tests configs for the same texts as literals,
 * e.g. M_STRING and M_ARRAY_CH.
 */
namespace MViewer.Constructor.Service.DeviceParser.Model;

public class Macros
{
    public const string Iq = "M_IQ";

    public const string Union = "M_UNION";

    public const string String = "M_STRING";

    public const string Array = "M_ARRAY";

    public const string CharArray = "M_ARRAY_CH";

    public const string Mac = "M_MAC";

    public const string Ip = "M_IP";

    public const string Prec = "M_PREC";
}
