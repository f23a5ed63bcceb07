using Newtonsoft.Json;

namespace MViewer.Connection.Models;

/// <summary>
/// Adds a USB link to the inherited CAN settings; this variant always works over USB, so the
/// transport index stays 0.
/// </summary>
public class CanCanableConfigModel : CanConfigModel
{
    /// <summary>
    /// Defaults: bus speed 500, request id "601", response id "581" (hex text), standard 11-bit
    /// ids.
    /// </summary>
    public CanCanableConfigModel()
        : this(500, "601", "581", false, new SerialPortConfigModel(), new BluetoothConfigModel(), new UsbConfigModel())
    {
    }

    /// <summary>
    /// Конфиг CanCanable
    /// </summary>
    /// <param name="busSpeed">Скорость шины CAN</param>
    /// <param name="requestIdHex">Идентификатор для запросов</param>
    /// <param name="responseIdHex">Идентификатор для ответов</param>
    /// <param name="serialPortConfig">Конфигурация последовательного порта</param>
    /// <param name="bluetoothConfig">Конфигурация Bluetooth</param>
    /// <param name="usbConfig">Конфигурация USB</param>
    /// <param name="isExtendedId">Использовать ли 29 битный протокол</param>
    public CanCanableConfigModel(double busSpeed, string requestIdHex, string responseIdHex, bool isExtendedId, SerialPortConfigModel serialPortConfig, BluetoothConfigModel bluetoothConfig, UsbConfigModel usbConfig)
        : base(busSpeed, requestIdHex, responseIdHex, isExtendedId, serialPortConfig, bluetoothConfig) =>
        UsbConfig = usbConfig;

    private UsbConfigModel _usbConfig = new();

    [JsonProperty]
    public UsbConfigModel UsbConfig {
        get => _usbConfig;
        // Null from JSON or a caller falls back to a default USB config, so GetTransportModel
        // never returns null.
        set => _usbConfig = value ?? new UsbConfigModel();
    }

    /// <summary>
    /// Порт передачи данных, который будет использоваться в приложении
    /// </summary>
    public override ITransportModel GetTransportModel()
    {
        // Forces index 0 even if a loaded file held another value, because only the USB link is
        // returned here.
        SelectedTransportIndex = 0;
        return UsbConfig;
    }

    /// <summary>
    /// Установка порта передачи данных
    /// </summary>
    /// <param name="transportModel">Порт передачи данных</param>
    public override void SetTransportModel(ITransportModel transportModel)
    {
        // Only the very same instance counts; an equal-looking copy is ignored and the index is
        // left as it was.
        if (ReferenceEquals(transportModel, UsbConfig))
        {
            SelectedTransportIndex = 0;
        }
    }
}
