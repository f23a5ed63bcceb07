namespace MViewer.Connection.Models;

/// <summary>
/// Модель данных, которую представление читает и перезаписывает (IViewModel&lt;TModel&gt;).
/// </summary>
public interface IModel
{
}

/// <summary>
/// Модель настроек транспорта (последовательный порт, Ethernet, USB, Bluetooth).
/// </summary>
public interface ITransportModel : IModel
{
}
