namespace MViewer;

/// <summary>
/// Сервер обновлений: адрес папки, где лежат Last.txt, Versions.txt и папки версий.
/// Адрес берётся из настройки UpdateServerAddress.
/// </summary>
public class Обновление_Model
{
    public string GetServerAddress() => Properties.Settings.Default.UpdateServerAddress;
}
