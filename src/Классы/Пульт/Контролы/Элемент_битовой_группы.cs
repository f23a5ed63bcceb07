/*
 * Holds one bindable entry of a bit group: a position, a name, whether it belongs to the group and
 * whether it is checked. Each setter raises PropertyChanged under the property's name so bound
 * controls refresh.
 */
using System;
using System.ComponentModel;

namespace MViewer.Классы.Пульт.Контролы
{
    [Serializable]
    public class Элемент_битовой_группы : INotifyPropertyChanged
    {
        int индекс;
        public int Индекс {
            get {
                return индекс;
            }
            set {
                индекс = value;
                NotifyPropertyChanged("Индекс");
            }
        }
        string имя;
        public string Имя {
            get {
                return имя;
            }
            set {
                имя = value;
                NotifyPropertyChanged("Имя");
            }
        }
        bool в_группе;
        public bool В_группе {
            get {
                return в_группе;
            }
            set {
                в_группе = value;
                NotifyPropertyChanged("В_группе");
            }
        }
        bool отмечен;
        public bool Отмечен {
            get {
                return отмечен;
            }
            set {
                отмечен = value;
                NotifyPropertyChanged("Отмечен");
            }
        }
        /// <summary>
        /// Returns a separate entry with the same four values. Handlers subscribed to
        /// PropertyChanged are not carried over.
        /// </summary>
        public Элемент_битовой_группы Копия()
        {
            return new Элемент_битовой_группы
            {
                Индекс = Индекс,
                Имя = Имя,
                В_группе = В_группе,
                Отмечен = Отмечен
            };
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if(PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
