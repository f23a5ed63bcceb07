namespace MViewer.Protocols.Common.Communication;

/// <summary> The port is already open for other devices with other line settings. </summary>
public class InterfaceSettingsConflictException : InvalidOperationException
{
    public InterfaceSettingsConflictException(string portName)
        : base($"Порт {portName} уже открыт с другими настройками.")
    {
        PortName = portName;
    }

    public string PortName { get; }
}

/// <summary> The device's register map has no register at this address, so it is not requested. </summary>
public class UnsupportedAddressException : InvalidOperationException
{
    public UnsupportedAddressException(ushort address)
        : base($"Адрес {address} отсутствует в карте устройства.")
    {
        Address = address;
    }

    public ushort Address { get; }
}
