/*
 * Code-behind for an Expander whose content is defined in XAML; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MViewer.Connection.Views.Device;

public partial class DeviceView : Expander
{
    public DeviceView()
    {
        InitializeComponent();
    }
}
