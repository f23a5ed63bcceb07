/*
 * Holds one row of a device event log as a bindable object: every setter except Тип_события raises
 * PropertyChanged, and several setters also rewrite related state. Тип_события and Индекс_события
 * mirror each other as the same byte value. Each assigns the other only when they differ, so the
 * pair settles after one round trip. Changing the type rewrites Значение.Текущий_элемент based on
 * the new type and, for bit/numeric switches, the old one. The Время and Миллисекунды setters
 * refresh that text too while the type is Таймер. All of these paths return early while Значение
 * is null, so it has to be assigned first for any text to be written.
 */
using MViewer.Классы.Устройство.Параметр;
using System;
using System.ComponentModel;
using System.Windows;
using Newtonsoft.Json;

namespace MViewer.Классы.Журнал.Журнал_устройства
{
    [Serializable]
    public class Класс_события : INotifyPropertyChanged
    {
        #region NotifyPropertyChanger
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion


        private byte id;
        /// <summary>
        /// Also sets the grid text ID_устройства, e.g. 7 gives "ID  7" with two spaces.
        /// </summary>
        public byte ID
        {
            get { return id; }
            set
            {

                id = value;
                ID_устройства = "ID  " + id.ToString();
                NotifyPropertyChanged("ID");
            }
        }

        private TimeSpan время;
        public TimeSpan Время
        {
            get { return время; }
            set
            {
                время = value;
                #region если тип события  Таймер, то  "Значение_и_формат"  = время
                Установить_значение_события_Время();
                #endregion
                NotifyPropertyChanged("Время");
            }
        }
        private bool совместно;
        /// <summary>
        /// A true value is ignored while the type is Таймер or has underlying value 0, so the field
        /// keeps its previous value. False is always stored, and the notification fires in both
        /// cases.
        /// </summary>
        public bool Совместно
        {
            get { return совместно; }
            set
            {
                /* если событие  - таймер, то совместно = нет
                 * */
                if (!(value == true && (тип_события == Типы_событий.Таймер || (byte)тип_события == 0)))
                    совместно = value;
                NotifyPropertyChanged("Совместно");
            }
        }
        private UInt32 миллисекунды;
        public UInt32 Миллисекунды
        {
            get { return миллисекунды; }
            set
            {
                миллисекунды = value;
                #region если тип события  Таймер, то  "Значение_и_формат"  = время.мс
                Установить_значение_события_Время();
                #endregion
                NotifyPropertyChanged("Миллисекунды");
            }
        }
        private int индекс_события;
        /// <summary>
        /// The index is cast to byte before comparing and converting, so only its low byte picks
        /// the type. Setting 258 selects the type with value 2, and the type setter then writes the
        /// index back as 2. The inequality check ends that mutual assignment.
        /// </summary>
        public int Индекс_события
        {
            get { return индекс_события; }
            set
            {
                индекс_события = value;
                if ((byte)тип_события != (byte)индекс_события)
                    Тип_события = (Типы_событий)(byte)индекс_события;
                NotifyPropertyChanged("Индекс_события");
            }
        }


        #region Индикаторы для грида
        private string id_устройства;
        public string ID_устройства
        {
            get { return id_устройства; }
            set
            {
                id_устройства = value;
                NotifyPropertyChanged("ID_устройства");
            }
        }

        private int номер_устройства;
        public int Номер_устройства
        {
            get { return номер_устройства; }
            set
            {
                номер_устройства = value;
                NotifyPropertyChanged("Номер_устройства");
            }
        }


        private Visibility первая_строка;
        public Visibility Первая_строка
        {
            get { return первая_строка; }
            set
            {
                первая_строка = value;
                NotifyPropertyChanged("Первая_строка");
            }
        }
        private Типы_событий тип_события;
        /// <summary>
        /// The bit and numeric classes of the old type are taken before the field is overwritten,
        /// because the value-rewriting step needs both classes and the old type is gone afterwards.
        /// No notification is raised under this property's own name; listeners see the change
        /// through Индекс_события when the index differs.
        /// </summary>
        public Типы_событий Тип_события
        {
            get { return тип_события; }
            set
            {
                bool предыдущее_битовое = текущее_предыдущее_битовое(тип_события);
                bool текущее_битовое = текущее_предыдущее_битовое(value);
                bool предыдущее_числовое = текущее_предыдущее_числовое(тип_события);
                bool текущее_числовое = текущее_предыдущее_числовое(value);


                тип_события = value;
                if (индекс_события != (byte)тип_события)
                    Индекс_события = (byte)тип_события;

                Значения_параметра_события_от_типа_события(предыдущее_битовое, текущее_битовое, предыдущее_числовое, текущее_числовое);
            }
        }
        private Parameter параметр_события;
        public Parameter Параметр_события
        {
            get { return параметр_события; }
            set
            {
                параметр_события = value;
                NotifyPropertyChanged("Параметр_события");
            }
        }

        private bool редактирование_уровня;
        /// <summary>
        /// Для скрытия текст блоков и открытия комбобоксов и редактируемых комбобоксов
        /// </summary>
        public bool Редактирование_уровня
        {
            get { return редактирование_уровня; }
            set
            {
                редактирование_уровня = value;
                NotifyPropertyChanged("Редактирование_уровня");
            }
        }

        private string название_устройства;
        public string Название_устройства
        {
            get { return название_устройства; }
            set
            {
                название_устройства = value;
                NotifyPropertyChanged("Название_устройства");
            }
        }
        public string Подсказка { get; set; }
        public Класс_Комбо Значение { get; set; }

        private string номер_строки;
        public string Номер_строки
        {
            get { return номер_строки; }
            set
            {
                номер_строки = value;
                NotifyPropertyChanged("Номер_строки");
            }
        }

        /// <summary>
        /// Empty for a timer event; otherwise the size with a unit, e.g. 4 gives "4 byte".
        /// </summary>
        public string Размер_параметра_строка
        {
            get
            {
                string размер = Тип_события == Типы_событий.Таймер ? string.Empty : String.Format("{0} byte", размер_параметра);
                return размер;
            }
        }
        private UInt16 размер_параметра;
        public UInt16 Размер_параметра
        {
            get { return размер_параметра; }
            set
            {
                размер_параметра = value;
                NotifyPropertyChanged("Размер_параметра");
            }
        }
        #endregion

        #region  Методы
        /// <summary>
        /// True only for the three bit-type events.
        /// </summary>
        private bool текущее_предыдущее_битовое(Типы_событий _тип_события)
        {
            return _тип_события == Типы_событий.Бит_0 || _тип_события == Типы_событий.Бит_1 || _тип_события == Типы_событий.Любое_изменение_бита;
        }
        /// <summary>
        /// True only for Равно, Не_равно, По_фронту and По_спаду.
        /// </summary>
        private bool текущее_предыдущее_числовое(Типы_событий _тип_события)
        {
            return _тип_события == Типы_событий.Равно || _тип_события == Типы_событий.Не_равно || _тип_события == Типы_событий.По_фронту || _тип_события == Типы_событий.По_спаду;
        }

        #region Значение_и_формат
        /// <summary>
        /// A timer event cannot be combined and has no parameter, so Совместно is cleared and the
        /// parameter dropped before the value text is set to the time. Clearing goes through the
        /// Совместно setter, which always accepts false.
        /// </summary>
        private void Значение_параметра_от_события_типа_Таймер()
        {
            Совместно = false;
            Параметр_события = null;
            if (Значение != null)
                Значение.Текущий_элемент = Время.ToString() + (Время.ToString().Contains(".") ? "" : "." + Миллисекунды.ToString("000"));
        }
        /// <summary>
        /// Used for types that carry no comparison value: the text is emptied and Совместно
        /// cleared.
        /// </summary>
        private void Пустое_значение_параметра()
        {
            Совместно = false;
            if (Значение != null)
                Значение.Текущий_элемент = "";
        }
        /// <summary>
        /// Only a switch between the bit and numeric classes touches the text. Bit to numeric
        /// copies the current item of the event parameter's own combo, when that chain exists.
        /// Numeric to bit empties the text. Switches within one class, or to and from any other
        /// type, leave the text as it was.
        /// </summary>
        private void Значение_параметра_от_остальных_типов_событий(bool предыдущее_битовое, bool текущее_битовое, bool предыдущее_числовое, bool текущее_числовое)
        {
            if (Значение == null)
                return;

            if (предыдущее_битовое & текущее_числовое)
            {
                if (параметр_события?.Значение_и_формат?.Значение is { } комбо)
                {
                    Значение.Текущий_элемент = комбо.Текущий_элемент;
                    return;
                }
            }
            if (предыдущее_числовое & текущее_битовое)
                Значение.Текущий_элемент = "";
        }

        /// <summary>
        /// Dispatch is on the new type already stored in the field; the four flags describe the
        /// transition and are used only by the default branch.
        /// </summary>
        private void Значения_параметра_события_от_типа_события(bool предыдущее_битовое, bool текущее_битовое, bool предыдущее_числовое, bool текущее_числовое)
        {
            if (Значение == null)
                return;

            switch (тип_события)
            {
                case Типы_событий.Таймер:
                    Значение_параметра_от_события_типа_Таймер();
                    break;
                case Типы_событий.Отсутствует:
                case Типы_событий.Любое_изменение:
                case Типы_событий.Id:
                case Типы_событий.Addr:
                case Типы_событий.Val:
                    Пустое_значение_параметра();
                    break;
                default:
                    Значение_параметра_от_остальных_типов_событий(предыдущее_битовое, текущее_битовое, предыдущее_числовое, текущее_числовое);
                    break;
            }
        }
        /// <summary>
        /// Adds milliseconds only when the time text has no fractional part; e.g. 00:00:05 with 7
        /// ms gives "00:00:05.007". This format pads to three digits, as the timer switch above
        /// does.
        /// </summary>
        private void Установить_значение_события_Время()
        {
            // TimeSpan.ToString also puts a dot after a day count, so an interval of a day or
            // more, e.g. "1.02:03:04", gets no milliseconds appended.
            if (тип_события == Типы_событий.Таймер && Значение != null)
                Значение.Текущий_элемент = Время.ToString() + (Время.ToString().Contains(".") ? "" : "." + Миллисекунды.ToString("000"));
        }
        #endregion

        #endregion

        #region Constructors
        public Класс_события() { }
        #endregion
    }
}
