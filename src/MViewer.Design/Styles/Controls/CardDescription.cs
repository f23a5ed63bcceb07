using System.Windows;
using System.Windows.Controls;

namespace MViewer.Design.Styles.Controls;

/// <summary>
/// The explanatory line under a card title; its text is set through Content.
/// </summary>
public class CardDescription : ContentControl
{
    public CardDescription()
    {
        Opacity = 0.8;
        Margin = new Thickness(0, 0, 0, 8);
    }
}
