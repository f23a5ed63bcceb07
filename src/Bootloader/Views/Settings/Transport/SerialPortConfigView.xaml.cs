using System.Windows.Controls;

namespace MViewer.Bootloader.Views.Settings.Transport;

/// <summary>
/// Interaction logic for SerialPortConfigView.xaml
/// </summary>
public partial class SerialPortConfigView : UserControl
{
    public SerialPortConfigView()
    {
        InitializeComponent();
    }
}
