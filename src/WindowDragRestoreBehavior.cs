using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace MViewer
{
    /// <summary>
    /// Перетаскивание окон без рамки за полосу заголовка (верхние <c>высота_заголовка</c> точек):
    /// двойной щелчок разворачивает/восстанавливает окно, а развёрнутое окно при перетаскивании
    /// восстанавливается под курсором и дальше тянется как обычное.
    /// </summary>
    public static class WindowDragRestoreBehavior
    {
        private sealed class Состояние_окна
        {
            public double Высота_заголовка;
            public bool Ждёт_восстановления;
        }

        private static readonly ConditionalWeakTable<Window, Состояние_окна> Состояния = new();

        public static void Attach(Window окно, double высота_заголовка)
        {
            if (окно == null) return;
            Состояния.GetOrCreateValue(окно).Высота_заголовка = высота_заголовка;
            окно.MouseMove += Окно_MouseMove;
            окно.MouseLeftButtonUp += (_, _) => Состояния.GetOrCreateValue(окно).Ждёт_восстановления = false;
        }

        public static void HandleMouseLeftButtonDown(Window окно, MouseButtonEventArgs e, double высота_заголовка)
        {
            if (окно == null || e == null || e.GetPosition(окно).Y > высота_заголовка) return;

            if (e.ClickCount == 2)
            {
                if (окно.ResizeMode is ResizeMode.CanResize or ResizeMode.CanResizeWithGrip)
                    окно.WindowState = окно.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                return;
            }

            if (окно.WindowState == WindowState.Maximized)
                Состояния.GetOrCreateValue(окно).Ждёт_восстановления = true;
            else
                окно.DragMove();
        }

        private static void Окно_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender is not Window окно || !Состояния.TryGetValue(окно, out var состояние) || !состояние.Ждёт_восстановления) return;
            состояние.Ждёт_восстановления = false;
            if (e.LeftButton != MouseButtonState.Pressed || окно.WindowState != WindowState.Maximized) return;

            // The restored window keeps the cursor at the same share of its width and inside its title strip.
            Point курсор = e.GetPosition(окно);
            double доля = окно.ActualWidth > 0 ? курсор.X / окно.ActualWidth : 0.5;
            Point на_экране = окно.PointToScreen(курсор);
            окно.WindowState = WindowState.Normal;
            окно.Left = на_экране.X - окно.RestoreBounds.Width * доля;
            окно.Top = на_экране.Y - Math.Min(курсор.Y, состояние.Высота_заголовка / 2);
            окно.DragMove();
        }
    }
}
