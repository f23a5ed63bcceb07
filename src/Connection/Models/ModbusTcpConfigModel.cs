using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

/// <summary>
/// Modbus TCP over Ethernet (index 0) or Bluetooth (index 1).
/// </summary>
public class ModbusTcpConfigModel : ModbusConfigModel
{
    /// <summary>
    /// Defaults to unit 1 with default Ethernet and Bluetooth settings.
    /// </summary>
    public ModbusTcpConfigModel()
        : this(1, new EthernetConfigModel(), new BluetoothConfigModel())
    {
    }

    /// <summary>
    /// Конфигурация для Modbus Tcp
    /// </summary>
    /// <param name="unitId">Номер</param>
    /// <param name="ethernetConfig">Конфигурация Ethernet</param>
    /// <param name="bluetoothConfig">Конфигурация Bluetooth</param>
    public ModbusTcpConfigModel(byte unitId, EthernetConfigModel ethernetConfig, BluetoothConfigModel bluetoothConfig)
        : base(unitId)
    {
        // Assigned before the range check, which reads Transports.
        EthernetConfig  = ethernetConfig;
        BluetoothConfig = bluetoothConfig;

        // Обработка номера соединения, чтобы он был в пределах диапазона
        if (SelectedTransportIndex >= Transports.Count)
            SelectedTransportIndex = 0;
    }

    [JsonProperty] public EthernetConfigModel  EthernetConfig  { get; set; }
    [JsonProperty] public BluetoothConfigModel BluetoothConfig { get; set; }

    /// <summary>
    /// Список порт передачи данных
    /// </summary>
    private List<ITransportModel> Transports => new(2)
    {
        EthernetConfig,
        BluetoothConfig
    };

    /// <summary>
    /// Порт передачи данных, который будет использоваться в приложении
    /// </summary>
    public override ITransportModel GetTransportModel()
    {
        // Resets an out-of-range stored index to 0 before indexing, so no exception is thrown.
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
        // Ignores transports not in the list; the index then keeps its previous value.
        if (Transports.Contains(transportModel)) SelectedTransportIndex = (byte)Transports.IndexOf(transportModel);
    }
}
