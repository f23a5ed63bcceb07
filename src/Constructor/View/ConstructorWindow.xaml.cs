/*
 * Window that uses a new ConstructorViewModel as its data context, hides itself when that view
 * model raises RequestClose, and drags with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;
using MViewer.Constructor.Service.DeviceParser;
using MViewer.Constructor.ViewModel;

namespace MViewer.Constructor.View;

public partial class ConstructorWindow : Window
{
    public ConstructorWindow()
    {
        InitializeComponent();
        var vm = new ConstructorViewModel();
        DataContext = vm;
        vm.RequestClose += (_, _) => Hide();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }
}
