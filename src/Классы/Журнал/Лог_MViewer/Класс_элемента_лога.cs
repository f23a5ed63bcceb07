/*
 * Turns one named column of log rows into an OxyPlot line series and shows or hides it on the plot
 * model shared through Данные.Модель_лога. The constructor parses the rows into Точки and merges
 * in the logging-end rows of the shared table, so the line breaks where logging stopped. Setting
 * IsChecked adds or reuses a Y axis whose Key is Идентификатор and a series whose YAxisKey matches
 * it, or removes both. That identifier is the only link between this object and its plot elements.
 * Colour and axis-distance changes are pushed to the stored axis and series, and changes end with
 * InvalidatePlot.
 */
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using LineSeries = OxyPlot.Series.LineSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

namespace MViewer.Классы.Журнал.Лог_MViewer
{
    [Serializable]
    public class Класс_элемента_лога : INotifyPropertyChanged
    {
        #region Свойства
        private Color _цвет;
        private bool _isChecked;
        private LineSeries Серия;
        private OxyPlot.Axes.LinearAxis Ось;

        /// <summary>
        /// Built from the name, the current tick count and a random number below 1000, which keeps
        /// axis keys of same-named items apart.
        /// </summary>
        public string Идентификатор;
        public string Имя { get; set; }
        /// <summary>
        /// Recolouring applies only once both axis and series exist. Before that the colour is just
        /// stored, and it is read when they are built.
        /// </summary>
        public Color Цвет
        {
            get { return _цвет; }
            set
            {
                _цвет = value;
                Перекрастить_ось_и_серию();
            }
        }
        /// <summary>
        /// Setting the current value again returns early, so nothing is added or removed twice and
        /// no notification fires.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;
                _isChecked = value;
                Добавить_удалить_после_кнопки();
                NotifyPropertyChanged("IsChecked");
            }
        }

        private double дистанция_оси;
        /// <summary>
        /// Writes through to the axis only when one is attached; Добавить_ось relies on this by
        /// assigning Ось first.
        /// </summary>
        public double Дистанция_оси { get { return дистанция_оси; } set { дистанция_оси = value; if (Ось != null) Ось.AxisDistance = дистанция_оси; } }

        private bool _нужно_обновить;
        public bool Нужно_обновить
        {
            get { return _нужно_обновить; }
            // Only true triggers a redraw; false is just stored.
            set { _нужно_обновить = value; if (_нужно_обновить == true) Обновить_график(); }
        }

        [XmlIgnore]
        public ObservableCollection<DataPoint> Точки { get; set;}
        #endregion

        #region Загрузка из лога (создание коллекцииточек)
        /// <summary>
        /// Fails on a null row, a blank date or time, or text that DateTime.TryParse rejects after
        /// the two parts are joined with a space. On failure, дата is left at default.
        /// </summary>
        private static bool Попытаться_получить_дату_лога(Строка_лога строка, out DateTime дата)
        {
            дата = default;

            return строка != null
                    && !String.IsNullOrWhiteSpace(строка.Дата)
                    && !String.IsNullOrWhiteSpace(строка.Время)
                    && DateTime.TryParse(строка.Дата + " " + строка.Время, out дата);
        }

        /// <summary>
        /// Returns the input rows plus every logging-end row from the shared table, with nulls
        /// dropped, ordered by parsed date. Rows without a valid date sort last via
        /// DateTime.MaxValue. A null or empty input is returned unchanged, so no end rows are added
        /// to an empty log.
        /// </summary>
        private static List<Строка_лога> Строки_с_разрывами(List<Строка_лога> строки)
        {
            if (строки == null || строки.Count == 0)
                return строки;

            var завершения = MViewer.Классы.Приложение.Данные.Модель_лога?.Строки_таблицы?.Where(строка => строка?.Это_завершение_логирования == true) ?? Enumerable.Empty<Строка_лога>();

            return строки
                    .Concat(завершения)
                    .Where(строка => строка != null)
                    .OrderBy(строка => Попытаться_получить_дату_лога(строка, out DateTime дата)
                        ? дата
                        : DateTime.MaxValue)
                    .ToList();
        }

        /// <summary>
        /// Rows without a valid date are skipped. A logging-end row yields a point with an
        /// undefined (NaN) Y, which OxyPlot draws as a break in the line. Other rows add a point
        /// only when Значение parses as a double under the current culture. Nothing is added while
        /// Точки is null.
        /// </summary>
        private void Заполнить_точки(List<Строка_лога> строки)
        {
            if (строки == null || строки.Count == 0)
                return;

            foreach (var строка in строки)
            {
                if (!Попытаться_получить_дату_лога(строка, out DateTime дата))
                    continue;

                if (строка.Это_завершение_логирования)
                {
                    Точки?.Add(new DataPoint(OxyPlot.Axes.DateTimeAxis.ToDouble(дата), DataPoint.Undefined.Y));
                    continue;
                }

                if (double.TryParse(строка.Значение, out double значение))
                {
                    Точки?.Add(new DataPoint(OxyPlot.Axes.DateTimeAxis.ToDouble(дата), значение));
                }
            }
        }
        /// <summary>
        /// Key ties the axis to series through YAxisKey. The axis line, tick and text colours
        /// follow Цвет.
        /// </summary>
        private OxyPlot.Axes.LinearAxis Новая_ось_модели()
        {
            return new OxyPlot.Axes.LinearAxis()
            {
                #region ось
                MajorGridlineThickness = 2,
                MinorGridlineThickness = 2,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dash,
                AxislineStyle = LineStyle.Solid,
                TickStyle = OxyPlot.Axes.TickStyle.Inside,
                StringFormat = "###########################0.###",
                #endregion
                StartPosition = 0,
                Key = Идентификатор,
                Position = OxyPlot.Axes.AxisPosition.Left,

                #region цвета
                AxislineColor = _цвет.ToOxyColor(),
                TextColor = _цвет.ToOxyColor(),
                TicklineColor = _цвет.ToOxyColor(),
                TitleColor = _цвет.ToOxyColor()
                #endregion
            };
        }

        /// <summary>
        /// An axis already carrying this key is reused, and its distance is copied straight into
        /// the field. Otherwise a new axis goes in at distance (count − 1) × 30 + 1, e.g. 61 when
        /// three axes are present. Ось is assigned before Дистанция_оси so that the setter writes
        /// the distance into the new axis.
        /// </summary>
        private void Добавить_ось()
        {
            var оси = MViewer.Классы.Приложение.Данные.Модель_лога?.Модель_графика_лога?.Axes;
            if (оси == null)
                return;
            // Сделать проверку на оси - если с таким ключом есть, то не добавлять
            // и присвоить Ось нужной найденной оси

            OxyPlot.Axes.Axis найденная_ось;
            if (оси.Count != 0)
            {
                найденная_ось = оси.FirstOrDefault(найденная => найденная != null && найденная.Key == Идентификатор);
                if (найденная_ось != null)
                {
                    Ось = (OxyPlot.Axes.LinearAxis)найденная_ось;
                    if (Ось != null)
                        дистанция_оси = Ось.AxisDistance;
                }
                else
                {
                    Ось = Новая_ось_модели();
                    Дистанция_оси = (оси.Count - 1) * 30 + 1;
                    оси.Add(Ось);
                }
            }
            else
            {
                Ось = Новая_ось_модели();
                Дистанция_оси = (оси.Count - 1) * 30 + 1;
                оси.Add(Ось);
            }
        }

        /// <summary>
        /// XAxisKey must name an axis already in the shared model. In OxyPlot's line tracker, {2}
        /// is the X value, shown as minutes, seconds and milliseconds, and {4} is the Y value.
        /// ItemsSource is Точки itself, so points added later appear after InvalidatePlot(true).
        /// </summary>
        private LineSeries Новая_серия_X()
        {
            return new LineSeries()
            {

                DataFieldX = "X",
                DataFieldY = "Y",
                YAxisKey = Идентификатор,
                XAxisKey = "Ось_X",
                TrackerFormatString = "Время: {2:mm:ss.fff} " + Environment.NewLine + Имя + ": {4:0.###}",
                ItemsSource = Точки,

                #region цвета
                Color = _цвет.ToOxyColor(),
                TextColor = _цвет.ToOxyColor()
                #endregion
            };
        }

        private void Добавить_новую_серию(ElementCollection<OxyPlot.Series.Series> серии)
        {
            if (серии == null)
                return;

            Серия = Новая_серия_X();
            серии.Add(Серия);
            Обновить_график();
        }

        /// <summary>
        /// The matching series gets this item's points as its source; the Серия field is left as it
        /// was.
        /// </summary>
        private void Привязать_точки_к_существующей_серии(ElementCollection<OxyPlot.Series.Series> серии)
        {
            if (серии?.FirstOrDefault(серия => серия is LineSeries линия && линия.YAxisKey == Идентификатор) is not LineSeries серия_X || серия_X == null)
                return;

            серия_X.ItemsSource = Точки;
            Обновить_график();
        }

        /// <summary>
        /// A new series is created only when no line series carries this key; otherwise the
        /// existing one is rebound.
        /// </summary>
        private void Добавить_серию()
        {
            var серии = MViewer.Классы.Приложение.Данные.Модель_лога?.Модель_графика_лога?.Series;
            if (серии == null)
                return;

            if (серии.Count == 0 || серии.FirstOrDefault(серия => серия is LineSeries линия && линия.YAxisKey == Идентификатор) == null)
            {
                Добавить_новую_серию(серии);
                return;
            }

            Привязать_точки_к_существующей_серии(серии);
        }

        /// <summary>
        /// Runs the same add path as checking the box, reusing any axis and series that already
        /// carry the key.
        /// </summary>
        public void Обновить_дату()
        {
            Добавить_на_график();
        }

        #endregion
        private void Добавить_на_график()
        {
            Добавить_ось();
            Добавить_серию();
        }
        /// <summary>
        /// Removes the first axis with this key and passes its distance to Декремент_дистанций_осей
        /// on the shared model.
        /// </summary>
        private bool Удалить_ось()
        {
            if (MViewer.Классы.Приложение.Данные.Модель_лога?.Модель_графика_лога?.Axes is var оси && оси != null && оси.Count > 0
                    && оси.FirstOrDefault(ось => ось != null && ось.Key == Идентификатор) is var ось && ось != null)
            {
                оси.Remove(ось);
                MViewer.Классы.Приложение.Данные.Модель_лога.Декремент_дистанций_осей(дистанция_оси);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Every non-null series is cast to LineSeries while searching, so a series of any other
        /// type in the model raises InvalidCastException.
        /// </summary>
        private bool Удалить_серию()
        {
            if (MViewer.Классы.Приложение.Данные.Модель_лога?.Модель_графика_лога?.Series is var серии && серии != null && серии.Count > 0 &&
                    серии.FirstOrDefault(серия => серия != null && ((LineSeries)серия).YAxisKey == Идентификатор) is var серия && серия != null)
            {
                серии.Remove(серия);
                return true;
            }
            return false;
        }
        /// <summary>
        /// InvalidatePlot(true) makes the model re-read item sources. Any exception is logged
        /// rather than rethrown.
        /// </summary>
        private void Обновить_график()
        {
            try
            {
                MViewer.Классы.Приложение.Данные.Модель_лога?.Модель_графика_лога?.InvalidatePlot(true);
            }
            catch (Exception ошибка)
            {
                LogService.Logger.Error(String.Format("Не удалось обновить график. Ошибка: {0}", ошибка));
            }
        }
        private void Перекрастить_ось_и_серию()
        {
            if (Ось == null || Серия == null)
                return;

            #region ось
            Ось.AxislineColor = _цвет.ToOxyColor();
            Ось.TextColor = _цвет.ToOxyColor();
            Ось.TicklineColor = _цвет.ToOxyColor();
            Ось.TitleColor = _цвет.ToOxyColor();
            #endregion

            #region серия
            Серия.Color = _цвет.ToOxyColor();
            Серия.TextColor = _цвет.ToOxyColor();
            #endregion

            #region обновить график
            Обновить_график();
            #endregion
        }
        /// <summary>
        /// Axis removal runs first and its result is stored, so both removals happen even though
        /// the || short-circuits. Нужно_обновить becomes true, and the plot redraws, when either
        /// element was removed.
        /// </summary>
        private void Удалить_с_графика()
        {
            if (MViewer.Классы.Приложение.Данные.Модель_лога?.Модель_графика_лога == null)
                return;

            var ось_удалена = Удалить_ось();

            Нужно_обновить = Удалить_серию() || ось_удалена;
        }
        /// <summary>
        /// Nothing changes while the application state is missing or a project is being opened or
        /// saved.
        /// </summary>
        private void Добавить_удалить_после_кнопки()
        {
            if (MViewer.Классы.Приложение.Данные.Состояние_приложения == null || MViewer.Классы.Приложение.Данные.Состояние_приложения.Открытие_сохранение_проекта)
                return;

            if (_isChecked == true)
            {
                Добавить_на_график();
                return;
            }
            Удалить_с_графика();
            return;
        }
        public Класс_элемента_лога() { }
        /// <summary>
        /// Точки is created before the empty-input return, so this constructor always leaves a
        /// non-null collection. Name, identifier and colour are set only when rows exist, and the
        /// last two only when the shared model provides its random generator. The colour goes
        /// through Цвет, but with no axis or series yet it is only stored.
        /// </summary>
        public Класс_элемента_лога(string название, List<Строка_лога> строки)
        {
            Точки = new ObservableCollection<DataPoint>();
            if (строки == null || строки.Count == 0)
                return;

            Имя = название;
            Заполнить_точки(Строки_с_разрывами(строки));

            var рандом = MViewer.Классы.Приложение.Данные.Модель_лога?.рандом;
            if (рандом != null)
            {
                Идентификатор = название + DateTime.Now.Ticks.ToString() + рандом.Next(1000).ToString();
                Цвет = Color.FromRgb((byte)рандом.Next(256), (byte)рандом.Next(256), (byte)рандом.Next(256));
            }
        }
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
    }
}
