/*
 * Named string keys for bootloader entries: status, key, shift, file and package sizes, commands,
 * version, write and read buffers, and boot checks. They are const, so callers in other assemblies
 * keep the old text until rebuilt.
 */
namespace MViewer.Bootloader.Model.Settings;

public static class BootAddress
{
    public const string Status = "Статус";
    public const string Key = "Ключ";
    public const string Shift = "Сдвиг";
    public const string MaxFileSize = "Максимальный размер файла";
    public const string FileSize = "Размер файла";
    public const string PackageSize = "Размер посылки";
    public const string Command = "Команды";
    public const string BootVersion = "Версия загрузчика";
    public const string WriteBuffer = "Буфер на запись";
    public const string ReadBuffer = "Буфер на чтение";
    public const string CheckingBoot = "Проверка загрузчика";
    public const string SwitchingToBoot = "Переход в режим загрузчика";
}
