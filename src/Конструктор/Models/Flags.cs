/*
 * M_ flag tokens matched by substring in Options-dialect configs; Hide also makes the parameter
 * type Reserved.
 */
namespace MViewer.Конструктор.Models
{
    public class Flags
    {
        public const string Password = "M_PWP";
        public const string ReadOnly = "M_RONLY";
        public const string Memory = "M_NVM";
        public const string Ignore = "M_IGNR";
        public const string Hide = "M_HIDE";
    }
}
