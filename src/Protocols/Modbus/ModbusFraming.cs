/*
 * Sends one Modbus request PDU over a stream and returns the answer PDU, function code first. An
 * RTU frame carries no length, so ResponseShape tells the RTU framing how many data bytes to read.
 * The TCP framing reads the length from its MBAP header instead. Both read through ReadExactly and
 * throw IOException on a short read or on a wrong unit id, transaction id or checksum.
 */
using System.IO;
using NModbus.IO;

namespace MViewer.Protocols.Modbus;

/// <summary> How the answer's length is known: a fixed data length, or a byte count at its start. </summary>
internal readonly struct ResponseShape
{
    private ResponseShape(int? fixedDataLength) => FixedDataLength = fixedDataLength;

    public int? FixedDataLength { get; }

    public static ResponseShape Fixed(int length) => new(length);

    public static ResponseShape ByteCount => new(null);
}

/// <summary> Wraps a PDU (function code and data) into the frames of one link layer and unwraps the answer. </summary>
internal abstract class ModbusFraming
{
    public abstract byte[] Exchange(IStreamResource stream, byte unitId, byte[] requestPdu, ResponseShape shape);

    /// <summary>
    /// A stream read may return fewer bytes than asked, so this loops until count bytes arrive. A
    /// read of zero or less throws.
    /// </summary>
    protected static byte[] ReadExactly(IStreamResource stream, int count)
    {
        var buffer = new byte[count];
        int offset = 0;
        while (offset < count)
        {
            int read = stream.Read(buffer, offset, count - offset);
            if (read <= 0)
                throw new IOException("Read resulted in 0 bytes returned.");
            offset += read;
        }

        return buffer;
    }
}

/// <summary> Modbus RTU: unit id, PDU and CRC-16 (low byte first); the answer's length follows from its function. </summary>
internal sealed class ModbusRtuFraming : ModbusFraming
{
    public override byte[] Exchange(IStreamResource stream, byte unitId, byte[] requestPdu, ResponseShape shape)
    {
        // The frame is unit id, PDU and two CRC bytes; the CRC covers everything before it and is
        // sent low byte first.
        var frame = new byte[requestPdu.Length + 3];
        frame[0] = unitId;
        Array.Copy(requestPdu, 0, frame, 1, requestPdu.Length);
        ushort crc = Crc16(frame, 0, frame.Length - 2);
        frame[frame.Length - 2] = (byte)crc;
        frame[frame.Length - 1] = (byte)(crc >> 8);
        stream.Write(frame, 0, frame.Length);

        var head = ReadExactly(stream, 2);
        if (head[0] != unitId)
            throw new IOException($"Response slave address does not match request. Expected {unitId}, received {head[0]}.");

        byte[] countByte = [];
        int dataLength;
        // A set high bit on the function code marks an exception answer, which carries a single
        // exception-code byte.
        if ((head[1] & 0x80) != 0)
            dataLength = 1;
        else if (shape.FixedDataLength is { } length)
            dataLength = length;
        else
        {
            // The byte count is kept, so it is covered by the checksum and becomes part of the
            // returned PDU.
            countByte = ReadExactly(stream, 1);
            dataLength = countByte[0];
        }

        var tail = ReadExactly(stream, dataLength + 2);
        var response = head.Concat(countByte).Concat(tail).ToArray();
        ushort expected = Crc16(response, 0, response.Length - 2);
        ushort received = (ushort)(response[response.Length - 2] | response[response.Length - 1] << 8);
        if (expected != received)
            throw new IOException($"Checksums failed to match {received:X4} != {expected:X4}.");

        // Drops the unit id and the CRC. For a byte-count answer with 4 data bytes the frame is 9
        // bytes, and 6 are returned: function code, count and data.
        return response.Skip(1).Take(response.Length - 3).ToArray();
    }

    /// <summary> CRC-16/MODBUS: polynomial 0xA001 (reflected), start 0xFFFF </summary>
    public static ushort Crc16(byte[] data, int offset, int count)
    {
        // Each byte is folded in from its low bit, and there is no final XOR.
        ushort crc = 0xFFFF;
        for (int i = offset; i < offset + count; i++)
        {
            crc ^= data[i];
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
        }

        return crc;
    }
}

/// <summary> Modbus TCP: MBAP header (transaction id, protocol 0, length, unit id) before the PDU. </summary>
internal sealed class ModbusTcpFraming : ModbusFraming
{
    private ushort _transactionId;

    public override byte[] Exchange(IStreamResource stream, byte unitId, byte[] requestPdu, ResponseShape shape)
    {
        // Per-instance counter; unchecked lets it wrap from 65535 to 0.
        ushort id = unchecked(++_transactionId);
        int length = requestPdu.Length + 1;
        // All header fields are big-endian. Bytes 2-3 hold protocol id 0, and the length counts
        // the unit id plus the PDU.
        byte[] header = [(byte)(id >> 8), (byte)id, 0, 0, (byte)(length >> 8), (byte)length, unitId];
        var frame = header.Concat(requestPdu).ToArray();
        stream.Write(frame, 0, frame.Length);

        var answer = ReadExactly(stream, 7);
        ushort answerId = (ushort)(answer[0] << 8 | answer[1]);
        if (answerId != id)
            throw new IOException($"Response was not of expected transaction ID. Expected {id}, received {answerId}.");
        int answerLength = answer[4] << 8 | answer[5];
        // The MBAP length includes the unit id already read, so the remaining answerLength - 1
        // bytes are the PDU. Values under 2 are refused because a PDU needs at least its function
        // code.
        if (answerLength < 2)
            throw new IOException($"Unexpected MBAP length {answerLength}.");
        if (answer[6] != unitId)
            throw new IOException($"Response slave address does not match request. Expected {unitId}, received {answer[6]}.");

        return ReadExactly(stream, answerLength - 1);
    }
}
