/*
 * Models one node of the code editor's file tree: either a folder with child nodes in Файлы, or a
 * file with code text. It raises PropertyChanged so a bound tree can follow changes. Selecting a
 * node makes it the editor model's current file, deselects the previous current file and expands
 * every ancestor reached through Предыдущий_элемент. Collapsing a node collapses its children, and
 * renaming it rewrites its Путь and the paths of all its descendants.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MViewer.Классы.Редактор_кода
{
    [Serializable]
    public class Файл_кода : INotifyPropertyChanged
    {
        private bool isSelected;
        private bool isExpanded;
        private string наименование;
        [XmlIgnore] private Файл_кода предыдущий_элемент;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                if (isSelected)
                {
                    var модель = MViewer.Классы.Приложение.Данные.Модель_редактора_кода;
                    if (модель != null)
                    {
                        // Deselecting the old file goes through its setter, where the false branch
                        // only updates the flag and notifies.
                        if (модель.Текущий_файл is { } текущий && !ReferenceEquals(текущий, this)) текущий.IsSelected = false;
                        модель.Текущий_файл = this;
                        Раскрыть_предыдущие_элементы(this);
                    }
                }
                NotifyPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (value == isExpanded) return;
                // Each child's own setter collapses its children in turn, so the whole subtree
                // closes.
                if (!value) Закрыть_дочерние_элементы(Файлы);
                isExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        public string Наименование
        {
            get => наименование;
            set
            {
                наименование = value;
                // Replaces only the last backslash-separated segment. Renaming "Проект\Старое" to
                // "Новое" gives "Проект\Новое", and a child "a.cs" then becomes
                // "Проект\Новое\a.cs".
                if (!string.IsNullOrWhiteSpace(Путь) && Путь.Contains("\\"))
                    Путь = Путь.Remove(Путь.LastIndexOf("\\") + 1) + наименование;
                Изменить_пути_дочерних_элементов();
                NotifyPropertyChanged("Наименование");
            }
        }

        /// <summary>
        /// The parent link is left out of XML serialization, so after deserialization it is null
        /// until it is set again.
        /// </summary>
        [XmlIgnore]
        public Файл_кода Предыдущий_элемент
        {
            get => предыдущий_элемент;
            set
            {
                предыдущий_элемент = value;
                NotifyPropertyChanged("Предыдущий_элемент");
            }
        }

        public bool Папка { get; set; }
        public string Путь { get; set; }
        public string Текст_кода { get; set; }
        public string Компилируемый_код { get; set; }
        public ObservableCollection<Файл_кода> Файлы { get; set; }

        private void Раскрыть_предыдущие_элементы(Файл_кода текущий_элемент)
        {
            var предыдущий = текущий_элемент?.Предыдущий_элемент;
            if (предыдущий == null) return;
            предыдущий.IsExpanded = true;
            Раскрыть_предыдущие_элементы(предыдущий);
        }

        private void Закрыть_дочерние_элементы(ObservableCollection<Файл_кода> элементы)
        {
            if (элементы == null || элементы.Count == 0) return;
            foreach (var f in элементы)
                if (f != null)
                    f.IsExpanded = false;
        }

        public void Изменить_пути_дочерних_элементов()
        {
            if (Файлы != null && Файлы.Count > 0)
                foreach (var файл in Файлы)
                    if (файл != null)
                    {
                        // A null Путь on this node gives child paths that start with a backslash.
                        файл.Путь = Путь + "\\" + файл.Наименование;
                        файл.Изменить_пути_дочерних_элементов();
                    }
        }

        public Файл_кода()
        {
            // This runs while Файлы is still null, which Изменить_пути_дочерних_элементов allows.
            Наименование = "";
            Текст_кода = "";
            Компилируемый_код = "";
            Папка = true;
            Файлы = [];
        }

        public Файл_кода(string имя, bool папка, Файл_кода предыдущий_элемент)
        {
            // The name is set before Путь, so the setter sees no path yet. A node without a parent
            // keeps a null Путь.
            Наименование = имя;
            Текст_кода = "";
            Папка = папка;
            if (Папка) Файлы = [];
            if (предыдущий_элемент == null) return;
            Предыдущий_элемент = предыдущий_элемент;
            Путь = предыдущий_элемент.Путь + "\\" + имя;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
