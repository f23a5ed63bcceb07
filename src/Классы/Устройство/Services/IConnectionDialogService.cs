using MViewer.Connection.Models;

namespace MViewer.Классы.Устройство.Services;

/// <summary>
/// Returns whether the connection may proceed; expected only to matter for Bluetooth LE models.
/// </summary>
public interface IConnectionDialogService
{
    /// <summary> Проверить есть ли сопряжение с устройством при подключении по Bluetooth LE </summary>
    public bool EnsureBlePairedIfNeeded(IProtocolModel model);
}
