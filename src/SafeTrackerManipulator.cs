using OxyPlot;
using System;

namespace MViewer
{
    /// <summary>
    /// Tracker manipulator that hides the tracker instead of failing
    /// when the base tracker throws an <see cref="InvalidOperationException"/>.
    /// </summary>
    public class SafeTrackerManipulator : TrackerManipulator
    {
        public SafeTrackerManipulator(IPlotView plotView) : base(plotView)
        {
        }

        /// <summary>
        /// All three steps go through ExecuteSafely, so the tracker fails in the same quiet way at
        /// any stage of the hover.
        /// </summary>
        public override void Completed(OxyMouseEventArgs e)
        {
            ExecuteSafely(e, () => base.Completed(e));
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            ExecuteSafely(e, () => base.Delta(e));
        }

        public override void Started(OxyMouseEventArgs e)
        {
            ExecuteSafely(e, () => base.Started(e));
        }

        /// <summary>
        /// Only InvalidOperationException is caught; other exceptions still propagate.
        /// </summary>
        private void ExecuteSafely(OxyMouseEventArgs e, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (InvalidOperationException)
            {
                // Hide the tracker and continue without interruption
                PlotView?.HideTracker();
                if (e != null)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
