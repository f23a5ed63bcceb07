namespace MViewer.Connection.Models;

/// <summary> Модель данных, которую представляет view model (IViewModel) </summary>
public interface IModel
{
}

/// <summary> Модель настроек транспортного уровня (COM-порт, Ethernet, USB, Bluetooth) </summary>
public interface ITransportModel
{
}
