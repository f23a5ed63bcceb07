/*
 * Serializable state for a bulk read or write over a collection of parameters. It holds a mode
 * that notifies bound views, a total count, and a Completed event that callers raise through
 * OnCompleted.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MViewer.Классы.Устройство
{
    [Serializable]
    public class Чтение_запись_всего : INotifyPropertyChanged
    {
        private Режим_записи_чтения _mode;
        private ObservableCollection<Параметр.Parameter> _parameters;
        
        public Режим_записи_чтения Режим
        {
            get { return _mode;}
            set
            {
                // Notifies on every set, even when the mode is unchanged.
                _mode = value;
                NotifyPropertyChanged("Режим");
            }
        }

        public ObservableCollection<Параметр.Parameter> Параметры
        {
            get { return _parameters; }
            // Replacing the collection raises no change notification, so views bound to it are not
            // told of the new instance.
            set { _parameters = value; }
        }

        public int TotalCount { get; set; }
       
        /// <summary>
        /// Handlers are kept out of serialization, so a deserialized object starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<ReadWriteAllCompletedEventArgs> Completed;
        public void OnCompleted(ReadWriteAllCompletedEventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        public Чтение_запись_всего()
        {
            Режим = Режим_записи_чтения.Остановлен;
            Параметры = new ObservableCollection<Параметр.Parameter>();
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
