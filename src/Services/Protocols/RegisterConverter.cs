/*
 * Converts between big-endian register bytes and numeric arrays or values. Trailing bytes that
 * don't fill a whole element are ignored.
 */
namespace MViewer.Services.Protocols;

internal static class RegisterInt16
{
    public static short[] ToArray(byte[] bytes)
    {
        var shorts = new short[bytes.Length / 2];
        for (int i = 0; i < shorts.Length; i++)
            shorts[i] = (short)((bytes[i * 2] * 256) + bytes[i * 2 + 1]);

        return shorts;
    }
}

internal static class RegisterUInt16
{
    public static ushort[] ToArray(byte[] bytes)
    {
        var shorts = new ushort[bytes.Length / 2];
        for (int i = 0; i < shorts.Length; i++)
            shorts[i] = (ushort)((bytes[i * 2] * 256) + bytes[i * 2 + 1]);

        return shorts;
    }
}

internal static class RegisterInt64
{
    public static long[] ToArray(byte[] bytes)
    {
        var longs = new long[bytes.Length / 4];
        for (int i = 0; i < bytes.Length / 4; i++)
        {
            // Each four-byte group is read big-endian as an unsigned 32-bit value, so 00 01 00 02
            // gives 65538 and the result is never negative.
            longs[i] = FromFourBytes(bytes.Skip(i * 4).Take(4).ToArray());
        }

        return longs;
    }
    public static byte[] ToByteArray(long value)
    {
        byte[] valueInt8 = BitConverter.GetBytes(value);
        Array.Reverse(valueInt8);
        // On a little-endian host this emits the low 32 bits first, then the high 32 bits, each
        // big-endian: 1 becomes 00 00 00 01 00 00 00 00.
        return new[] { valueInt8[4], valueInt8[5], valueInt8[6], valueInt8[7], valueInt8[0], valueInt8[1], valueInt8[2], valueInt8[3] };
    }

    private static long FromFourBytes(byte[] bytes)
    {
        var bytesOrdered = new List<byte> { 0x00, 0x00, 0x00, 0x00 };
        bytesOrdered.AddRange(bytes);
        byte[]  bytesInt8 = bytesOrdered.ToArray();
        Array.Reverse(bytesInt8);
        return BitConverter.ToInt64(bytesInt8, 0);
    }
}

internal static class RegisterSingle
{
    public static float FromByteArray(byte[] bytes)
    {
        // Reverses the caller's array in place before decoding.
        Array.Reverse(bytes);
        return BitConverter.ToSingle(bytes, 0);
    }

    public static byte[] ToByteArray(float value)
    {
        byte[] valueInt8 = BitConverter.GetBytes(value);
        Array.Reverse(valueInt8);
        return valueInt8;
    }
}
