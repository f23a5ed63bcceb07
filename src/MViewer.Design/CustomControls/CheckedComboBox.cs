using System.Windows;

namespace MViewer.Design.CustomControls;

/// <summary>
/// A combo box for UNION values: several items can be checked, and SelectedItemsText holds the
/// checked items in list order, each followed by "\r\n".
/// </summary>
public class CheckedComboBox : MultiSelectComboBox
{
    static CheckedComboBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckedComboBox), new FrameworkPropertyMetadata(typeof(CheckedComboBox)));
    }

    protected override string ComposeText(string currentText, IList<object> items, IList<bool> checkedFlags)
        => MultiSelectText.Union(items, checkedFlags);

    protected override bool IsNamedByText(string text, int index, object item)
        => MultiSelectText.UnionNames(text, item);
}
