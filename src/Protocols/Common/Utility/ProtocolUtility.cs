namespace MViewer.Protocols.Common.Utility;

/// <summary> 32-bit values from two registers, the high-order register given second. </summary>
public static class ProtocolUtility
{
    public static uint GetUInt32(ushort lowOrderValue, ushort highOrderValue)
        => ((uint)highOrderValue << 16) | lowOrderValue;

    public static int GetInt32(ushort lowOrderValue, ushort highOrderValue)
        => unchecked((int)GetUInt32(lowOrderValue, highOrderValue));

    public static float GetSingle(ushort lowOrderValue, ushort highOrderValue)
        => BitConverter.ToSingle(BitConverter.GetBytes(GetUInt32(lowOrderValue, highOrderValue)), 0);
}
