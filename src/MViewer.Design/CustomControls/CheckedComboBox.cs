using System.Collections;
using System.Windows;

namespace MViewer.Design.CustomControls;

/// <summary>
/// A combo box for UNION values: several items can be checked, and SelectedItemsText holds the
/// checked items in list order, each followed by "\r\n" (nothing checked gives "").
/// </summary>
public class CheckedComboBox : MultiSelectComboBox
{
    static CheckedComboBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckedComboBox), new FrameworkPropertyMetadata(typeof(CheckedComboBox)));
    }

    protected override string ComposeText(string currentText, IList<bool> checkedFlags, IList items)
    {
        return string.Concat(items.Cast<object>().Where((_, i) => checkedFlags[i]).Select(item => item + "\r\n"));
    }

    /// <summary>
    /// An item is checked when one line of the text equals it, tabs and spaces ignored.
    /// </summary>
    protected override bool IsNamedByText(string text, int index, object item, IList items)
    {
        if (string.IsNullOrWhiteSpace(text) || item is null)
        {
            return false;
        }

        var name = Compact(item.ToString());
        return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Any(line => Compact(line) == name);
    }

    private static string Compact(string text) => text.Replace("\t", "").Replace(" ", "");
}
