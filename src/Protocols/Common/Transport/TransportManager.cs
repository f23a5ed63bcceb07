/*
 * Keeps at most one open channel per key and hands every caller its own DeviceSession on it.
 * Connect either reuses an open link, after an optional compatibility check, or opens a new
 * resource and stores the link. The link counts its sessions; when the last one is disposed, it
 * closes itself and calls back Release to drop its dictionary entry. _lock guards the dictionary,
 * while each link's SyncRoot orders closing against exchanges on the channel.
 */
using System.IO.Ports;
using MViewer.Protocols.Common.Communication;
using NModbus.IO;

namespace MViewer.Protocols.Common.Transport;

/// <summary>
/// Opens physical channels and shares each one between the devices that use it: every Connect
/// returns its own DeviceSession, and the channel closes when its last session is disposed.
/// </summary>
public sealed class TransportManager
{
    public static TransportManager Instance { get; } = new();

    /// <summary>
    /// Keys are "COM:" or "USB:" with the uppercased port name, "TCP:address:port", or the BLE
    /// service object itself.
    /// </summary>
    private readonly Dictionary<object, TransportLink> _links = new();
    private readonly object _lock = new();

    public ITransportClient ConnectSerial(SerialPortSettings settings) => ConnectSerial(settings, default);

    public ITransportClient ConnectSerial(SerialPortSettings settings, DeviceIdentifier device)
    {
        return Connect("COM:" + settings.PortName.ToUpperInvariant(), settings, device, settings.Timeout,
            existing =>
            {
                // Only serial links are checked: a second device must match baud rate, parity,
                // data bits and stop bits, or the call throws and no session is added.
                if (existing.Settings is SerialPortSettings open && !open.SameLine(settings))
                    throw new InterfaceSettingsConflictException(settings.PortName);
            },
            () => new SerialPortResource(new SerialPort(settings.PortName, settings.BaudRate, settings.Parity,
                settings.DataBits, settings.StopBits)));
    }

    public ITransportClient ConnectTcp(TcpSettings settings) => ConnectTcp(settings, default);

    public ITransportClient ConnectTcp(TcpSettings settings, DeviceIdentifier device)
    {
        return Connect($"TCP:{settings.Address}:{settings.Port}", settings, device, settings.Timeout, null,
            () => TcpResource.Connect(settings.Address, settings.Port, settings.Timeout));
    }

    public ITransportClient ConnectUsb(UsbSettings settings) => ConnectUsb(settings, default);

    public ITransportClient ConnectUsb(UsbSettings settings, DeviceIdentifier device)
    {
        // A CDC device ignores the line settings, so the port is opened with the common defaults.
        return Connect("USB:" + settings.PortName.ToUpperInvariant(), settings, device, settings.Timeout, null,
            () => new SerialPortResource(new SerialPort(settings.PortName, 115200, Parity.None, 8, StopBits.One)));
    }

    public ITransportClient ConnectBle(BleSettings settings) => ConnectBle(settings, default);

    public ITransportClient ConnectBle(BleSettings settings, DeviceIdentifier device)
    {
        return Connect(settings.Service, settings, device, settings.Timeout, null,
            () => new BleResource(settings.Service, settings.Characteristic));
    }

    /// <summary> Closes every channel, e.g. when the program exits. </summary>
    public void Cleanup()
    {
        TransportLink[] links;
        lock (_lock)
        {
            // The links are copied and the dictionary cleared under the lock, then closed outside
            // it; their Release calls then find nothing to remove.
            links = _links.Values.ToArray();
            _links.Clear();
        }

        foreach (var link in links)
            link.Close();
    }

    private ITransportClient Connect(object key, object settings, DeviceIdentifier device, int timeout,
        Action<TransportLink>? checkExisting, Func<IStreamResource> open)
    {
        lock (_lock)
        {
            if (_links.TryGetValue(key, out var link) && link.IsOpen)
            {
                checkExisting?.Invoke(link);
            }
            else
            {
                // open() runs under _lock, so a slow TCP connect holds up every other Connect; if
                // it throws, nothing is stored.
                link = new TransportLink(key, settings, open(), Release);
                _links[key] = link;
            }

            return link.AddSession(device, timeout);
        }
    }

    private void Release(TransportLink link)
    {
        lock (_lock)
        {
            // The key may already belong to a newer link, so only this exact instance is removed.
            if (_links.TryGetValue(link.Key, out var current) && ReferenceEquals(current, link))
                _links.Remove(link.Key);
        }
    }
}

/// <summary> One open physical channel with its sessions. </summary>
internal sealed class TransportLink
{
    private readonly Action<TransportLink> _release;
    private int _sessions;

    public TransportLink(object key, object settings, IStreamResource resource, Action<TransportLink> release)
    {
        Key = key;
        Settings = settings;
        Resource = resource;
        _release = release;
    }

    public object Key { get; }
    public object Settings { get; }
    public IStreamResource Resource { get; }
    public object SyncRoot { get; } = new();
    public bool IsOpen { get; private set; } = true;

    /// <summary>
    /// Resources without IConnectionState count as connected for as long as the link is open.
    /// </summary>
    public bool IsConnected => IsOpen && (Resource is not IConnectionState state || state.IsConnected);

    public DeviceSession AddSession(DeviceIdentifier device, int timeout)
    {
        Interlocked.Increment(ref _sessions);
        return new DeviceSession(this, device, timeout);
    }

    public void RemoveSession()
    {
        // Reaching zero closes the channel: for example, two sessions disposed in turn take the
        // count 2 → 1 → 0, and only the second closes it.
        if (Interlocked.Decrement(ref _sessions) == 0)
            Close();
    }

    public void Close()
    {
        // Taking SyncRoot waits for an exchange in progress, and the flag makes a second Close,
        // whether from Cleanup or a last session, return at once.
        lock (SyncRoot)
        {
            if (!IsOpen) return;
            IsOpen = false;
        }

        // The entry is dropped before the resource is disposed.
        _release(this);
        Resource.Dispose();
    }
}

/// <summary> A resource that knows whether its channel is still up. </summary>
internal interface IConnectionState
{
    /// <summary>
    /// Checked by TransportLink.IsConnected alongside the link's own open flag.
    /// </summary>
    bool IsConnected { get; }
}
