/*
 * Pins down where the program keeps its folders. LocalDirectory is MViewer under the user's local
 * application data, and the GUI project folder sits inside it. The seven working folders all sit
 * under MViewer in the user's Documents, and no two of them are the same path.
 */
using MViewer.Core.Helpers;
using Xunit;

namespace MViewer.Tests.Core;

public class ProjectInformationHelperTests
{
    [Fact]
    public void Папки_программы_лежат_в_MViewer_локальных_данных_и_документов_пользователя_и_не_совпадают()
    {
        string корень = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MViewer");
        string документы = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MViewer");
        // The Distinct count check below fails if any two of these seven properties resolve to the
        // same path.
        string[] папки =
        {
            ProjectInformationHelper.MyBinFilesDirectory,
            ProjectInformationHelper.MyDevicesDirectory, ProjectInformationHelper.MyProjectsDirectory,
            ProjectInformationHelper.MyLogsDirectory, ProjectInformationHelper.MyMacrosDirectory,
            ProjectInformationHelper.MrpConfigDirectory, ProjectInformationHelper.MyBootLoaderDirectory,
        };

        Assert.Equal(корень, ProjectInformationHelper.LocalDirectory);
        Assert.StartsWith(корень + Path.DirectorySeparatorChar, ProjectInformationHelper.MVGUIProjectDirectory);
        // Adding the separator makes each folder lie below the root, not beside it in a sibling
        // whose name merely begins with "MViewer".
        Assert.All(папки, папка => Assert.StartsWith(документы + Path.DirectorySeparatorChar, папка));
        // Диалог добавления устройства открывает ту папку, куда конструктор пишет устройства.
        Assert.Equal(Path.Combine(документы, "Devices"), ProjectInformationHelper.MyDevicesDirectory);
        Assert.Equal(папки.Length, папки.Distinct().Count());
        // Журналы параметров не смешиваются с журналом работы программы (LocalDirectory\Logs).
        Assert.NotEqual(Path.Combine(корень, "Logs"), ProjectInformationHelper.MyLogsDirectory);
        // The boot loader ini file must sit directly in MyBootLoaderDirectory, not in a subfolder
        // or elsewhere.
        Assert.Equal(ProjectInformationHelper.MyBootLoaderDirectory,
            Path.GetDirectoryName(ProjectInformationHelper.BootLoaderIniFile));
    }
}
