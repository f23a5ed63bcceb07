using System.IO.Ports;
using System.Management;
using System.Reactive.Linq;
using System.Text.RegularExpressions;

namespace MViewer.Protocols.Common.Utility;

/// <summary>
/// Serial ports of this computer: Ports holds "COMn" or "COMn (description)", ComNames holds
/// "COMn - description"; both lists are refreshed every second.
/// </summary>
public static class SerialPortExtensions
{
    public static readonly int[] BaudRatesArray = [1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 128000, 230400, 256000, 460800, 921600];
    public static readonly Parity[] ParityArray = [Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space];
    public static readonly StopBits[] StopBitsArray = [StopBits.One, StopBits.OnePointFive, StopBits.Two];

    private static readonly TimeSpan RefreshPeriod = TimeSpan.FromSeconds(1);

    public static string[] Ports => Describe().Select(p => p.Description is null ? p.Port : $"{p.Port} ({p.Description})").ToArray();

    public static string[] ComNames => Describe().Select(p => $"{p.Port} - {p.Description ?? "Последовательный порт"}").ToArray();

    public static IObservable<string[]> ObservablePorts { get; } = Refreshing(() => Ports);

    public static IObservable<string[]> ObservableComNames { get; } = Refreshing(() => ComNames);

    /// <summary> "COM3 (USB-SERIAL CH340)" and "COM3 - ..." both give "COM3". </summary>
    public static string CleanPortName(this string portName)
    {
        if (string.IsNullOrWhiteSpace(portName)) return string.Empty;
        var match = Regex.Match(portName, @"COM\d+", RegexOptions.IgnoreCase);
        return match.Success ? match.Value.ToUpperInvariant() : portName.Trim();
    }

    internal static IObservable<string[]> Refreshing(Func<string[]> read)
        => Observable.Timer(TimeSpan.Zero, RefreshPeriod)
            .Select(_ => read())
            .DistinctUntilChanged(names => string.Join("\n", names))
            .Replay(1)
            .RefCount();

    private static (string Port, string? Description)[] Describe()
    {
        var descriptions = PnpNames(@"\((COM\d+)\)");
        return SerialPort.GetPortNames()
            .Distinct()
            .Select(port => (port, descriptions.TryGetValue(port, out var text) ? text : null))
            .ToArray();
    }

    /// <summary> Friendly names of Plug and Play devices by the port named in them; none where WMI is absent. </summary>
    internal static Dictionary<string, string> PnpNames(string portPattern, string? deviceIdPrefix = null)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name, PNPDeviceID FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'");
            foreach (var device in searcher.Get())
            {
                var name = device["Name"] as string ?? string.Empty;
                var id = device["PNPDeviceID"] as string ?? string.Empty;
                var match = Regex.Match(name, portPattern);
                if (!match.Success || deviceIdPrefix != null && !id.StartsWith(deviceIdPrefix, StringComparison.OrdinalIgnoreCase))
                    continue;
                result[match.Groups[1].Value] = name.Substring(0, match.Index).Trim();
            }
        }
        catch (Exception)
        {
            // Without WMI the ports are listed without descriptions.
        }

        return result;
    }
}

/// <summary>
/// USB devices with a serial interface: the path is the port ("COM7"), the name is the device's
/// friendly name with its port ("STM32 Virtual ComPort (COM7)").
/// </summary>
public static class UsbPortExtensions
{
    public static string[] UsbPorts => Devices().Keys.ToArray();

    public static string[] UsbNames => Devices().Select(d => $"{d.Value} ({d.Key})").ToArray();

    public static IObservable<string[]> ObservableUsbPorts { get; } = SerialPortExtensions.Refreshing(() => UsbPorts);

    public static IObservable<string[]> ObservableUsbNames { get; } = SerialPortExtensions.Refreshing(() => UsbNames);

    public static bool TryGetUsbName(this string path, out string? name)
    {
        name = UsbNames.FirstOrDefault(n => n.EndsWith($"({path})", StringComparison.OrdinalIgnoreCase));
        return name != null;
    }

    public static bool TryGetUsbPath(this string name, out string? path)
    {
        path = UsbPorts.FirstOrDefault(p => name?.EndsWith($"({p})", StringComparison.OrdinalIgnoreCase) == true);
        return path != null;
    }

    private static Dictionary<string, string> Devices() => SerialPortExtensions.PnpNames(@"\((COM\d+)\)", "USB");
}
