/*
 * Creating a PultStyles instance loads its compiled XAML resources through InitializeComponent.
 */
using System.Windows;

namespace MViewer.Design.Styles;

public partial class PultStyles : ResourceDictionary
{
    public PultStyles()
    {
        InitializeComponent();
    }
}
