/*
 * Defines mouse commands that zoom and pan every axis of a plot, not just one default pair, and
 * binds them to the plot's controller. The static constructor builds each command once. A
 * zoom-step command runs Started on a new MultipleAxesZoomStepManipulator directly, as a single
 * action. A drag command hands a new manipulator to the controller, which then feeds it the move
 * and release events. SetDefaultMultipleAxesCommands adds all the bindings and requires a view
 * whose ActualController is set.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace MViewer
{
    public static class MultipleAxesPlotCommands
    {
        /// <summary>
        /// Shared static instances, created once by the static constructor and reused by every view
        /// they are bound to.
        /// </summary>
        public static IViewCommand<OxyMouseWheelEventArgs> MultipleAxesZoomWheel { get; private set; }
        public static IViewCommand<OxyMouseWheelEventArgs> MultipleAxesZoomWheelFine { get; private set; }
        public static IViewCommand<OxyMouseEventArgs> MultipleAxesZoomInAt { get; private set; }
        public static IViewCommand<OxyMouseEventArgs> MultipleAxesZoomOutAt { get; private set; }
        public static IViewCommand<OxyMouseDownEventArgs> MultipleAxesPanAt { get; private set; }
        public static IViewCommand<OxyMouseDownEventArgs> MultipleAxesZoomRectangle { get; private set; }
        public static IViewCommand<OxyMouseEventArgs> SafeHoverSnapTrack { get; private set; }
 


        static MultipleAxesPlotCommands()
        {
            // The wheel step is Delta times 0.001; a typical notch of 120 gives a step of 0.12 and
            // a zoom factor of 1.12.
            MultipleAxesZoomWheel = new DelegatePlotCommand<OxyMouseWheelEventArgs>(
                                            (view, controller, args) => HandleMultipleAxesZoomByWheel(view, args));
 
            // This command is bound with Control held, so FineControl is also true. A notch of 120
            // gives 0.012, which is tripled to 0.036, for a factor of 1.036.
            MultipleAxesZoomWheelFine = new DelegatePlotCommand<OxyMouseWheelEventArgs>(
                                            (view, controller, args) => HandleMultipleAxesZoomByWheel(view, args,0.1 ));

            // Fixed steps for the side buttons: +0.05 gives factor 1.05, and -0.05 gives 0.95.
            // With Control held, these become 1.15 and 0.85.
            MultipleAxesZoomInAt = new DelegatePlotCommand<OxyMouseEventArgs>(
                                            (view, controller, args) => HandleMultipleAxesZoomAt(view, args, 0.05));

            MultipleAxesZoomOutAt = new DelegatePlotCommand<OxyMouseEventArgs>(
                                            (view, controller, args) => HandleMultipleAxesZoomAt(view, args, -0.05));

            // Each press creates a fresh manipulator, so no pan or rectangle state carries over
            // from one drag to the next.
            MultipleAxesPanAt = new DelegatePlotCommand<OxyMouseDownEventArgs>(
                                            (view, controller, args) =>
                                            controller?.AddMouseManipulator(
                                                view, new MultipleAxesPanManipulator(view), args));

            MultipleAxesZoomRectangle = new DelegatePlotCommand<OxyMouseDownEventArgs>(
                                            (view, controller, args) =>
                                            controller?.AddMouseManipulator(
                                                view, new MultipleAxesZoomRectangleManipulator(view), args));

            // Snap moves the tracker to the nearest data point, and LockToInitialSeries set to
            // false lets it jump to another series while the mouse hovers.
            SafeHoverSnapTrack = new DelegatePlotCommand<OxyMouseEventArgs>((view, controller, args) =>
                                            controller?.AddHoverManipulator(view, new SafeTrackerManipulator(view) { Snap = true, LockToInitialSeries=false }, args));
        }

        public static void SetDefaultMultipleAxesCommands(IPlotView view)
        {
            // Without a controller there is nothing to bind to, so the method just returns.
            if (view?.ActualController == null)
            {
                return;
            }

            view.ActualController.BindMouseWheel(OxyModifierKeys.None, MultipleAxesZoomWheel);
            view.ActualController.BindMouseWheel(OxyModifierKeys.Control, MultipleAxesZoomWheelFine);
            view.ActualController.BindMouseEnter(SafeHoverSnapTrack);

            view.ActualController.BindMouseDown(OxyMouseButton.XButton1,MultipleAxesZoomInAt);
            view.ActualController.BindMouseDown(OxyMouseButton.XButton2,  MultipleAxesZoomOutAt);

            // A right drag or an Alt+left drag pans. A middle drag, Control+right or
            // Control+Alt+left draws a zoom rectangle; only the modifier keys separate the Right
            // and Control+Right bindings.
            view.ActualController.BindMouseDown(OxyMouseButton.Right, MultipleAxesPanAt);
            view.ActualController.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Alt, MultipleAxesPanAt);

            view.ActualController.BindMouseDown(OxyMouseButton.Middle, MultipleAxesZoomRectangle);
            view.ActualController.BindMouseDown(OxyMouseButton.Right, OxyModifierKeys.Control,  MultipleAxesZoomRectangle);
            view.ActualController.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Control | OxyModifierKeys.Alt,  MultipleAxesZoomRectangle);

        }


        private static void HandleMultipleAxesZoomAt(IPlotView view, OxyMouseEventArgs args,double delta)
        {
            if (args == null)
            {
                return;
            }

            // Started is called directly, and the manipulator is never registered with the
            // controller, so no Delta or Completed calls follow.
            var manipulator = new MultipleAxesZoomStepManipulator(view) { Step =delta, FineControl = args.IsControlDown };
            manipulator.Started(args);
        }


        private static void HandleMultipleAxesZoomByWheel(IPlotView view, OxyMouseWheelEventArgs args,double factor=1)
        {
            if (args == null)
            {
                return;
            }

            // A negative Delta gives a negative step and a factor below 1, which zooms out. A
            // Delta of -1200 gives -1.2, and the step manipulator raises the resulting factor to
            // 0.1.
            var manipulator = new MultipleAxesZoomStepManipulator(view) { Step = (args.Delta * 0.001)*factor, FineControl = args.IsControlDown };
            manipulator.Started(args);
        }

    }
}
