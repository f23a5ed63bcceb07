/*
 * DT_ data-type tokens that ParameterConfig and ParameterFlags search for by substring in
 * Options-dialect config strings.
 */
namespace MViewer.Конструктор.Models
{
    public class DataType
    {
        public const string Int8 = "DT_INT8";
        public const string UInt8 = "DT_UINT8";
        public const string Int16 = "DT_INT16";
        public const string UInt16 = "DT_UINT16";
        public const string Int32 = "DT_INT32";
        public const string UInt32 = "DT_UINT32";
        public const string Float = "DT_FLOAT";
    }
}
