/*
 * Applies one zoom step centered on the pointer to axes chosen by the pointer's position. Started
 * does all the work in a single call. It turns Step into a factor of 1 + Step, tripling Step first
 * when FineControl is set and raising the factor to at least 0.1. It then zooms the X and Y axes
 * of a series near the pointer, or every model axis when the pointer is in the plot area with no
 * such series, or otherwise the axes base.Started found at the point. Step and FineControl must be
 * set before Started is called.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;

namespace MViewer
{
    public class MultipleAxesZoomStepManipulator : MouseManipulator
    {
        public MultipleAxesZoomStepManipulator(IPlotView plotView) : base(plotView)
        {
        }

        public bool FineControl { get; set; }
        /// <summary>
        /// Relative change, where 0.05 gives a factor of 1.05 and -0.05 gives 0.95. In OxyPlot's
        /// ZoomAt, a factor above 1 zooms in and a factor below 1 zooms out.
        /// </summary>
        public double Step { get; set; }

        public override void Started(OxyMouseEventArgs e)
        {
            try
            {
                var axes = PlotView?.ActualModel?.Axes;
                if (axes == null || e == null)
                {
                    return;
                }

                base.Started(e);

                var isZoomEnabled = false;
                foreach (var axis in axes)
                {
                    // Nothing zooms unless at least one axis allows it; null entries are skipped.
                    isZoomEnabled = isZoomEnabled || (axis != null && axis.IsZoomEnabled);
                }

                if (!isZoomEnabled)
                {
                    return;
                }

                var factor = Step;
                if (FineControl)
                {
                    factor *= 3;
                }

                factor = 1 + factor;

                // The floor keeps the factor positive. A step of -1.2 would give -0.2, which is
                // raised to 0.1, a tenfold zoom out.
                if (factor < 0.1)
                {
                    factor = 0.1;
                }

                var model = PlotView?.ActualModel;
                if (model != null && model.PlotArea.Contains(e.Position))
                {
                    var isOutsideGrid = true;
                    // A series within 10 screen units that is an XYAxisSeries limits the zoom to
                    // its own two axes.
                    var s = model.GetSeriesFromPoint(e.Position, 10);
                    if (s is XYAxisSeries)
                    {
                        isOutsideGrid = false;
                    }

                    if (!isOutsideGrid)
                    {
                        var series = s as XYAxisSeries;
                        ZoomAxisAt(series.XAxis, factor, e.Position);
                        ZoomAxisAt(series.YAxis, factor, e.Position);
                    }
                    else
                    {
                        var modelAxes = model.Axes;
                        if (modelAxes != null && modelAxes.Count > 0)
                        {
                            foreach (var axis in modelAxes)
                            {
                                ZoomAxisAt(axis, factor, e.Position);
                            }
                        }
                    }
                }
                else
                {
                    // Outside the plot area, only the axes that base.Started found at the pointer
                    // are zoomed.
                    ZoomAxisAt(XAxis, factor, e.Position);
                    ZoomAxisAt(YAxis, factor, e.Position);
                }

                PlotView?.InvalidatePlot(true);
                e.Handled = true;
            }
            catch
            {
            }            
        }

        /// <summary>
        /// Each axis converts the pointer position to its own data value and zooms around it, so
        /// the point under the cursor stays fixed on every axis even when their scales differ.
        /// </summary>
        private static void ZoomAxisAt(Axis axis, double factor, ScreenPoint position)
        {
            try
            {
                if (axis == null || !axis.IsZoomEnabled)
                {
                    return;
                }

                if (axis.IsHorizontal())
                {
                    var dataPosition = axis.InverseTransform(position.X);
                    axis.ZoomAt(factor, dataPosition);
                }
                else if (axis.IsVertical())
                {
                    var dataPosition = axis.InverseTransform(position.Y);
                    axis.ZoomAt(factor, dataPosition);
                }
            }
            catch
            {
            }
        }
    }
}
