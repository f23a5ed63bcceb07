/*
 * Base for tree items that tracks selection and expansion and reports changes through
 * INotifyPropertyChanged so bound tree views update. All four properties are marked XmlIgnore, so
 * XML serialization of a derived item writes none of them.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MViewer
{
    /// <summary>Базовый элемент дерева с признаками выделения и раскрытия.</summary>
    public class TreeViewItemBase : INotifyPropertyChanged
    {
        private bool isSelected;
        private bool isExpanded;

        [XmlIgnore]
        public Guid Id { get; set; }

        [XmlIgnore]
        public Guid ParentId { get; set; }

        [XmlIgnore]
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Returning early on an equal value means a notification is raised only on a real
                // change, which avoids redundant refreshes from two-way bindings.
                if (value == isSelected) return;
                isSelected = value;
                NotifyPropertyChanged(nameof(IsSelected));
            }
        }

        [XmlIgnore]
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value == isExpanded) return;
                isExpanded = value;
                NotifyPropertyChanged(nameof(IsExpanded));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            // The event is raised only when something has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
