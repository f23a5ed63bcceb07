using System.Collections;
using System.Text;
using System.Windows;

namespace MViewer.Design.CustomControls;

/// <summary>
/// A combo box for BIN values: item i names bit i, and SelectedItemsText holds the value as
/// binary digits, most significant first, in groups of four ("0000 0000 0000 0101" for bits 0
/// and 2). Checking items changes only their bits; the other digits of the text stay.
/// </summary>
public class BinComboBox : MultiSelectComboBox
{
    static BinComboBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BinComboBox), new FrameworkPropertyMetadata(typeof(BinComboBox)));
    }

    protected override string ComposeText(string currentText, IList<bool> checkedFlags, IList items)
    {
        var digits = Digits(currentText);
        var bits = new char[Math.Max(digits.Length, checkedFlags.Count)];
        for (var i = 0; i < bits.Length; i++)
        {
            bits[bits.Length - 1 - i] = i < checkedFlags.Count
                ? (checkedFlags[i] ? '1' : '0')
                : digits[digits.Length - 1 - i];
        }

        var text = new StringBuilder();
        for (var i = 0; i < bits.Length; i++)
        {
            if (i > 0 && (bits.Length - i) % 4 == 0)
            {
                text.Append(' ');
            }

            text.Append(bits[i]);
        }

        return text.ToString();
    }

    protected override bool IsNamedByText(string text, int index, object item, IList items)
    {
        var digits = Digits(text);
        return index < digits.Length && digits[digits.Length - 1 - index] == '1';
    }

    /// <summary>
    /// The binary digits of the text, or "" when it holds anything but 0, 1 and spaces.
    /// </summary>
    private static string Digits(string text)
    {
        var digits = (text ?? "").Replace(" ", "");
        return digits.All(c => c is '0' or '1') ? digits : "";
    }
}
