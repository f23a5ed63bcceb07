/*
 * Code-behind that handles the window's own frame actions: dragging on left mouse down,
 * double-click and the expand button switching between maximised and normal, plus minimise and
 * close buttons. Tree selection is pushed into the view model's SelectedNode when the DataContext
 * is a ParametersTableEditorViewModel, and a right-click selects the item first. Once the native
 * handle exists, a window-procedure hook passes one window message, with MinWidth and MinHeight,
 * to Native.WmGetMinMaxInfo.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MViewer.Классы.Дерево;
using MViewer.ParametersTableEditor.ViewModels;

namespace MViewer.ParametersTableEditor.Views
{
    public partial class ParametersTableEditorWindow : Window
    {
        public ParametersTableEditorWindow()
        {
            // Subscribing before InitializeComponent puts the handler in place early, because the
            // hook in Window_SourceInitialized needs the native handle, which exists only from
            // SourceInitialized on.
            SourceInitialized += Window_SourceInitialized;
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void CollapsButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is ParametersTableEditorViewModel viewModel)
            {
                // A selected item that is not a Node sets SelectedNode to null.
                viewModel.SelectedNode = e.NewValue as Node;
            }
        }

        private void TreeItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.TreeViewItem treeViewItem)
            {
                // Selecting on the preview right-button press makes the clicked item the
                // selection, which reaches the view model through Tree_SelectedItemChanged.
                treeViewItem.IsSelected = true;
            }
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)
                ?.AddHook(WindowProc);
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0024)
            {
                Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
                // Marking the message handled keeps WPF from processing it further after
                // Native.WmGetMinMaxInfo has run; every other message passes through untouched.
                handled = true;
            }

            return IntPtr.Zero;
        }
    }
}
