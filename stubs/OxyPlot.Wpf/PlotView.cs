// Stand-in for the OxyPlot.Wpf package (not served here): shows a PlotModel made in code.
using System.Windows;

namespace OxyPlot.Wpf
{
    public class PlotView : PlotBase
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        public PlotModel Model { get => (PlotModel)GetValue(ModelProperty); set => SetValue(ModelProperty, value); }

        public override PlotModel ActualModel => Model;

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            // A model is shown by one view at a time; the model's own InvalidatePlot reaches this view.
            ((IPlotModel)e.OldValue)?.AttachPlotView(null);
            ((IPlotModel)e.NewValue)?.AttachPlotView(view);
            view.InvalidatePlot(true);
        }
    }
}
