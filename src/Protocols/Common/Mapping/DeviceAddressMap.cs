/*
 * Keeps the registers a device has as a sorted list of disjoint ranges and says whether a
 * requested block lies wholly inside them. The constructor merges its input once.
 * FindFirstMissingAddress then walks the list from the lowest range, and Contains only tests its
 * result for null.
 */
namespace MViewer.Protocols.Common.Mapping;

/// <summary> Registers StartAddress .. StartAddress + RegisterCount - 1 </summary>
public readonly struct DeviceAddressRange
{
    public DeviceAddressRange(ushort startAddress, ushort registerCount)
    {
        StartAddress = startAddress;
        RegisterCount = registerCount;
    }

    public ushort StartAddress { get; }
    public ushort RegisterCount { get; }
    /// <summary>
    /// Exclusive end, computed as int so that a range reaching 65535 does not wrap.
    /// </summary>
    internal int End => StartAddress + RegisterCount;
}

/// <summary> The registers a device has: overlapping and touching ranges are joined. </summary>
public sealed class DeviceAddressMap
{
    private readonly List<DeviceAddressRange> _ranges = new();

    public DeviceAddressMap(IEnumerable<DeviceAddressRange> ranges)
    {
        // Zero-length ranges are dropped and the rest are sorted by start, so each range either
        // extends the last kept one or begins after a gap. For example, 10 with 4 registers and 14
        // with 2 touch (14 <= End 14) and become 10 with 6.
        foreach (var range in ranges.Where(r => r.RegisterCount > 0).OrderBy(r => r.StartAddress))
        {
            var last = _ranges.Count - 1;
            if (last >= 0 && range.StartAddress <= _ranges[last].End)
            {
                var end = Math.Max(_ranges[last].End, range.End);
                _ranges[last] = new DeviceAddressRange(_ranges[last].StartAddress, (ushort)(end - _ranges[last].StartAddress));
            }
            else
            {
                _ranges.Add(range);
            }
        }
    }

    /// <summary> The first address of the range the map lacks, or null when all are present. </summary>
    public ushort? FindFirstMissingAddress(ushort startAddress, ushort registerCount)
    {
        int address = startAddress;
        int end = startAddress + registerCount;
        foreach (var range in _ranges)
        {
            // Ranges ending at or before the cursor are skipped, a gap before the cursor ends the
            // search, and a covering range moves the cursor to its end. With ranges 0..9 and
            // 20..29, a query from 5 for 20 registers moves the cursor to 10, then meets the gap
            // before 20 and returns 10.
            if (range.End <= address) continue;
            if (range.StartAddress > address) return (ushort)address;
            address = range.End;
            if (address >= end) return null;
        }

        return address < end ? (ushort)address : null;
    }

    public bool Contains(ushort startAddress, ushort registerCount)
        => FindFirstMissingAddress(startAddress, registerCount) is null;
}
