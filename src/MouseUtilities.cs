/*
 * Returns the current cursor position in the coordinates of a given WPF visual. The screen
 * position is read through the Win32 GetCursorPos call.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace MViewer
{
    /// <summary>Получение положения курсора мыши относительно элемента.</summary>
    internal class MouseUtilities
    {
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Returns (0, 0) for a null visual. Otherwise PointFromScreen converts the screen-pixel
        /// cursor point, so the result is relative to the visual's top-left corner.
        /// </summary>
        public static Point GetMousePosition(Visual relativeTo)
        {
            if (relativeTo == null)
            {
                return new Point(0, 0);
            }
            Win32Point позиция = new Win32Point();
            GetCursorPos(ref позиция);
            return relativeTo.PointFromScreen(new Point(позиция.X, позиция.Y));
        }

        /// <summary>
        /// Sequential layout of two 32-bit ints matches the native POINT that GetCursorPos fills by
        /// reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        }
    }
}
