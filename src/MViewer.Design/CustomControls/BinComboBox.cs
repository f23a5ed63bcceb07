using System.Windows;

namespace MViewer.Design.CustomControls;

/// <summary>
/// A combo box for BIN values: item i names bit i, and SelectedItemsText holds the value as
/// binary digits in groups of four ("0000 0000 0000 0101" for bits 0 and 2).
/// </summary>
public class BinComboBox : MultiSelectComboBox
{
    static BinComboBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BinComboBox), new FrameworkPropertyMetadata(typeof(BinComboBox)));
    }

    protected override string ComposeText(string currentText, IList<object> items, IList<bool> checkedFlags)
        => MultiSelectText.Binary(currentText, checkedFlags);

    protected override bool IsNamedByText(string text, int index, object item)
        => MultiSelectText.BinaryBit(text, index);
}
