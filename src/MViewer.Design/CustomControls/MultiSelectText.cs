using System.Text;

namespace MViewer.Design.CustomControls;

/// <summary>
/// How the checked items of CheckedComboBox (UNION) and BinComboBox (BIN) are written as text and
/// read back from it.
/// </summary>
internal static class MultiSelectText
{
    /// <summary>
    /// UNION: the checked items in list order, each followed by "\r\n"; nothing checked gives "".
    /// </summary>
    public static string Union(IList<object> items, IList<bool> checkedFlags)
    {
        return string.Concat(items.Where((_, i) => checkedFlags[i]).Select(item => item + "\r\n"));
    }

    /// <summary>
    /// UNION: an item is checked when one line of the text equals it, tabs and spaces ignored.
    /// </summary>
    public static bool UnionNames(string text, object item)
    {
        if (string.IsNullOrWhiteSpace(text) || item is null)
        {
            return false;
        }

        var name = Compact(item.ToString());
        return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Any(line => Compact(line) == name);
    }

    /// <summary>
    /// BIN: bit i is item i, written most significant first in groups of four ("0000 0101" for
    /// bits 0 and 2). Digits of the current text above the items' bits stay as they were.
    /// </summary>
    public static string Binary(string currentText, IList<bool> checkedFlags)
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

    /// <summary>
    /// BIN: whether bit i is set in the text; text that is not binary digits sets no bit.
    /// </summary>
    public static bool BinaryBit(string text, int bit)
    {
        var digits = Digits(text);
        return bit < digits.Length && digits[digits.Length - 1 - bit] == '1';
    }

    private static string Digits(string text)
    {
        var digits = (text ?? "").Replace(" ", "");
        return digits.All(c => c is '0' or '1') ? digits : "";
    }

    private static string Compact(string text) => text.Replace("\t", "").Replace(" ", "");
}
