/*
 * Window with a log chart and its own title buttons for minimize, maximize/restore and close,
 * where close only hides it. A hook on the window's message loop passes WM_GETMINMAXINFO, together
 * with MinWidth and MinHeight, to Native.WmGetMinMaxInfo and marks the message handled.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace MViewer
{
    /// <summary>
    /// Интерфейс редактора правил для фильтра логов.
    /// </summary>
    public partial class Конфигуратор_лога : Window
    {
        #region Конструктор.

        public Конфигуратор_лога()
        {
            // SourceInitialized fires once the native handle exists. That is the earliest point at
            // which HwndSource can hook the window's messages.
            SourceInitialized += Window_SourceInitialized;
            InitializeComponent();
            WindowDragRestoreBehavior.Attach(this, 40);
            MultipleAxesPlotCommands.SetDefaultMultipleAxesCommands(this.Чарт_лог);
        }

        #endregion

        #region Методы обработки сообщений окна.

        private void Window_SourceInitialized(object sender, System.EventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)
                ?.AddHook(WindowProc);
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == 0x0024) // WM_GETMINMAXINFO.
            {
                Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
                // Marking the message handled stops WPF's default processing of it. Zero is the
                // result Windows expects after this message is processed.
                handled = true;
            }
            return (IntPtr)0;
        }

        private void Window_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            WindowDragRestoreBehavior.HandleMouseLeftButtonDown(this, e, 40);
        }

        private void Свернуть_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Закрыть_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Развернуть_Click(object sender, RoutedEventArgs e)
        {
            // Minimized has no case, so this button does nothing in that state.
            switch (WindowState)
            {
                case WindowState.Normal: { WindowState = WindowState.Maximized; break; }
                case WindowState.Maximized: { WindowState = WindowState.Normal; break; }
            }
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unlike the button, any state other than Maximized, including Minimized, goes to
            // Maximized.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Окно_конфигуратор_лога_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (e == null) return;
            e.Cancel = true;
            Закрыть_Click(null, null);

        }

        private void ShowMViewerLogsDirectory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start asks the system to open the log directory. Any exception is
                // swallowed, so a failure leaves the window unaffected.
                Process.Start(MViewer.Core.Helpers.ProjectInformationHelper.MyLogsDirectory);
            }catch{}
        }

        #endregion
    }
}
