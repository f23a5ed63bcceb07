using MViewer.Connection.Models;
using MViewer.Protocols.Common.Transport;

namespace MViewer.Классы.Устройство.Services;

/// <summary>
/// The overload with a device identifier supplies the Bluetooth characteristics the transport
/// needs; the other overload creates transports without them.
/// </summary>
public interface ITransportService
{
    /// <summary> Создать клиент взаимодействия с устройством по транспортному уровню </summary>
    public ITransportClient CreateTransport(ITransportModel model, int timeout);
    
    /// <summary> Создать клиент взаимодействия с устройством по транспортному уровню с Bluetooth характеристиками</summary>
    public ITransportClient CreateTransport(ITransportModel model, int timeout, DeviceIdentifier deviceIdentifier);
}
