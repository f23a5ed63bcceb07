/*
 * VT_ view tokens; ParameterConfig treats String, Union, Ip and Mac each like the macro of the
 * same name when it picks a type.
 */
namespace MViewer.Конструктор.Models
{
    public class ViewType
    {
        public const string Default = "VT_DEFAULT";
        public const string Iq = "VT_IQ";
        public const string Ip = "VT_IP";
        public const string Mac = "VT_MAC";
        public const string Union = "VT_UNION";
        public const string String = "VT_STRING";
        public const string Time = "VT_TIME";
        public const string Date = "VT_DATE";
        public const string Array = "VT_ARRAY";
    }
}
