using System.Text;
using MViewer.Protocols.Can;
using Xunit;

namespace MViewer.Tests.Protocols;

/// <summary> Modbus registers over CAN through a CANable (slcan) adapter on an in-memory line. </summary>
public class CanProtocolTests
{
    [Fact]
    public void CanableOpensTheBusAtItsSpeedAndExchangesSegmentedFrames()
    {
        var line = new MemoryLine
        {
            // The device answers request id 601 with response id 581; other traffic on the bus is skipped.
            Reply = request => Encoding.ASCII.GetString(request) == "t6016800300100001\r"
                ? Encoding.ASCII.GetBytes("t12320102\rt5815800302002A\r")
                : []
        };
        var protocol = CanProtocol.CreateCanCanable(new LineClient(line), 0x601, 0x581, false, 6, 0);

        var result = protocol.ReadHoldingRegisters(0x10, 1);

        Assert.Equal(new[] { "C\r", "S6\r", "O\r", "t6016800300100001\r" }, line.Requests.Select(Encoding.ASCII.GetString));
        Assert.Equal(new byte[] { 0x00, 0x2A }, result.Value);
        Assert.Equal(0x581u, protocol.DeviceId);
    }
}
