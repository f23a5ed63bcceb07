using MViewer.Connection.Models;
using MViewer.Protocols.Common.Transport;
using MViewer.Классы.Устройство.Services;
using Xunit;

namespace MViewer.Tests.Connection;

/// <summary> The rules by which ConnectionViewModel's services turn a device's saved settings into a transport and a protocol. </summary>
public class ConnectionServicesTests
{
    [Theory]
    [InlineData(0, "601", "581")]   // a speed that is not in the adapter's table
    [InlineData(500, "60G", "581")] // a request id that is not hex
    [InlineData(500, "601", "800")] // an 11-bit id past 0x7FF
    public void CanSettingsTheAdapterCannotTakeGiveNoProtocol(double busSpeed, string request, string response)
    {
        var can = new CanConfigModel { BusSpeed = busSpeed, RequestIdHex = request, ResponseIdHex = response };

        Assert.Null(new ProtocolService().CreateProtocol(can, null));
    }

    [Fact]
    public void TheDeviceIsIdentifiedByItsUnitOrItsCanResponseId()
    {
        var protocols = new ProtocolService();
        var rtu = new ModbusRtuConfigModel { UnitId = 12 };
        var can = new CanConfigModel { RequestIdHex = "0x601", ResponseIdHex = "0x581" };

        Assert.Equal(DeviceIdentifier.ModbusUnit(12), protocols.GetDeviceIdentifier(rtu));
        Assert.Equal(DeviceIdentifier.Can(0x581), protocols.GetDeviceIdentifier(can));
        can.ResponseIdHex = "zz";
        Assert.Throws<InvalidOperationException>(() => protocols.GetDeviceIdentifier(can));
        Assert.Null(new TransportService(null).CreateTransport(null, 1000));
    }

    /// <summary> The connection lamp drops from green to yellow when no answer comes within the window; each answer restarts it. </summary>
    [Fact]
    public void TimeoutFiresOnceUnlessCancelledFirst()
    {
        var timeouts = new TimeoutService();
        var fired = new CountdownEvent(1);
        var cancelledFired = false;

        using (timeouts.Start(50, () => fired.Signal()))
        {
            timeouts.Start(50, () => cancelledFired = true).Dispose();
            Assert.True(fired.Wait(TimeSpan.FromSeconds(5)));
        }
        Thread.Sleep(100);

        Assert.False(cancelledFired);
    }
}
