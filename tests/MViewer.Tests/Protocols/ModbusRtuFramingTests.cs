/*
 * Tests ModbusProtocol's RTU framing over MemoryLine. Requests carry a CRC-16 and answers are
 * checked and unwrapped. A damaged CRC is retried and then reported, and exception frames and
 * foreign-address frames become errors. WithCrc builds each queued answer as a device would, so no
 * checksum is written by hand.
 */
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Common.Transport;
using MViewer.Protocols.Modbus;
using MViewer.Services.Protocols;
using NModbus;

using Xunit;

namespace MViewer.Tests.Protocols;

/// <summary> Modbus RTU frames over an in-memory serial line. </summary>
public class ModbusRtuFramingTests
{
    [Fact]
    public void ReadRequestCarriesTheCrcAndTheAnswerIsUnwrapped()
    {
        var line = new MemoryLine();
        // The answer of slave 0x11 to function 3, with six data bytes for the three requested
        // registers.
        line.Answers.Enqueue(WithCrc(0x11, 0x03, 0x06, 0xAE, 0x41, 0x56, 0x52, 0x43, 0x40));
        var protocol = ModbusProtocol.CreateRtu(new LineClient(line), 0x11);

        var result = protocol.ReadHoldingRegisters(0x006B, 3);

        // The example request of the Modbus serial line specification.
        Assert.Equal(new byte[] { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03, 0x76, 0x87 }, line.Requests.Single());
        Assert.Equal(new byte[] { 0xAE, 0x41, 0x56, 0x52, 0x43, 0x40 }, result.Value);
    }

    [Fact]
    public void DamagedAnswerIsRetriedAndReportedAsCrcError()
    {
        var line = new MemoryLine();
        var damaged = WithCrc(0x01, 0x03, 0x02, 0x00, 0x2A);
        // Flipping the high CRC byte makes the checksum fail while the frame length stays right.
        damaged[^1] ^= 0xFF;
        line.Answers.Enqueue(damaged);
        // Queued twice because RetriesCount 1 allows one retry, which gives two requests.
        line.Answers.Enqueue(damaged);
        var protocol = ModbusProtocol.CreateRtu(new LineClient(line), 1);
        protocol.RetriesCount = 1;

        var error = protocol.ReadHoldingRegisters(0, 1).Error;

        Assert.Equal(2, line.Requests.Count);
        Assert.Equal(CommunicationErrorCategory.ProtocolError, error.Category);
        Assert.Equal("CRC", CommunicationErrorFormatter.Format(error, 1000));
    }

    [Fact]
    public void ExceptionFrameGivesSlaveExceptionAndForeignAddressIsRejected()
    {
        var line = new MemoryLine();
        // 0x86 is function 6 with the exception bit set, and 0x04 is the exception code.
        line.Answers.Enqueue(WithCrc(0x01, 0x86, 0x04));
        // An answer from address 2 to a request sent to address 1.
        line.Answers.Enqueue(WithCrc(0x02, 0x03, 0x02, 0x00, 0x01));
        var protocol = ModbusProtocol.CreateRtu(new LineClient(line), 1);

        var slave = protocol.WriteSingleRegister(5, 1).Error;
        var foreign = protocol.ReadHoldingRegisters(0, 1).Error;

        Assert.Equal(4, Assert.IsType<SlaveException>(slave.Exception).SlaveExceptionCode);
        Assert.Equal("Чужой адрес", CommunicationErrorFormatter.Format(foreign, 1000));
    }

    private static byte[] WithCrc(params byte[] frame)
    {
        // Modbus CRC-16: starts at 0xFFFF and uses the reflected polynomial 0xA001, one bit at a
        // time.
        ushort crc = 0xFFFF;
        foreach (var b in frame)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
        }

        // The CRC is appended low byte first, which is why the expected request ends 76 87.
        return [.. frame, (byte)crc, (byte)(crc >> 8)];
    }
}
