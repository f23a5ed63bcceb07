/*
 * Builds and maintains the OxyPlot WPF line series and Y axes that draw chart lines
 * (Класс_линии_графика). It binds series appearance to the line objects, picks point data by time
 * or against a chosen X line, adds and removes axes with stacked offsets, and pauses, resumes or
 * ends lines. The shared state is Классы.Приложение.Данные.Данные_графика (Одна_ось,
 * Относительно_времени, Индекс_линии_на_оси_X, Линии_графика) and the chart window Окно_графика;
 * most series and axis changes run under График.ChartLock. Series are matched to lines by a double
 * Tag equal to the line ID, and axes by the Key "Ось_{ID}", or "Ось_Y" when every line shares one
 * axis. The usual order is to obtain an axis first and then call Новая_Серия, which binds the
 * series and sets its data.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Устройство;
using MViewer.Классы.Приложение;
using DynamicData;
using OxyPlot;
using OxyPlot.Wpf;
using System.Windows.Media;
using OxyPlot.Axes;
using System.Linq;
using MViewer.Классы.График;
using System.Windows.Data;
using System.Collections.Generic;
using MViewer.LogService;

namespace MViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Walks the node tree depth first in pre-order. Each node is stamped with the device
        /// number and handed to Добавить_в_устройство_параметр_из_ветви before its children are
        /// visited, so parents are processed ahead of their subtrees.
        /// </summary>
        public void Перенос_параметров_из_ветвей(Классы.Дерево.Нод_коллекция Дерево,
            System.Collections.ObjectModel.ObservableCollection<Классы.Устройство.Параметр.Parameter> параметры, int номер_устройства)
        {
            // This guard also ends the recursion: a leaf whose Nodes is null or empty returns
            // here.
            if (Дерево == null || параметры == null || Дерево.Count <= 0) { return; }

            foreach (var нод in Дерево)
            {
                if (нод == null) { continue; }
                нод.Номер = номер_устройства;
                Добавить_в_устройство_параметр_из_ветви(нод, ref параметры, номер_устройства);
                Перенос_параметров_из_ветвей(нод.Nodes, параметры, номер_устройства);
            }
        }

        /// <summary>
        /// The chart window must exist before the series and axis methods below run; until then
        /// their null-conditional checks on Окно_графика make them return null or do nothing.
        /// </summary>
        private void Инициализация_окна_График()
            {
            Окно_графика = new График();
        }

        
        #region Установка значений параметров серии

        /// <summary>
        /// OneTime mode means the button caption is read once, when the binding activates, so a
        /// later change to the caption does not reach the series title.
        /// </summary>
        private static System.Windows.Data.Binding Привязка_названия_кнопки(System.Windows.Controls.Primitives.ToggleButton Кнопка)
            {
            return new System.Windows.Data.Binding
            {
                Source = Кнопка,
                Path = new System.Windows.PropertyPath(System.Windows.Controls.Primitives.ToggleButton.ContentProperty),
                Mode = System.Windows.Data.BindingMode.OneTime,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// The Мин binding adds a live input to the title. Whenever the line's Мин changes,
        /// Заголовок_линии_Convert runs again with the caption and Мин as values and the line
        /// itself as its parameter.
        /// </summary>
        private System.Windows.Data.MultiBinding Привязка_заголовка_линии_графика(Классы.График.Класс_линии_графика Линия,
            System.Windows.Controls.Primitives.ToggleButton Кнопка)
        {
            return new System.Windows.Data.MultiBinding
            {
                Mode = System.Windows.Data.BindingMode.OneWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                Converter = new Заголовок_линии_Convert(),
                ConverterParameter = Линия,
                Bindings =
                {
                    Привязка_названия_кнопки(Кнопка),
                    Привязка_свойства_линии_графика(Линия, nameof(Класс_линии_графика.Мин), null)
                }
            };
        }

        /// <summary>
        /// In single-axis mode the shared axis serves every line, so it keeps its own colours. Only
        /// a per-line axis takes the line's colour, for both its axis line and its labels.
        /// </summary>
        private static void Установить_привязки_цвета_оси(OxyPlot.Wpf.Axis Ось,
            System.Windows.Data.Binding Цвет_линии)
            {
            if (Классы.Приложение.Данные.Данные_графика == null
                || Цвет_линии == null
                || Классы.Приложение.Данные.Данные_графика.Одна_ось
                || Ось == null) { return; }

            _ = System.Windows.Data.BindingOperations.SetBinding(Ось, OxyPlot.Wpf.Axis.AxislineColorProperty, Цвет_линии);
            _ = System.Windows.Data.BindingOperations.SetBinding(Ось, OxyPlot.Wpf.Axis.TextColorProperty, Цвет_линии);
        }

        /// <summary>
        /// One colour binding is built and applied to the series colour and to the axis, so both
        /// follow the same Цвет property. Nothing is bound if the series, button or line is null.
        /// </summary>
        private void Установить_привязки_новой_серии(ref OxyPlot.Wpf.LineSeries Серия, Классы.График.Класс_линии_графика Линия,
            System.Windows.Controls.Primitives.ToggleButton Кнопка, OxyPlot.Wpf.Axis Ось)
        {
            if (Серия == null || Кнопка == null || Линия == null) { return; }

            System.Windows.Data.Binding привязка_цвета_линии = Привязка_свойства_линии_графика(Линия, nameof(Класс_линии_графика.Цвет), null);
            Серия.SetBinding(OxyPlot.Wpf.Series.TitleProperty, Привязка_заголовка_линии_графика(Линия, Кнопка));
            Серия.SetBinding(OxyPlot.Wpf.LineSeries.StrokeThicknessProperty, Привязка_свойства_линии_графика(Линия, nameof(Класс_линии_графика.Толщина), null));
            Серия.SetBinding(OxyPlot.Wpf.LineSeries.MarkerTypeProperty, Привязка_свойства_линии_графика(Линия, nameof(Класс_линии_графика.Маркеры), null));
            Серия.SetBinding(OxyPlot.Wpf.LineSeries.LineStyleProperty, Привязка_свойства_линии_графика(Линия, nameof(Класс_линии_графика.Тип_линии), new Тип_линии_Converter()));
            Серия.SetBinding(OxyPlot.Wpf.Series.ColorProperty, привязка_цвета_линии);
            Установить_привязки_цвета_оси(Ось, привязка_цвета_линии);
        }

        #endregion
        #region Добавление серии

        /// <summary>
        /// DataFieldX and DataFieldY name the X and Y properties of the DataPoint items in
        /// ItemsSource. YAxisKey ties the series to an axis: for ID 3 with separate axes it is
        /// "Ось_3", and with one axis it is always "Ось_Y". The Tag holds the ID so the series can
        /// be found later.
        /// </summary>
        private static OxyPlot.Wpf.LineSeries Заготовка_новой_серии(double ID)
        {
            if (Классы.Приложение.Данные.Данные_графика == null) { return null; }

            return new OxyPlot.Wpf.LineSeries()
            {
                DataFieldX = "X",
                DataFieldY = "Y",
                YAxisKey = Классы.Приложение.Данные.Данные_графика.Одна_ось ? "Ось_Y" : $"Ось_{ID}",
                Tag = ID
            };
        }

        /// <summary>
        /// Matches only LineSeries whose Tag is a double exactly equal to the ID. It is used to
        /// read the title of the series that supplies the X values.
        /// </summary>
        private OxyPlot.Wpf.Series Найденная_серия_индекса(double ID)
        {
            System.Collections.ObjectModel.Collection<OxyPlot.Wpf.Series> Серии = Окно_графика?.Чарт_график?.Series;
            if (Серии == null || Серии.Count <= 0) { return null; }

            return Серии.FirstOrDefault(Серия => Серия is OxyPlot.Wpf.LineSeries Lineseries && Lineseries.Tag is double id && id.Equals(ID));
        }

        /// <summary>
        /// In a LineSeries tracker format, {2} is the X value and {4} is the Y value. If the X
        /// line's series is titled "Ток" and this line is "Напряжение", the tracker shows "Ток: x"
        /// on one line and "Напряжение: y" below. If the X line has no series yet, the format is
        /// left unchanged.
        /// </summary>
        private void Установить_формат_трекера_Серии_индекса(LineSeries Серия, string Название, double ID)
        {
            if (Серия == null) { return; }

            OxyPlot.Wpf.Series Найденная_серия = Найденная_серия_индекса(ID);
            if (Найденная_серия == null) { return; }

            Серия.TrackerFormatString = $"{Найденная_серия.Title}: {{2}}{Environment.NewLine}{Название}: {{4}}";
        }

        /// <summary>
        /// The series is pointed at the buffer only on first use or when a different list is
        /// passed. Later refreshes with the same list only change its contents in place.
        /// </summary>
        private static void Заполнить_источник_данных_серии(OxyPlot.Wpf.LineSeries Серия, List<OxyPlot.DataPoint> буфер)
        {
            if (Серия.ItemsSource != буфер) { Серия.ItemsSource = буфер; }
        }

        /// <summary>
        /// Time mode: the tracker prints X as a clock time with milliseconds. With no buffer the
        /// series gets the line's point snapshot directly; with a buffer the points are copied into
        /// that caller-owned list, which is then reused.
        /// </summary>
        private void Установить_источник_данных_относительно_времени(LineSeries Серия, Класс_линии_графика Линия_графика, List<OxyPlot.DataPoint> буфер = null)
        {
            if (Серия == null || Линия_графика?.Название == null) { return; }

            Серия.TrackerFormatString = $"Время: {{2:HH:mm:ss.fff}} {Environment.NewLine}{Линия_графика.Название}: {{4}}";

            if (буфер == null) { Серия.ItemsSource = Линия_графика.Снимок_точек(); return; }

            Линия_графика.Скопировать_точки(буфер);
            Заполнить_источник_данных_серии(Серия, буфер);
        }

        /// <summary>
        /// X-line mode, run under ChartLock: this line is plotted against the line chosen by
        /// Индекс_линии_на_оси_X, using its function points. An index out of range returns with
        /// nothing changed, for example -1, or 2 when there are only 2 lines. The same happens
        /// while the chart has no series at all.
        /// </summary>
        private void Установить_источник_данных_относительно_оси_Х(OxyPlot.Wpf.LineSeries Серия, Классы.График.Класс_линии_графика Линия_графика,
            List<OxyPlot.DataPoint> буфер = null)
        {
            lock (График.ChartLock)
            {
                System.Collections.ObjectModel.Collection<OxyPlot.Wpf.Series> Серии = Окно_графика?.Чарт_график?.Series;
                if (Серии == null || Серии.Count <= 0 || Серия == null || Линия_графика == null) { return; }

                System.Collections.Generic.List<Класс_линии_графика> линии_графика = Классы.Приложение.Данные.Данные_графика?.Линии_графика;
                if (линии_графика == null
                    || Классы.Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X < 0
                    || линии_графика.Count <= Классы.Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X) { return; }

                Класс_линии_графика Линия_на_оси_X_графика = линии_графика[Классы.Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X];
                if (Линия_на_оси_X_графика == null) { return; }

                Установить_формат_трекера_Серии_индекса(Серия, Линия_графика.Название, Линия_на_оси_X_графика.ID);

                if (буфер == null) { Серия.ItemsSource = Линия_графика.Снимок_точек_функции(); return; }

                Линия_графика.Скопировать_точки_функции(буфер);
                Заполнить_источник_данных_серии(Серия, буфер);
            }
        }

        /// <summary>
        /// The Относительно_времени flag decides which plotting mode is used. Nothing happens while
        /// Данные_графика is null.
        /// </summary>
        public void Установить_источник_данных_серии(OxyPlot.Wpf.LineSeries Серия, Классы.График.Класс_линии_графика Линия_графика, List<OxyPlot.DataPoint> буфер = null)
        {
            if (Классы.Приложение.Данные.Данные_графика == null) { return; }

            if (Классы.Приложение.Данные.Данные_графика.Относительно_времени)
            {
                Установить_источник_данных_относительно_времени(Серия, Линия_графика, буфер);
                return;
            }

            Установить_источник_данных_относительно_оси_Х(Серия, Линия_графика, буфер);
        }

        /// <summary>
        /// Reuses the chart series whose Tag equals the line ID; otherwise a fresh template is
        /// created. Either way the series is rebound and refilled. A newly created series is
        /// returned without being added to the chart's Series, so the caller has to add it. A NaN
        /// ID is rejected because it never equals any Tag and would give the key "Ось_NaN".
        /// </summary>
        public OxyPlot.Wpf.LineSeries Новая_Серия(Классы.График.Класс_линии_графика Линия_графика, System.Windows.Controls.Primitives.ToggleButton Кнопка, OxyPlot.Wpf.Axis Ось)
        {
            lock (График.ChartLock)
            {
                if (Линия_графика == null
                    || Классы.Приложение.Данные.Данные_графика == null
                    || double.IsNaN(Линия_графика.ID)
                    || Окно_графика?.Чарт_график?.Series is not System.Collections.ObjectModel.Collection<OxyPlot.Wpf.Series> Серии) { return null; }

                // ChartLock is taken again inside Установить_источник_данных_относительно_оси_Х.
                // This works because C# lock is re-entrant on the same thread.
                OxyPlot.Wpf.LineSeries Серия;
                if (Серии.Count == 0 || Серии.FirstOrDefault(серия => серия?.Tag != null
                    && (double)серия.Tag == Линия_графика.ID) is not OxyPlot.Wpf.LineSeries найденная_серия) { Серия = Заготовка_новой_серии(Линия_графика.ID); }
                else { Серия = найденная_серия; }

                if (Серия == null) { return null; }

                Установить_привязки_новой_серии(ref Серия, Линия_графика, Кнопка, Ось);
                Установить_источник_данных_серии(Серия, Линия_графика);

                return Серия;
            }
        }

        #endregion
        #region Добавление оси
        /// <summary>
        /// Gridline thickness 0 hides the gridlines, leaving only the axis line and inward ticks.
        /// The format shows at most three decimals with no digit grouping: 12.34567 prints as
        /// "12.346" and 0.5 as "0.5". The Tag is -1 for the shared axis and the line ID for a
        /// per-line axis.
        /// </summary>
        private static OxyPlot.Wpf.LinearAxis Заготовка_оси(string Ключ, object Тэг)
        {
            return new OxyPlot.Wpf.LinearAxis()
                {
                    MajorGridlineThickness = 0,
                    MinorGridlineThickness = 0,
                    MajorGridlineStyle = OxyPlot.LineStyle.Dash,
                    MinorGridlineStyle = OxyPlot.LineStyle.Dash,
                    AxislineStyle = LineStyle.Solid,
                    TickStyle = TickStyle.Inside,
                    StringFormat = "###########################0.###",
                    StartPosition = 0,
                    Key = Ключ,
                    Tag = Тэг,
                    TextColor = Colors.White,
                    Position = AxisPosition.Left
            };
        }

        /// <summary>
        /// Axis offset is bound one-way to the line's Дистанция_оси. Changing that value on the
        /// line moves its axis on the chart.
        /// </summary>
        private static void Привязать_дистанцию_оси(OxyPlot.Wpf.Axis ось, Класс_линии_графика линия)
        {
            if (ось == null || линия == null) { return; }

            BindingOperations.SetBinding(ось, OxyPlot.Wpf.Axis.AxisDistanceProperty,
                new System.Windows.Data.Binding
                {
                    Source = линия,
                    Path = new System.Windows.PropertyPath(nameof(Класс_линии_графика.Дистанция_оси)),
                    Mode = System.Windows.Data.BindingMode.OneWay,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                });
        }

        /// <summary>
        /// Places a new axis 30 units beyond the farthest axis still in use, or at 10 if none is.
        /// For example, other lines at 10 and 40 give 70. Lines whose axis was removed, lines with
        /// a non-positive distance, and the current line are ignored.
        /// </summary>
        private static double Новая_дистанция_оси_графика(Класс_линии_графика текущая_линия)
        {
            System.Collections.Generic.List<Класс_линии_графика> линии_графика = Классы.Приложение.Данные.Данные_графика?.Линии_графика;
            if (линии_графика == null) { return 10; }

            System.Collections.Generic.List<Класс_линии_графика> линии_дистанции = линии_графика.Where(линия => линия != null
                && !ReferenceEquals(линия, текущая_линия)
                && !линия.Ось_удалена
                && линия.Дистанция_оси > 0).ToList();

            return линии_дистанции.Count > 0 ? линии_дистанции.Max(линия => линия.Дистанция_оси) + 30 : 10;
        }

        /// <summary>
        /// Creates the single shared axis, keyed "Ось_Y", adds it to the chart and refreshes the
        /// plot.
        /// </summary>
        private OxyPlot.Wpf.LinearAxis Новая_ось_Y(System.Collections.ObjectModel.Collection<OxyPlot.Wpf.Axis> оси)
        {
            if (оси == null) { return null; }

            OxyPlot.Wpf.LinearAxis Ось = Заготовка_оси("Ось_Y", -1);
            оси.Add(Ось);
            Logger.Debug("Ось Y добавлена на график", "Новая_ось_Y");

            Окно_графика?.Обновить_график_не_во_время_обновления_осей();

            return Ось;
        }

        /// <summary>
        /// Returns the existing "Ось_Y" axis, creating it only when absent. A warning is logged
        /// only when the chart or its axis collection is unavailable.
        /// </summary>
        public OxyPlot.Wpf.Axis Добавить_ось_Y_на_график()
        {
            System.Collections.ObjectModel.Collection<OxyPlot.Wpf.Axis> Оси = Окно_графика?.Чарт_график?.Axes;
            if (Оси != null)
            {
                return Оси.Count <= 0 || Оси.FirstOrDefault(ось => ось != null && ось.Key == "Ось_Y") == null
                    ? Новая_ось_Y(Оси)
                    : Оси.FirstOrDefault(ось => ось != null && ось.Key == "Ось_Y");
            }

            Logger.Warn("Не удалось добавить ось Y на график", "Добавить_ось_Y_на_график");

            return null;
        }

        /// <summary>
        /// Reuses or creates the axis keyed "Ось_{ID}". A distance is assigned only when the line
        /// has none, so a restored axis keeps its earlier offset. The line is marked as having an
        /// axis again before Обновить_дистанции_осей runs, and the distance binding is set on
        /// whichever axis is returned.
        /// </summary>
        public OxyPlot.Wpf.Axis Добавить_ось_на_график(Класс_линии_графика Линия_графика)
        {
            if (Окно_графика?.Чарт_график?.Axes == null || Линия_графика == null || double.IsNaN(Линия_графика.ID)) { return null; }

            if (Окно_графика.Чарт_график.Axes.Count > 0)
            {
                OxyPlot.Wpf.Axis Найденная_ось = Окно_графика.Чарт_график.Axes.FirstOrDefault(ось => ось != null && ось.Key == $"Ось_{Линия_графика.ID}");
                if (Найденная_ось != null)
                {
                    if (Линия_графика.Дистанция_оси <= 0) { Линия_графика.Дистанция_оси = Новая_дистанция_оси_графика(Линия_графика); }
                    Линия_графика.Ось_удалена = false;
                    Обновить_дистанции_осей();
                    Привязать_дистанцию_оси(Найденная_ось, Линия_графика);
                    return Найденная_ось;
                }
            }

            // No axis exists for this line yet: the same preparation is done, then a new axis is
            // built, bound and added, and the plot is refreshed.
            if (Линия_графика.Дистанция_оси <= 0) { Линия_графика.Дистанция_оси = Новая_дистанция_оси_графика(Линия_графика); }
            Линия_графика.Ось_удалена = false;
            Обновить_дистанции_осей();
            OxyPlot.Wpf.LinearAxis Ось = Заготовка_оси($"Ось_{Линия_графика.ID}", Линия_графика.ID);
            Привязать_дистанцию_оси(Ось, Линия_графика);
            Окно_графика.Чарт_график.Axes.Add(Ось);

            Окно_графика?.Обновить_график_не_во_время_обновления_осей();

            return Ось;
        }

        #endregion
        #region Удаление оси график

        /// <summary>
        /// Appends a point with an undefined Y at the current elapsed time, plus a fully undefined
        /// function point. OxyPlot does not join a line through undefined points, so this breaks
        /// the line and the next data starts a new segment. Elapsed time is now minus время_начала,
        /// expressed as a DateTime counted from DateTime.MinValue.
        /// </summary>
        private static void Вставить_нулевые_точки_на_график(Классы.График.Класс_линии_графика линия_графика, DateTime время_начала)
        {
            if (линия_графика == null) { return; }

            // Holding the line's point lock appends both gap points together, with no other point
            // insertion in between.
            lock (линия_графика.Синхронизация_точек)
            {
                линия_графика.Добавить_точку(new DataPoint(OxyPlot.Axes.DateTimeAxis.ToDouble(new DateTime(DateTime.Now.Ticks - время_начала.Ticks)), DataPoint.Undefined.Y));
                линия_графика.Добавить_точку_функции(new DataPoint(DataPoint.Undefined.X, DataPoint.Undefined.Y));
            }
        }

        /// <summary>
        /// Параметр, снятый с графика, перестаёт читаться непрерывно, если устройство не обновляется целиком
        /// и параметр не нужен пульту.
        /// </summary>
        public static void Убрать_у_параметра_свойство_Непрерывно(Parameter параметр, bool непрерывное_обновление_устройства)
        {
            // Stops continuous reading only when the device is not updated continuously and the
            // parameter is not on the panel. Only the first matching read entry is changed.
            if (параметр == null || непрерывное_обновление_устройства || параметр.На_пульте) { return; }

            var считываемый = Классы.Приложение.Данные.Считываемые_параметры?.FirstOrDefault(с => с?.Параметр == параметр);
            if (считываемый != null) { считываемый.Непрерывно = false; }
        }

        /// <summary>
        /// Called when a parameter leaves the chart. Entries for it are removed only when they are
        /// not tied to a table row (Индекс_в_таблице == -1) and the parameter is not on the panel;
        /// null entries are always dropped. For entries [P with -1, P with row 4], only the first
        /// is removed.
        /// </summary>
        public void Убрать_из_считываемых_параметров_находящиеся_на_графике(Parameter исходный_параметр, Классы.Устройство.Устройство выбранное_устройство)
        {
            if (исходный_параметр == null || Классы.Приложение.Данные.Считываемые_параметры == null || выбранное_устройство?.Connection == null) { return; }

            Убрать_у_параметра_свойство_Непрерывно(исходный_параметр, выбранное_устройство.Непрерывное_обновление);

            Классы.Приложение.Данные.Считываемые_параметры.RemoveAll(параметр => параметр == null
                || (параметр.Параметр == исходный_параметр && параметр.Индекс_в_таблице == -1 && !исходный_параметр.На_пульте));
            // Once nothing is left to read, continuous updating of the device is switched off.
            if (Классы.Приложение.Данные.Считываемые_параметры != null && Классы.Приложение.Данные.Считываемые_параметры.Count == 0) { Отключить_непрерывное_обновление(выбранное_устройство); }
        }

        /// <summary>
        /// Returns null and logs an error when the chart has fewer than two axes, when the ID is
        /// NaN, or while Обновление_осей is set. Otherwise the axis is looked up by its "Ось_{ID}"
        /// key.
        /// </summary>
        public OxyPlot.Wpf.Axis Ось_по_индексу(double Индекс_на_графике)
        {
            lock (График.ChartLock)
            {
                if (Окно_графика?.Чарт_график?.Axes != null
                    && Окно_графика.Чарт_график.Axes.Count > 1
                    && !double.IsNaN(Индекс_на_графике)
                    && Классы.Приложение.Данные.Данные_графика != null
                    && !Классы.Приложение.Данные.Данные_графика.Обновление_осей)
                {
                    return Окно_графика.Чарт_график.Axes.FirstOrDefault(ось => ось?.Key != null && ось.Key == $"Ось_{Индекс_на_графике}");
                }

                Logger.Error("Не удалось определить ось по индексу", "Ось_по_индексу");
                return null;
            }
        }

        /// <summary>
        /// In single-axis mode only the line's series is deleted and the shared axis stays. With
        /// separate axes, the series and the axis are removed only if the axis was found, and
        /// Ось_удалена is set only then. The refresh runs after the lock is released.
        /// </summary>
        public void Удалить_ось_и_серию_линии(Классы.График.Класс_линии_графика линия)
        {
            lock (График.ChartLock)
            {
                if (Классы.Приложение.Данные.Данные_графика == null || линия == null || Окно_графика?.Чарт_график?.Axes is not System.Collections.ObjectModel.Collection<OxyPlot.Wpf.Axis> Оси) { return; }

                if (Классы.Приложение.Данные.Данные_графика.Одна_ось)
                {
                    Окно_графика.DeleteSelectSeries(линия.ID);
                    линия.Ось_удалена = true;
                }
                else
                {
                    OxyPlot.Wpf.Axis Найденная_ось = Ось_по_индексу(линия.ID);
                    if (Найденная_ось != null)
                    {
                        Окно_графика?.DeleteSelectSeries(линия.ID);
                        Оси.Remove(Найденная_ось);
                        линия.Ось_удалена = true;
                    }
                }
            }

            Окно_графика?.Обновить_график_не_во_время_обновления_осей();
        }

        /// <summary>
        /// Every line in the list gets its axis and series removed. Exceptions are logged and not
        /// rethrown, so a failure stops the remaining removals without reaching the caller.
        /// </summary>
        private void Проверка_количества_точек(System.Collections.Generic.IEnumerable<Классы.График.Класс_линии_графика> Линии_без_точек)
        {
            if (Линии_без_точек == null) { return; }

            try
            {
                foreach (Классы.График.Класс_линии_графика линия in Линии_без_точек)
                {
                    Удалить_ось_и_серию_линии(линия);
                }

                Окно_графика?.Обновить_график_не_во_время_обновления_осей();
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось проверить количество точек линий. Исключение: {ex}", "Проверка_количества_точек");
            }
        }
        #endregion

        /// <summary>
        /// Returns the first device owning a parameter whose Индекс_на_графике exactly equals the
        /// given value, or null when there is none. An error is logged only when there are no
        /// devices at all.
        /// </summary>
        public Классы.Устройство.Устройство Устройство_по_индексу_на_графике(double Индекс_на_графике)
        {
            if (Классы.Приложение.Данные.Устройства != null
                && Классы.Приложение.Данные.Устройства.Count > 0)
            {
                return Классы.Приложение.Данные.Устройства.FirstOrDefault(устройство => устройство?.Параметры != null
                    && устройство.Параметры.Count > 0
                    && устройство.Параметры.FirstOrDefault(параметр => параметр != null && параметр.Индекс_на_графике == Индекс_на_графике) != null);
            }

            Logger.Error("Не удалось определить устройство по индексу на графике", "Устройство_по_индексу_на_графике");
            return null;
        }

        #region Параметры параметров линий

        /// <summary>
        /// Records the X of the last point as the pause time. After Завершить_линию that last point
        /// is the gap point, whose X is the current elapsed time, so this is the moment the line
        /// stopped. A NaN X is skipped.
        /// </summary>
        private static void Обновить_время_паузы(System.Collections.Generic.List<OxyPlot.DataPoint> Точки)
        {
            if (Точки != null && Точки.Count > 0)
            {
                if (!double.IsNaN(Точки.Last().X) && Классы.Приложение.Данные.Данные_графика != null)
                {
                    Классы.Приложение.Данные.Данные_графика.Время_паузы = OxyPlot.Axes.DateTimeAxis.ToDateTime(Точки.Last().X);
                }
            }
        }

        /// <summary>
        /// Order matters: the gap point goes in first, so the snapshot taken afterwards ends with
        /// it and the pause time is read from it.
        /// </summary>
        public void Завершить_линию(Классы.График.Класс_линии_графика линия_графика)
        {
            if (Классы.Приложение.Данные.Данные_графика?.Линии_графика == null || линия_графика == null) { return; }

            Вставить_нулевые_точки_на_график(линия_графика, Классы.Приложение.Данные.Данные_графика.Время_начала);
            линия_графика.Активна = false;
            Обновить_время_паузы(линия_графика.Снимок_точек());
        }

        /// <summary>
        /// Returns false if the line is already paused, so a second pause does not insert another
        /// gap.
        /// </summary>
        public bool Приостановить_линию_графика(Классы.График.Класс_линии_графика линия_графика)
        {
            if (линия_графика == null || линия_графика.На_паузе) { return false; }

            Завершить_линию(линия_графика);
            линия_графика.На_паузе = true;
            return true;
        }

        /// <summary>
        /// Resuming only changes the flags; the gap point inserted when the line paused keeps the
        /// old and new segments apart.
        /// </summary>
        public bool Возобновить_линию_графика(Классы.График.Класс_линии_графика линия_графика)
        {
            if (линия_графика == null || !линия_графика.На_паузе) { return false; }

            линия_графика.На_паузе = false;
            линия_графика.Активна = true;
            return true;
        }

        /// <summary>
        /// Ends the line and clears its pause flag, then drops the parameter from reading. Returns
        /// false without changing anything if the line, parameter or device connection is missing.
        /// </summary>
        private bool Кнопка_графика_отключена(Классы.График.Класс_линии_графика линия_графика, Parameter выбранный_параметр, Классы.Устройство.Устройство выбранное_устройство)
        {
            if (линия_графика == null || выбранный_параметр == null || выбранное_устройство?.Connection == null) { return false; }

            Завершить_линию(линия_графика);
            линия_графика.На_паузе = false;
            Убрать_из_считываемых_параметров_находящиеся_на_графике(выбранный_параметр, выбранное_устройство);
            return true;
        }
        #endregion
    }
}
