// Stand-in for the OxyPlot.Wpf package (not served here): a plot described by WPF elements
// (axes, series, annotations, written in XAML or added in code). It builds its own PlotModel
// from them and draws it.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Only LegendTextColor is offered as a plot property here, while OxyPlot.Wpf's Plot also has
    /// Title, Subtitle, PlotAreaBorderColor and many more, which this stub cannot take from XAML or
    /// code.
    /// </summary>
    public class Plot : PlotBase
    {
        public static readonly DependencyProperty LegendTextColorProperty = Elements.Register<Color>(nameof(LegendTextColor), typeof(Plot));

        private readonly PlotModel _model = new PlotModel();
        private readonly List<FrameworkElement> _children = new List<FrameworkElement>();
        private bool _invalidatePending;

        public Plot()
        {
            ((IPlotModel)_model).AttachPlotView(this);
            Axes.CollectionChanged += (s, e) => OnElementsChanged();
            Series.CollectionChanged += (s, e) => OnElementsChanged();
            Annotations.CollectionChanged += (s, e) => OnElementsChanged();
            Loaded += (s, e) => InvalidatePlot(true);
        }

        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        public ObservableCollection<Annotation> Annotations { get; } = new ObservableCollection<Annotation>();

        public Color LegendTextColor { get => (Color)GetValue(LegendTextColorProperty); set => SetValue(LegendTextColorProperty, value); }

        public override PlotModel ActualModel => _model;

        protected override IEnumerator LogicalChildren => _children.GetEnumerator();

        /// <summary>Hands the elements on to the model, then updates and redraws it.</summary>
        public override void InvalidatePlot(bool updateData = true)
        {
            if (Dispatcher.CheckAccess()) Synchronize();
            base.InvalidatePlot(updateData);
        }

        /// <summary>Redraws once after a run of element changes.</summary>
        internal void InvalidatePlotLater()
        {
            if (_invalidatePending) return;
            _invalidatePending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                _invalidatePending = false;
                InvalidatePlot(true);
            }));
        }

        private void OnElementsChanged()
        {
            // The elements are logical children, so bindings in XAML find names and DataContext.
            var now = Axes.Cast<FrameworkElement>().Concat(Series).Concat(Annotations).Where(x => x != null).Distinct().ToList();
            foreach (var old in _children.Except(now).ToList())
            {
                RemoveLogicalChild(old);
                _children.Remove(old);
            }

            foreach (var added in now.Except(_children).ToList())
            {
                AddLogicalChild(added);
                _children.Add(added);
            }

            InvalidatePlotLater();
        }

        internal void SynchronizeProperties() =>
            Elements.Apply<Color>(this, LegendTextColorProperty, v => _model.LegendTextColor = v.ToOxyColor());

        private void Synchronize()
        {
            lock (_model.SyncRoot)
            {
                SynchronizeProperties();

                _model.Axes.Clear();
                foreach (var axis in Axes.Where(a => a != null))
                {
                    axis.Synchronize();
                    _model.Axes.Add(axis.InternalAxis);
                }

                _model.Series.Clear();
                foreach (var series in Series.Where(s => s != null))
                {
                    series.Synchronize();
                    _model.Series.Add(series.InternalSeries);
                }

                _model.Annotations.Clear();
                foreach (var annotation in Annotations.Where(a => a != null))
                {
                    annotation.Synchronize();
                    _model.Annotations.Add(annotation.InternalAnnotation);
                }
            }
        }
    }
}
