/*
 * Draws a phase portrait with OxyPlot: one model with a bottom X axis and a left Y axis, one line
 * series over the Точки collection, and one text label per entry of Лист_параметров. Each styling
 * property stores its value, pushes it into the axes, the series or the labels, and raises
 * PropertyChanged, so a style takes effect only once a model exists. Points report coordinate
 * changes through Обновить_график, which redraws at most once per 200 ms. Setting Лист_параметров
 * or Текущий_параметр renumbers the entries and rebuilds the labels.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using static OxyPlot.Wpf.ConverterExtensions;
using LineStyle = OxyPlot.LineStyle;

namespace MViewer.Классы.Пульт.Контролы.Фазовый_портрет
{
    /// <summary>
    /// The plot model and the point collection are kept out of both binary and XML serialization.
    /// </summary>
    [Serializable]
    public class Класс_фазового_портрета : INotifyPropertyChanged
    {
        /// <summary>
        /// Replacing the list clears every annotation, numbers each non-null entry by its position
        /// and adds its label. Items added to an existing collection do not pass through this
        /// setter, so they get no number or label.
        /// </summary>
        public ObservableCollection<Точка_фазового_портрета> Лист_параметров {
            get {
                return лист_параметров;
            }
            set {
                лист_параметров = value;
                Очистить_аннотации_модели();
                Заполнить_свойства_параметров();
                
                NotifyPropertyChanged("Лист_параметров");
            }
        }
        ObservableCollection<Точка_фазового_портрета> лист_параметров;
        /// <summary>
        /// The point is renumbered from its list position, which also rebuilds all labels, and then
        /// the console's point row is updated. A point that is not in the list keeps its Индекс.
        /// </summary>
        public Точка_фазового_портрета Текущий_параметр {
            get {
                return текущий_параметр;
            }
            set {
                текущий_параметр = value;
                Установить_индекс_параметра();
                Скрыть_показать_строку_параметра();
                
                NotifyPropertyChanged("Текущий_параметр");
            }
        }
        Точка_фазового_портрета текущий_параметр;
        /// <summary>
        /// A point switches this on when its own editing starts. While it is true, points stop
        /// copying parameter values into their coordinates.
        /// </summary>
        public bool Редактирование;
        public bool Отображать_сетку {
            get {
                return отображать_сетку;
            }
            set {
                отображать_сетку = value;
                Установить_толщину_сетки();
                NotifyPropertyChanged("Отображать_сетку");
            }
        }
        bool отображать_сетку;
        public Color Цвет_сетки {
            get {
                return цвет_сетки;
            }
            set {
                цвет_сетки = value;
                Установить_цвет_сетки();
                NotifyPropertyChanged("Цвет_сетки");
            }
        }
        Color цвет_сетки;
        public Color Цвет_шрифта {
            get {
                return цвет_шрифта;
            }
            set {
                цвет_шрифта = value;
                Установить_цвет_шрифта_подписей_точек();
                NotifyPropertyChanged("Цвет_шрифта");
            }
        }
        Color цвет_шрифта;
        public Color Цвет_линии {
            get {
                return цвет_линии;
            }
            set {
                цвет_линии = value;
                Установить_цвет_первой_серии_модели();
                NotifyPropertyChanged("Цвет_линии");
            }
        }
        Color цвет_линии;
        public ushort Размер_шрифта {
            get {
                return размер_шрифта;
            }
            set {
                размер_шрифта = value;
                Установить_размер_шрифта_подписи_точки();
                NotifyPropertyChanged("Размер_шрифта");
            }
        }
        ushort размер_шрифта;
        public ushort Толщина_линии {
            get {
                return толщина_линии;
            }
            set {
                толщина_линии = value;
                Установить_толщину_первой_серии_модели();
                NotifyPropertyChanged("Толщина_линии");
            }
        }
        ushort толщина_линии;
        public ushort Размер_точек {
            get {
                return размер_точек;
            }
            set {
                размер_точек = value;
                Установить_размеры_точек_первой_серии_модели();
                NotifyPropertyChanged("Размер_точек");
            }
        }
        ushort размер_точек;
        /// <summary>
        /// Time of the last redraw done by Обновить_график, compared with now to drop redraws that
        /// come within 200 ms.
        /// </summary>
        DateTime Предыдущее_время;
        [NonSerialized] [XmlIgnore]
        PlotModel _plot_model;
        /// <summary>
        /// Assigning a model appends two axes and a series bound to Точки, then redraws. The
        /// styling methods act only on exactly two axes and one series, so a model that already
        /// holds some keeps its own settings. A null model makes every step a no-op.
        /// </summary>
        [XmlIgnore]
        public PlotModel PlotModel {
            get {
                return _plot_model;
            }
            set {
                _plot_model = value;
                Инициализация_модели();
                NotifyPropertyChanged("PlotModel");
            }
        }
        [NonSerialized] [XmlIgnore]
        ObservableCollection<DataPoint> точки;
        /// <summary>
        /// Rebinds the first series. Reassigning the same collection is how Обновить_график forces
        /// a rebind and a notification.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<DataPoint> Точки {
            get {
                return точки;
            }
            set {
                точки = value;
                Привязка_точек_к_серии();
                NotifyPropertyChanged("Точки");
            }
        }
        PlotModel Новая_модель()
        {
            PlotModel модель = new PlotModel
            {
                IsLegendVisible = false,
                Title = "",
                PlotAreaBorderColor = OxyColors.DeepSkyBlue
            };
            return модель;
        }
        /// <summary>
        /// The copy gets a new model, the same style values, a new collection holding the same
        /// DataPoint values, and a copy of each point bound to the copy. PlotModel is set first in
        /// the initializer, so the style setters after it reach the new model's axes and series.
        /// </summary>
        public Класс_фазового_портрета Копия()
        {
            Класс_фазового_портрета фазовый_портрет = new Класс_фазового_портрета
            {
                PlotModel = Новая_модель(),
                Отображать_сетку = Отображать_сетку,
                Размер_точек = Размер_точек,
                Размер_шрифта = Размер_шрифта,
                Редактирование = Редактирование,
                Толщина_линии = Толщина_линии,
                Точки = Точки is not null ? [.. (Точки ?? [])] : [],
                Лист_параметров = [],
                Цвет_линии = Цвет_линии,
                Цвет_шрифта = Цвет_шрифта,
                Предыдущее_время = Предыдущее_время,
                Цвет_сетки = Цвет_сетки
            };
            // The copied current point is a separate object from the list copies made below. The
            // new list is still empty at this point, so its Индекс stays as copied.
            фазовый_портрет.Текущий_параметр = Текущий_параметр?.Копия(фазовый_портрет);
            if (Лист_параметров is not null && Лист_параметров.Count > 0)
            {
                // Items are added with Add rather than the Лист_параметров setter, so no
                // renumbering and no annotations happen for them here. Null entries are copied as
                // null.
                foreach (Точка_фазового_портрета точка in Лист_параметров)
                {
                    фазовый_портрет.Лист_параметров.Add(точка?.Копия(фазовый_портрет));
                }
            }
            return фазовый_портрет;
        }
        void Очистить_аннотации_модели()
        {
            ElementCollection<Annotation> аннотации = PlotModel?.Annotations;
            if (аннотации is not null && аннотации.Count > 0)
            {
                аннотации.Clear();
            }
        }
        /// <summary>
        /// A point without a label is attached to this portrait first, which builds the label from
        /// the current font colour, font size and marker size.
        /// </summary>
        void Добавить_в_аннотации_точку(Точка_фазового_портрета точка)
        {
            ElementCollection<Annotation> аннотации = PlotModel?.Annotations;
            if (аннотации is null || точка is null)
            {
                return;
            }
            if (точка.Подпись is null)
            {
                точка.Текущий_фазовый_портрет = this;
            }
            аннотации.Add(точка.Подпись);
        }
        /// <summary>
        /// Numbers start at 1 and carry a trailing dot, so the third entry gets "3.". Null entries
        /// are skipped but still use up their number, and labels are added in list order.
        /// </summary>
        void Заполнить_свойства_параметров()
        {
            if (лист_параметров is null)
            {
                return;
            }
            for (int i = 0; i < лист_параметров.Count; i++)
            {
                Точка_фазового_портрета точка = лист_параметров[i];
                if (точка is null)
                {
                    continue;
                }
                точка.Индекс = (i + 1).ToString() + ".";
                Добавить_в_аннотации_точку(точка);
            }
        }
        /// <summary>
        /// Both branches set the row height to Auto. Only a selected point also rebinds the row's
        /// controls. The method does nothing when the window or the row is absent.
        /// </summary>
        void Скрыть_показать_строку_параметра()
        {
            MViewer.Пульт пульт = MainWindow.Окно_пульта;
            if (пульт is null || пульт.OscilloscopePoint_WidgetContainer is null)
            {
                return;
            }
            if (текущий_параметр is not null)
            {
                пульт.OscilloscopePoint_WidgetContainer.Height = GridLength.Auto;
                пульт.Привязка_свойств_текущего_параметра_фазового_портрета();
                return;
            }
            пульт.OscilloscopePoint_WidgetContainer.Height = GridLength.Auto;
        }
        /// <summary>
        /// Stores the 1-based position, so index 0 gives "1.". Reassigning Лист_параметров to
        /// itself then reruns that setter, which clears and re-adds all labels.
        /// </summary>
        void Установить_индекс_параметра()
        {
            if (текущий_параметр is null || лист_параметров is null || лист_параметров.Count <= 0 || !лист_параметров.Contains(текущий_параметр))
            {
                return;
            }
            текущий_параметр.Индекс = (лист_параметров.IndexOf(текущий_параметр) + 1).ToString() + ".";
            Лист_параметров = Лист_параметров;
        }
        void Установить_толщину_сетки_оси(Axis ось)
        {
            if(ось is null)
            {
                return;
            }
            ось.MajorGridlineThickness = Отображать_сетку ? 1 : 0;
            ось.MinorGridlineThickness = Отображать_сетку ? 1 : 0;
        }
        void Установить_толщину_сетки()
        {
            // Only a model with exactly two axes is touched, which matches the X and Y axes that
            // Добавить_оси creates.
            ElementCollection<Axis> оси = PlotModel?.Axes;
            if (оси is null || оси.Count != 2)
            {
                return;
            }
            Установить_толщину_сетки_оси(оси[0]);
            Установить_толщину_сетки_оси(оси[1]);
        }
        void Установить_цвет_сетки_оси(Axis ось, OxyColor цвет)
        {
            if (ось is null)
            {
                return;
            }
            ось.MajorGridlineColor = цвет;
            ось.MinorGridlineColor = цвет;
        }
        void Установить_цвет_сетки()
        {
            ElementCollection<Axis> оси = PlotModel?.Axes;
            if (оси is null || оси.Count != 2)
            {
                return;
            }
            // The WPF colour is converted once and used for the major and minor gridlines of both
            // axes.
            OxyColor цвет_сетки = Цвет_сетки.ToOxyColor();
            Установить_цвет_сетки_оси(оси[0], цвет_сетки);
            Установить_цвет_сетки_оси(оси[1], цвет_сетки);
        }
        /// <summary>
        /// Only labels that already exist are recoloured. New labels take the colour in
        /// Новая_подпись.
        /// </summary>
        void Установить_цвет_шрифта_подписей_точек()
        {
            if (лист_параметров is null || лист_параметров.Count <= 0)
            {
                return;
            }
            foreach (Точка_фазового_портрета точка in лист_параметров)
            {
                TextAnnotation подпись = точка?.Подпись;
                if (подпись is null)
                {
                    continue;
                }
                подпись.TextColor = Цвет_шрифта.ToOxyColor();
            }
        }
        void Установить_размер_шрифта_подписи_точки()
        {
            if (лист_параметров is null || лист_параметров.Count <= 0)
            {
                return;
            }
            foreach (Точка_фазового_портрета точка in лист_параметров)
            {
                TextAnnotation подпись = точка?.Подпись;
                if(подпись is null)
                {
                    continue;
                }
                подпись.FontSize = Размер_шрифта;
            }
        }
        void Установить_толщину_первой_серии_модели()
        {
            // Acts only when the single series is a LineSeries, as built by Добавить_серию.
            ElementCollection<Series> серии = PlotModel?.Series;
            if (серии is not null && серии.Count == 1)
            {
                if (серии[0] is LineSeries линия)
                {
                    линия.StrokeThickness = толщина_линии;
                }
            }
        }
        /// <summary>
        /// Offsets each label by minus the marker size on both screen axes, so a size of 3 gives
        /// Offset (-3, -3).
        /// </summary>
        void Установить_отступы_подписей_от_точек()
        {
            if (лист_параметров is null)
            {
                return;
            }
            foreach (Точка_фазового_портрета точка in лист_параметров)
            {
                TextAnnotation подпись = точка?.Подпись;
                if (подпись is null)
                {
                    continue;
                }
                подпись.Offset = new ScreenVector(-1 * размер_точек, -1 * размер_точек);
            }
        }
        void Установить_размеры_точек_первой_серии_модели()
        {
            ElementCollection<Series> серии = PlotModel?.Series;
            if (серии is null || серии.Count != 1) 
            {
                return;
            }
            if (серии[0] is not LineSeries линия)
            {
                return;
            }
            линия.MarkerSize = размер_точек;
            Установить_отступы_подписей_от_точек();
        }
        void Установить_цвет_первой_серии_модели()
        {
            ElementCollection<Series> серии = PlotModel?.Series;
            if (серии is not null && серии.Count == 1)
            {
                if (серии[0] is LineSeries линия)
                {
                    линия.Color = цвет_линии.ToOxyColor();
                }
            }
        }
        /// <summary>
        /// Gridlines start at zero thickness and Отображать_сетку sets them later. Key must match
        /// XAxisKey or YAxisKey in Новая_серия. The format shows the integer part and up to three
        /// decimals, so 12.34567 is shown as 12.346.
        /// </summary>
        LinearAxis Новая_ось(string имя, AxisPosition расположение)
        {
            LinearAxis ось = new LinearAxis
            {
                MajorGridlineThickness = 0,
                MinorGridlineThickness = 0,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dash,
                AxislineStyle = LineStyle.Solid,
                TickStyle = TickStyle.Inside,
                StringFormat = "###########################0.###",
                StartPosition = 0,
                Key = имя,
                TextColor = OxyColors.White,
                Position = расположение
            };
            return ось;
        }
        void Добавить_оси()
        {
            ElementCollection<Axis> оси = _plot_model?.Axes;
            if(оси is null)
            {
                return;
            }
            оси.Add(Новая_ось("Ось_X", AxisPosition.Bottom));
            оси.Add(Новая_ось("Ось_Y", AxisPosition.Left));
        }
        /// <summary>
        /// The series draws Точки with circle markers and is joined to the two axes by key. The
        /// tracker shows the axis title and value for X, then for Y, each to three decimals, on two
        /// lines.
        /// </summary>
        LineSeries Новая_серия()
        {
            LineSeries серия = new LineSeries
            {
                DataFieldX = "X",
                DataFieldY = "Y",
                YAxisKey = "Ось_Y",
                XAxisKey = "Ось_X",
                TrackerFormatString = "{1} : {2:0.###}" + Environment.NewLine + "{3} : {4:0.###}",
                MarkerType = MarkerType.Circle,
                ItemsSource = Точки
            };
            return серия;
        }
        void Добавить_серию()
        {
            ElementCollection<Series> серии = _plot_model?.Series;
            if(серии is not null)
            {
                серии.Add(Новая_серия());
            }
        }
        /// <summary>
        /// InvalidatePlot(true) re-reads the series data before the redraw. Exceptions are logged
        /// rather than rethrown.
        /// </summary>
        void Обновить_модель()
        {
            if(_plot_model is null)
            {
                return;
            }
            try
            {
                _plot_model.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось обновить модель фазового портрета. Ошибка: {ex}");
            }
        }
        void Инициализация_модели()
        {
            Добавить_оси();
            Добавить_серию();
            Обновить_модель();
        }
        /// <summary>
        /// Calls within 200 ms of the last redraw return without drawing, so a call at 150 ms is
        /// dropped and one at 250 ms redraws. A dropped change appears only when a later call
        /// passes this check.
        /// </summary>
        public void Обновить_график()
        {
            if(_plot_model is null || (DateTime.Now - Предыдущее_время) <= TimeSpan.FromMilliseconds(200))
            {
                return;
            }
            Точки = Точки;
            Предыдущее_время = DateTime.Now;
            Обновить_модель();
        }
        void Привязка_точек_к_серии()
        {
            ElementCollection<Series> серии = PlotModel?.Series;
            if (серии is not null && серии.Count > 0)
            {
                if(серии[0] is LineSeries линия)
                {
                    линия.ItemsSource = Точки;
                }
            }
        }
        /// <summary>
        /// Точки is created before PlotModel so the new series binds to it. The style defaults come
        /// after the model so their setters can reach it. Лист_параметров stays null until it is
        /// assigned.
        /// </summary>
        public Класс_фазового_портрета()
        {
            Предыдущее_время = DateTime.Now;
            Точки = [];
            PlotModel = Новая_модель();
            Цвет_линии = Colors.Yellow;
            Толщина_линии = 2;
            Отображать_сетку = true;
            Цвет_сетки = Colors.Black;
            Размер_точек = 3;
            Цвет_шрифта = Colors.White;
            Размер_шрифта = 14;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
