using System;
using System.Collections.ObjectModel;

namespace MViewer.Классы.Дерево
{
    /// <summary>
    /// Класс коллекции элементов типа "Node"
    /// </summary>
    [Serializable()]
    public class Нод_коллекция : ObservableCollection<Node>
    {
        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public Нод_коллекция() { }
    }
}
