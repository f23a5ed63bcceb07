/*
 * Builds one static design-time DeviceData sample for the progress view: a project wrapping a
 * single device model, with progress at 42 of 100 and a firmware path, created once when Device
 * initializes.
 */
using MViewer.Bootloader.Model;

namespace MViewer.Bootloader.ViewModels.Design;

public static class ProgressViewDesignData
{
    private static DeviceData CreateDevice()
    {
        var deviceModel = new DeviceModel("ПР200-220.3")
        {
            FileName = "PR200"
        };

        var project = new ProjectViewModel(new ProjectModel("Проект загрузчика")
        {
            Devices = [deviceModel]
        });

        // The device is taken from the project's view model, so the DeviceData pairs the project
        // with its own wrapped device.
        var device = project.Devices[0];
        device.Progress.Value = 42;
        device.Progress.Maximum = 100;
        device.Information.FirmwareName = @"C:\Firmware\PR200_bootloader_v1.2.3.bin";

        return new DeviceData(project, device);
    }

    public static DeviceData Device { get; } = CreateDevice();
}
