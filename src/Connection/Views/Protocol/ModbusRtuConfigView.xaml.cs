/*
 * Code-behind for a XAML user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace MViewer.Connection.Views.Protocol;

public partial class ModbusRtuConfigView : UserControl
{
    public ModbusRtuConfigView()
    {
        InitializeComponent();
    }
}
