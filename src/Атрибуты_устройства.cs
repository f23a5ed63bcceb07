/*
 * Holds a connected device's identification as strings: software, boot loader and module versions,
 * device ID, decimal number and firmware file name. Every setter stores the value and raises a
 * change notification through the base class, with no equality check or validation. User
 * attributes come from the base class. Serialization writes these values under the property names,
 * not the field names.
 */
namespace MViewer
{
    /// <summary>
    /// No constructor is declared, so the base constructor alone decides whether the user attribute
    /// list starts empty.
    /// </summary>
    public class Атрибуты_устройства : Атрибуты_типа
    {
		/// <summary>Версия программного обеспечения</summary>
		private string _версия_подключенного_устройства;
		/// <summary>Версия загрузчика устройства</summary>
		private string _версия_подключенной_обертки;
		/// <summary>Идентификатор устройства</summary>
		private string id_устройства;
		/// <summary>Версия подключенного эксплуатационного программного обеспечения</summary>
		private string _версия_эксплуатационного_ПО;
		/// <summary>Децимальный номер</summary>
		private string децимальный_номер;
        /// <summary>Имя файла прошивки</summary>
        private string _имя_файла_прошивки;

        /// <summary>Подключенная версия модуля</summary>
        public string Версия_ПО
        {
            // Backing field names do not follow the property names: Версия_ПО uses
            // _версия_подключенного_устройства, Версия_бута uses _версия_подключенной_обертки and
            // Версия_модуля uses _версия_эксплуатационного_ПО. Rename with care.
            get { return _версия_подключенного_устройства; }
            set
            {
                _версия_подключенного_устройства = value;
                NotifyPropertyChanged(nameof(Версия_ПО));
            }
        }

        /// <summary>Подключенная версия загрузчика</summary>
        public string Версия_бута
        {
            get
            {
                return _версия_подключенной_обертки;
            }
            set
            {
                _версия_подключенной_обертки = value;
                NotifyPropertyChanged(nameof(Версия_бута));
            }
        }

        /// <summary>Идентификатор устройства</summary>
        public string ID_устройства
        {
            get { return id_устройства; }
            set
            {
                id_устройства = value;
                NotifyPropertyChanged(nameof(ID_устройства));
            }
        }

        /// <summary>Подключенная версия эксплуатационного ПО</summary>
        public string Версия_модуля
        {
            get { return _версия_эксплуатационного_ПО; }
            set
            {
                _версия_эксплуатационного_ПО = value;
                NotifyPropertyChanged(nameof(Версия_модуля));
            }
        }

        /// <summary>Децимальный номер</summary>
        public string Децимальный_номер
        {
            get { return децимальный_номер; }
            set
            {
                децимальный_номер = value;
                NotifyPropertyChanged(nameof(Децимальный_номер));
            }
        }

        /// <summary>Имя файла прошивки</summary>
        public string Имя_файла_прошивки
        {
            // This setter only stores the name; unlike Атрибуты_файла.Путь_к_файлу, it does not
            // touch the file system.
            get { return _имя_файла_прошивки; }
            set
            {
                _имя_файла_прошивки = value;
                NotifyPropertyChanged(nameof(Имя_файла_прошивки));
            }
        }
    }
}
