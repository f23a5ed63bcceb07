// Stand-in for the OxyPlot.Wpf package (not served here): annotation elements of a Plot. Each
// keeps one OxyPlot.Annotations annotation and hands its set properties on to it.
using System.Windows;
using System.Windows.Media;
using OxyPlot.Annotations;

namespace OxyPlot.Wpf
{
    public abstract class Annotation : FrameworkElement
    {
        private OxyPlot.Annotations.Annotation _internalAnnotation;

        /// <summary>The model annotation this element draws through.</summary>
        internal OxyPlot.Annotations.Annotation InternalAnnotation => _internalAnnotation ??= CreateModel();

        protected abstract OxyPlot.Annotations.Annotation CreateModel();

        internal abstract void Synchronize();
    }

    /// <summary>
    /// Only Type, X, Color and LineStyle exist here, while OxyPlot.Wpf's LineAnnotation also has Y,
    /// Slope, Intercept and Text among others, so XAML using those would not build against this
    /// stub.
    /// </summary>
    public class LineAnnotation : Annotation
    {
        public static readonly DependencyProperty TypeProperty = Elements.Register<LineAnnotationType>(nameof(Type), typeof(LineAnnotation));
        public static readonly DependencyProperty XProperty = Elements.Register<double>(nameof(X), typeof(LineAnnotation));
        public static readonly DependencyProperty ColorProperty = Elements.Register<Color>(nameof(Color), typeof(LineAnnotation));
        public static readonly DependencyProperty LineStyleProperty = Elements.Register<LineStyle>(nameof(LineStyle), typeof(LineAnnotation));

        public LineAnnotationType Type { get => (LineAnnotationType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public double X { get => (double)GetValue(XProperty); set => SetValue(XProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public LineStyle LineStyle { get => (LineStyle)GetValue(LineStyleProperty); set => SetValue(LineStyleProperty, value); }

        protected override OxyPlot.Annotations.Annotation CreateModel() => new OxyPlot.Annotations.LineAnnotation();

        internal override void Synchronize()
        {
            var a = (OxyPlot.Annotations.LineAnnotation)InternalAnnotation;
            Elements.Apply<LineAnnotationType>(this, TypeProperty, v => a.Type = v);
            Elements.Apply<double>(this, XProperty, v => a.X = v);
            Elements.Apply<Color>(this, ColorProperty, v => a.Color = v.ToOxyColor());
            Elements.Apply<LineStyle>(this, LineStyleProperty, v => a.LineStyle = v);
        }
    }
}
