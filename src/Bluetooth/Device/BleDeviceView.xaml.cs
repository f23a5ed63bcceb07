/*
 * Device panel code-behind whose close button finds the enclosing BleWindow in the logical tree
 * and closes it; without such an ancestor nothing happens.
 */
using MViewer.Bluetooth.BleWindow;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Controls;

namespace MViewer.Bluetooth.Device;

public partial class BleDeviceView : UserControl
{
    public BleDeviceView()
    {
        InitializeComponent();
    }

    private void CloseButtonClick(object sender, RoutedEventArgs e)
    {
        var window = this.FindLogicalAncestor<BleWindow.BleWindow>();
        window?.Close();
    }
}
