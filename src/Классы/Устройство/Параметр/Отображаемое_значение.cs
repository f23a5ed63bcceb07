/*
 * View model pairing two combo choices, a value and a format. Each is exposed as a property that
 * raises a change notification when it is replaced by a different instance.
 */
using System.Collections.ObjectModel;
using MViewer.Base;
using ReactiveUI;

namespace MViewer.Классы.Устройство.Параметр
{
    [System.Serializable]
    public class Отображаемое_значение : ViewModelBase
    {
        #region Fields

        private Класс_Комбо _format;

        private Класс_Комбо _value;

        #endregion

        #region Constructor

        public Отображаемое_значение()
        {
            // The value starts with Отмеченный at -1, while the format keeps the default of 0.
            Значение = new Класс_Комбо { Текущий_элемент = "", Элементы = new ObservableCollection<string>(), Отмеченный = -1 };
            Формат = new Класс_Комбо { Текущий_элемент = "", Элементы = new ObservableCollection<string>() };
        }

        #endregion

        #region Properties

        public Класс_Комбо Формат
        {
            get { return _format; }
            set
            {
                // Because this is a reference comparison, reassigning the same instance raises
                // nothing; edits inside the combo notify through the combo's own properties
                // instead.
                if (!object.ReferenceEquals(_format, value))
                {
                    _format = value;
                    this.RaisePropertyChanged(nameof(Формат));
                }
            }
        }

        public Класс_Комбо Значение
        {
            get { return _value; }
            set
            {
                if (!object.ReferenceEquals(_value, value))
                {
                    _value = value;
                    this.RaisePropertyChanged(nameof(Значение));
                }
            }
        }

        #endregion
    }
}
