/*
 * Code-behind for the device search view, which only loads its markup.
 */
using System.Windows.Controls;

namespace MViewer.Bluetooth.DeviceSearcher;

public partial class DeviceSearcherView : UserControl
{
    public DeviceSearcherView()
    {
        InitializeComponent();
    }
}
