/*
 * Builds a device's display name: a placeholder for null, the plain name when the interface
 * setting is off, and otherwise the name tagged with the selected protocol model and its unit or
 * request id.
 */
using MViewer.Connection.Models;
using MViewer.Design.Converters;
using MViewer.Properties;
using System;

namespace MViewer.Классы.Устройство.Converter
{
    public static class DeviceNameConverters
    {
        public static readonly FuncValueConverter<Устройство, string> DeviceToName =
            new(x =>
            {
                if (x is null) return "<Н/Д>";

                // The setting is read on every conversion, so changing it affects the next
                // conversion.
                if (!MViewer.Properties.Settings.Default.AddInterfaceToDeviceName)
                    return x.Название;

                var cfg = x.Connection.Properties.ProtocolConfig.GetSelectedModel();

                // Arms are tried in order and the first match wins, so an RTU model with UnitId 3
                // on device "Pump" gives "Pump (RS 3)". Models with no matching arm keep the bare
                // name.
                return cfg switch
                {
                    ModbusConfigModel m when m.GetTransportModel() is BluetoothConfigModel
                        => $"{x.Название} (BT {m.UnitId})",
                    ModbusRtuConfigModel m => $"{x.Название} (RS {m.UnitId})",
                    ModbusTcpConfigModel m => $"{x.Название} (ETH {m.UnitId})",
                    CanCanableConfigModel c => $"{x.Название} (CANable {c.RequestIdHex})",
                    Can3ConfigModel c => $"{x.Название} (CAN3 {c.RequestIdHex})",
                    CanConfigModel c => $"{x.Название} (CAN {c.RequestIdHex})",
                    _ => x.Название
                };
            });
    }
}
