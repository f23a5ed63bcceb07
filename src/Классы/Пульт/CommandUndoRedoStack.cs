/*
 * Keeps an undo/redo history of editor commands in two stacks, and also holds two plain data
 * classes. A command enters the history through Execute, which runs it first, or through
 * PushExecuted when it has already been applied. Both of these empty the redo stack. Undo and Redo
 * move the top command between the stacks, calling Undo or Execute on it. They return its
 * Description, or an empty string when the stack they read is empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MViewer.Классы.Пульт
{
    public sealed class CommandUndoRedoStack
    {
        #region Fields

        private readonly Stack<IUndoableCommand> _undoStack = new Stack<IUndoableCommand>();

        private readonly Stack<IUndoableCommand> _redoStack = new Stack<IUndoableCommand>();

        #endregion

        #region Properties

        public int UndoCount => _undoStack.Count;

        public int RedoCount => _redoStack.Count;

        #endregion

        #region Methods

        public string Execute(IUndoableCommand command)
        {
            if (command == null) throw new ArgumentNullException("command");
            command.Execute();
            _undoStack.Push(command);
            // Any new action drops the redo branch: after undoing A and B, executing C discards
            // them, so Redo can never replay B on top of C.
            _redoStack.Clear();
            return command.Description;
        }

        /// <summary>
        /// Records a command the caller has already applied without calling Execute, so it does not
        /// run twice.
        /// </summary>
        public void PushExecuted(IUndoableCommand command)
        {
            if (command == null) throw new ArgumentNullException("command");
            _undoStack.Push(command);
            _redoStack.Clear();
        }

        public string Undo()
        {
            if (_undoStack.Count == 0) return string.Empty;
            IUndoableCommand command = _undoStack.Pop();
            command.Undo();
            _redoStack.Push(command);
            return command.Description;
        }

        public string Redo()
        {
            // Redo replays through Execute, so every command must give the same effect when
            // executed again after Undo.
            if (_redoStack.Count == 0) return string.Empty;
            IUndoableCommand command = _redoStack.Pop();
            command.Execute();
            _undoStack.Push(command);
            return command.Description;
        }

        public void Clear()
        {
            _undoStack.Clear();
            _redoStack.Clear();
        }

        #endregion
    }

    public sealed class ControlEditState
    {
        #region Properties

        public double? OldWidth { get; set; }

        public double? OldHeight { get; set; }

        public double? OldX { get; set; }

        public double? OldY { get; set; }

        public double? OldAngle { get; set; }

        public double DeltaX { get; set; }

        public double DeltaY { get; set; }

        public FontFamily OldFont { get; set; }

        public double? OldFontSize { get; set; }

        public string OldLabel { get; set; }

        #endregion
    }

    public sealed class ControlDescriptor
    {
        #region Properties

        public string DisplayName { get; set; }

        public Тип_контрола Type { get; set; }

        public string DefaultName { get; set; }

        public double DefaultWidth { get; set; }

        public double DefaultHeight { get; set; }

        public Color DefaultColor { get; set; }

        /// <summary>
        /// Starts as an empty collection rather than null.
        /// </summary>
        public IReadOnlyCollection<PropertyPanelRow> VisibleRows { get; set; } = Array.Empty<PropertyPanelRow>();

        #endregion
    }
}
