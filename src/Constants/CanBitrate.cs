namespace MViewer.Constants;

/// <summary>
/// CAN bus speeds in kbit/s that each adapter knows; an adapter is told the speed by its index in
/// its own table.
/// </summary>
public static class CanBitrate
{
    public static readonly List<double> CanBitRates = [10, 20, 50, 100, 125, 250, 500, 800, 1000];

    public static readonly List<double> Can3BitRates = [10, 20, 50, 100, 125, 250, 500, 800, 1000];

    /// <summary> The slcan speeds S0..S8 of a CANable adapter </summary>
    public static readonly List<double> CanCanableBitRates = [10, 20, 50, 100, 125, 250, 500, 750, 1000];
}
