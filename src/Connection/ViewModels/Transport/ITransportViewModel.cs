using MViewer.Base;
using ReactiveUI.Validation.Abstractions;
using MViewer.Connection.Models;

namespace MViewer.Connection.ViewModels.Transport;

/// <summary>
/// Базовый интерфейс для представлений транспорта
/// </summary>
public interface ITransportViewModel: IViewModel<ITransportModel>, IValidatableViewModel, IDisposable
{
    /// <summary>
    /// Имя транспортного интерфейса
    /// </summary>
    public string Name { get; }
}
