using System;
using System.Collections.ObjectModel;

namespace MViewer.Классы.Карта_сети
{
    /// <summary>
    /// Класс коллекции элементов типа "Элемент_дерева_карты"
    /// </summary>
    [Serializable()]
    public class Коллекция_элементов_карты : ObservableCollection<Элемент_дерева_карты>
    {
        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public Коллекция_элементов_карты() { }
    }
}
