/*
 * Adapts a serial port, a TCP socket and a BLE service to NModbus's IStreamResource, so one
 * transport layer can run over any of them. Each adapter also reports through IConnectionState
 * whether its channel is still up. The serial and TCP adapters turn failures that mean a lost
 * channel into TransportDisconnectedException, which lets callers tell a dead link from a device
 * that is only slow to answer.
 */
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using MViewer.Protocols.Common.Bluetooth;
using NModbus.IO;

namespace MViewer.Protocols.Common.Transport;

/// <summary> Lost channel: the port or socket is gone, so no answer can come. </summary>
public class TransportDisconnectedException : IOException
{
    public TransportDisconnectedException(string message, Exception? inner = null) : base(message, inner)
    {
    }
}

internal sealed class SerialPortResource : IStreamResource, IConnectionState
{
    private readonly SerialPort _port;

    public SerialPortResource(SerialPort port)
    {
        _port = port;
        // The port is opened here, so a missing or busy port makes the constructor throw.
        _port.Open();
    }

    public bool IsConnected => _port.IsOpen;
    public int InfiniteTimeout => SerialPort.InfiniteTimeout;
    public int ReadTimeout { get => _port.ReadTimeout; set => _port.ReadTimeout = value; }
    public int WriteTimeout { get => _port.WriteTimeout; set => _port.WriteTimeout = value; }

    public void DiscardInBuffer() => Guard(() => { _port.DiscardInBuffer(); return 0; });

    public int Read(byte[] buffer, int offset, int count) => Guard(() => _port.Read(buffer, offset, count));

    public void Write(byte[] buffer, int offset, int count) => Guard(() => { _port.Write(buffer, offset, count); return 0; });

    /// <summary>
    /// Closed-port and access errors, and an IOException once the port has closed, become
    /// TransportDisconnectedException; other IOExceptions and timeouts pass through unchanged. The
    /// void members return 0 only to fit this Func.
    /// </summary>
    private int Guard(Func<int> action)
    {
        try
        {
            return action();
        }
        catch (Exception e) when (e is InvalidOperationException or UnauthorizedAccessException
                                       || e is IOException && !_port.IsOpen)
        {
            throw new TransportDisconnectedException($"Порт {_port.PortName} не подключен.", e);
        }
    }

    public void Dispose() => _port.Dispose();
}

internal sealed class TcpResource : IStreamResource, IConnectionState
{
    private readonly TcpClient _client;
    private readonly NetworkStream _stream;

    private TcpResource(TcpClient client)
    {
        _client = client;
        _stream = client.GetStream();
    }

    public static TcpResource Connect(string address, int port, int timeout)
    {
        // NoDelay sends each short request at once instead of holding it back for more data.
        var client = new TcpClient { NoDelay = true };
        try
        {
            // Waits at most timeout milliseconds; the TimeoutException thrown on expiry falls to
            // the last catch, which disposes the client before rethrowing.
            if (!client.ConnectAsync(address, port).Wait(timeout))
                throw new TimeoutException($"Нет подключения к {address}:{port} за {timeout} мс.");
        }
        catch (AggregateException e) when (e.InnerException is SocketException socket)
        {
            // A refused or unreachable connection surfaces as the bare SocketException rather than
            // wrapped in AggregateException.
            client.Dispose();
            throw socket;
        }
        catch
        {
            client.Dispose();
            throw;
        }

        return new TcpResource(client);
    }

    public bool IsConnected => _client.Connected;
    public int InfiniteTimeout => Timeout.Infinite;
    public int ReadTimeout { get => _stream.ReadTimeout; set => _stream.ReadTimeout = value; }
    public int WriteTimeout { get => _stream.WriteTimeout; set => _stream.WriteTimeout = value; }

    public void DiscardInBuffer()
    {
        var buffer = new byte[256];
        // Drops waiting bytes in chunks of up to 256 until none are left, so a late answer to an
        // earlier request is not read as the next one.
        while (_client.Connected && _client.Available > 0)
            _stream.Read(buffer, 0, Math.Min(buffer.Length, _client.Available));
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        try
        {
            int read = _stream.Read(buffer, offset, count);
            // A zero-byte read means the device closed the connection.
            if (read == 0)
                throw new TransportDisconnectedException("Соединение закрыто устройством.");
            return read;
        }
        catch (IOException e) when (e.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
        {
            // A socket timeout becomes TimeoutException, matching what SerialPort.Read throws on
            // timeout.
            throw new TimeoutException("Устройство не ответило за отведённое время.", e);
        }
        catch (Exception e) when (e is IOException and not TransportDisconnectedException or ObjectDisposedException)
        {
            // TransportDisconnectedException is itself an IOException, so the filter excludes it
            // and the closed-connection case above leaves unchanged.
            throw new TransportDisconnectedException("Соединение разорвано.", e);
        }
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        try
        {
            _stream.Write(buffer, offset, count);
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            throw new TransportDisconnectedException("Соединение разорвано.", e);
        }
    }

    public void Dispose() => _client.Dispose();
}

/// <summary> A BLE tunnel characteristic: notifications are subscribed in the background and feed the service's stream. </summary>
internal sealed class BleResource : IStreamResource, IConnectionState
{
    private readonly IBlePairableService _service;
    private readonly Task<bool> _subscription;

    public BleResource(IBlePairableService service, Guid characteristic)
    {
        _service = service;
        // The subscription starts here and is not awaited; the resource reports disconnected until
        // it completes.
        _subscription = service.SubscribeAsync(characteristic);
    }

    /// <summary>
    /// Result is read only after the status shows completion, so it never blocks; a pending,
    /// faulted or false subscription counts as not connected.
    /// </summary>
    public bool IsConnected => _service.IsPaired && _subscription.Status == TaskStatus.RanToCompletion && _subscription.Result;
    public int InfiniteTimeout => _service.InfiniteTimeout;
    public int ReadTimeout { get => _service.ReadTimeout; set => _service.ReadTimeout = value; }
    public int WriteTimeout { get => _service.WriteTimeout; set => _service.WriteTimeout = value; }
    public void DiscardInBuffer() => _service.DiscardInBuffer();
    public int Read(byte[] buffer, int offset, int count) => _service.Read(buffer, offset, count);
    public void Write(byte[] buffer, int offset, int count) => _service.Write(buffer, offset, count);

    /// <summary> The last BLE session also ends the pairing. </summary>
    public void Dispose() => _service.Dispose();
}
