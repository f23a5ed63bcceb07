/*
 * Extends the CAN settings with a channel number that is marked for JSON serialization alongside
 * the inherited fields. The parameterless constructor keeps the base defaults and sets channel 1,
 * and the full constructor passes everything else to the base and stores the given channel.
 */
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

public class Can3ConfigModel: CanConfigModel
{
    #region Properties
    
    /// <summary>
    /// Номер канала CAN
    /// </summary>
    [JsonProperty]
    public byte ChannelNumber { get; set; }
    #endregion // Properties
    
    #region Constructors

    public Can3ConfigModel() : base()
    {
        ChannelNumber = 1;
    }

    public Can3ConfigModel(
        double busSpeed, 
        string requestIdHex, 
        string responseIdHex, 
        bool isExtendedId, 
        SerialPortConfigModel serialPortConfig, 
        BluetoothConfigModel bluetoothConfig, 
        byte channelNumber) : 
        base(
            busSpeed, 
            requestIdHex, 
            responseIdHex, 
            isExtendedId, 
            serialPortConfig, 
            bluetoothConfig)
    {
        ChannelNumber = channelNumber;
    }
    #endregion // Constructors
}
