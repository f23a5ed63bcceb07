using System.IO;
using System.Reflection;

namespace MViewer.Core.Helpers;

/// <summary>
/// Папки программы и её версия. Папка MViewer локальных данных пользователя (LocalDirectory) держит
/// журнал работы (Logs) и шаблон пульта (MVGUI), а папка MViewer в Документах пользователя держит
/// его файлы: устройства (туда же их пишет конструктор), проекты, журналы параметров, макросы и прочее.
/// </summary>
public static class ProjectInformationHelper
{
    public static string LocalDirectory { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MViewer");

    public static string MyDocumentsDirectory { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MViewer");

    public static string MyBinFilesDirectory { get; } = Path.Combine(MyDocumentsDirectory, "BinFiles");

    public static string MyDevicesDirectory { get; } = Path.Combine(MyDocumentsDirectory, "Devices");

    public static string MyProjectsDirectory { get; } = Path.Combine(MyDocumentsDirectory, "Projects");

    public static string MyLogsDirectory { get; } = Path.Combine(MyDocumentsDirectory, "Logs");

    public static string MyMacrosDirectory { get; } = Path.Combine(MyDocumentsDirectory, "Macros");

    public static string MrpConfigDirectory { get; } = Path.Combine(MyDocumentsDirectory, "MrpConfig");

    public static string MyBootLoaderDirectory { get; } = Path.Combine(MyDocumentsDirectory, "BootLoader");

    public static string BootLoaderIniFile { get; } = Path.Combine(MyBootLoaderDirectory, "BootLoader.ini");

    /// <summary>Проект-шаблон пульта, в который встраивается пульт при сборке его в exe.</summary>
    public static string MVGUIProjectDirectory { get; } = Path.Combine(LocalDirectory, "MVGUI");

    private static Version Версия => Assembly.GetExecutingAssembly().GetName().Version;

    /// <summary>
    /// Версия числом: цифры Major, Minor и Build подряд (12.3.4 даёт 1234), в той же записи, что
    /// номер последней версии на сервере обновлений.
    /// </summary>
    public static int CurrentNumericVersion => int.Parse($"{Версия.Major}{Версия.Minor}{Версия.Build}");

    public static string CurrentProjectVersionFull() => Версия.ToString();
}
