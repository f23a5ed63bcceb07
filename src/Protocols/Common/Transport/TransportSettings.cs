/*
 * Immutable settings that TransportManager reads to open and key each kind of channel; every
 * timeout is in milliseconds and becomes the initial read and write timeout of each session.
 */
using System.IO.Ports;
using MViewer.Protocols.Common.Bluetooth;

namespace MViewer.Protocols.Common.Transport;

public sealed class SerialPortSettings
{
    public SerialPortSettings(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, int timeout)
    {
        PortName = portName;
        BaudRate = baudRate;
        Parity = parity;
        DataBits = dataBits;
        StopBits = stopBits;
        Timeout = timeout;
    }

    public string PortName { get; }
    public int BaudRate { get; }
    public Parity Parity { get; }
    public int DataBits { get; }
    public StopBits StopBits { get; }
    /// <summary>
    /// For TCP the same value also bounds the connection attempt.
    /// </summary>
    public int Timeout { get; }

    /// <summary> Devices on one bus must share the line parameters; the timeout may differ. </summary>
    internal bool SameLine(SerialPortSettings other)
        => BaudRate == other.BaudRate && Parity == other.Parity && DataBits == other.DataBits && StopBits == other.StopBits;

    /// <summary>
    /// Shows the line settings without the timeout.
    /// </summary>
    public override string ToString() => $"{PortName} {BaudRate} {Parity} {DataBits} {StopBits}";
}

public sealed class TcpSettings
{
    public TcpSettings(string address, int port, int timeout)
    {
        Address = address;
        Port = port;
        Timeout = timeout;
    }

    public string Address { get; }
    public int Port { get; }
    public int Timeout { get; }

    public override string ToString() => $"{Address}:{Port}";
}

/// <summary> USB device with a serial (CDC) interface, named by its port </summary>
public sealed class UsbSettings
{
    /// <summary>
    /// Only the port is given; TransportManager opens it at 115200 baud, no parity, 8 data bits and
    /// one stop bit.
    /// </summary>
    public UsbSettings(string portName, int timeout)
    {
        PortName = portName;
        Timeout = timeout;
    }

    public string PortName { get; }
    public int Timeout { get; }

    public override string ToString() => $"USB {PortName}";
}

public sealed class BleSettings
{
    public BleSettings(IBlePairableService service, Guid characteristic, int timeout)
    {
        Service = service;
        Characteristic = characteristic;
        Timeout = timeout;
    }

    /// <summary>
    /// The service object is also the channel key, so sessions given the same service share one
    /// link.
    /// </summary>
    public IBlePairableService Service { get; }
    /// <summary>
    /// Used only when the link for the service is first opened; later sessions share that
    /// subscription whatever characteristic they name.
    /// </summary>
    public Guid Characteristic { get; }
    public int Timeout { get; }

    public override string ToString() => $"BLE {Characteristic}";
}
