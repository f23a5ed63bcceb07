/*
 * Runs the program's Modbus TCP connection path against a ModbusTcpDevice listening locally with
 * unit id 7. Connect builds settings with TcpSettings and turns the selected ModbusTcpConfigModel
 * into a transport through TransportService. ProtocolService then wraps that transport in an
 * ApplicationProtocolAdapter, and both are registered for disposal. Each test seeds the device's
 * registers, records, map or failure mode, then checks what the adapter, the polling service or
 * the menu reader got, along with the device's request count. Dispose closes the protocols and
 * transports before the device.
 */
using System.IO.Compression;
using System.Text;
using ModbusDevice;
using MViewer.Connection.Models;
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Common.Events;
using MViewer.Protocols.Common.Mapping;
using MViewer.Protocols.Common.Transport;
using MViewer.Protocols.Modbus;
using MViewer.Protocols.Modbus.DeviceMenu;
using MViewer.Services.Protocols;
using MViewer.Классы.Устройство.Services;
using NModbus;
using Xunit;

// Tests that wait on sockets run one at a time, so a busy thread pool cannot delay a loopback connect past its timeout.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MViewer.Tests.Protocols;

/// <summary> The connection path of the program (settings → transport → protocol → adapter) against the Modbus TCP device stand-in. </summary>
public sealed class ModbusTcpDeviceTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets a fresh device whose
    /// Requests count starts at zero.
    /// </summary>
    private readonly ModbusTcpDevice _device = new(unitId: 7);
    /// <summary>
    /// Dispose closes these in the order they were added.
    /// </summary>
    private readonly List<IDisposable> _open = [];

    /// <summary> As ConnectionViewModel builds it from a device's settings, through TransportService and ProtocolService. </summary>
    private ApplicationProtocolAdapter Connect(int timeout = 3000, int retries = 0)
    {
        var settings = TcpSettings.For(_device.Port, timeout, retries);
        var model = (ModbusTcpConfigModel)settings.ProtocolConfig.GetSelectedModel();

        var protocols = new ProtocolService();
        var transport = new TransportService(null).CreateTransport(
            model.GetTransportModel(), settings.ConnectionTimeout, protocols.GetDeviceIdentifier(model));
        var protocol = (ApplicationProtocolAdapter)protocols.CreateProtocol(
            model, transport, settings.RequestPause, settings.RetriesCount);
        // The protocol is added before its transport, so it is closed first.
        _open.Add(protocol);
        _open.Add(transport);
        return protocol;
    }

    [Fact]
    public void ReadsAndWritesRegisters()
    {
        _device.HoldingRegisters[10] = 0x1234;
        _device.HoldingRegisters[11] = 0xABCD;
        var protocol = Connect();
        var events = new List<ProtocolEventArgs>();
        protocol.OperationComplete.Subscribe(events.Add);

        // Registers come back as big-endian bytes, so 0x1234 gives 12 34.
        Assert.Equal(new byte[] { 0x12, 0x34, 0xAB, 0xCD }, protocol.ReadHoldingRegisters(10, 2));
        Assert.True(protocol.WriteMultipleRegisters(20, [0x00, 0x05, 0xFF, 0xFE]).IsSuccess);
        protocol.WriteSingleRegister(30, 0x0102);

        // Bytes 00 05 FF FE were written as the registers 5 and 0xFFFE.
        Assert.Equal(new ushort[] { 5, 0xFFFE }, _device.HoldingRegisters.Skip(20).Take(2));
        Assert.Equal(0x0102, _device.HoldingRegisters[30]);
        // One event per operation with its function code: 3 for the read, 16 for the multiple
        // write, 6 for the single write.
        Assert.Equal(new byte[] { 3, 16, 6 }, events.Select(e => e.FunctionCode));
        Assert.All(events, e => Assert.True(e.IsSuccess));
        Assert.Equal(new byte[] { 0x12, 0x34, 0xAB, 0xCD }, events[0].Data);
    }

    [Fact]
    public void ReadsDeviceInformationAndFileRecords()
    {
        _device.DeviceInformation = [1, 2, 3, 4];
        _device.SetFileRecord(0x0001_0005, [9, 8, 7, 6, 5, 4]);
        var protocol = Connect();

        Assert.Equal(new byte[] { 1, 2, 3, 4 }, protocol.ReadDeviceInformation());
        // Asking for 5 of the six stored bytes returns only the first five.
        Assert.Equal(new byte[] { 9, 8, 7, 6, 5 }, protocol.TryReadFileRecord(0x0001_0005, 5).Value);
    }

    [Fact]
    public void PollingJoinsAdjacentParametersAndFailsMissingAddressesWithoutReading()
    {
        _device.HoldingRegisters[100] = 1;
        _device.HoldingRegisters[101] = 2;
        _device.HoldingRegisters[102] = 3;
        var protocol = Connect();
        // The map lets the device answer addresses 100 to 102 and 200, so 150 lies outside it.
        var map = new DeviceAddressMap([new DeviceAddressRange(100, 3), new DeviceAddressRange(200, 1)]);

        var poll = new PollingService().Poll(protocol.CommunicationProtocol, map,
            [new PollingParameter("a", 100, 1), new PollingParameter("b", 101, 2), new PollingParameter("c", 150, 1)]);

        // a at 100 and b at 101 for two registers are adjacent, so one request covering 100 to 102
        // serves both. c is outside the map and fails without a request.
        Assert.Equal(1, _device.Requests);
        Assert.Equal(new byte[] { 0, 1 }, poll.Parameters["a"].Data);
        Assert.Equal(new byte[] { 0, 2, 0, 3 }, poll.Parameters["b"].Data);
        Assert.Equal(CommunicationErrorKind.UnsupportedAddress, CommunicationErrorFormatter.Classify(poll.Parameters["c"].Error));
    }

    [Fact]
    public async Task ReadsThePackedDeviceMapWithFunction41()
    {
        var json = Encoding.UTF8.GetBytes("{\"format\":1,\"tree\":[{\"type\":\"group\",\"name\":\"" + new string('x', 600) + "\",\"child\":[]}]}");
        using var packed = new MemoryStream();
        using (var deflate = new DeflateStream(packed, CompressionLevel.Optimal, leaveOpen: true))
            deflate.Write(json, 0, json.Length);
        // The JSON is raw-deflated, and the device serves the packed bytes as format 1.
        _device.LoadDeviceMap(packed.ToArray(), format: 1);
        // A unique cache directory, deleted at the end of the test.
        var cache = Path.Combine(Path.GetTempPath(), "mviewer-map-" + Guid.NewGuid());
        var reader = new DeviceMenuProtocol(Connect(), cache, 16, 8);
        var stages = new List<DeviceMenuReadStage>();

        var info = await reader.ReadMenuInfoAsync(CancellationToken.None);
        var read = await reader.ReadMenuJsonAsync(info, new SyncProgress(p => stages.Add(p.Stage)), CancellationToken.None);

        Assert.Equal(json, read);
        // Info reports the packed size, while ReadMenuJsonAsync returns the unpacked JSON.
        Assert.Equal((uint)packed.Length, info.Size);
        Assert.Equal(DeviceMenuReadStage.Completed, stages.Last());
        Assert.True(_device.Requests > 2);
        Directory.Delete(cache, true);
    }

    [Fact]
    public void SilentDeviceTimesOutAfterEveryRetry()
    {
        _device.Silent = true;
        var protocol = Connect(timeout: 500, retries: 2);
        Exception reported = null;
        protocol.OperationComplete.Subscribe(e => reported = e.Exception);

        // The adapter does not throw on the timeout. It returns an empty array and reports the
        // exception through OperationComplete.
        Assert.Empty(protocol.ReadHoldingRegisters(0, 1));
        var error = protocol.CommunicationProtocol.ReadHoldingRegisters(0, 1).Error;

        Assert.IsType<TimeoutException>(reported);
        // Six requests: two operations, each sent once plus two retries.
        Assert.Equal(6, _device.Requests);
        Assert.Equal(CommunicationErrorCategory.Timeout, error.Category);
        // The formatter renders the 500 ms timeout in seconds.
        Assert.Equal("Таймаут 0.5 с", CommunicationErrorFormatter.Format(error, 500));
    }

    [Fact]
    public async Task ExceptionResponsesBecomeDeviceErrorsWithTheirCode()
    {
        var protocol = Connect(retries: 2);

        // The device answers address 2000 with exception code 2.
        var error = protocol.CommunicationProtocol.ReadHoldingRegisters(2000, 1).Error;
        var written = protocol.WriteMultipleRegisters(999, [0, 1, 0, 2]);
        var custom = await Assert.ThrowsAsync<ModbusCustomFunctionException>(
            () => protocol.ExecuteCustomFunctionAsync(0x41, [1], 11, CancellationToken.None));

        Assert.Equal(2, Assert.IsType<SlaveException>(error.Exception).SlaveExceptionCode);
        Assert.Equal(CommunicationErrorCategory.DeviceException, error.Category);
        Assert.Equal(CommunicationErrorKind.DeviceError, CommunicationErrorFormatter.Classify(error));
        Assert.Equal("0x02 - ILLEGAL DATA ADDRESS", CommunicationErrorFormatter.Format(error, 1000, fullModbusNames: true));
        Assert.IsType<SlaveException>(written.Exception);
        Assert.True(ModbusExceptionCodes.TryGet(custom, out var code) && code == 1);
        // Three requests for three operations: exception answers are not retried even with retries
        // set to 2.
        Assert.Equal(3, _device.Requests);
    }

    public void Dispose()
    {
        foreach (var item in _open) item.Dispose();
        _device.Dispose();
    }

    /// <summary>
    /// Calls the callback directly on the reporting thread, unlike Progress&lt;T&gt;, which posts
    /// to a captured context. So stages is complete before the assertions run.
    /// </summary>
    private sealed class SyncProgress(Action<DeviceMenuProgress> report) : IProgress<DeviceMenuProgress>
    {
        public void Report(DeviceMenuProgress value) => report(value);
    }
}
