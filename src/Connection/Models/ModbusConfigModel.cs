/*
 * Base for Modbus protocol settings holding the serialized unit id and transport index; each
 * subclass decides how that index maps to a transport model.
 */
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

public abstract class ModbusConfigModel : IProtocolModel
{
    [JsonProperty] public byte UnitId { get; set; }
    [JsonProperty] public byte SelectedTransportIndex { get; set; }

    public abstract ITransportModel GetTransportModel();
    public abstract void SetTransportModel(ITransportModel transportModel);

    protected ModbusConfigModel(byte unitId) => UnitId = unitId;
}
