/*
 * Drives a window with its own title-bar controls: dragging it, minimizing it, switching between
 * normal and maximized by button or double-click, and hiding it. A close request is cancelled and
 * turned into a hide, so the same window object stays alive and can be shown again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



namespace MViewer
{
    public partial class Карта_сети : Window
    {
        public
            Карта_сети()
        {
            InitializeComponent();
        }

        private void
            Окно_карта_сети_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held, which this left-button-down handler
            // guarantees.
            this.DragMove();
        }

        private void
            Свернуть_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void
            Закрыть_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void
            Развернуть_Click(object sender, RoutedEventArgs e)
        {
            switch (this.WindowState)
            {
                case WindowState.Normal:
                    {
                        this.WindowState = WindowState.Maximized;
                        break;
                    }
                case WindowState.Maximized:
                    {
                        this.WindowState = WindowState.Normal;
                        break;
                    }
                // A minimized window is left as it is, so this button only switches between normal
                // and maximized.
                default:
                    {
                        break;
                    }
            }
        }

        // Разворот окна при 2х нажатиях
        private void
            Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Окно_карта_сети_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (e == null) return;
            // Cancelling and calling the close-button handler turns the close into a hide; passing
            // null is harmless because that handler ignores its arguments.
            e.Cancel = true;
            Закрыть_Click(null, null); // Или делайте Hide(), Не закрывайте!
        }
    }



}
