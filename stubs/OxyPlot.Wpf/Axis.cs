// Stand-in for the OxyPlot.Wpf package (not served here): axis elements of a Plot. Each keeps one
// OxyPlot.Axes axis (so zoom and pan survive a redraw) and hands its set properties on to it.
using System.Windows;
using System.Windows.Media;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Only these properties exist here, while OxyPlot.Wpf's Axis also has Minimum, Maximum,
    /// MajorStep, Angle and many more, which this stub cannot take from XAML or code.
    /// </summary>
    public abstract class Axis : FrameworkElement
    {
        public static readonly DependencyProperty KeyProperty = Elements.Register<string>(nameof(Key), typeof(Axis));
        public static readonly DependencyProperty PositionProperty = Elements.Register<AxisPosition>(nameof(Position), typeof(Axis));
        public static readonly DependencyProperty TitleProperty = Elements.Register<string>(nameof(Title), typeof(Axis));
        public static readonly DependencyProperty TitleColorProperty = Elements.Register<Color>(nameof(TitleColor), typeof(Axis));
        public static readonly DependencyProperty TextColorProperty = Elements.Register<Color>(nameof(TextColor), typeof(Axis));
        public static readonly DependencyProperty StringFormatProperty = Elements.Register<string>(nameof(StringFormat), typeof(Axis));
        public static readonly DependencyProperty AxislineColorProperty = Elements.Register<Color>(nameof(AxislineColor), typeof(Axis));
        public static readonly DependencyProperty AxislineStyleProperty = Elements.Register<LineStyle>(nameof(AxislineStyle), typeof(Axis));
        public static readonly DependencyProperty AxisDistanceProperty = Elements.Register<double>(nameof(AxisDistance), typeof(Axis));
        public static readonly DependencyProperty TickStyleProperty = Elements.Register<TickStyle>(nameof(TickStyle), typeof(Axis));
        public static readonly DependencyProperty TicklineColorProperty = Elements.Register<Color>(nameof(TicklineColor), typeof(Axis));
        public static readonly DependencyProperty MajorGridlineColorProperty = Elements.Register<Color>(nameof(MajorGridlineColor), typeof(Axis));
        public static readonly DependencyProperty MajorGridlineStyleProperty = Elements.Register<LineStyle>(nameof(MajorGridlineStyle), typeof(Axis));
        public static readonly DependencyProperty MajorGridlineThicknessProperty = Elements.Register<double>(nameof(MajorGridlineThickness), typeof(Axis));
        public static readonly DependencyProperty MinorGridlineColorProperty = Elements.Register<Color>(nameof(MinorGridlineColor), typeof(Axis));
        public static readonly DependencyProperty MinorGridlineStyleProperty = Elements.Register<LineStyle>(nameof(MinorGridlineStyle), typeof(Axis));
        public static readonly DependencyProperty MinorGridlineThicknessProperty = Elements.Register<double>(nameof(MinorGridlineThickness), typeof(Axis));
        public static readonly DependencyProperty StartPositionProperty = Elements.Register<double>(nameof(StartPosition), typeof(Axis));
        public static readonly DependencyProperty AbsoluteMinimumProperty = Elements.Register<double>(nameof(AbsoluteMinimum), typeof(Axis));
        /// <summary>
        /// The WPF property reads false until it is set, while OxyPlot.Wpf registers it with true;
        /// the model axis still zooms by default, because Synchronize only hands on values that
        /// were set.
        /// </summary>
        public static readonly DependencyProperty IsZoomEnabledProperty = Elements.Register<bool>(nameof(IsZoomEnabled), typeof(Axis));
        public static readonly DependencyProperty PositionAtZeroCrossingProperty = Elements.Register<bool>(nameof(PositionAtZeroCrossing), typeof(Axis));

        private OxyPlot.Axes.Axis _internalAxis;

        public string Key { get => (string)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
        public AxisPosition Position { get => (AxisPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string StringFormat { get => (string)GetValue(StringFormatProperty); set => SetValue(StringFormatProperty, value); }
        public Color AxislineColor { get => (Color)GetValue(AxislineColorProperty); set => SetValue(AxislineColorProperty, value); }
        public LineStyle AxislineStyle { get => (LineStyle)GetValue(AxislineStyleProperty); set => SetValue(AxislineStyleProperty, value); }
        public double AxisDistance { get => (double)GetValue(AxisDistanceProperty); set => SetValue(AxisDistanceProperty, value); }
        public TickStyle TickStyle { get => (TickStyle)GetValue(TickStyleProperty); set => SetValue(TickStyleProperty, value); }
        public Color TicklineColor { get => (Color)GetValue(TicklineColorProperty); set => SetValue(TicklineColorProperty, value); }
        public Color MajorGridlineColor { get => (Color)GetValue(MajorGridlineColorProperty); set => SetValue(MajorGridlineColorProperty, value); }
        public LineStyle MajorGridlineStyle { get => (LineStyle)GetValue(MajorGridlineStyleProperty); set => SetValue(MajorGridlineStyleProperty, value); }
        public double MajorGridlineThickness { get => (double)GetValue(MajorGridlineThicknessProperty); set => SetValue(MajorGridlineThicknessProperty, value); }
        public Color MinorGridlineColor { get => (Color)GetValue(MinorGridlineColorProperty); set => SetValue(MinorGridlineColorProperty, value); }
        public LineStyle MinorGridlineStyle { get => (LineStyle)GetValue(MinorGridlineStyleProperty); set => SetValue(MinorGridlineStyleProperty, value); }
        public double MinorGridlineThickness { get => (double)GetValue(MinorGridlineThicknessProperty); set => SetValue(MinorGridlineThicknessProperty, value); }
        public double StartPosition { get => (double)GetValue(StartPositionProperty); set => SetValue(StartPositionProperty, value); }
        public double AbsoluteMinimum { get => (double)GetValue(AbsoluteMinimumProperty); set => SetValue(AbsoluteMinimumProperty, value); }
        public bool IsZoomEnabled { get => (bool)GetValue(IsZoomEnabledProperty); set => SetValue(IsZoomEnabledProperty, value); }
        public bool PositionAtZeroCrossing { get => (bool)GetValue(PositionAtZeroCrossingProperty); set => SetValue(PositionAtZeroCrossingProperty, value); }

        /// <summary>The model axis this element draws through.</summary>
        internal OxyPlot.Axes.Axis InternalAxis => _internalAxis ??= CreateModel();

        protected abstract OxyPlot.Axes.Axis CreateModel();

        internal void Synchronize()
        {
            var a = InternalAxis;
            Elements.Apply<string>(this, KeyProperty, v => a.Key = v);
            Elements.Apply<AxisPosition>(this, PositionProperty, v => a.Position = v);
            Elements.Apply<string>(this, TitleProperty, v => a.Title = v);
            Elements.Apply<Color>(this, TitleColorProperty, v => a.TitleColor = v.ToOxyColor());
            Elements.Apply<Color>(this, TextColorProperty, v => a.TextColor = v.ToOxyColor());
            Elements.Apply<string>(this, StringFormatProperty, v => a.StringFormat = v);
            Elements.Apply<Color>(this, AxislineColorProperty, v => a.AxislineColor = v.ToOxyColor());
            Elements.Apply<LineStyle>(this, AxislineStyleProperty, v => a.AxislineStyle = v);
            Elements.Apply<double>(this, AxisDistanceProperty, v => a.AxisDistance = v);
            Elements.Apply<TickStyle>(this, TickStyleProperty, v => a.TickStyle = v);
            Elements.Apply<Color>(this, TicklineColorProperty, v => a.TicklineColor = v.ToOxyColor());
            Elements.Apply<Color>(this, MajorGridlineColorProperty, v => a.MajorGridlineColor = v.ToOxyColor());
            Elements.Apply<LineStyle>(this, MajorGridlineStyleProperty, v => a.MajorGridlineStyle = v);
            Elements.Apply<double>(this, MajorGridlineThicknessProperty, v => a.MajorGridlineThickness = v);
            Elements.Apply<Color>(this, MinorGridlineColorProperty, v => a.MinorGridlineColor = v.ToOxyColor());
            Elements.Apply<LineStyle>(this, MinorGridlineStyleProperty, v => a.MinorGridlineStyle = v);
            Elements.Apply<double>(this, MinorGridlineThicknessProperty, v => a.MinorGridlineThickness = v);
            Elements.Apply<double>(this, StartPositionProperty, v => a.StartPosition = v);
            Elements.Apply<double>(this, AbsoluteMinimumProperty, v => a.AbsoluteMinimum = v);
            Elements.Apply<bool>(this, IsZoomEnabledProperty, v => a.IsZoomEnabled = v);
            Elements.Apply<bool>(this, PositionAtZeroCrossingProperty, v => a.PositionAtZeroCrossing = v);
        }
    }

    public class LinearAxis : Axis
    {
        protected override OxyPlot.Axes.Axis CreateModel() => new OxyPlot.Axes.LinearAxis();
    }

    /// <summary>
    /// Adds no date properties here, unlike OxyPlot.Wpf's DateTimeAxis, which has IntervalType and
    /// the like.
    /// </summary>
    public class DateTimeAxis : LinearAxis
    {
        protected override OxyPlot.Axes.Axis CreateModel() => new OxyPlot.Axes.DateTimeAxis();
    }
}
