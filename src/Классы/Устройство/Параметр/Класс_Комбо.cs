/*
 * Holds a combo-box style choice: a list of string items, the current item text and a short index.
 * Each property raises a change notification through ReactiveUI, so bound views update.
 */
using System.Collections.ObjectModel;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace MViewer.Классы.Устройство.Параметр
{
    [System.Serializable]
    public class Класс_Комбо : ReactiveObject
    {
        public Класс_Комбо()
        {
            Элементы = new ObservableCollection<string>();
            Текущий_элемент = string.Empty;
        }

        [Reactive]
        public short Отмеченный
        {
            get;
            set;
        }

        [Reactive]
        public string Текущий_элемент
        {
            get;
            set;
        }

        [Reactive]
        public ObservableCollection<string> Элементы
        {
            get;
            set;
        }

        /// <summary>
        /// Lets the combo be used wherever a string is expected, yielding the current item text.
        /// </summary>
        public static implicit operator string(Класс_Комбо classCombo)
        {
            return classCombo.Текущий_элемент;
        }
    }
}
