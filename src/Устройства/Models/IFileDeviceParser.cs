using System.IO;
using MViewer.Классы.Устройство;

namespace MViewer.Устройства.Models;

/// <summary>
/// Builds a device from a description file.
/// </summary>
public interface IFileDeviceParser
{
    /// <summary> Парсер файлов с описанием устройства </summary>
    public Устройство ParseFileDevice(FileInfo fileInfo);
}
