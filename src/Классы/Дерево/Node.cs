/*
 * Represents one tree-view node holding a number, a name, a tag, an optional Parameter and a child
 * collection. Setting Номер or Имя copies the value into the attached Parameter (Номер_устройства
 * and Название) when one is present, then raises a change notification. Clone builds a deep copy
 * with a fresh Id, a cloned Parameter and recursively cloned children whose ParentId points at the
 * new copy.
 */
using System;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Дерево
{
    /// <summary>
    /// Класс узла для списка TreeView
    /// </summary>
    [Serializable()]
    public class Node : TreeViewItemBase, ICloneable
    {
        private int _number;
        public int Номер
        {
            get => _number;
            set
            {
                _number = value;
                if (Параметр != null)
                {
                    Параметр.Номер_устройства = _number;
                }
                NotifyPropertyChanged(nameof(Номер));
            }
        }
        private string _name;
        /// <summary>
        /// Имя
        /// </summary>
        public string Имя
        {
            get => _name;
            set
            {
                _name = value;
                if (Параметр != null)
                {
                    Параметр.Название = value;
                }
                NotifyPropertyChanged(nameof(Имя));
            }
        }
        /// <summary>
        /// Тэг
        /// </summary>
        public string Тэг { get; set; }
        /// <summary>
        /// Параметр
        /// </summary>
        public Parameter Параметр { get; set; }
        /// <summary>
        /// Дочерние узлы
        /// </summary>
        public Нод_коллекция Nodes { get; set; }

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public Node() { }
        /// <summary>
        /// Основной конструктор
        /// </summary>
        public Node(string tag, string name)
        {
            Тэг = tag;
            Имя = name;
            // Номер and Имя are set while Параметр is still null, so these assignments write into
            // no Parameter.
            Номер = 0;
            Nodes = new Нод_коллекция();
        }
        /// <summary>
        /// Базовый конструктор
        /// </summary>
        public Node(Parameter parameter)
        {
            Тэг = parameter.Тэг;
            // Имя and Номер are assigned before Параметр, so the parameter's Название is not
            // rewritten and its Номер_устройства is not reset to 0; only the node's own number
            // becomes 0.
            Имя = parameter.Название;
            Номер = 0;
            Nodes = new Нод_коллекция();
            Параметр = parameter;
        }
        /// <summary>
        /// Копирование
        /// </summary>
        public object Clone()
        {
            // Initializer assignments run in order, so Номер and Имя are set before Параметр and
            // do not push into the cloned Parameter, which keeps its own copied values.
            Node clone = new Node
            {
                Id = Guid.NewGuid(),
                Номер = Номер,
                Имя = Имя,
                Тэг = Тэг,
                Параметр = (Параметр != null) ? (Parameter)Параметр.Clone() : null,
                Nodes = new Нод_коллекция()
            };
            // A node made with the parameterless constructor has null Nodes; its clone still gets
            // an empty collection.
            if (Nodes != null)
            {
                foreach (Node узел in Nodes)
                {
                    Node копия_узла = (Node)узел.Clone();
                    копия_узла.ParentId = clone.Id;
                    clone.Nodes.Add(копия_узла);
                }
            }
            return clone;
        }
    }
}
