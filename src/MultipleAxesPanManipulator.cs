/*
 * Pans several axes at once as the mouse is dragged, picking which axes move when the press
 * starts. Started records the press point and enables panning only if some model axis allows it.
 * It then fills AxesToPan with the X and Y axes of a series near the press, or with every pannable
 * axis when the press is inside the plot area and no series is hit, or otherwise with the axes the
 * base class found at the press point. Delta pans each chosen axis by the screen movement since
 * the last event and redraws, and Completed restores the cursor. Started must run first, because
 * the three private properties carry its choices into the later calls.
 */
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace MViewer
{
    public class MultipleAxesPanManipulator : MouseManipulator
    {
        public MultipleAxesPanManipulator(IPlotView plotView) : base(plotView)
        {
        }

        /// <summary>
        /// Delta pans from this point to the new position and then moves it forward, so each step
        /// covers only the movement since the previous event, not since the press.
        /// </summary>
        private ScreenPoint PreviousPosition { get; set; }
        /// <summary>
        /// True when at least one axis in the model allowed panning at press time; Delta and
        /// Completed do nothing further when it is false.
        /// </summary>
        private bool IsPanEnabled { get; set; }
        /// <summary>
        /// Stays null until Started runs, and can end up empty even with panning enabled, for
        /// example when the axes under the press are not pannable; Delta then changes nothing.
        /// </summary>
        private List<Axis> AxesToPan { get; set; }

        public override void Completed(OxyMouseEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            base.Completed(e);
            // The cursor is reset only when Started switched it to the pan cursor.
            if (!IsPanEnabled)
            {
                return;
            }
            View?.SetCursorType(CursorType.Default);
            e.Handled = true;
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }
                base.Delta(e);

                if (IsPanEnabled && AxesToPan != null && AxesToPan.Count > 0)
                {
                    foreach (var axis in AxesToPan)
                    {
                        // Pan takes both screen points, so each axis shifts by the data span that
                        // the pixel movement covers on its own scale.
                        axis?.Pan(PreviousPosition, e.Position);
                    }
                    PlotView?.InvalidatePlot(true);
                    PreviousPosition = e.Position;
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        public override void Started(OxyMouseEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            try
            {
                base.Started(e);

                PreviousPosition = e.Position;
                IsPanEnabled = false;
                AxesToPan = new List<Axis>();
                var axes = PlotView?.ActualModel?.Axes;
                if (axes == null)
                {
                    return;
                }
                foreach (var axis in axes)
                {
                    // One pannable axis is enough to enable panning; null entries are skipped.
                    IsPanEnabled = IsPanEnabled || (axis != null && axis.IsPanEnabled);
                }

                if (IsPanEnabled)
                {
                    // Inside the plot area, the series under the cursor decides which axes move;
                    // with no such series, all pannable axes move together.
                    if (PlotView.ActualModel.PlotArea.Contains(e.Position))
                    {
                        // 10 is the hit-test distance in screen units; a hit that is not an
                        // XYAxisSeries falls through to the all-axes branch.
                        var s = PlotView.ActualModel.GetSeriesFromPoint(e.Position, 10);
                        var series = s as XYAxisSeries;
                        if (series != null)
                        {
                            if (series.XAxis != null && series.XAxis.IsPanEnabled)
                            { 
                                AxesToPan.Add(series.XAxis);
                            }
                            if (series.YAxis != null && series.YAxis.IsPanEnabled)
                            {
                                AxesToPan.Add(series.YAxis);
                            }
                        }
                        else
                        {
                            foreach (var axis in PlotView.ActualModel.Axes)
                            {
                                if (axis != null && axis.IsPanEnabled)
                                { 
                                    AxesToPan.Add(axis);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Outside the plot area, for example over an axis, XAxis and YAxis are the
                        // axes base.Started took from the press point, so only those move.
                        if (XAxis != null && XAxis.IsPanEnabled)
                        {
                            AxesToPan.Add(XAxis);
                        }
                        if (YAxis != null && YAxis.IsPanEnabled)
                        {
                            AxesToPan.Add(YAxis);
                        }
                    }
                    View?.SetCursorType(CursorType.Pan);
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }
    }
}
