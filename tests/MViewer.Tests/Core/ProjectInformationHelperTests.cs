using MViewer.Core.Helpers;
using Xunit;

namespace MViewer.Tests.Core;

public class ProjectInformationHelperTests
{
    [Fact]
    public void Папки_программы_лежат_в_MViewer_локальных_данных_пользователя_и_не_совпадают()
    {
        string корень = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MViewer");
        string[] папки =
        {
            ProjectInformationHelper.MyDocumentsDirectory, ProjectInformationHelper.MyBinFilesDirectory,
            ProjectInformationHelper.MyDevicesDirectory, ProjectInformationHelper.MyProjectsDirectory,
            ProjectInformationHelper.MyLogsDirectory, ProjectInformationHelper.MyMacrosDirectory,
            ProjectInformationHelper.MrpConfigDirectory, ProjectInformationHelper.MyBootLoaderDirectory,
            ProjectInformationHelper.MVGUIProjectDirectory,
        };

        Assert.Equal(корень, ProjectInformationHelper.LocalDirectory);
        Assert.All(папки, папка => Assert.StartsWith(корень + Path.DirectorySeparatorChar, папка));
        Assert.Equal(папки.Length, папки.Distinct().Count());
        // Журналы параметров не смешиваются с журналом работы программы (LocalDirectory\Logs).
        Assert.NotEqual(Path.Combine(корень, "Logs"), ProjectInformationHelper.MyLogsDirectory);
        Assert.Equal(ProjectInformationHelper.MyBootLoaderDirectory,
            Path.GetDirectoryName(ProjectInformationHelper.BootLoaderIniFile));
    }
}
