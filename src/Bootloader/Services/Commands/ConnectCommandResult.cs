using System;
using System.Collections.Generic;
namespace MViewer.Bootloader.Services.Commands
{
    /// <summary>
    /// Result of connecting to the bootloader with its version and the maximum file size.
    /// </summary>
    public class ConnectCommandResult(ushort bootVersion, uint maxFileSize, Exception? exception = null,
        IEnumerable<string>? statuses = null) : CommandResult(exception, statuses)
    {
        /// <summary>
        /// Version reported by the bootloader at connect time.
        /// </summary>
        public ushort BootVersion => bootVersion;

        /// <summary>
        /// Largest file the bootloader accepts, in the units the device reports.
        /// </summary>
        public uint MaxFileSize => maxFileSize;
    }
}
