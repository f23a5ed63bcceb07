using System.Collections.ObjectModel;
using MViewer.Base;
using ReactiveUI.Validation.Abstractions;
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Transport;

namespace MViewer.Connection.ViewModels.Protocol;

/// <summary>
/// SelectedTransport is expected to be one of the items in Transports.
/// </summary>
public interface IProtocolViewModel: IViewModel<IProtocolModel>, IValidatableViewModel, IDisposable
{
    /// <summary> Имя протокола </summary>
    public string Name { get; }
    
    /// <summary>
    /// Коллекция моделей доступных представлений транспорта
    /// </summary>
    public ObservableCollection<ITransportViewModel> Transports { get; }
    
    /// <summary>
    /// Выбранное представление транспортного уровня
    /// </summary>
    public ITransportViewModel SelectedTransport { get; set; }
}
