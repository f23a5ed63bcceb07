/*
 * Holds the IP address and port of an Ethernet connection as plain strings, with no parsing or
 * validation. Each setter stores the value and raises a change notification, even when the value
 * is the same.
 */
using System.Xml.Serialization;

namespace MViewer
{
    /// <summary>
    /// Класс обработки Ethernet интерфейса.
    /// </summary>
    public class Атрибуты_Ethernet : Атрибуты_интерфейса
    {
        /// <summary>IP адрес устройств</summary>
        private string ip;
        /// <summary>Порт подключения</summary>
        private string порт;

        public string IP
        {
            get => ip;
            set
            {
                ip = value;
                NotifyPropertyChanged(nameof(IP));
            }
        }
        public string Порт
        {
            get => порт;
            set
            {
                порт = value;
                NotifyPropertyChanged(nameof(Порт));
            }
        }
    }
}
