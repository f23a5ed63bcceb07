/*
 * Help window with hotkey tabs. The two Show…Help methods pick a tab before showing it, and
 * closing the window only hides it, so the same instance can be shown again.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using MViewer.LogService;

namespace MViewer
{
	public partial class HotKeyWindow : Window
	{
		public HotKeyWindow()
		{
			InitializeComponent();
		}

		private void Закрыть_Click(object sender, RoutedEventArgs e) => Hide();

		private void Свернуть_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

		public void ShowChartHelp()
		{
			// The tab is chosen before Show, so the window opens directly on that page.
			HotKeyTabControl.SelectedIndex = 3;
			Show();
		}

		public void ShowParametersEditorHelp()
        {
			HotKeyTabControl.SelectedIndex = 4;
			Show();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs? e)
		{
			if (e == null)
				return;

			// Cancelling the close keeps the window alive for later Show calls and hides it
			// instead.
			e.Cancel = true;
			Закрыть_Click(null, null);
		}
	}
}
