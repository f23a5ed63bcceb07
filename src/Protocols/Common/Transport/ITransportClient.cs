using NModbus.IO;

namespace MViewer.Protocols.Common.Transport;

/// <summary> Клиент транспортного уровня: одно устройство на общем физическом канале </summary>
public interface ITransportClient : IDisposable
{
    /// <summary> Канал открыт и готов к обмену </summary>
    bool IsConnected { get; }

    /// <summary> Настройки, с которыми открыт канал </summary>
    object Settings { get; }

    /// <summary> Поток байтов физического канала </summary>
    IStreamResource Transport { get; }

    int ReadTimeout { get; set; }

    int WriteTimeout { get; set; }

    /// <summary> Запрос и ответ выполняются под этим замком, чтобы устройства на одной шине не перебивали друг друга </summary>
    object SyncRoot { get; }
}
