using System.Xml.Serialization;

namespace MViewer
{
    /// <summary>
    /// Класс обработки RS-485 интерфейса.
    /// </summary>
    public class Атрибуты_RS_485 : Атрибуты_интерфейса
    {
    }
}
