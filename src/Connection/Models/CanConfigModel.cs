using System.Collections.Generic;
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

/// <summary>
/// Only members marked with JsonProperty are saved; the Transports list is rebuilt on each read.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CanConfigModel: IProtocolModel
{
    #region Properties
    
    /// <summary>
    /// Скорость сети
    /// </summary>
    [JsonProperty]
    public double BusSpeed { get; set; }
    
    /// <summary>
    /// Идентификатор запроса
    /// </summary>
    [JsonProperty]
    public string RequestIdHex { get; set; }

    /// <summary>
    /// Идентификатор ответа
    /// </summary>
    [JsonProperty]
    public string ResponseIdHex { get; set; }
    
    /// <summary>
    /// Использование 29 битного CAN идентификатора
    /// </summary>
    [JsonProperty]
    public bool IsExtendedId { get; set; }

    /// <summary>
    /// Номер выбранного способа подключения
    /// </summary>
    [JsonProperty]
    public byte SelectedTransportIndex { get; set; }

    /// <summary>
    /// Конфигурация COM-порта
    /// </summary>
    [JsonProperty]
    public SerialPortConfigModel SerialPortConfig { get; set; }

    /// <summary>
    /// Конфигурация Bluetooth
    /// </summary>
    [JsonProperty]
    public BluetoothConfigModel BluetoothConfig { get; set; }

        
    /// <summary>
    /// Список моделей интерфейсов
    /// </summary>
    private List<ITransportModel> Transports => [SerialPortConfig, BluetoothConfig];

    #endregion

    #region IProtocolModel

    /// <inheritdoc/>
    public virtual ITransportModel GetTransportModel()
    {
        // Проверка на выход за пределы индекса
        if (SelectedTransportIndex >= Transports.Count)
        {
            // A saved index that is too big is reset to the serial port when the model is read.
            SelectedTransportIndex = 0;
        }
        
        // Получение модели настроек интерфейса с индексом равным номеру выбранного способа подключения
        return Transports[SelectedTransportIndex];
    }

    /// <inheritdoc/>
    public virtual void SetTransportModel(ITransportModel transportModel)
    {
        // Matching uses reference equality because BluetoothConfigModel does not override Equals;
        // unknown models leave the index as it is.
        if (Transports.Contains(transportModel))
        {
            // The list holds two items, so the index always fits in a byte.
            SelectedTransportIndex = (byte)Transports.IndexOf(transportModel);
        }
    }
    #endregion //IProtocolModel
    
    #region Constructors

    /// <summary>
    /// The transport index always starts at 0 here, so the check below never changes it.
    /// </summary>
    public CanConfigModel(
        double busSpeed, 
        string requestIdHex, 
        string responseIdHex,
        bool isExtendedId,
        SerialPortConfigModel serialPortConfig,
        BluetoothConfigModel bluetoothConfig)
    {
        BusSpeed = busSpeed;
        RequestIdHex = requestIdHex;
        ResponseIdHex = responseIdHex;
        IsExtendedId = isExtendedId;
        SerialPortConfig = serialPortConfig;
        BluetoothConfig = bluetoothConfig;
        
        // Проверка на выход за пределы индекса
        if (SelectedTransportIndex > Transports.Count)
        {
            SelectedTransportIndex = 0;
        }
    }

    /// <summary>
    /// Defaults are 500 bus speed with request id 601 and response id 581 as 11-bit hex.
    /// </summary>
    public CanConfigModel() :
        this(
            500,
            "601",
            "581",
            false,
            new SerialPortConfigModel(),
            new BluetoothConfigModel())
    {
    }
    #endregion // Constructors
}
