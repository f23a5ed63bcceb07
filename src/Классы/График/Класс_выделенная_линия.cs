using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MViewer.Классы.График
{
    /// <summary>
    /// Класс выделенной линии графика.
    /// </summary>
    [Serializable]
    public class Класс_выделенная_линия : INotifyPropertyChanged
    {
        /// <summary>
        /// Название
        /// </summary>
        private string название;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Название
        /// </summary>
        public string Название 
        {
            get
            {
                return название;
            }
            set
            {
                название = value;

                NotifyPropertyChanged("Название");
            }
        }

        /// <summary>
        /// Оповещение графика о своих изменениях.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
