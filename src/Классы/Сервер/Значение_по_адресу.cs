/*
 * Address and value pair for one read request, starting as a placeholder.
 */
namespace MViewer.Классы.Сервер
{
    public class Значение_по_адресу
    {
        public string Адрес;
        public string Значение;
    }
}
