/*
 * Represents one oscilloscope case: an ordered list of line names, up to six graph lines in
 * default colours, a case number and a decimation. Название_1 to Название_6 read and write single
 * entries of that list and refresh the comma-joined case name, while LineNames exposes the list
 * itself. Changing the case number or the decimation also marks the application's buffer settings
 * as not written, when application state exists.
 */
using MViewer.Классы.Приложение;
using MViewer.Классы.График;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

namespace MViewer.Классы.Осциллограф
{
    /// <summary>
    /// Класс стенда
    /// </summary>
    [Serializable]
    public class Класс_кейса : INotifyPropertyChanged
    {
        /// <summary>
        /// Цвета линии по умолчанию
        /// </summary>
        public static List<Color> DefaultColors = new List<Color>()
        {
            Colors.Yellow,
            Colors.DeepSkyBlue,
            Colors.Orchid,
            Colors.Lime,
            Colors.DarkSlateBlue,
            Colors.DarkSeaGreen
        };

        /// <summary>
        /// Creates a case with no names, and Линии_кейсов stays null until assigned, so
        /// ContinuousUpdating cannot be used on such an instance.
        /// </summary>
        public Класс_кейса()
        {
            _decimation = 1;
        }
        /// <summary>
        /// Конструктор стенда
        /// </summary>
        /// <param name="caseNumber">Номер кейса</param>
        /// <param name="lineNames">Названия линий графиков</param>
        public Класс_кейса(short caseNumber, List<String> lineNames)
        {
            _caseNumber = caseNumber;
            _decimation = 1;
            // The given list is stored by reference, so later edits made by the caller or through
            // the name properties affect both.
            _lineNames = lineNames;
            //массив линий графиков
            Линии_кейсов = new List<Класс_линии_графика>();
            //цикл для создания линий графиков
            for (int i = 0; i < lineNames.Count && i < 6; i++)
            {
                // At most six lines are created, one per default colour in order. Names beyond the
                // sixth get no line but still appear in the case name.
                Линии_кейсов.Add(new Класс_линии_графика(DefaultColors[i]));
            }
        }
        /// <summary>
        /// Децимация
        /// </summary>
        private short _decimation;
        public short Децимация
        {
            get { return _decimation; }
            set
            {
                _decimation = value;
                NotifyPropertyChanged("Децимация");
                // Marks the buffer settings as not written, but only when the shared application
                // state exists.
                if (Данные.Состояние_приложения != null)
                {
                    Данные.Состояние_приложения.Настройки_буфера_записаны = false;
                }
            }
        }
        [XmlIgnore]
        public String Название_1
        {
            // Returns an empty string when the list is too short, whereas the setter needs that
            // entry to exist already. Only this property's change is notified, not Название_кейса.
            get { return (_lineNames.Count >= 1) ? _lineNames[0] : string.Empty; }
            set
            {
                _lineNames[0] = value;
                UpdateCaseName();
                NotifyPropertyChanged("Название_1");
            }
        }
        [XmlIgnore]
        public String Название_2
        {
            get { return (_lineNames.Count >= 2) ? _lineNames[1] : string.Empty; }
            set
            {
                _lineNames[1] = value;
                UpdateCaseName();
                NotifyPropertyChanged("Название_2");
            }
        }
        [XmlIgnore]
        public String Название_3
        {
            get { return (_lineNames.Count >= 3) ? _lineNames[2] : string.Empty; }
            set
            {
                _lineNames[2] = value;
                UpdateCaseName();
                NotifyPropertyChanged("Название_3");
            }
        }
        [XmlIgnore] public String Название_4
        {
            get { return (_lineNames.Count >= 4) ? _lineNames[3] : string.Empty; }
            set
            {
                _lineNames[3] = value;
                UpdateCaseName();
                NotifyPropertyChanged("Название_4");
            }
        }
        [XmlIgnore] public String Название_5
        {
            get { return (_lineNames.Count >= 5) ? _lineNames[4] : string.Empty; }
            set
            {
                _lineNames[4] = value;
                UpdateCaseName();
                NotifyPropertyChanged("Название_5");
            }
        }
        [XmlIgnore] public String Название_6
        {
            get { return (_lineNames.Count >= 6) ? _lineNames[5] : string.Empty; }
            set
            {
                _lineNames[5] = value;
                UpdateCaseName();
                NotifyPropertyChanged("Название_6");
            }
        }

        /// <summary>
        /// Unlike the single-name properties, this is not XmlIgnore. Replacing the list neither
        /// notifies nor recomputes the case name, though Название_кейса recomputes it on every
        /// read.
        /// </summary>
        private List<string> _lineNames = new List<string>();
        public List<String> LineNames
        {
            get
            {
                return _lineNames;
            }
            set
            {
                _lineNames = value;
            }
        }
        private short _caseNumber;
        public short Номер_кейса
        {
            get { return _caseNumber; }
            set
            {
                _caseNumber = value;
                NotifyPropertyChanged("Номер_кейса");
                if (Данные.Состояние_приложения != null)
                {
                    Данные.Состояние_приложения.Настройки_буфера_записаны = false;
                }
            }
        }
        private string _caseName;
        [XmlIgnore] public String Название_кейса
        {
            get
            {
                // The name is recomputed from the line names on every read, so a value assigned
                // through the setter is overwritten at the next read.
                UpdateCaseName();
                return _caseName;
            }
            set
            {
                _caseName = value;
                NotifyPropertyChanged("Название_кейса");
            }
        }
        [XmlIgnore] public Boolean ContinuousUpdating
        {
            // Reports only the first line's setting, and First() throws when there are no lines.
            // The setter applies the value to every line.
            get { return Линии_кейсов.First().Непрерывно; }
            set
            {
                foreach (Класс_линии_графика line in Линии_кейсов)
                {
                    line.Непрерывно = value;
                }
                NotifyPropertyChanged("ContinuousUpdating");
            }
        }

        private void UpdateCaseName()
        {
            // Blank entries are skipped: names "U", "" and "I" give "U, I".
            _caseName = string.Join(", ", _lineNames.Where(l => l != string.Empty));
        }


        public List<Класс_линии_графика> Линии_кейсов;

        #region Интерфейс INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion Интерфейс INotifyPropertyChanged
    }
}
