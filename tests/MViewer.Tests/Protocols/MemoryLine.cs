/*
 * Provides an in-memory serial line and a transport client that wraps it for the protocol tests.
 * Each Write records the request and queues bytes for reading: from Reply when it is set,
 * otherwise from the next entry in Answers. Read drains those bytes and throws TimeoutException
 * when none are left, which the protocols see as a silent device.
 */
using MViewer.Protocols.Common.Transport;
using NModbus.IO;

namespace MViewer.Tests.Protocols;

/// <summary> A serial line in memory: each write puts its reply (or the next queued answer) into the receive buffer; an empty buffer reads as a timeout. </summary>
internal sealed class MemoryLine : IStreamResource
{
    private readonly Queue<byte> _received = new();
    public Queue<byte[]> Answers { get; } = new();
    public List<byte[]> Requests { get; } = [];
    public Func<byte[], byte[]> Reply { get; set; }
    public int InfiniteTimeout => -1;
    public int ReadTimeout { get; set; }
    public int WriteTimeout { get; set; }
    public void DiscardInBuffer() => _received.Clear();

    public int Read(byte[] buffer, int offset, int count)
    {
        // Only an empty buffer times out. A partly filled buffer returns fewer bytes than count.
        if (_received.Count == 0) throw new TimeoutException();
        int read = 0;
        while (read < count && _received.Count > 0) buffer[offset + read++] = _received.Dequeue();
        return read;
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        var request = buffer.Skip(offset).Take(count).ToArray();
        Requests.Add(request);
        // When Reply returns null, the next queued answer is used, and with no answers nothing is
        // queued.
        foreach (var b in Reply?.Invoke(request) ?? (Answers.Count > 0 ? Answers.Dequeue() : []))
            _received.Enqueue(b);
    }

    public void Dispose()
    {
    }
}

internal sealed class LineClient(IStreamResource line) : ITransportClient
{
    public bool IsConnected => true;
    public object Settings => null;
    public IStreamResource Transport => line;
    public int ReadTimeout { get; set; } = 100;
    public int WriteTimeout { get; set; } = 100;
    public object SyncRoot { get; } = new();
    public void Dispose() => line.Dispose();
}
