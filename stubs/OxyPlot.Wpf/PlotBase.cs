// Stand-in for the OxyPlot.Wpf package (not served here): the WPF control that shows a plot
// model, hands mouse input to the model's controller, and shows the tracker and zoom rectangle.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public abstract class PlotBase : Control, IPlotView
    {
        private IController _defaultController;
        private ToolTip _tracker;
        private OxyRect? _zoomRectangle;
        private Point _rightButtonDown;

        protected PlotBase()
        {
            Focusable = true;
            ClipToBounds = true;
            SizeChanged += (s, e) => InvalidateVisual();
        }

        public abstract PlotModel ActualModel { get; }

        Model IView.ActualModel => ActualModel;

        /// <summary>
        /// There is no Controller property here, so the default PlotController is always used,
        /// unlike OxyPlot.Wpf, where a Controller can be set on the view.
        /// </summary>
        public IController ActualController => _defaultController ??= new PlotController();

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>Updates the model (and its data when asked) and redraws it; safe from any thread.</summary>
        public virtual void InvalidatePlot(bool updateData = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(() => InvalidatePlot(updateData)));
                return;
            }

            if (ActualModel is IPlotModel model) model.Update(updateData);
            InvalidateVisual();
        }

        public void ResetAllAxes()
        {
            ActualModel?.ResetAllAxes();
            InvalidatePlot(false);
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (Background != null) dc.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
            if (ActualModel is IPlotModel model && ActualWidth > 0 && ActualHeight > 0)
                model.Render(new WpfRenderContext(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip), ActualWidth, ActualHeight);
            if (_zoomRectangle is OxyRect r)
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0x00)), new Pen(Brushes.Black, 1),
                    new Rect(r.Left, r.Top, r.Width, r.Height));
        }

        /// <summary>
        /// The tracker here is a plain tooltip with the hit text, placed 12 pixels right of and
        /// below the point, while OxyPlot.Wpf shows a templated TrackerControl chosen through its
        /// tracker definitions.
        /// </summary>
        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
            if (trackerHitResult == null) { HideTracker(); return; }
            _tracker ??= new ToolTip { PlacementTarget = this, Placement = PlacementMode.Relative };
            _tracker.Content = trackerHitResult.Text;
            _tracker.HorizontalOffset = trackerHitResult.Position.X + 12;
            _tracker.VerticalOffset = trackerHitResult.Position.Y + 12;
            _tracker.IsOpen = true;
        }

        public void HideTracker()
        {
            if (_tracker != null) _tracker.IsOpen = false;
        }

        /// <summary>
        /// Drawn here as a fixed translucent yellow rectangle with a black border in OnRender,
        /// while OxyPlot.Wpf shows a zoom control built from a template that can be set.
        /// </summary>
        public void ShowZoomRectangle(OxyRect rectangle)
        {
            _zoomRectangle = rectangle;
            InvalidateVisual();
        }

        public void HideZoomRectangle()
        {
            _zoomRectangle = null;
            InvalidateVisual();
        }

        public void SetCursorType(CursorType cursorType)
        {
            Cursor = cursorType switch
            {
                CursorType.Pan => Cursors.Hand,
                CursorType.ZoomRectangle => Cursors.SizeNWSE,
                CursorType.ZoomHorizontal => Cursors.SizeWE,
                CursorType.ZoomVertical => Cursors.SizeNS,
                _ => Cursors.Arrow,
            };
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Handled) return;
            Focus();
            CaptureMouse();
            if (e.ChangedButton == MouseButton.Right) _rightButtonDown = e.GetPosition(this);
            var args = new OxyMouseDownEventArgs
            {
                ChangedButton = Button(e.ChangedButton),
                ClickCount = e.ClickCount,
                Position = Position(e),
                ModifierKeys = Modifiers(),
            };
            // A right click is left unhandled, so the context menu still opens.
            var handled = ActualController.HandleMouseDown(this, args);
            if (e.ChangedButton != MouseButton.Right) e.Handled = handled;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Handled) return;
            e.Handled = ActualController.HandleMouseMove(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Handled) return;
            ReleaseMouseCapture();
            e.Handled = ActualController.HandleMouseUp(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
            // After a right-button drag (a pan), the context menu stays shut.
            if (e.ChangedButton == MouseButton.Right && (e.GetPosition(this) - _rightButtonDown).Length > 2) e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ActualController.HandleMouseEnter(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ActualController.HandleMouseLeave(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled) return;
            e.Handled = ActualController.HandleMouseWheel(this,
                new OxyMouseWheelEventArgs { Delta = e.Delta, Position = Position(e), ModifierKeys = Modifiers() });
        }

        private ScreenPoint Position(MouseEventArgs e)
        {
            var p = e.GetPosition(this);
            return new ScreenPoint(p.X, p.Y);
        }

        private static OxyMouseButton Button(MouseButton button) => button switch
        {
            MouseButton.Left => OxyMouseButton.Left,
            MouseButton.Middle => OxyMouseButton.Middle,
            MouseButton.Right => OxyMouseButton.Right,
            MouseButton.XButton1 => OxyMouseButton.XButton1,
            MouseButton.XButton2 => OxyMouseButton.XButton2,
            _ => OxyMouseButton.None,
        };

        private static OxyModifierKeys Modifiers()
        {
            var keys = OxyModifierKeys.None;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) keys |= OxyModifierKeys.Shift;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) keys |= OxyModifierKeys.Control;
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) keys |= OxyModifierKeys.Alt;
            if ((Keyboard.Modifiers & ModifierKeys.Windows) != 0) keys |= OxyModifierKeys.Windows;
            return keys;
        }
    }
}
