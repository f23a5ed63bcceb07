/*
 * Flag marker strings as constants; ParameterConfig matches the hide marker by its literal text.
 */
namespace MViewer.Constructor.Service.DeviceParser.Model;

public class Flags
{
    public const string Password = "M_PWP";

    public const string ReadOnly = "M_RONLY";

    public const string Memory = "M_NVM";

    public const string Ignore = "M_IGNR";

    public const string Hide = "M_HIDE";
}
