// Stand-in for the OxyPlot.Wpf package (not served here): series elements of a Plot. Each keeps
// one OxyPlot.Series series and hands its items and set properties on to it.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public abstract class Series : ItemsControl
    {
        public static readonly DependencyProperty TitleProperty = Elements.Register<string>(nameof(Title), typeof(Series));
        public static readonly DependencyProperty ColorProperty = Elements.Register<Color>(nameof(Color), typeof(Series));
        public static readonly DependencyProperty TrackerFormatStringProperty = Elements.Register<string>(nameof(TrackerFormatString), typeof(Series));

        private OxyPlot.Series.Series _internalSeries;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public string TrackerFormatString { get => (string)GetValue(TrackerFormatStringProperty); set => SetValue(TrackerFormatStringProperty, value); }

        /// <summary>The model series this element draws through.</summary>
        internal OxyPlot.Series.Series InternalSeries => _internalSeries ??= CreateModel();

        protected abstract OxyPlot.Series.Series CreateModel();

        /// <summary>
        /// This stub replots only when ItemsSource itself is replaced, unlike the OxyPlot.Wpf
        /// Series, which also listens to an INotifyCollectionChanged source so that items added or
        /// removed inside it update the plot.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            Synchronize();
            (Parent as Plot)?.InvalidatePlotLater();
        }

        /// <summary>
        /// This copies fewer settings than the OxyPlot.Wpf Series, which also passes on settings
        /// such as font, background, tracker key and whether the series shows in the legend.
        /// </summary>
        internal virtual void Synchronize()
        {
            var s = InternalSeries;
            Elements.Apply<string>(this, TitleProperty, v => s.Title = v);
            Elements.Apply<string>(this, TrackerFormatStringProperty, v => s.TrackerFormatString = v);
            s.IsVisible = Visibility == Visibility.Visible;
            if (s is OxyPlot.Series.ItemsSeries items) items.ItemsSource = ItemsSource;
        }
    }

    /// <summary>
    /// Only a few of the OxyPlot.Wpf LineSeries properties exist here; settings such as MarkerSize
    /// and MarkerFill are missing, so a series drawn through this stub keeps the model's own values
    /// for them.
    /// </summary>
    public class LineSeries : Series
    {
        public static readonly DependencyProperty DataFieldXProperty = Elements.Register<string>(nameof(DataFieldX), typeof(LineSeries));
        public static readonly DependencyProperty DataFieldYProperty = Elements.Register<string>(nameof(DataFieldY), typeof(LineSeries));
        public static readonly DependencyProperty XAxisKeyProperty = Elements.Register<string>(nameof(XAxisKey), typeof(LineSeries));
        public static readonly DependencyProperty YAxisKeyProperty = Elements.Register<string>(nameof(YAxisKey), typeof(LineSeries));
        public static readonly DependencyProperty StrokeThicknessProperty = Elements.Register<double>(nameof(StrokeThickness), typeof(LineSeries));
        public static readonly DependencyProperty LineStyleProperty = Elements.Register<LineStyle>(nameof(LineStyle), typeof(LineSeries));
        public static readonly DependencyProperty MarkerTypeProperty = Elements.Register<MarkerType>(nameof(MarkerType), typeof(LineSeries));

        public string DataFieldX { get => (string)GetValue(DataFieldXProperty); set => SetValue(DataFieldXProperty, value); }
        public string DataFieldY { get => (string)GetValue(DataFieldYProperty); set => SetValue(DataFieldYProperty, value); }
        public string XAxisKey { get => (string)GetValue(XAxisKeyProperty); set => SetValue(XAxisKeyProperty, value); }
        public string YAxisKey { get => (string)GetValue(YAxisKeyProperty); set => SetValue(YAxisKeyProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        public LineStyle LineStyle { get => (LineStyle)GetValue(LineStyleProperty); set => SetValue(LineStyleProperty, value); }
        public MarkerType MarkerType { get => (MarkerType)GetValue(MarkerTypeProperty); set => SetValue(MarkerTypeProperty, value); }

        protected override OxyPlot.Series.Series CreateModel() => new OxyPlot.Series.LineSeries();

        internal override void Synchronize()
        {
            base.Synchronize();
            var s = (OxyPlot.Series.LineSeries)InternalSeries;
            Elements.Apply<Color>(this, ColorProperty, v => s.Color = v.ToOxyColor());
            Elements.Apply<string>(this, DataFieldXProperty, v => s.DataFieldX = v);
            Elements.Apply<string>(this, DataFieldYProperty, v => s.DataFieldY = v);
            Elements.Apply<string>(this, XAxisKeyProperty, v => s.XAxisKey = v);
            Elements.Apply<string>(this, YAxisKeyProperty, v => s.YAxisKey = v);
            Elements.Apply<double>(this, StrokeThicknessProperty, v => s.StrokeThickness = v);
            Elements.Apply<LineStyle>(this, LineStyleProperty, v => s.LineStyle = v);
            Elements.Apply<MarkerType>(this, MarkerTypeProperty, v => s.MarkerType = v);
        }
    }
}
