using System.Windows.Controls;

namespace MViewer.Bootloader.Views.Settings;

/// <summary>
/// Interaction logic for RenameDialogView.xaml
/// </summary>
public partial class RenameDialogView : UserControl
{
    public RenameDialogView()
    {
        InitializeComponent();
    }
}
