namespace MViewer.Connection.Models;

/// <summary>
/// Модель данных, которую представление читает и перезаписывает (IViewModel&lt;TModel&gt;).
/// </summary>
/// <summary> Модель данных, которую представляет view model (IViewModel) </summary>
public interface IModel
{
}

/// <summary>
/// Модель настроек транспорта (последовательный порт, Ethernet, USB, Bluetooth).
/// </summary>
public interface ITransportModel : IModel
/// <summary> Модель настроек транспортного уровня (COM-порт, Ethernet, USB, Bluetooth) </summary>
public interface ITransportModel
{
}
