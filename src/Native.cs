/*
 * Fills in the reply to WM_GETMINMAXINFO. The caller passes the message's lParam, which points to
 * a MINMAXINFO structure. This code reads that structure, rewrites the maximized size and position
 * and the minimum tracking size, and writes it back in place. Monitor geometry comes from the
 * monitor nearest the window, so a maximized window covers that monitor's work area.
 */
using System;
using System.Runtime.InteropServices;

namespace MViewer;

/// <summary>
/// Answers WM_GETMINMAXINFO for the program's borderless windows: maximized, a window fills the
/// work area of its own monitor (not the taskbar, not another monitor), and it cannot be made
/// smaller than its MinWidth and MinHeight.
/// </summary>
public static class Native
{
    public const int WM_GETMINMAXINFO = 0x0024;

    private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;

    public static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam, double minWidth, double minHeight)
    {
        var info = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

        IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
        if (monitor != IntPtr.Zero)
        {
            // GetMonitorInfo reads cbSize to know which structure variant it is filling, so it
            // must be set before the call.
            var monitorInfo = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
            GetMonitorInfo(monitor, ref monitorInfo);
            RECT work = monitorInfo.rcWork;
            RECT bounds = monitorInfo.rcMonitor;
            // The maximized position is relative to the monitor's own origin, so it is the work
            // area's offset from the monitor bounds. For example, a 40-pixel taskbar at the top
            // gives top 0 and work top 40, so y = 40.
            info.ptMaxPosition.x = Math.Abs(work.left - bounds.left);
            info.ptMaxPosition.y = Math.Abs(work.top - bounds.top);
            info.ptMaxSize.x = Math.Abs(work.right - work.left);
            info.ptMaxSize.y = Math.Abs(work.bottom - work.top);
        }

        // A NaN minimum becomes 0, and fractional sizes round up, so 199.5 becomes 200.
        info.ptMinTrackSize.x = (int)Math.Ceiling(double.IsNaN(minWidth) ? 0 : minWidth);
        info.ptMinTrackSize.y = (int)Math.Ceiling(double.IsNaN(minHeight) ? 0 : minHeight);

        Marshal.StructureToPtr(info, lParam, true);
    }

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

    [DllImport("user32.dll")]
    private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Sequential layout with fields in Win32 order; ptReserved is never touched but keeps the
    /// later offsets right.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MONITORINFO
    {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
    }
}
