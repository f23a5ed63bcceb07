/*
 * NF_ tokens that pick binary or hexadecimal view in Options-dialect configs.
 */
namespace MViewer.Конструктор.Models
{
    public class NumberFormat
    {
        public const string Dec = "NF_DEC";
        public const string Bin = "NF_BIN";
        public const string Hex = "NF_HEX";
    }
}
