using System.Text;
using MViewer.Connection.ViewModels.Protocol;
using MViewer.Connection.ViewModels.Transport;
using MViewer.Protocols.Common.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MViewer.Connection.ViewModels.Device;

/// <summary>
/// Builds two display strings, one for the protocol and one for the interface, from the selected
/// settings; until the first successful change they read "not selected".
/// </summary>
public class InformationViewModel: ReactiveObject
{
    #region Properties
        
    /// <summary>
    /// Описание протокола подключения
    /// </summary>
    [Reactive]
    public string ProtocolInformation { get; private set; }
        
    /// <summary>
    /// Описание интерфейса подключения
    /// </summary>
    [Reactive]
    public string TransportInformation { get; private set; }
        
    /// <summary>
    /// Состояние подключения
    /// </summary>
    [Reactive]
    public bool IsConnected { get; set; }

    /// <summary>
    /// Название и версия подключенного к прибору ПО 
    /// </summary>
    [Reactive]
    public string FirmwareName { get; set; }
        
    #endregion // Properties

    #region Methods

    /// <summary>
    /// Изменить настройки подключения
    /// </summary>
    public void ChangeSettings(SettingsViewModel settings)
    {
        // A null protocol also yields a null transport, so the overload below returns without
        // touching either string.
        ChangeSettings(settings.SelectedProtocol, settings.SelectedProtocol?.SelectedTransport);
    }
        
    /// <summary>
    /// Изменить настройки подключения
    /// </summary>
    /// <param name="protocol">Протокол подключения</param>
    /// <param name="transport">Интерфейс подключения</param>
    public void ChangeSettings(IProtocolViewModel protocol, ITransportViewModel transport)
    {
        // Нет настроек подключения
        if (protocol == null)
        {
            // Both strings stay unchanged when either part is missing, so they never describe a
            // protocol without its interface.
            return;
        }
            
        // Нет настроек интерфейса подключения
        if (transport == null)
        {
            return;
        }

        // Создание строки протокола 
        var pb = new StringBuilder();

        // Создание строки интерфейса
        var ib = new StringBuilder();

        // Создание строки протокола
        pb.Append("Протокол - ");

        // Создание строки интерфейса
        ib.Append("Интерфейс - ");

        // Настройки протокола
        switch(protocol)
        {
            // Modbus RTU/ASCII
            case ModbusConfigViewModel p:
            {
                // Описание протокола
                pb.AppendLine(p.Name ?? "");

                // Адрес устройства
                pb.Append($"Адрес устройства - {p.UnitId}");
                // A protocol type not matched here leaves only the "Протокол - " prefix in the
                // string.
                break;
            }
                
            // CAN
            case CanConfigBaseViewModel p:
            {
                // Длина идентификатора сообщения
                var length = p.IsExtendedId ? 8 : 3;

                // Описание протокола
                pb.AppendLine(p.Name ?? "");

                // Идентификатор запроса CAN
                pb.AppendLine($"Идентификатор запроса - 0x{p.RequestIdHex.PadLeft(length, '0')}");

                // Идентификатор ответа CAN
                pb.Append($"Идентификатор ответа - 0x{p.ResponseIdHex.PadLeft(length, '0')}");
                // Identifiers are left-padded with zeros to 8 hex digits for 29-bit ids and 3 for
                // 11-bit ids, so "1A" becomes 0x01A or 0x0000001A; longer values are not cut.
                break;
            }
        }

        // Настройки интерфейса
        switch (transport)
        {
            // Последовательный порт и его настройки
            case SerialPortConfigViewModel t:
            {
                // Порт и настройки
                ib.Append($"{t.Name}: {t.PortName}");

                // Данные для протокола Modbus
                switch (protocol)
                {
                    // The serial baud rate is shown only for Modbus, because a CAN link over a
                    // serial port is described by bus speed instead.
                    case ModbusConfigViewModel:
                        ib.Append($" @{t.BaudRate}");
                        break;
                        
                    // This case must stay after the Modbus case and is matched for every CAN view
                    // model, including the CAN 3.0 one checked below.
                    case CanConfigBaseViewModel p:
                        ib.Append($" @{p.BusSpeed} кбит/с");
                        
                        // Данные для протокола CAN 3.0 
                        if (p is Can3ConfigViewModel t3)
                        {
                            ib.Append($" ({t3.ChannelNumber} канал)");    
                        }

                        break;
                }
                
                break;
            }
                
            // Ethernet подключения
            case EthernetConfigViewModel t:
            {
                // Сетевой адрес и порт 
                ib.Append($"{t.Name}: {t.Address}:{t.Port}");
                break;
            }

            // Bluetooth подключения
            case BluetoothConfigViewModel t:
            {
                ib.Append($"{t.Name}");
                break;
            }

            // USB подключения
            case UsbConfigViewModel t:
            {
                // The raw port name is the fallback whenever no readable USB device name is found.
                var usbDevice = t.UsbPortName;

                // A successful lookup that still gives null keeps the raw port name.
                if (t.UsbPortName.TryGetUsbName(out var deviceName) && deviceName != null)
                {
                    usbDevice = deviceName!;
                }
                
                // Название порта
                ib.AppendLine($"{t.Name}: {usbDevice}");
                
                // Данные для протокола CAN
                if (protocol is CanConfigBaseViewModel p)
                {
                    // AppendLine above ends the first line, so the bus speed sits on a second line
                    // that begins with a space.
                    ib.Append($" @{p.BusSpeed} кбит/с");
                }
                
                break;
            }
        }

        // Описание протокола подключения 
        ProtocolInformation = pb.ToString();

        // Описание интерфейса подключения 
        TransportInformation = ib.ToString();
    }
    #endregion // Methods

    #region Constructors

    /// <summary>
    /// Конструктор
    /// </summary>
    public InformationViewModel()
    {
        // Описание протокола подключения 
        ProtocolInformation = "Протокол - Не выбран";

        // Описание интерфейса подключения 
        TransportInformation = "Интерфейс - Не выбран";

        // Название и версия подключенного к прибору ПО 
        FirmwareName = string.Empty;
    }
    #endregion // Constructors
}
