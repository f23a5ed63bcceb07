/*
 * Code-behind for a XAML user control; nothing but loading the markup happens here, so behaviour
 * comes from XAML.
 */
using System.Windows.Controls;

namespace MViewer.Connection.Views.Device;

/// <summary>
///     SettingsView.xaml 的交互逻辑
/// </summary>
public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
