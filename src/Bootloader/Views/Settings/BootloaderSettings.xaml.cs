/*
 * Code-behind that only loads the XAML layout of the boot loader settings.
 */
using System.Windows.Controls;

namespace MViewer.Bootloader.Views.Settings;

public partial class BootloaderSettings : UserControl
{
    public BootloaderSettings()
    {
        InitializeComponent();
    }
}
