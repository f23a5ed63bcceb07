/*
 * Groups editing helpers that act on the shared dashboard context and the undo service. They hide
 * the selection area, end a mouse drag, snap control sizes to a grid and register moved controls
 * for undo. Most methods do nothing when editing is off or their inputs are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MViewer.Классы.Пульт;

public sealed class DashboardEditInteractionService
{
    private readonly IDashboardContext _context;
    private readonly IUndoRedoService _undoRedoService;

    public DashboardEditInteractionService(IDashboardContext context, IUndoRedoService undoRedoService)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _undoRedoService = undoRedoService ?? throw new ArgumentNullException(nameof(undoRedoService));
    }

    public void HideSelectionArea(bool isEditingEnabled)
    {
        if (!isEditingEnabled || _context.SelectionArea == null) return;

        _context.SelectionArea.Позиция_X_выделенной_области = -1;
        _context.SelectionArea.Позиция_X_выделенной_области = -1;
        _context.SelectionArea.Ширина_выделенной_области = -1;
        _context.SelectionArea.Высота_выделенной_области = -1;
    }

    public void ReleaseCursorAndUpdatePosition(FrameworkElement controlElement, MouseButtonEventArgs e, bool isEditingEnabled, Action<MouseEventArgs> updatePosition)
    {
        if (!isEditingEnabled || e == null || controlElement == null) return;

        // The position update runs only when the pointer was not on an edge band, and it must
        // happen before the reset on the next line clears that state.
        if (_context.CurrentCursor == Позиция_курсора.Не_определён && updatePosition != null)
            updatePosition(e);

        _context.CurrentCursor = Позиция_курсора.Не_определён;
        // Releases mouse capture and returns keyboard focus to the element.
        Mouse.Capture(null);
        controlElement.Focus();
    }

    public void ClearCurrentControlWorkFlag()
    {
        if (_context.SelectionArea != null)
            _context.SelectionArea.Работа_с_текущим_контролом = false;
    }

    public void CorrectControlSizeByGrid(Класс_контрола control, int widthGridSize, int heightGridSize, bool snapToGridEnabled)
    {
        if (control == null) return;

        // Sizes are snapped only when the control is not flagged as moved and both its X and Y
        // differ from their Old values.
        if (!control.Перемещен && control.OldX != control.Позиция_x && control.OldY != control.Позиция_y)
        {
            control.Ширина = SnapSizeToGrid(Convert.ToInt32(control.Ширина), widthGridSize, snapToGridEnabled);
            control.Высота = SnapSizeToGrid(Convert.ToInt32(control.Высота), heightGridSize, snapToGridEnabled);
        }
    }

    public double SnapSizeToGrid(int controlSize, int gridSize, bool snapToGridEnabled)
    {
        // Whether to snap depends on the context's CurrentControl, not on the size passed in; an
        // unchanged X and width on the current control leaves the size as it is.
        if (!snapToGridEnabled || _context.CurrentControl == null)
            return Convert.ToDouble(controlSize);

        if (_context.CurrentControl.OldX == _context.CurrentControl.Позиция_x && _context.CurrentControl.OldWidth == _context.CurrentControl.Ширина)
            return Convert.ToDouble(controlSize);

        // With grid 20, size 113 leaves remainder 13, which is above the fixed threshold of 10, so
        // it rounds up to 120; size 105 leaves 5 and rounds down to 100.
        double size = controlSize % gridSize;
        if (size == 0) return Convert.ToDouble(controlSize);
        if (size > 10) return Convert.ToDouble(controlSize - Convert.ToInt32(size) + gridSize);
        return Convert.ToDouble(controlSize - Convert.ToInt32(size));
    }

    public void RegisterMovedControls()
    {
        // Null entries are skipped, and only controls with Перемещен set to true are collected.
        List<Класс_контрола> movedControls = _context.Controls?.Where(c => c?.Перемещен == true).ToList();
        if (movedControls == null || movedControls.Count == 0) return;

        _undoRedoService.RegisterChangedPosition(movedControls);
        // After registration OldX and OldY are set back to -1; Перемещен itself is left unchanged.
        foreach (Класс_контрола control in movedControls)
        {
            control.OldX = -1;
            control.OldY = -1;
        }
    }
}
