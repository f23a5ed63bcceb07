/*
 * Loads the firmware image for a device into memory. The image comes either from the single
 * matching .bin file under the bin-files directory, or from a file the user picks. Concrete
 * actions implement ExecuteAsync and use GetStream to get that image.
 */
using MViewer.Bootloader.Model.Core;
using System.IO;
using MViewer.Core.Helpers;

namespace MViewer.Bootloader.ViewModels.Controls.Actions;

public abstract class FlashBaseAction : IBootAction
{
    public abstract Task<bool> ExecuteAsync(DeviceData data, CancellationToken token);

    protected static MemoryStream GetStream(DeviceData data)
    {
        // Searches every subdirectory and keeps any .bin file whose full path contains the model's
        // file name, so a matching directory name also counts.
        var files = new DirectoryInfo(ProjectInformationHelper.MyBinFilesDirectory)
            .GetFiles("*.bin", SearchOption.AllDirectories).Where(x => x.FullName.Contains(data.Device.Model.FileName)).ToArray();
        var memory = new MemoryStream();
        // Only an unambiguous match is read directly; for example, zero matches or two matching
        // files both open the file dialog instead.
        if (files.Length > 1 || files.Length == 0)
        {
            var ofd = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = ProjectInformationHelper.MyBinFilesDirectory,
                Multiselect = false,
                DefaultExt = ".bin",
                Filter = "Binary files (*.bin)|*.bin"
            };
            // Cancelling the dialog disposes the buffer and throws OperationCanceledException, so
            // callers must handle that exception rather than a null stream.
            if (ofd.ShowDialog() == false)
            {
                memory.Dispose();
                throw new OperationCanceledException("Не выбран бинарный файл.");
            }
            using var stream = ofd.OpenFile();
            stream.CopyTo(memory);
        }
        else
        {
            using var stream = files[0].OpenRead();
            stream.CopyTo(memory);
        }

        // Rewinds the buffer so the caller reads from the first byte; the caller owns and disposes
        // the returned stream.
        memory.Seek(0, SeekOrigin.Begin);
        return memory;
    }
}
