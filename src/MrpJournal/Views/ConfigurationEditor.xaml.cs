/*
 * Hooks the window's Win32 message procedure once its handle exists. It answers WM_GETMINMAXINFO
 * through Native.WmGetMinMaxInfo with the window's MinWidth and MinHeight, so the size limits the
 * system applies follow the window's minimum size.
 */
using MViewer.Themes;
using System;
using System.Windows;
using System.Windows.Interop;

namespace MViewer.MrpJournal.Views
{
    /// <summary>
    /// Логика взаимодействия для ConfigurationEditor.xaml
    /// </summary>
    public partial class ConfigurationEditor : ViewerWindow
    {
        private const uint WM_GETMINMAXINFO = 0x0024;

        public ConfigurationEditor()
        {
            SourceInitialized += Window_SourceInitialized;

            InitializeComponent();
        }

        private void Window_SourceInitialized(object? sender, EventArgs e)
        {
            // The handle exists only from SourceInitialized onward, which is why the hook is added
            // here and not in the constructor.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source?.AddHook(WindowProc);
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch ((uint)msg)
            {
                case WM_GETMINMAXINFO:
                    Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
                    // Marking the message handled keeps default processing from overriding the
                    // limits; every other message falls through with handled left false.
                    handled = true;
                    break;
            }

            return IntPtr.Zero;
        }
    }
}
