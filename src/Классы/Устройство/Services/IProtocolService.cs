using MViewer.Connection.Models;
using MViewer.Protocols.Common.Transport;
using MViewer.Services.Protocols;

namespace MViewer.Классы.Устройство.Services;

/// <summary>
/// By default there is a 1000 ms pause between requests and no retries; the returned protocol owns
/// its disposal.
/// </summary>
public interface IProtocolService
{
    /// <summary> Создать экземпляр для взаимодействия с устройством через указанный клиент транспортного уровня </summary>
    public IApplicationProtocol CreateProtocol(IProtocolModel config, ITransportClient client, int requestPause = 1_000, int retriesCount = 0);
    
    /// <summary> Получить идентификатор устройства по его протоколу </summary>
    public DeviceIdentifier GetDeviceIdentifier(IProtocolModel config);
}
