/*
 * Chooses the mouse cursor shown over a dashboard control while editing. It checks whether the
 * pointer lies in a band near the element's top, bottom, left or right edge and stores the
 * combined edge position in the context's CurrentCursor. It then picks a resize cursor adjusted
 * for the element's rotation. Vertical detection must run before horizontal, because the
 * horizontal step combines with the vertical result to form corners. When the pointer is near no
 * edge, the cursor becomes a hand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MViewer.Классы.Пульт;

public sealed class DashboardCursorService
{
    private readonly IDashboardContext _context;

    public DashboardCursorService(IDashboardContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public void UpdateCursor(FrameworkElement controlElement, MouseEventArgs e)
    {
        // On these early exits CurrentCursor keeps whatever value it had before.
        if (controlElement == null || e == null || controlElement.Tag == null || _context.Controls == null || _context.Controls.Count <= 0)
            return;

        // The model is matched by comparing its Тэг string with the element's Tag converted to a
        // string.
        var currentControl = _context.Controls.FirstOrDefault(control => control != null && control.Тэг == controlElement.Tag.ToString());
        if (currentControl == null)
        {
            _context.CurrentCursor = Позиция_курсора.Не_определён;
            return;
        }

        // The resize position is recomputed from the pointer's place near the element's borders.
        _context.CurrentCursor = Позиция_курсора.Не_определён;
        // The position is taken in the element's own coordinates, so edge detection works the same
        // for rotated elements; rotation only affects which cursor is picked.
        var position = e.GetPosition(controlElement);
        var multiplier = GetBorderMultiplier(currentControl);
        UpdateVerticalCursor(controlElement.ActualHeight, position.Y, multiplier);
        UpdateHorizontalCursor(controlElement.ActualWidth, position.X, multiplier);
        var angle = controlElement.RenderTransform is RotateTransform rotate ? rotate.Angle : 0.0;
        // Normalises the angle into the range 0–360, e.g. -45 becomes (-45 + 360) % 360 = 315.
        ApplyCursor(controlElement, ((angle % 360.0) + 360.0) % 360.0);
    }

    /// <summary>
    /// Failures are logged rather than thrown.
    /// </summary>
    public void ResetCursor(FrameworkElement control)
    {
        try
        {
            if (control != null)
                control.Cursor = Cursors.Arrow;
        }
        catch (Exception e)
        {
            LogService.Logger.Error($"Не удалось сбросить курсор. Ошибка: {e}");
        }
    }

    /// <summary>
    /// Runs after the vertical step, so only Верх, Низ or Не_определён can be present; Верх becomes
    /// Лево_Верх, Низ becomes Лево_Низ and Не_определён becomes Лево.
    /// </summary>
    private void SetCurrentCursorLeft()
    {
        switch (_context.CurrentCursor)
        {
            case Позиция_курсора.Верх:
                _context.CurrentCursor = Позиция_курсора.Лево_Верх;
                break;
            case Позиция_курсора.Низ:
                _context.CurrentCursor = Позиция_курсора.Лево_Низ;
                break;
            case Позиция_курсора.Не_определён:
                _context.CurrentCursor = Позиция_курсора.Лево;
                break;
        }
    }

    private void SetCurrentCursorRight()
    {
        switch (_context.CurrentCursor)
        {
            case Позиция_курсора.Верх:
                _context.CurrentCursor = Позиция_курсора.Право_Верх;
                break;
            case Позиция_курсора.Низ:
                _context.CurrentCursor = Позиция_курсора.Право_Низ;
                break;
            case Позиция_курсора.Не_определён:
                _context.CurrentCursor = Позиция_курсора.Право;
                break;
        }
    }

    /// <summary>
    /// The order is significant because GetCursorByPositionIndex permutes by index: 0 SizeNS, 1
    /// SizeWE, 2 SizeNWSE, 3 SizeNESW.
    /// </summary>
    private static Cursor[] PositionCursors()
        => new Cursor[] { Cursors.SizeNS, Cursors.SizeWE, Cursors.SizeNWSE, Cursors.SizeNESW };

    private Cursor GetCursorByPositionIndex(int index)
    {
        var positionCursors = PositionCursors();
        // An out-of-range index yields a null cursor.
        if (index < 0 || positionCursors.Length <= index)
            return null;

        Cursor cursor;
        switch (_context.CurrentCursor)
        {
            case Позиция_курсора.Верх:
                cursor = positionCursors[index];
                break;
            case Позиция_курсора.Низ:
                cursor = positionCursors[index];
                break;
            case Позиция_курсора.Право:
                // For side edges the index swaps 0↔1 and 2↔3, so an unrotated element (index 0)
                // shows SizeWE on its left or right edge.
                cursor = positionCursors[index + (index % 2 == 0 ? 1 : -1)];
                break;
            case Позиция_курсора.Лево:
                cursor = positionCursors[index + (index % 2 == 0 ? 1 : -1)];
                break;
            case Позиция_курсора.Лево_Верх:
                // For these corners the mapping is 0→2, 1→3, 2→1, 3→0, so an unrotated element
                // shows SizeNWSE.
                cursor = positionCursors[index > 1 ? (3 - index) : (index + 2)];
                break;
            case Позиция_курсора.Право_Низ:
                cursor = positionCursors[index > 1 ? (3 - index) : (index + 2)];
                break;
            case Позиция_курсора.Лево_Низ:
                // For these corners the mapping is 0→3, 1→2, 2→0, 3→1, so an unrotated element
                // shows SizeNESW.
                cursor = positionCursors[index > 1 ? (index - 2) : (3 - index)];
                break;
            case Позиция_курсора.Право_Верх:
                cursor = positionCursors[index > 1 ? (index - 2) : (3 - index)];
                break;
            default:
                cursor = Cursors.Arrow;
                break;
        }

        return cursor;
    }

    /// <summary>
    /// Splits the circle into 30° bands: around 0° and 180° gives 0, around 90° and 270° gives 1,
    /// 120–150° and 300–330° give 2, and 30–60° and 210–240° give 3; e.g. 45° gives 3.
    /// </summary>
    private static ushort GetCursorPositionIndex(double angle)
    {
        if (angle <= 30.0 || (angle > 150.0 && angle <= 210.0) || angle > 330.0)
            return 0;
        if ((angle > 60.0 && angle <= 120.0) || (angle > 240.0 && angle <= 300.0))
            return 1;
        if ((angle > 120.0 && angle <= 150.0) || (angle > 300.0 && angle <= 330.0))
            return 2;
        if ((angle > 30.0 && angle <= 60.0) || (angle > 210.0 && angle <= 240.0))
            return 3;

        return 0;
    }

    private void ApplyCursor(FrameworkElement control, double angle)
    {
        if (control == null || double.IsNaN(angle))
            return;

        // Not being near any edge means the element is dragged rather than resized, so the hand
        // cursor is shown.
        if (_context.CurrentCursor == Позиция_курсора.Не_определён)
        {
            control.Cursor = Cursors.Hand;
            return;
        }

        control.Cursor = GetCursorByPositionIndex(GetCursorPositionIndex(angle));
    }

    private void UpdateVerticalCursor(double height, double positionY, double multiplier)
    {
        if (double.IsNaN(height) || double.IsNaN(positionY) || double.IsNaN(multiplier))
            return;

        // With height 100 and multiplier 0.2, y < 20 counts as the top edge and y > 80 as the
        // bottom edge; the top edge is tested first and wins.
        if (positionY < height * multiplier)
        {
            _context.CurrentCursor = Позиция_курсора.Верх;
            return;
        }

        if (positionY > height - (height * multiplier))
            _context.CurrentCursor = Позиция_курсора.Низ;
    }

    private void UpdateHorizontalCursor(double width, double positionX, double multiplier)
    {
        if (double.IsNaN(width) || double.IsNaN(positionX) || double.IsNaN(multiplier))
            return;

        if (positionX < width * multiplier)
        {
            SetCurrentCursorLeft();
            return;
        }

        if (positionX > width - (width * multiplier))
            SetCurrentCursorRight();
    }

    /// <summary>
    /// Sets the edge band as a fraction of the element's size: 0.1 for Число, 0.05 for Слайдер and
    /// 0.2 otherwise; e.g. a 250-wide slider gets 12.5-pixel bands.
    /// </summary>
    private static double GetBorderMultiplier(Класс_контрола currentControl)
    {
        if (currentControl == null)
            return 0.2;

        switch (currentControl.Тип)
        {
            case Тип_контрола.Число:
                return 0.1;
            case Тип_контрола.Слайдер:
                return 0.05;
            default:
                return 0.2;
        }
    }
}
