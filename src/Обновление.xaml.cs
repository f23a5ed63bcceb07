/*
 * Code-behind that loads the window's markup and lets the user drag the window with the left mouse
 * button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Screen = System.Windows.Forms.Screen;

namespace MViewer
{
	public partial class Обновление : Window
	{
		public Обновление()
		{
			InitializeComponent();
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{ 
			DragMove();
		}
	}
}
