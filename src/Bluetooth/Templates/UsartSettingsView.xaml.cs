using System.Windows.Controls;

namespace MViewer.Bluetooth.Templates;

/// <summary>
/// Interaction logic for UsartSettingsView.xaml
/// </summary>
public partial class UsartSettingsView : UserControl
{
    /// <summary>
    /// Builds the visual tree defined in the markup.
    /// </summary>
    public UsartSettingsView()
    {
        InitializeComponent();
    }
}
