/*
 * Carries no settings; it only fills the ITransportModel slot for Bluetooth.
 */
namespace MViewer.Connection.Models;

public class BluetoothConfigModel: ITransportModel
{
}
