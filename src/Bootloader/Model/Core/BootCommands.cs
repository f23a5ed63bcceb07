/*
 * Numeric bootloader command codes, with None as 0 and the eight commands numbered 1 through 8.
 */
namespace MViewer.Bootloader.Model.Core;

public enum BootCommands
{
    None = 0x0000,
    AbortOperation = 0x0001,
    UploadComplete = 0x0002,
    ReadComplete = 0x0003,
    ProcessorReset = 0x0004,
    ClearFlash = 0x0005,
    StartMainProgram = 0x0006,
    RunDataWrite = 0x0007,
    RunDataRead = 0x0008
}
