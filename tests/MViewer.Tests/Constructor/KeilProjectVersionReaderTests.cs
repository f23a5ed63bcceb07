/*
 * Checks KeilProjectVersionReader.Read against temporary folder trees. It returns the FW_REVISION
 * value from a project_Version.h found under the root and passes over the copy under a boot
 * folder, even when that copy is newer. It returns an empty string when the folder or the header
 * is absent. Each test deletes its tree in finally.
 */
using System.Text;
using MViewer.Constructor.Service.DeviceParser;
using Xunit;

namespace MViewer.Tests.Constructor;

public class KeilProjectVersionReaderTests
{
    /// <summary>
    /// Registers the code-page encodings before any test runs, so that code the tests call can get
    /// code pages beyond .NET's built-in set.
    /// </summary>
    static KeilProjectVersionReaderTests() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    [Fact]
    public void ReadsRevisionOfNewestVersionHeaderOutsideBootFolders()
    {
        var root = Directory.CreateTempSubdirectory("keil").FullName;
        try
        {
            var app = Directory.CreateDirectory(Path.Combine(root, "App")).FullName;
            var boot = Directory.CreateDirectory(Path.Combine(root, "boot", "src")).FullName;
            var appFile = Path.Combine(app, "project_Version.h");
            var bootFile = Path.Combine(boot, "project_Version.h");
            // X_REVISION 18 comes after FW_REVISION 17, so the expected 17 shows that this later
            // line does not replace the value.
            File.WriteAllText(appFile, "#define HW_VERSION 2\n#define FW_REVISION 17\n#define X_REVISION 18\n");
            File.WriteAllText(bootFile, "#define FW_REVISION 99\n");
            // Backdating the app header makes the boot header the newer file, so a result of 17
            // rather than 99 shows that boot folders are skipped before the newest file is chosen.
            File.SetLastWriteTimeUtc(appFile, DateTime.UtcNow.AddHours(-1));

            Assert.Equal("17", KeilProjectVersionReader.Read(root));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void MissingFolderOrHeaderGivesEmptyVersion()
    {
        var root = Directory.CreateTempSubdirectory("keil").FullName;
        try
        {
            // An empty root and a path that does not exist both give string.Empty rather than an
            // exception.
            Assert.Equal(string.Empty, KeilProjectVersionReader.Read(root));
            Assert.Equal(string.Empty, KeilProjectVersionReader.Read(Path.Combine(root, "absent")));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
