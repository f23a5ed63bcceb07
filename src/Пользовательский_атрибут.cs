/*
 * A user-defined name/value pair that notifies bound views whenever either string is assigned.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MViewer
{
    [Serializable]
    public class Пользовательский_атрибут: INotifyPropertyChanged
    {
        /// <summary>Название атрибута пользователя</summary>
        private string название_атрибута;

        /// <summary>Значение атрибута пользователя</summary>
        private string значение_атрибута;

        /// <summary>
        /// XmlAttribute makes XmlSerializer write both values as attributes of the element rather
        /// than as child elements. The setters notify on every assignment, equal or not.
        /// </summary>
        [XmlAttribute]
        public string Название_атрибута
        {
            get { return название_атрибута; }
            set
            {
                название_атрибута = value;
                NotifyPropertyChanged(nameof(Название_атрибута));
            }
        }

        [XmlAttribute]
        public string Значение_атрибута
        {
            get { return значение_атрибута; }
            set
            {
                значение_атрибута = value;
                NotifyPropertyChanged(nameof(Значение_атрибута));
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
