/*
 * Code-behind that only loads the XAML layout of this settings view.
 */
using System.Windows;
using System.Windows.Controls;

namespace MViewer.Bootloader.Views.Settings;

public partial class BootAddressesView : UserControl
{
    public BootAddressesView()
    {
        InitializeComponent();
    }
}
