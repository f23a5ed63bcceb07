using static MViewer.Классы.Приложение.Данные;
using System.Xml.Serialization;

namespace MViewer
{
    /// <summary>
    /// Класс обработки CAN интерфейса.
    /// </summary>
    public class Атрибуты_CAN : Атрибуты_интерфейса
    {
		/// <summary>Идентификатор ответа</summary>
		private string id_Ответа;
		/// <summary>Идентификатор запроса</summary>
		private string id_Запроса;
		/// <summary>Скорость CAN</summary>
		private string скорость_CAN;

        /// <summary>Идентификатор ответа</summary>
        public string ID_Ответа
        {
            // The identifiers are text; how they are parsed is left to the code that uses them.
            get { return id_Ответа; }
            set
            {
                id_Ответа = value;
                NotifyPropertyChanged(nameof(ID_Ответа));
            }
        }

        /// <summary>Идентификатор запроса</summary>
        public string ID_Запроса
        {
            get { return id_Запроса; }
            set
            {
                id_Запроса = value;
                NotifyPropertyChanged(nameof(ID_Запроса));
            }
        }

        /// <summary>Скорость CAN</summary>
        public string Cкорость_CAN
        {
            get { return скорость_CAN; }
            set
            {
                скорость_CAN = value;
                NotifyPropertyChanged(nameof(Cкорость_CAN));
            }
        }

        /// <summary>
        /// The base constructors run first and set the COM rate and the attribute list, then this
        /// sets the CAN rate.
        /// </summary>
        public Атрибуты_CAN() : base()
        {
            // Пока открывается проект не делаем.
            // Чтобы не перетерлась информация восстанавливаемая из проекта.
            if (!Состояние_приложения.Открытие_сохранение_проекта)
            {
                // The default "500" is applied only outside project loading, so a saved value is
                // not overwritten.
                Cкорость_CAN = "500";
            }
        }
    }
}
