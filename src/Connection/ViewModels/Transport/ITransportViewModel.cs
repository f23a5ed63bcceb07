using MViewer.Base;
using MViewer.Connection.Models;

namespace MViewer.Connection.ViewModels.Transport;

/// <summary>
/// Базовый интерфейс для представлений транспорта
/// </summary>
public interface ITransportViewModel: IViewModel<ITransportModel>
{
    /// <summary>
    /// Имя транспортного интерфейса
    /// </summary>
    public string Name { get; }
}
