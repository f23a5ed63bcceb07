using System.Diagnostics;
using System.IO;
using System.Text;
using MViewer.Protocols.Common.Transport;
using MViewer.Protocols.Modbus;
using NModbus.IO;

namespace MViewer.Protocols.Can;

/// <summary>
/// Modbus functions carried over CAN through a USB/serial CAN adapter: the request PDU goes out
/// in frames with the request id, the answer comes back in frames with the response id. Each frame
/// holds a segment byte (index 0..127, bit 7 on the last segment) and up to 7 PDU bytes.
/// </summary>
public class CanProtocol : ModbusProtocol
{
    private CanProtocol(ITransportClient client, uint responseId, CanFraming framing)
        : base(client, responseId, 0, framing)
    {
    }

    /// <summary> Adapter "CAN": binary packets, speed by its index in CanBitRates </summary>
    public static CanProtocol CreateCan(ITransportClient client, uint requestId, uint responseId, bool isExtendedId,
        byte bitrateIndex, byte mode)
        => new(client, responseId, new CanFraming(new BinaryCanAdapter(bitrateIndex, mode, 0), requestId, responseId, isExtendedId));

    /// <summary> Adapter "CAN 3.0": the same packets with the channel flag (32: channel 1, 64: channel 2) </summary>
    public static CanProtocol CreateCan3(ITransportClient client, uint requestId, uint responseId, bool isExtendedId,
        byte bitrateIndex, byte mode, byte channelFlag)
        => new(client, responseId, new CanFraming(new BinaryCanAdapter(bitrateIndex, mode, channelFlag), requestId, responseId, isExtendedId));

    /// <summary> CANable: slcan text commands, speed Sn by its index in CanCanableBitRates </summary>
    public static CanProtocol CreateCanCanable(ITransportClient client, uint requestId, uint responseId, bool isExtendedId,
        byte bitrateIndex, byte mode)
        => new(client, responseId, new CanFraming(new SlcanAdapter(bitrateIndex, mode), requestId, responseId, isExtendedId));
}

internal sealed class CanFraming : ModbusFraming
{
    private const int SegmentData = 7;
    private readonly CanAdapter _adapter;
    private readonly uint _requestId;
    private readonly uint _responseId;
    private readonly bool _extended;

    public CanFraming(CanAdapter adapter, uint requestId, uint responseId, bool extended)
    {
        _adapter = adapter;
        _requestId = requestId;
        _responseId = responseId;
        _extended = extended;
    }

    public override byte[] Exchange(IStreamResource stream, byte unitId, byte[] requestPdu, ResponseShape shape)
    {
        _adapter.Open(stream);
        int segments = (requestPdu.Length + SegmentData - 1) / SegmentData;
        for (int i = 0; i < segments; i++)
        {
            var part = requestPdu.Skip(i * SegmentData).Take(SegmentData);
            byte head = (byte)(i | (i == segments - 1 ? 0x80 : 0));
            _adapter.WriteFrame(stream, _requestId, _extended, new[] { head }.Concat(part).ToArray());
        }

        var answer = new List<byte>();
        var watch = Stopwatch.StartNew();
        int expected = 0;
        while (true)
        {
            if (stream.ReadTimeout > 0 && watch.ElapsedMilliseconds > stream.ReadTimeout)
                throw new TimeoutException("Устройство CAN не ответило за отведённое время.");

            var (id, data) = _adapter.ReadFrame(stream);
            if (id != _responseId || data.Length == 0) continue;
            if ((data[0] & 0x7F) != expected)
                throw new IOException($"Unexpected CAN segment {data[0] & 0x7F}, expected {expected}.");

            answer.AddRange(data.Skip(1));
            if ((data[0] & 0x80) != 0) return answer.ToArray();
            expected++;
        }
    }
}

internal abstract class CanAdapter
{
    private IStreamResource? _opened;

    /// <summary> Configures the adapter once per opened port. </summary>
    public void Open(IStreamResource stream)
    {
        if (ReferenceEquals(_opened, stream)) return;
        Configure(stream);
        stream.DiscardInBuffer();
        _opened = stream;
    }

    protected abstract void Configure(IStreamResource stream);

    public abstract void WriteFrame(IStreamResource stream, uint id, bool extended, byte[] data);

    public abstract (uint Id, byte[] Data) ReadFrame(IStreamResource stream);

    protected static byte ReadByte(IStreamResource stream)
    {
        var buffer = new byte[1];
        if (stream.Read(buffer, 0, 1) <= 0)
            throw new IOException("Read resulted in 0 bytes returned.");
        return buffer[0];
    }
}

/// <summary> slcan: "Sn" speed, "O" open, frames "tIIILDD..." (11-bit) and "TIIIIIIIILDD..." (29-bit), each ended by CR. </summary>
internal sealed class SlcanAdapter : CanAdapter
{
    private readonly byte _bitrateIndex;
    private readonly byte _mode;

    public SlcanAdapter(byte bitrateIndex, byte mode)
    {
        _bitrateIndex = bitrateIndex;
        _mode = mode;
    }

    protected override void Configure(IStreamResource stream)
    {
        // Mode 1 opens the channel listen-only ("L"), any other value normally ("O").
        Send(stream, "C");
        Send(stream, "S" + _bitrateIndex);
        Send(stream, _mode == 1 ? "L" : "O");
    }

    public override void WriteFrame(IStreamResource stream, uint id, bool extended, byte[] data)
    {
        var hex = string.Concat(data.Select(b => b.ToString("X2")));
        Send(stream, extended ? $"T{id:X8}{data.Length}{hex}" : $"t{id:X3}{data.Length}{hex}");
    }

    public override (uint Id, byte[] Data) ReadFrame(IStreamResource stream)
    {
        while (true)
        {
            var line = new StringBuilder();
            byte b;
            while ((b = ReadByte(stream)) != '\r')
            {
                if (b != 7) line.Append((char)b);
            }

            var text = line.ToString();
            int idLength = text.StartsWith("t") ? 3 : text.StartsWith("T") ? 8 : 0;
            if (idLength == 0 || text.Length < idLength + 2) continue;
            uint id = Convert.ToUInt32(text.Substring(1, idLength), 16);
            int length = text[idLength + 1] - '0';
            if (length is < 0 or > 8 || text.Length < idLength + 2 + length * 2)
                throw new IOException($"Unexpected slcan frame \"{text}\".");
            var data = Enumerable.Range(0, length)
                .Select(i => Convert.ToByte(text.Substring(idLength + 2 + i * 2, 2), 16)).ToArray();
            return (id, data);
        }
    }

    private static void Send(IStreamResource stream, string command)
    {
        var bytes = Encoding.ASCII.GetBytes(command + "\r");
        stream.Write(bytes, 0, bytes.Length);
    }
}

/// <summary>
/// CAN / CAN 3.0 adapters: packets AA type length payload checksum (the low byte of the sum of
/// type, length and payload). Type 01 configures (speed index, mode, channel flag); type 02 is a
/// frame: flags (bit 7 for a 29-bit id, plus the channel flag), id (4, big-endian), length, data.
/// </summary>
internal sealed class BinaryCanAdapter : CanAdapter
{
    private const byte Sync = 0xAA;
    private const byte ConfigPacket = 1;
    private const byte FramePacket = 2;
    private readonly byte _bitrateIndex;
    private readonly byte _mode;
    private readonly byte _channelFlag;

    public BinaryCanAdapter(byte bitrateIndex, byte mode, byte channelFlag)
    {
        _bitrateIndex = bitrateIndex;
        _mode = mode;
        _channelFlag = channelFlag;
    }

    protected override void Configure(IStreamResource stream)
        => Send(stream, ConfigPacket, [_bitrateIndex, _mode, _channelFlag]);

    public override void WriteFrame(IStreamResource stream, uint id, bool extended, byte[] data)
    {
        byte flags = (byte)(_channelFlag | (extended ? 0x80 : 0));
        byte[] head = [flags, (byte)(id >> 24), (byte)(id >> 16), (byte)(id >> 8), (byte)id, (byte)data.Length];
        Send(stream, FramePacket, head.Concat(data).ToArray());
    }

    public override (uint Id, byte[] Data) ReadFrame(IStreamResource stream)
    {
        while (true)
        {
            if (ReadByte(stream) != Sync) continue;
            byte type = ReadByte(stream);
            byte length = ReadByte(stream);
            var payload = new byte[length];
            for (int i = 0; i < length; i++) payload[i] = ReadByte(stream);
            byte checksum = ReadByte(stream);
            if (checksum != Checksum(type, payload))
                throw new IOException("Checksums failed to match in CAN adapter packet.");
            if (type != FramePacket || length < 6 || payload[0] != (_channelFlag | (payload[0] & 0x80))) continue;

            uint id = (uint)(payload[1] << 24 | payload[2] << 16 | payload[3] << 8 | payload[4]);
            return (id, payload.Skip(6).Take(payload[5]).ToArray());
        }
    }

    private static void Send(IStreamResource stream, byte type, byte[] payload)
    {
        var packet = new[] { Sync, type, (byte)payload.Length }.Concat(payload).Concat([Checksum(type, payload)]).ToArray();
        stream.Write(packet, 0, packet.Length);
    }

    private static byte Checksum(byte type, byte[] payload)
        => (byte)(type + payload.Length + payload.Sum(b => b));
}
