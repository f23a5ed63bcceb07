namespace MViewer;

/// <summary>
/// Сведения об устройстве, которые главное окно читает командой 11 (Запрос_информации_устройства)
/// и показывает в окне «Об устройстве». У каждого устройства свой экземпляр.
/// </summary>
public class DeviceInformationViewModel : ReactiveObject
{
    [Reactive] public string DeviceName { get; set; }

    [Reactive] public string Description { get; set; }

    [Reactive] public string Version { get; set; }

    [Reactive] public string SerialNumber { get; set; }

    [Reactive] public string ProductDate { get; set; }
}
