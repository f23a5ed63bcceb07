using static MViewer.Классы.Приложение.Данные;
using System;
using System.Xml.Serialization;

namespace MViewer
{
    /// <summary>
    /// Дополнительные атрибуты интерфейса подключения.
    /// </summary>
    [XmlInclude(typeof(Атрибуты_BLE))]
    [XmlInclude(typeof(Атрибуты_CAN))]
    [XmlInclude(typeof(Атрибуты_Ethernet))]
    [XmlInclude(typeof(Атрибуты_RS_485))]
    public abstract class Атрибуты_интерфейса : Атрибуты_типа
    {
		/// <summary>Скорость кома</summary>
		private string скорость_COM;
		/// <summary>Максимальное количество байт в посылке</summary>
		private UInt16 максимум_байт_в_посылке;

        /// <summary>Скорость COM</summary>
        public string Cкорость_COM
        {
            get { return скорость_COM; }
            set
            {
                скорость_COM = value;
                NotifyPropertyChanged(nameof(Cкорость_COM));
            }
        }
		/// <summary>Количеств байт в проссылке при обмене по интерфейсу</summary>
		public UInt16 Максимум_байт_в_посылке
        {
            get { return максимум_байт_в_посылке; }
            set
            {
                максимум_байт_в_посылке = value;
                NotifyPropertyChanged(nameof(Максимум_байт_в_посылке));
            }
        }

        /// <summary>
        /// Runs after the base constructor, so the user attribute list already exists when a new
        /// object is made.
        /// </summary>
        protected Атрибуты_интерфейса()
        {
            // Предустанавливаем параметры.
            // (только если создается параметр нового устройства)
            if (!Состояние_приложения.Открытие_сохранение_проекта)
            {
                // The default 115200 is set only for new objects; a loaded project keeps its saved
                // rate.
                Cкорость_COM = "115200";
            }
        }
    }
}
