using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using MViewer.DeviceLogs.ViewModels;

namespace MViewer
{
    /// <summary>
    /// Окно журнала устройств над DeviceLogs_ViewModel (Данные.DeviceLog_VM). Создаётся один раз при
    /// старте главного окна, поэтому закрытие его только прячет.
    /// </summary>
    public partial class DeviceLogWindow : Window
    {
        public DeviceLogWindow()
        {
            InitializeComponent();
        }

        private void Чарт_график_KeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as DeviceLogs_ViewModel)?.Кнопка_на_графике_нажата.Execute(null);
        }

        private void Чарт_график_KeyUp(object sender, KeyEventArgs e)
        {
            (DataContext as DeviceLogs_ViewModel)?.Кнопка_на_графике_отжата.Execute(null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
