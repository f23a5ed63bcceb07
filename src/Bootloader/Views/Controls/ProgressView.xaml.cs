using System.Windows.Controls;

namespace MViewer.Bootloader.Views.Controls;

/// <summary>
/// Interaction logic for ProgressView.xaml
/// </summary>
public partial class ProgressView : UserControl
{
    public ProgressView()
    {
        InitializeComponent();
    }
}
