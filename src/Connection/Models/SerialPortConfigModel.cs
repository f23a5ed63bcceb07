/*
 * Serializable serial port settings; parity and stop bits are kept as the byte values of the
 * System.IO.Ports enums, and the defaults are COM1, 115200 baud, no parity and one stop bit.
 */
using System.IO.Ports;
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

public class SerialPortConfigModel : ITransportModel, IModel
{
    public SerialPortConfigModel(string port, int baudRate, Parity parity, StopBits stopBits)
    {
        PortName      = port;
        BaudRate      = baudRate;
        ParityIndex   = (byte)parity;
        StopBitsIndex = (byte)stopBits;
    }

    public SerialPortConfigModel()
        : this("COM1", 115200, Parity.None, StopBits.One)
    {
    }

    [JsonProperty] public string   PortName      { get; set; }
    [JsonProperty] public int      BaudRate      { get; set; }
    [JsonProperty] public byte     ParityIndex   { get; set; }
    [JsonProperty] public byte     StopBitsIndex { get; set; }
}
