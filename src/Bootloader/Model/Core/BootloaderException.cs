using System;

namespace MViewer.Bootloader.Model.Core
{
    /// <summary>
    /// An exception that represents a bootloader error.
    /// </summary>
    public class BootloaderException(string message) : Exception(message)
    {
    }
}
