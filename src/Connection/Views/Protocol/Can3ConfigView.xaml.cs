/*
 * Code-behind for a XAML user control; the constructor loads its markup.
 */
using System.Windows.Controls;

namespace MViewer.Connection.Views.Protocol;

public partial class Can3ConfigView : UserControl
{
    public Can3ConfigView()
    {
        InitializeComponent();
    }
}
