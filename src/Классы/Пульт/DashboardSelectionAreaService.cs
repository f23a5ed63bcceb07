/*
 * Maintains the rubber-band selection rectangle held in the context's SelectionArea.
 * BeginSelection anchors a zero-size visible area at the cursor, UpdateSelection stretches it on
 * each move while the left button is held, and CollapseSelection hides it. Each axis is stored as
 * a start position and a non-negative size. The previous cursor position tells each update which
 * edge is moving, so the area flips when the cursor crosses the anchor. While
 * Работа_с_текущим_контролом is set, neither beginning nor updating does anything.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MViewer.Классы.Пульт
{
    public sealed class DashboardSelectionAreaService
    {
        private readonly IDashboardContext _context;

        public DashboardSelectionAreaService(IDashboardContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public bool BeginSelection(Point cursorPosition)
        {
            // Returns false and changes nothing when there is no area or the current control is
            // being worked on.
            if (_context.SelectionArea == null || _context.SelectionArea.Работа_с_текущим_контролом)
            {
                return false;
            }

            _context.SelectionArea.Высота_выделенной_области = 0;
            _context.SelectionArea.Ширина_выделенной_области = 0;
            _context.SelectionArea.Отображение_области_выделения = Visibility.Visible;
            _context.SelectionArea.Позиция_X_выделенной_области = cursorPosition.X;
            _context.SelectionArea.Позиция_Y_выделенной_области = cursorPosition.Y;
            _context.SelectionArea.Предыдущая_позиция_курсора = cursorPosition;

            return true;
        }

        public void UpdateSelection(Point cursorPosition, MouseButtonState leftButtonState)
        {
            // Moves are ignored while the area is hidden, that is after CollapseSelection or
            // before any BeginSelection, and once the left button is released.
            if (_context.SelectionArea == null
                || _context.SelectionArea.Отображение_области_выделения != Visibility.Visible
                || _context.SelectionArea.Работа_с_текущим_контролом
                || leftButtonState != MouseButtonState.Pressed)
            {
                return;
            }

            // The distance is measured from the area's start edge, not from the previous cursor
            // position.
            var deltaX = Math.Abs(cursorPosition.X - _context.SelectionArea.Позиция_X_выделенной_области);
            var deltaY = Math.Abs(cursorPosition.Y - _context.SelectionArea.Позиция_Y_выделенной_области);
            var width = _context.SelectionArea.Ширина_выделенной_области;
            var height = _context.SelectionArea.Высота_выделенной_области;
            var areaX = _context.SelectionArea.Позиция_X_выделенной_области;
            var areaY = _context.SelectionArea.Позиция_Y_выделенной_области;

            // Each axis follows the same rule independently.
            UpdateAreaSizeAndPosition(ref width, ref areaX, _context.SelectionArea.Предыдущая_позиция_курсора.X, cursorPosition.X, deltaX);
            UpdateAreaSizeAndPosition(ref height, ref areaY, _context.SelectionArea.Предыдущая_позиция_курсора.Y, cursorPosition.Y, deltaY);

            _context.SelectionArea.Ширина_выделенной_области = width;
            _context.SelectionArea.Высота_выделенной_области = height;
            _context.SelectionArea.Позиция_X_выделенной_области = areaX;
            _context.SelectionArea.Позиция_Y_выделенной_области = areaY;
            _context.SelectionArea.Предыдущая_позиция_курсора = cursorPosition;
        }

        public void CollapseSelection()
        {
            if (_context.SelectionArea != null)
            {
                // Only hides the area; its size and position remain until the next BeginSelection
                // resets them.
                _context.SelectionArea.Отображение_области_выделения = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Per-axis rule, traced from start 100 and size 0: a cursor at 130 takes the inner else
        /// and leaves start 100 with size 30. Moving back to 70 takes the outer else: prev 130 &gt;
        /// 100, so size becomes 30 and start 70, giving [70,100] with 100 still the anchor.
        /// </summary>
        private static void UpdateAreaSizeAndPosition(ref double size, ref double areaPosition, double previousCursorPosition, double cursorPosition, double delta)
        {
            if (cursorPosition > areaPosition)
            {
                // The cursor moved forward while the area lies ahead of it, so the start edge
                // follows the cursor and the size shrinks by the distance: start 50, size 50,
                // cursor 50→60 gives start 60, size 40.
                if (previousCursorPosition < cursorPosition && size > delta)
                {
                    size -= delta;
                    areaPosition = cursorPosition;
                }
                else
                {
                    // A cursor that was at the area's start has crossed its far side, the start
                    // point, which becomes the area's start.
                    if (previousCursorPosition <= areaPosition)
                        areaPosition += size;
                    // The cursor is now past the far side, so the size is measured from the start
                    // edge to the cursor.
                    size = cursorPosition - areaPosition;
                }
            }
            else
            {
                // Cursor at or before the start. If it came from the area's far side, the old
                // start becomes the far edge and the size is just the distance; otherwise the area
                // grows by the distance as its start moves out to the cursor, e.g. [70,100] with
                // the cursor 70→50 becomes [50,100].
                size = previousCursorPosition > areaPosition ? delta : size + delta;
                areaPosition = cursorPosition;
            }
        }
    }
}
