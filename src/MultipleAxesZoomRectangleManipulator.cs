/*
 * Lets the user drag out a rectangle, then zooms every zoomable axis to the data range that
 * rectangle covers. Started notes which directions have any zoomable axis and shows an empty
 * rectangle at the press point. Delta resizes the rectangle to span the start and current points,
 * stretching it to the full plot area in any direction that has no zoomable axis or no axis found
 * at the press. Completed hides the rectangle and, if it is larger than 10 pixels both ways, zooms
 * each horizontal axis to its left-right span and each vertical axis to its bottom-top span.
 * Completed reads the flags set in Started and the rectangle set in Delta.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;

namespace MViewer
{
    public class MultipleAxesZoomRectangleManipulator : MouseManipulator
    {
        public MultipleAxesZoomRectangleManipulator(IPlotView plotView) : base(plotView)
        {

        }

        /// <summary>
        /// Set in Started when any model axis allows zooming; when it is false, Delta and Completed
        /// return early.
        /// </summary>
        private bool IsZoomEnabled { get; set; }
        private OxyRect ZoomRectangle { get; set; }
        /// <summary>
        /// These two flags are true when some zoomable horizontal or vertical axis exists. When one
        /// is false, Delta stretches the rectangle across the whole plot area in that direction, so
        /// dragging sets only the other range.
        /// </summary>
        private bool PlotModelHasAnyZoomableXAxis { get; set; }
        private bool PlotModelHasAnyZoomableYAxis { get; set; }

        public override void Completed(OxyMouseEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                base.Completed(e);
                if (!IsZoomEnabled ||  PlotView?.ActualModel?.Axes==null)
                {
                    return;
                }
                PlotView.SetCursorType(CursorType.Default);
                PlotView.HideZoomRectangle();
                // A rectangle 10 pixels or smaller in either dimension changes no axis, though it
                // is still hidden and the event is still marked handled. A direction stretched to
                // the full plot area passes this test whenever the plot area itself is larger than
                // 10 pixels.
                if (ZoomRectangle.Width> 10 )
                {
                    if( ZoomRectangle.Height>10)
                    { 
                        var axes = PlotView.ActualModel.Axes;
                        // Every zoomable axis is zoomed, not only the pair under the press, so all
                        // axes in one direction follow the same screen rectangle even when their
                        // scales differ.
                        foreach (Axis axis in axes)
                        {
                            ZoomRectangleAxis(axis, ZoomRectangle);
                        }
                        PlotView.InvalidatePlot(true);
                    }
                }

                e.Handled = true;
            }
            catch
            {
            }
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
                if (!IsZoomEnabled || PlotView?.ActualModel?.PlotArea==null)
                {
                    return;
                }

                var plotArea = PlotView.ActualModel.PlotArea;
                // Min and Abs handle a drag in any direction; dragging from (200,150) to (120,90)
                // gives left 120, width 80, top 90 and height 60.
                var left = Math.Min(StartPosition.X, e.Position.X);
                var width = Math.Abs(StartPosition.X - e.Position.X);
                var top = Math.Min(StartPosition.Y, e.Position.Y);
                var height = Math.Abs(StartPosition.Y - e.Position.Y);

                // With no horizontal axis found at the press, or no zoomable horizontal axis, the
                // X span covers the whole plot area.
                if (XAxis == null || !PlotModelHasAnyZoomableXAxis)
                {
                    left = plotArea.Left;
                    width = plotArea.Width;
                }

                if (YAxis == null || !PlotModelHasAnyZoomableYAxis)
                {
                    top = plotArea.Top;
                    height = plotArea.Height;
                }

                ZoomRectangle = new OxyRect(left, top, width, height);
                PlotView?.ShowZoomRectangle(ZoomRectangle);
                e.Handled = true;
            }
            catch
            {
            }
        }

        public override void Started(OxyMouseEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }
                base.Started(e);

                IsZoomEnabled = false;
                PlotModelHasAnyZoomableXAxis = false;
                PlotModelHasAnyZoomableYAxis = false;
                var axes = PlotView?.ActualModel?.Axes;
                if (axes == null)
                {
                    return;
                }
                foreach (var axis in axes)
                {
                    // An axis that counts as neither horizontal nor vertical still enables
                    // zooming, but it sets neither direction flag.
                    if (axis != null && axis.IsZoomEnabled)
                    {
                        IsZoomEnabled = true;
                        if (axis.IsHorizontal())
                        {
                            PlotModelHasAnyZoomableXAxis = true;
                        }
                        if (axis.IsVertical())
                        {
                            PlotModelHasAnyZoomableYAxis = true;
                        }
                    }
                }
                if (!IsZoomEnabled)
                {
                    return;
                }
                // The rectangle starts with zero size at the press point and only gets its extent
                // from Delta.
                ZoomRectangle = new OxyRect(StartPosition.X, StartPosition.Y, 0, 0);
                PlotView.ShowZoomRectangle(ZoomRectangle);
                PlotView.SetCursorType(GetCursorType());
                e.Handled = true;
            }
            catch
            {
            }            
        }

        /// <summary>
        /// Follows the same rules as Delta: if the X span is locked to the full width, only
        /// vertical zoom is possible, and if the Y span is locked, only horizontal zoom is
        /// possible.
        /// </summary>
        private CursorType GetCursorType()
        {
            if (XAxis == null || !PlotModelHasAnyZoomableXAxis)
            {
                return CursorType.ZoomVertical;
            }
            if (YAxis == null || !PlotModelHasAnyZoomableYAxis)
            {
                return CursorType.ZoomHorizontal;
            }
            return CursorType.ZoomRectangle;
        }
         

        /// <summary>
        /// Converts the rectangle edges to data values on this axis's own scale, so each axis gets
        /// the range its own mapping gives for the same pixels.
        /// </summary>
        private static void ZoomRectangleAxis(Axis axis, OxyRect zoomRectangle)
        {
            try
            {
                if (axis == null || !axis.IsZoomEnabled)
                {
                    return;
                }

                if (axis.IsHorizontal())
                {
                    var x0 = axis.InverseTransform(zoomRectangle.Left);
                    var x1 = axis.InverseTransform(zoomRectangle.Right);
                    axis.Zoom(x0, x1);
                }
                else if (axis.IsVertical())
                {
                    // Screen Y grows downward, so y0 is the data value at the lower edge of the
                    // rectangle and y1 the value at the upper edge.
                    var y0 = axis.InverseTransform(zoomRectangle.Bottom);
                    var y1 = axis.InverseTransform(zoomRectangle.Top);
                    axis.Zoom(y0, y1);
                }
            }
            catch
            {
            }
        }
    }
}
