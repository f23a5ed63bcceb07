/*
 * Code-behind for a XAML user control; InitializeComponent builds the markup's element tree.
 */
using System.Windows.Controls;

namespace MViewer.Connection.Views.Device;

public partial class InformationView : UserControl
{
    public InformationView()
    {
        this.InitializeComponent();
    }
}
