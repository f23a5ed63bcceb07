/*
 * Checks the register converters against hand-worked bytes. Signed and unsigned 16-bit registers
 * are read big-endian. A float is encoded to bytes and read back. A 64-bit value is written with
 * its two 32-bit halves swapped.
 */
using MViewer.Services.Protocols;
using Xunit;

namespace MViewer.Tests.Services;

public class RegisterConverterTests
{
    [Fact]
    public void RegistersAreBigEndianAndAnOddTrailingByteIsIgnored()
    {
        var bytes = new byte[] { 0xFF, 0xFE, 0x01, 0x02, 0x7F };

        Assert.Equal(new short[] { -2, 0x0102 }, RegisterInt16.ToArray(bytes));
        Assert.Equal(new ushort[] { 65534, 0x0102 }, RegisterUInt16.ToArray(bytes));
    }

    [Fact]
    public void SingleRoundTripsThroughBigEndianBytes()
    {
        var bytes = RegisterSingle.ToByteArray(1.5f);

        Assert.Equal(new byte[] { 0x3F, 0xC0, 0x00, 0x00 }, bytes);
        Assert.Equal(1.5f, RegisterSingle.FromByteArray(bytes));
    }

    [Fact]
    public void Int64SwapsItsFourByteHalves()
    {
        Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0, 1 }, RegisterInt64.ToByteArray(0x0000000100000002L));
        // Four bytes alone still give one value. 0xFFFFFFFF comes back as the positive 4294967295,
        // not as a sign-extended negative number.
        Assert.Equal(4294967295L, RegisterInt64.ToArray(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF })[0]);
    }
}
