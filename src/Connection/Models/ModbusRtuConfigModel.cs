using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

/// <summary>
/// Modbus RTU over a serial port (index 0) or Bluetooth (index 1).
/// </summary>
public class ModbusRtuConfigModel : ModbusConfigModel
{
    /// <summary>
    /// Defaults to unit 1 with default serial and Bluetooth settings.
    /// </summary>
    public ModbusRtuConfigModel()
        : this(1, new SerialPortConfigModel(), new BluetoothConfigModel())
    {
    }

    /// <summary>
    /// Конфигурация для Modbus Rtu
    /// </summary>
    /// <param name="unitId">Номер</param>
    /// <param name="serialPortConfig">Конфигурация последовательного порта</param>
    /// <param name="bluetoothConfig">Конфигурация Bluetooth</param>
    public ModbusRtuConfigModel(byte unitId, SerialPortConfigModel serialPortConfig, BluetoothConfigModel bluetoothConfig)
        : base(unitId)
    {
        // Transports must be assigned before the range check below, since Transports reads these
        // properties.
        SerialPortConfig = serialPortConfig;
        BluetoothConfig  = bluetoothConfig;

        // Обработка номера соединения, чтобы он был в пределах диапазона
        if (SelectedTransportIndex >= Transports.Count)
            SelectedTransportIndex = 0;
    }

    /// <summary>
    /// Either property may be null after deserialisation; the list then holds a null entry at its
    /// index.
    /// </summary>
    [JsonProperty] public SerialPortConfigModel SerialPortConfig { get; set; }
    [JsonProperty] public BluetoothConfigModel  BluetoothConfig  { get; set; }

    /// <summary>
    /// Список порт передачи данных
    /// </summary>
    private List<ITransportModel> Transports => new(2)
    {
        SerialPortConfig,
        BluetoothConfig
    };

    /// <summary>
    /// Порт передачи данных, который будет использоваться в приложении
    /// </summary>
    public override ITransportModel GetTransportModel()
    {
        // Clamps an out-of-range index from a saved file back to 0, for example 5 becomes 0
        // because the list has 2 entries.
        if (SelectedTransportIndex >= Transports.Count)
            SelectedTransportIndex = 0;
        return Transports[SelectedTransportIndex];
    }

    /// <summary>
    /// Установка порта передачи данных
    /// </summary>
    /// <param name="transportModel">Порт передачи данных</param>
    public override void SetTransportModel(ITransportModel transportModel)
    {
        // Unknown transports leave the selection unchanged; the cast to byte holds because the
        // list has 2 entries.
        if (Transports.Contains(transportModel)) SelectedTransportIndex = (byte)Transports.IndexOf(transportModel);
    }
}
