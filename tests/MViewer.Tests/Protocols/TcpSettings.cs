using MViewer.Connection.Models;

namespace MViewer.Tests.Protocols;

/// <summary> A device's connection settings for Modbus TCP to a device stand-in on 127.0.0.1, as the settings window makes them. </summary>
internal static class TcpSettings
{
    public static SettingsModel For(int port, int timeout = 3000, int retries = 0)
    {
        var settings = new SettingsModel { ConnectionTimeout = timeout, RetriesCount = retries, RequestPause = 0 };
        settings.ProtocolConfig.SelectedIndexes = [1];
        var model = (ModbusTcpConfigModel)settings.ProtocolConfig.GetSelectedModel();
        model.UnitId = 7;
        model.EthernetConfig.Address = "127.0.0.1";
        model.EthernetConfig.Port = (ushort)port;
        return settings;
    }
}
