using System.Windows;
using MViewer.LogService;

namespace MViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Открытие меню настроек подключения для добавления нового устройства.
        /// </summary>
        private void Кнопка_добавить_устройство_Click(object sender, RoutedEventArgs e)
            {
            Logger.Info("Открыто меню добавления нового устройства", "Кнопка_добавить_устройство_Click");
            ShowConnectionSettingsWindow(true);
        }
    }
}
