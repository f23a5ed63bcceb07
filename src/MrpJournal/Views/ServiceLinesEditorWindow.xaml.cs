using System;
using System.Windows;
using System.Windows.Input;
using MViewer.MrpJournal.ViewModels;
using MViewer.Themes;

namespace MViewer.MrpJournal.Views;

/// <summary>
/// Логика взаимодействия для ServiceLinesEditorWindow.xaml
/// </summary>
public partial class ServiceLinesEditorWindow : ViewerWindow
{
    /// <summary>
    /// Инициализирует окно редактора служебных линий.
    /// </summary>
    /// <param name="serviceLinesEditorViewModel">Viewmodel служебных линий.</param>
    public ServiceLinesEditorWindow(ServiceLinesEditorViewModel serviceLinesEditorViewModel)
    {
        InitializeComponent();
        DataContext = serviceLinesEditorViewModel;

        // With a null view model the window opens, but nothing can close it through RequestClose.
        if (serviceLinesEditorViewModel is not null)
        {
            var viewModel = serviceLinesEditorViewModel;

            // Setting DialogResult is allowed only when the window was opened with ShowDialog;
            // otherwise WPF throws.
            viewModel.RequestClose += result =>
            {
                DialogResult = result;
                Close();
            };
        }
    }

    #region Обработчики событий

    /// <summary>
    /// Регистрирует обработку сообщений Windows перед отображением окна.
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события.</param>
    private void Window_SourceInitialized(object? sender, EventArgs e)
    {
        var helper = new System.Windows.Interop.WindowInteropHelper(this);
        System.Windows.Interop.HwndSource.FromHwnd(helper.Handle)?.AddHook(WindowProc);
    }

    /// <summary>
    /// Обрабатывает сообщения окна для системного ограничения минимального размера.
    /// </summary>
    /// <param name="hwnd">Дескриптор окна.</param>
    /// <param name="msg">Код сообщения Windows.</param>
    /// <param name="wParam">Первый параметр сообщения.</param>
    /// <param name="lParam">Второй параметр сообщения.</param>
    /// <param name="handled">Признак обработки сообщения.</param>
    /// <returns>Результат обработки сообщения Windows.</returns>
    private nint WindowProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        const int WM_GETMINMAXINFO = 0x0024;

        if (msg == WM_GETMINMAXINFO)
        {
            Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
            handled = true;
        }

        return IntPtr.Zero;
    }
    
    private void TitleLabel_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    private void MinimizeWindowButton_OnClick(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void MaximizeWindowButton_OnClick(object sender, RoutedEventArgs e)
    {
        // A minimized window is left as it is.
        switch (WindowState)
        {
            case WindowState.Normal:
                WindowState = WindowState.Maximized;
                break;
            case WindowState.Maximized:
                WindowState = WindowState.Normal;
                break;
        }
    }

    private void CloseWindowButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The window is hidden, not closed, and no DialogResult is set.
        Hide();
    }

    /// <summary>
    /// DragMove requires the left button to be down, which this handler guarantees.
    /// </summary>
    private void ServiceLinesEditorWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    #endregion
}
