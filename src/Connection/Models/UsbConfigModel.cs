using Newtonsoft.Json;

namespace MViewer.Connection.Models;

/// <summary>
/// USB link identified by port name only.
/// </summary>
public class UsbConfigModel : ITransportModel, IModel
{
    /// <summary>
    /// Конфигурация для USB
    /// </summary>
    /// <param name="port">Имя порта</param>
    public UsbConfigModel(string port)
        => UsbPortName = port;

    /// <summary>
    /// Defaults to the name "USB1".
    /// </summary>
    public UsbConfigModel()
        : this("USB1")
    {
    }

    [JsonProperty] public string UsbPortName { get; set; }
}
