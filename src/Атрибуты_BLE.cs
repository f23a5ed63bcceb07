/*
 * Stores the BLE settings of a device: the service name and the names of the characteristics used
 * for reading and writing. These sit beside the COM speed and packet size inherited from the
 * interface attributes. Every setter raises a change notification through the shared base method.
 */
using System.Xml.Serialization;

namespace MViewer
{
    /// <summary>
    /// Класс обработки BLE интерфейса.
    /// </summary>
    public class Атрибуты_BLE : Атрибуты_интерфейса
    {
        /// <summary>Сервис</summary>
        private string сервис;
        /// <summary>Имя характеристики чтения</summary>
        private string характеристика_чтения;
        /// <summary>Имя характеристики записи</summary>
        private string характеристика_записи;

        /// <summary>
        /// Unlike TreeViewItemBase, these setters notify even when the value is unchanged.
        /// </summary>
        public string Сервис
        {
            get => сервис;
            set
            {
                сервис = value;
                NotifyPropertyChanged(nameof(Сервис));
            }
        }
        public string Характеристика_чтения
        {
            get => характеристика_чтения;
            set
            {
                характеристика_чтения = value;
                NotifyPropertyChanged(nameof(Характеристика_чтения));
            }
        }
        public string Характеристика_записи
        {
            get => характеристика_записи;
            set
            {
                характеристика_записи = value;
                NotifyPropertyChanged(nameof(Характеристика_записи));
            }
        }
    }
}
