/*
 * Checks MultiSelectText's conversions between a multi-select combo's checked flags and its text.
 * Binary writes the flags into the lowest digits of a grouped binary string, and BinaryBit reads
 * one digit back. Union lists the checked item names line by line, and UnionNames matches an item
 * in such text with whitespace ignored.
 */
using MViewer.Design.CustomControls;
using Xunit;

namespace MViewer.Tests.Design;

public class MultiSelectTextTests
{
    [Fact]
    public void CheckedBitsBecomeTheBinaryTextTheBinWriteParses()
    {
        // Flag i sets bit i counted from the right, so true, false, true makes the last three
        // digits 101. The leading 1 is kept, giving 0x8000 + 5 = 0x8005.
        var text = MultiSelectText.Binary("1000 0000 0000 0000", new[] { true, false, true });

        // Digits above the combo's bits stay; the write path strips spaces and reads base 2.
        Assert.Equal("1000 0000 0000 0101", text);
        Assert.Equal(0x8005, Convert.ToInt32(text.Replace(" ", ""), 2));
        // With no earlier text, only the three flag bits are written, with no padding to four
        // digits or grouping.
        Assert.Equal("101", MultiSelectText.Binary(null, new[] { true, false, true }));
    }

    [Fact]
    public void BinaryTextChecksItsSetBitsAndOtherTextChecksNone()
    {
        Assert.Equal(new[] { true, false, true, false },
            Enumerable.Range(0, 4).Select(bit => MultiSelectText.BinaryBit("0000 0101", bit)));
        // Text that is not binary reads as an unchecked bit rather than throwing.
        Assert.False(MultiSelectText.BinaryBit("нет данных", 0));
    }

    [Fact]
    public void UnionTextListsCheckedItemsAndReadsThemBackIgnoringSpaces()
    {
        var items = new object[] { "Бит 0", "Бит 1", "Бит 2" };

        Assert.Equal("Бит 0\r\nБит 2\r\n", MultiSelectText.Union(items, new[] { true, false, true }));
        Assert.Equal("", MultiSelectText.Union(items, new[] { false, false, false }));
        // "Бит0" without its space still matches "Бит 0", and the tab before "Бит 2" is ignored.
        // "Бит 1" is not in the text, so it reads false.
        Assert.Equal(new[] { true, false, true },
            items.Select(item => MultiSelectText.UnionNames("Бит0\r\n\tБит 2", item)));
    }
}
