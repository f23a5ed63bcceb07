/*
 * Code-behind for a XAML user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace MViewer.Connection.Views.Transport;

public partial class UsbConfigView : UserControl
{
    public UsbConfigView()
    {
        InitializeComponent();
    }
}
