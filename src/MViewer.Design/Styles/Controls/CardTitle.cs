using System.Windows;
using System.Windows.Controls;

namespace MViewer.Design.Styles.Controls;

/// <summary>
/// The heading of a card or window section; its text is set through Content.
/// </summary>
public class CardTitle : ContentControl
{
    public CardTitle()
    {
        FontSize = 18;
        FontWeight = FontWeights.SemiBold;
        Margin = new Thickness(0, 0, 0, 4);
    }
}
