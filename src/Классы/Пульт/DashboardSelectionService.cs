/*
 * Keeps the Выделенный flags of the dashboard's controls and the context's CurrentControl in step,
 * and moves, aligns and box-selects those controls. Most of the work is limited to controls on the
 * selected tab or on no tab. The select methods first call ClearSelection, then flag the chosen
 * controls and make the first of them current. Dragging needs a fixed order of calls.
 * UpdateSelectedControlsDelta snapshots the drag origin and each selected control's start
 * position, UpdateSelectedControlsPosition moves controls by the cursor's displacement from that
 * origin, and ResetControlDeltas ends the drag by clearing the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MViewer.Классы.Пульт
{
    public sealed class DashboardSelectionService
    {
        private readonly IDashboardContext _context;
        /// <summary>
        /// Cursor point at drag start. While it is null no drag is in progress, and
        /// UpdateSelectedControlsPosition returns without moving anything.
        /// </summary>
        private Point? _dragOrigin;
        /// <summary>
        /// Set at drag start to the CurrentControl if it is among the selected controls, otherwise
        /// to the first selected control. The next field holds that control's start position.
        /// </summary>
        private Класс_контрола _dragAnchorControl;
        private Point? _dragAnchorStartPosition;
        /// <summary>
        /// Start positions captured at drag start. New positions are computed from these rather
        /// than from the live position, so snapping on one mouse move does not shift the base for
        /// the next.
        /// </summary>
        private readonly Dictionary<Класс_контрола, Point> _dragStartPositions = new Dictionary<Класс_контрола, Point>();
        /// <summary>
        /// Snapshot of the dragged controls. While it is non-empty it is used instead of the live
        /// selection, so selection changes during a drag do not change which controls move.
        /// </summary>
        private readonly List<Класс_контрола> _dragControls = new List<Класс_контрола>();

        public DashboardSelectionService(IDashboardContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public List<Класс_контрола> GetControlsInSelectionArea(Класс_выделенной_области area, Guid? selectedTabGuid)
        {
            // A null area or a missing control collection yields an empty list rather than an
            // exception.
            if (area == null || _context.Controls == null)
            {
                return new List<Класс_контрола>();
            }

            Rect selectionRect = GetSelectionRect(area);
            // Any overlap counts, not only full containment: an area spanning x 0 to 50 picks up a
            // control spanning x 40 to 90. Controls with NaN or infinite geometry map to
            // Rect.Empty and never intersect.
            return GetVisibleControls(selectedTabGuid)
                .Where(control => selectionRect.IntersectsWith(GetControlRect(control)))
                .ToList();
        }

        public void ApplySelection(Класс_выделенной_области area, Guid? selectedTabGuid)
        {
            SelectControlsInArea(area, selectedTabGuid);
        }

        public void SelectControls(IReadOnlyCollection<Класс_контрола> selectedControls)
        {
            if (_context.Controls == null)
            {
                return;
            }

            // Clearing happens before the null/empty check, so passing an empty collection
            // deselects everything and leaves CurrentControl null.
            ClearSelection(false);
            if (selectedControls == null || selectedControls.Count == 0)
            {
                return;
            }

            // Unlike the other select methods, this one does not check the tab. Null entries are
            // skipped.
            foreach (Класс_контрола control in selectedControls.Where(control => control != null))
            {
                control.Выделенный = true;
            }

            _context.CurrentControl = selectedControls.FirstOrDefault(control => control != null);
        }

        public void SelectSingleControl(Класс_контрола control, Guid? selectedTabGuid)
        {
            if (_context.Controls == null)
            {
                return;
            }

            ClearSelection(false);
            // A control on another tab, whose TabGuid is neither the selected tab nor Guid.Empty,
            // ends with nothing selected and CurrentControl null.
            _context.CurrentControl = control != null && IsControlOnCurrentTab(control, selectedTabGuid) ? control : null;
            if (_context.CurrentControl != null)
            {
                _context.CurrentControl.Выделенный = true;
            }
        }

        public void ToggleControlSelection(Класс_контрола control, Guid? selectedTabGuid)
        {
            if (control == null || _context.Controls == null || !IsControlOnCurrentTab(control, selectedTabGuid))
            {
                return;
            }

            // A newly flagged control becomes current. Unflagging a control that is not current
            // leaves CurrentControl unchanged.
            control.Выделенный = !control.Выделенный;
            if (control.Выделенный)
            {
                _context.CurrentControl = control;
                return;
            }

            if (ReferenceEquals(_context.CurrentControl, control))
            {
                // Unflagging the current control hands currency to the first remaining selected
                // control on this tab, in Controls order. If none remains, ClearSelection sets
                // CurrentControl to null.
                List<Класс_контрола> remainingControls = GetSelectedControls(selectedTabGuid);
                if (remainingControls.Count > 0)
                {
                    _context.CurrentControl = remainingControls.First();
                }
                else
                {
                    ClearSelection(false);
                }
            }
        }

        public void SelectAllVisible(Guid? selectedTabGuid)
        {
            if (_context.Controls == null)
            {
                return;
            }

            ClearSelection(false);

            // With a null selectedTabGuid, only controls whose TabGuid is Guid.Empty are selected.
            List<Класс_контрола> visibleControls = GetVisibleControls(selectedTabGuid);
            foreach (Класс_контрола control in visibleControls)
            {
                control.Выделенный = true;
            }

            _context.CurrentControl = visibleControls.FirstOrDefault();
        }

        public void SelectControlsInArea(Класс_выделенной_области area, Guid? selectedTabGuid)
        {
            if (_context.Controls == null)
            {
                return;
            }

            // Clearing happens before the hit test, so a null area, or one that hits nothing,
            // leaves nothing selected and CurrentControl null.
            ClearSelection(false);

            List<Класс_контрола> selectedControls = GetControlsInSelectionArea(area, selectedTabGuid);
            foreach (Класс_контрола control in selectedControls)
            {
                control.Выделенный = true;
            }

            _context.CurrentControl = selectedControls.FirstOrDefault();
        }

        public void UpdateSelectedControlsDelta(Point point, Guid? selectedTabGuid)
        {
            List<Класс_контрола> selectedControls = GetSelectedControls(selectedTabGuid);
            if (selectedControls.Count == 0)
            {
                // With nothing selected, the method returns before touching any drag state.
                return;
            }

            _dragOrigin = point;
            _dragStartPositions.Clear();
            _dragControls.Clear();
            _dragControls.AddRange(selectedControls.Where(control => control != null));
            _dragAnchorControl = _context.CurrentControl != null && selectedControls.Contains(_context.CurrentControl)
                ? _context.CurrentControl
                : selectedControls.FirstOrDefault(control => control != null);
            _dragAnchorStartPosition = default;
            foreach (Класс_контрола control in _dragControls)
            {
                // OldX and OldY keep the pre-drag position of each dragged control.
                control.OldX = control.Позиция_x;
                control.OldY = control.Позиция_y;

                Point startPosition = new Point(control.Позиция_x, control.Позиция_y);
                _dragStartPositions[control] = startPosition;
                if (ReferenceEquals(control, _dragAnchorControl))
                {
                    _dragAnchorStartPosition = startPosition;
                }

                // This is NOT information about the distance that the mouse has travelled; it's about the distance between the initial
                // mouse click and the upper left corner of the control.
                control.deltaX = control.Позиция_x - point.X;
                control.deltaY = control.Позиция_y - point.Y;
            }

            // Covers the case where the loop did not record the anchor's start position; the value
            // is then taken from the start-position map.
            if (!_dragAnchorStartPosition.HasValue && _dragAnchorControl != null && _dragStartPositions.TryGetValue(_dragAnchorControl, out Point anchorStartPosition))
            {
                _dragAnchorStartPosition = anchorStartPosition;
            }
        }

        public List<Класс_контрола> AlignSelectedControls(SelectionAlignment alignment, Guid? selectedTabGuid)
        {
            // Fewer than two selected controls means there is nothing to align against, so the
            // list is returned unchanged.
            List<Класс_контрола> selectedControls = GetSelectedControls(selectedTabGuid);
            if (selectedControls.Count <= 1)
            {
                return selectedControls;
            }

            // Bounds are the union of all valid control rectangles. For example, (10,10,50,20) and
            // (100,40,30,30) give left 10, top 10, right 130, bottom 70, i.e. Rect(10,10,120,60).
            Rect bounds = GetSelectionBounds(selectedControls);
            if (bounds.IsEmpty)
            {
                return selectedControls;
            }

            foreach (Класс_контрола control in selectedControls)
            {
                if (control == null)
                {
                    continue;
                }

                // Every old position is recorded in a separate first pass, before any control
                // moves.
                control.OldX = control.Позиция_x;
                control.OldY = control.Позиция_y;
            }

            foreach (Класс_контрола control in selectedControls)
            {
                if (control == null)
                {
                    continue;
                }

                // Each alignment changes one axis only. With bounds (10,10,120,60) and a control
                // 50 wide, Left gives x 10, Right gives 130 - 50 = 80, and HorizontalCenter gives
                // 10 + (120 - 50) / 2 = 45.
                switch (alignment)
                {
                    case SelectionAlignment.Left:
                        control.Позиция_x = bounds.Left;
                        break;
                    case SelectionAlignment.HorizontalCenter:
                        control.Позиция_x = bounds.Left + ((bounds.Width - control.Ширина) / 2d);
                        break;
                    case SelectionAlignment.Right:
                        control.Позиция_x = bounds.Right - control.Ширина;
                        break;
                    case SelectionAlignment.Top:
                        control.Позиция_y = bounds.Top;
                        break;
                    case SelectionAlignment.VerticalCenter:
                        control.Позиция_y = bounds.Top + ((bounds.Height - control.Высота) / 2d);
                        break;
                    case SelectionAlignment.Bottom:
                        control.Позиция_y = bounds.Bottom - control.Высота;
                        break;
                }
            }

            // Returns the same list that was aligned, so the caller gets exactly the controls that
            // moved.
            return selectedControls;
        }

        public void SelectCurrentControl()
        {
            if (_context.CurrentControl == null || _context.Controls == null)
            {
                return;
            }

            // If the current control is not flagged, every flag in Controls is cleared, across all
            // tabs, turning any selection into a single one. If it is already flagged, the rest of
            // the selection stays.
            if (!_context.CurrentControl.Выделенный)
            {
                foreach (Класс_контрола control in _context.Controls.Where(c => c != null))
                {
                    control.Выделенный = false;
                }
            }

            _context.CurrentControl.Выделенный = true;
        }

        public void ClearSelection(bool preserveCurrentControlSelection = false)
        {
            if (_context.Controls != null)
            {
                // Only flagged controls are touched. A control of type Тип_контрола.Подпись whose
                // Подпись is null or whitespace gets the text "Подпись" when it is deselected.
                foreach (Класс_контрола control in _context.Controls.Where(c => c != null && c.Выделенный))
                {
                    control.Выделенный = false;
                    if (control.Тип == Тип_контрола.Подпись &&
                        string.IsNullOrWhiteSpace(control.Подпись))
                    {
                        control.Подпись = "Подпись";
                    }
                }
            }

            // Passing true while CurrentControl is null behaves like false: CurrentControl stays
            // null.
            if (preserveCurrentControlSelection && _context.CurrentControl != null)
            {
                _context.CurrentControl.Выделенный = true;
            }
            else
            {
                _context.CurrentControl = null;
            }
        }

        public void UpdateSelectedControlsPosition(
            Point cursorPos,
            Guid? selectedTabGuid,
            double defaultGridWidth,
            double defaultGridHeight,
            double fieldWidth,
            double fieldHeight,
            Func<double, double, double> snapCoordinate)
        {
            if (snapCoordinate == null)
            {
                throw new ArgumentNullException(nameof(snapCoordinate));
            }

            // The drag snapshot is preferred, with the live selection as fallback. The origin
            // check below still stops the method when no drag was started.
            List<Класс_контрола> selectedControls = _dragControls.Count > 0 ? _dragControls : GetSelectedControls(selectedTabGuid);
            Point? dragOrigin = _dragOrigin;
            if (dragOrigin == null)
            {
                return;
            }

            // Displacement from the drag origin. With origin (200,150), cursor (230,160) and a
            // start position of (180,100), delta is (30,10) and the new position is (210,110).
            double deltaX = cursorPos.X - dragOrigin.Value.X;
            double deltaY = cursorPos.Y - dragOrigin.Value.Y;

            foreach (Класс_контрола control in selectedControls.Where(control => control != null))
            {
                if (!_dragStartPositions.TryGetValue(control, out Point startPosition))
                {
                    // A control missing from the snapshot, which can only come from the
                    // live-selection fallback, uses its current position as its start.
                    startPosition = new Point(control.Позиция_x, control.Позиция_y);
                }

                double newX = startPosition.X + deltaX;
                double newY = startPosition.Y + deltaY;

                // Snapping is decided per control through Привязка_к_сетке. It runs before
                // clamping, so a value clamped at the field edge may lie off the grid.
                if (control.Привязка_к_сетке)
                {
                    newX = snapCoordinate(newX, defaultGridWidth);
                    newY = snapCoordinate(newY, defaultGridHeight);
                }

                // Clamp keeps the control inside the field. With fieldWidth 800 and width 100, an
                // x of 750 becomes 700 and an x of -20 becomes 0. A control wider than the field
                // is pinned to 0.
                newX = Math.Max(0, Math.Min(fieldWidth - control.Ширина, newX));
                newY = Math.Max(0, Math.Min(fieldHeight - control.Высота, newY));
                // Each coordinate is assigned only when its value actually changes.
                if (control.Позиция_x != newX)
                {
                    control.Позиция_x = newX;
                }

                if (control.Позиция_y != newY)
                {
                    control.Позиция_y = newY;
                }
            }
        }

        public void ResetControlDeltas()
        {
            // Without a control collection, only the per-control deltas are skipped; the drag
            // state is still cleared as in the normal path.
            if (_context.Controls == null)
            {
                _dragOrigin = default;
                _dragAnchorControl = null;
                _dragAnchorStartPosition = default;
                _dragStartPositions.Clear();
                _dragControls.Clear();
                return;
            }

            // deltaX and deltaY are reset on every control that has them, on any tab.
            foreach (Класс_контрола control in _context.Controls.Where(control => control != null && (control.deltaX != 0 || control.deltaY != 0)))
            {
                control.deltaX = 0;
                control.deltaY = 0;
            }

            _dragOrigin = default;
            _dragAnchorControl = null;
            _dragAnchorStartPosition = default;
            _dragStartPositions.Clear();
            _dragControls.Clear();
        }

        public List<Класс_контрола> GetSelectedControls(Guid? selectedTabGuid)
        {
            if (_context.Controls == null)
            {
                return new List<Класс_контрола>();
            }

            return GetVisibleControls(selectedTabGuid)
                .Where(control => control.Выделенный)
                .ToList();
        }

        private static Rect GetSelectionBounds(IEnumerable<Класс_контрола> controls)
        {
            // Controls with invalid geometry are dropped. A null input, or one where every control
            // is invalid, gives Rect.Empty, which AlignSelectedControls treats as nothing to
            // align.
            List<Rect> rects = controls?
                .Select(GetControlRect)
                .Where(rect => !rect.IsEmpty)
                .ToList();

            if (rects == null || rects.Count == 0)
            {
                return Rect.Empty;
            }

            double left = rects.Min(rect => rect.Left);
            double top = rects.Min(rect => rect.Top);
            double right = rects.Max(rect => rect.Right);
            double bottom = rects.Max(rect => rect.Bottom);
            return new Rect(left, top, right - left, bottom - top);
        }

        private List<Класс_контрола> GetVisibleControls(Guid? selectedTabGuid)
        {
            if (_context.Controls == null)
            {
                return new List<Класс_контрола>();
            }

            return _context.Controls
                .Where(control => control != null && IsControlOnCurrentTab(control, selectedTabGuid))
                .ToList();
        }

        private static bool IsControlOnCurrentTab(Класс_контрола control, Guid? selectedTabGuid)
        {
            // A TabGuid of Guid.Empty counts as present on every tab. With a null selectedTabGuid,
            // only those untabbed controls qualify.
            return control != null && (
                (selectedTabGuid.HasValue && control.TabGuid == selectedTabGuid.Value) ||
                control.TabGuid == Guid.Empty);
        }

        private static Rect GetSelectionRect(Класс_выделенной_области area)
        {
            // Normalizes a drag in any direction: X 100 with width -40 gives left 60 and width 40.
            double left = Math.Min(area.Позиция_X_выделенной_области, area.Позиция_X_выделенной_области + area.Ширина_выделенной_области);
            double top = Math.Min(area.Позиция_Y_выделенной_области, area.Позиция_Y_выделенной_области + area.Высота_выделенной_области);
            double width = Math.Abs(area.Ширина_выделенной_области);
            double height = Math.Abs(area.Высота_выделенной_области);

            return new Rect(left, top, width, height);
        }

        private static Rect GetControlRect(Класс_контрола control)
        {
            // NaN or infinite geometry maps to Rect.Empty, so such controls are never box-selected
            // and are left out of alignment bounds.
            if (control == null ||
                double.IsNaN(control.Позиция_x) ||
                double.IsNaN(control.Позиция_y) ||
                double.IsNaN(control.Ширина) ||
                double.IsNaN(control.Высота) ||
                double.IsInfinity(control.Позиция_x) ||
                double.IsInfinity(control.Позиция_y) ||
                double.IsInfinity(control.Ширина) ||
                double.IsInfinity(control.Высота))
            {
                return Rect.Empty;
            }

            // Negative sizes are clamped to zero because the WPF Rect constructor throws on a
            // negative width or height.
            double width = Math.Max(0, control.Ширина);
            double height = Math.Max(0, control.Высота);
            return new Rect(control.Позиция_x, control.Позиция_y, width, height);
        }
    }
}
