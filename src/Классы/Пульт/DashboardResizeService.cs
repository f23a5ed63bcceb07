/*
 * Resizes the context's current control from a mouse drag. The screen delta is rotated into the
 * control's own axes by Угол_поворота and applied to the edges named by the cursor position. The
 * rectangle is then held at no less than Минимальный_размер per side and, when the field size is
 * known, inside the field.
 */
using System;
using System.Windows;

namespace MViewer.Классы.Пульт
{
    public sealed class DashboardResizeService
    {
        private const double Минимальный_размер = 20;

        private readonly IDashboardContext _context;

        public DashboardResizeService(IDashboardContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public void ApplyResize(Vector delta, Позиция_курсора direction, double fieldWidth, double fieldHeight)
        {
            // A NaN or infinite delta, or no current control, leaves everything untouched.
            if (!HasValidResizeState(delta) || _context.CurrentControl == null)
            {
                return;
            }

            var control = _context.CurrentControl;
            // Corner positions set two flags and side positions one; any other value sets none, so
            // only normalization can change the control.
            var resizeLeft = direction == Позиция_курсора.Лево || direction == Позиция_курсора.Лево_Верх || direction == Позиция_курсора.Лево_Низ;
            var resizeRight = direction == Позиция_курсора.Право || direction == Позиция_курсора.Право_Верх || direction == Позиция_курсора.Право_Низ;
            var resizeTop = direction == Позиция_курсора.Верх || direction == Позиция_курсора.Лево_Верх || direction == Позиция_курсора.Право_Верх;
            var resizeBottom = direction == Позиция_курсора.Низ || direction == Позиция_курсора.Лево_Низ || direction == Позиция_курсора.Право_Низ;

            // Rotates the delta by minus the control's angle: at 90°, a drag of (10, 0) gives
            // localDeltaX ≈ 0 and localDeltaY = -10, so a horizontal screen drag moves a local top
            // or bottom edge.
            var angleRad = Math.PI * control.Угол_поворота / 180.0;
            var localDeltaX = (delta.X * Math.Cos(angleRad)) + (delta.Y * Math.Sin(angleRad));
            var localDeltaY = (-delta.X * Math.Sin(angleRad)) + (delta.Y * Math.Cos(angleRad));

            var x = control.Позиция_x;
            var y = control.Позиция_y;
            var width = control.Ширина;
            var height = control.Высота;

            // Moving the left edge shifts x and shrinks width by the same amount, keeping the
            // right edge in place; the top edge does the same with y and height.
            if (resizeLeft)
            {
                x += localDeltaX;
                width -= localDeltaX;
            }

            if (resizeRight)
            {
                width += localDeltaX;
            }

            if (resizeTop)
            {
                y += localDeltaY;
                height -= localDeltaY;
            }

            if (resizeBottom)
            {
                height += localDeltaY;
            }

            // If any result is NaN or infinite, normalization skips all clamping and the values
            // are written back as computed.
            NormalizeResize(ref x, ref y, ref width, ref height, fieldWidth, fieldHeight);

            control.Позиция_x = x;
            control.Позиция_y = y;
            control.Ширина = width;
            control.Высота = height;
        }

        private static bool HasValidResizeState(Vector delta)
        {
            return !double.IsNaN(delta.X)
                && !double.IsNaN(delta.Y)
                && !double.IsInfinity(delta.X)
                && !double.IsInfinity(delta.Y);
        }

        /// <summary>
        /// Clamps in this order: minimum size, left/top overhang, right/bottom overflow, then
        /// minimum size again. A field size of zero or less turns off the bound on that axis.
        /// </summary>
        private static void NormalizeResize(ref double x, ref double y, ref double width, ref double height, double fieldWidth, double fieldHeight)
        {
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(width) || double.IsNaN(height))
            {
                return;
            }

            if (double.IsInfinity(x) || double.IsInfinity(y) || double.IsInfinity(width) || double.IsInfinity(height))
            {
                return;
            }

            if (width < Минимальный_размер)
            {
                width = Минимальный_размер;
            }

            if (height < Минимальный_размер)
            {
                height = Минимальный_размер;
            }

            if (fieldWidth > 0)
            {
                // Cuts the overhang instead of shifting the control: x = -5 with width 50 becomes
                // x = 0 with width 45.
                if (x < 0)
                {
                    width += x;
                    x = 0;
                }

                if (x + width > fieldWidth)
                {
                    // With fieldWidth 300 and x 290, width becomes Max(20, 10) = 20; the minimum
                    // wins, and the control still reaches 10 past the field.
                    width = Math.Max(Минимальный_размер, fieldWidth - x);
                }
            }

            if (fieldHeight > 0)
            {
                if (y < 0)
                {
                    height += y;
                    y = 0;
                }

                if (y + height > fieldHeight)
                {
                    height = Math.Max(Минимальный_размер, fieldHeight - y);
                }
            }

            // Needed because trimming an overhang can drop below the minimum: x = -10 with width
            // 25 gives width 15, which is raised here to 20.
            if (width < Минимальный_размер)
            {
                width = Минимальный_размер;
            }

            if (height < Минимальный_размер)
            {
                height = Минимальный_размер;
            }
        }
    }
}
