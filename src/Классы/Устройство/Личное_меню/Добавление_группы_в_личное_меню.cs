/*
 * Holds the editable state for adding a group to a personal menu. It keeps a TreeView created up
 * front and a name that raises PropertyChanged on every assignment. Public fields hold a device
 * number and the object or device being renamed.
 */
using System.ComponentModel;
using System.Windows.Controls;
using MViewer.Base;

namespace MViewer.Классы.Устройство.Личное_меню
{
    [System.Serializable]
    public class Добавление_группы_в_личное_меню : INotifyPropertyChanged
    {
        public TreeView Дерево;
        private string название;

        public int Номер_устройства;
        public Переименовываемые_объекты Переименовываемый_объект;
        public Устройство Переименовываемое_устройство;

        public Добавление_группы_в_личное_меню()
        {
            Дерево = new TreeView();
            // Assigning through the setter makes the name start empty rather than null.
            Название = "";
        }

        public string Название
        {
            get => название;
            set
            {
                название = value;
                NotifyPropertyChanged("Название");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
