using System.Windows;
using System.Windows.Input;

namespace MViewer
{
    /// <summary>
    /// Перетаскивание окна без рамки за полосу заголовка: нажатие в верхней полосе двигает окно,
    /// развёрнутое окно при этом сначала восстанавливается под курсором, а двойной щелчок
    /// разворачивает или восстанавливает окно.
    /// </summary>
    public static class WindowDragRestoreBehavior
    {
        /// <summary>Подписывает окно на нажатие левой кнопки мыши.</summary>
        public static void Attach(Window window, double captionHeight = 40)
        {
            if (window == null) return;
            window.MouseLeftButtonDown += (_, e) => HandleMouseLeftButtonDown(window, e, captionHeight);
        }

        /// <summary>
        /// Обрабатывает нажатие, если оно в полосе заголовка высотой captionHeight; обработанное
        /// нажатие помечается, поэтому повторный вызов для того же нажатия ничего не делает.
        /// </summary>
        public static void HandleMouseLeftButtonDown(Window window, MouseButtonEventArgs e, double captionHeight)
        {
            if (window == null || e == null || e.Handled || e.GetPosition(window).Y > captionHeight)
                return;
            e.Handled = true;

            if (e.ClickCount == 2)
            {
                if (window.ResizeMode is ResizeMode.CanResize or ResizeMode.CanResizeWithGrip)
                    window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                return;
            }

            if (window.WindowState == WindowState.Maximized)
            {
                // Окно восстанавливается так, чтобы курсор остался над той же долей ширины заголовка.
                var курсор = e.GetPosition(window);
                var доля = window.ActualWidth > 0 ? курсор.X / window.ActualWidth : 0.5;
                var экран = window.PointToScreen(курсор);
                window.WindowState = WindowState.Normal;
                window.Left = экран.X - window.RestoreBounds.Width * доля;
                window.Top = экран.Y - курсор.Y;
            }

            if (Mouse.LeftButton == MouseButtonState.Pressed)
                window.DragMove();
        }
    }
}
