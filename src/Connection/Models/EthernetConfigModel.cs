/*
 * Serializable Ethernet transport settings, used by the Modbus TCP config, holding a port and an
 * address; the parameterless constructor supplies port 502 and a fixed default address.
 */
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

public class EthernetConfigModel : ITransportModel, IModel
{
    /// <summary>
    /// Конфигурация Ethernet
    /// </summary>
    /// <param name="port">Порт для соединения</param>
    /// <param name="address">Адрес соединения</param>
    public EthernetConfigModel(ushort port, string address)
    {
        Port = port;
        Address = address;
    }

    public EthernetConfigModel()
        : this(502, "192.168.127.10")
    {
    }

    [JsonProperty] public ushort Port { get; set; }

    [JsonProperty] public string Address { get; set; }
}
