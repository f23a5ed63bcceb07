using System.Windows.Controls;

namespace MViewer.Bootloader.Views.Settings;

/// <summary>
/// Логика взаимодействия для DeviceProtocolsView.xaml
/// </summary>
public partial class DeviceProtocolsView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML.
    /// </summary>
    public DeviceProtocolsView()
    {
        InitializeComponent();
    }
}
