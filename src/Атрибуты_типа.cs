/*
 * Abstract root of the attribute hierarchy: it owns the list of user-defined name/value attributes
 * and the change notification used by every subclass. The XmlInclude list names the concrete
 * subclasses so XmlSerializer can write and read them through a base-typed reference.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using static MViewer.Классы.Приложение.Данные;

namespace MViewer
{
    /// <summary>Базовый атрибутивный класс моделирующий иерархию атрибутов</summary>
    [XmlInclude(typeof(Атрибуты_устройства))]
    [XmlInclude(typeof(Атрибуты_файла))]
    [XmlInclude(typeof(Атрибуты_интерфейса))]
    [XmlInclude(typeof(Атрибуты_BLE))]
    [XmlInclude(typeof(Атрибуты_CAN))]
    [XmlInclude(typeof(Атрибуты_Ethernet))]
    [XmlInclude(typeof(Атрибуты_RS_485))]
    public abstract class Атрибуты_типа : INotifyPropertyChanged
    {
        /// <summary>
        /// Replacing the collection raises a notification here. Adding or removing items is
        /// reported by the ObservableCollection itself.
        /// </summary>
        private ObservableCollection<Пользовательский_атрибут> _пользовательские_атрибуты;
        /// <summary>Список атрибутов пользователя</summary>
		public ObservableCollection<Пользовательский_атрибут> Пользовательские_атрибуты
        {
            get { return _пользовательские_атрибуты; }
            set
            {
                _пользовательские_атрибуты = value;
                NotifyPropertyChanged(nameof(Пользовательские_атрибуты));
            }
        }
        protected Атрибуты_типа()
        {
            // Пока открывается проект не делаем.
            // Чтобы не перетерлась информация восстанавливаемая из проекта.
            if (!Состояние_приложения.Открытие_сохранение_проекта)
            {
                // Outside project loading, each new instance starts with an empty list. During
                // loading the list stays null until it is assigned.
                Пользовательские_атрибуты = new ObservableCollection<Пользовательский_атрибут>();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
