using Newtonsoft.Json;
using ReactiveUI;

namespace MViewer.Connection.Models;

/// <summary>
/// SelectedTransportIndex is a byte, so at most 256 transport models can be addressed.
/// </summary>
public interface IProtocolModel: IModel
{
    /// <summary> Получить транспортную модель </summary>
    public ITransportModel GetTransportModel();

    /// <summary> Задать транспортную модель </summary>
    public void SetTransportModel(ITransportModel transportModel);
    
    /// <summary> Индекс выбранной модели транспортного уровня </summary>
    public byte SelectedTransportIndex { get; set; }
}
