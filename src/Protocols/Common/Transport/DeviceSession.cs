using NModbus.IO;

namespace MViewer.Protocols.Common.Transport;

/// <summary> One device's handle on a shared channel, with its own timeouts and exchange statistics. </summary>
public sealed class DeviceSession : ITransportClient
{
    private readonly TransportLink _link;
    private int _disposed;

    internal DeviceSession(TransportLink link, DeviceIdentifier device, int timeout)
    {
        _link = link;
        Device = device;
        ReadTimeout = timeout;
        WriteTimeout = timeout;
    }

    public DeviceIdentifier Device { get; }

    public SessionMetrics Metrics { get; } = new();

    public bool IsConnected => _disposed == 0 && _link.IsConnected;

    public object Settings => _link.Settings;

    public IStreamResource Transport => _link.Resource;

    public int ReadTimeout { get; set; }

    public int WriteTimeout { get; set; }

    public object SyncRoot => _link.SyncRoot;

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 0)
            _link.RemoveSession();
    }
}

/// <summary> Outcome of the last logical operations (each with all its retries) of one device. </summary>
public sealed class SessionMetrics
{
    private const int Window = 100;
    private readonly Queue<bool> _outcomes = new();

    /// <summary> Share of successful operations among the last 100; 1 before the first one. </summary>
    public double LogicalOperationSuccessRate
    {
        get
        {
            lock (_outcomes)
                return _outcomes.Count == 0 ? 1 : (double)_outcomes.Count(x => x) / _outcomes.Count;
        }
    }

    public void RecordLogicalOperation(bool success)
    {
        lock (_outcomes)
        {
            _outcomes.Enqueue(success);
            if (_outcomes.Count > Window) _outcomes.Dequeue();
        }
    }
}
