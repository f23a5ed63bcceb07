using MViewer.Bootloader.Model.Settings;
using MViewer.Connection.Models;
using System;
using System.Collections.Generic;

namespace MViewer.Bootloader.Model
{
    /// <summary>
    /// Represents a device connected to a bootloader.
    /// </summary>
    [Serializable]
    public class DeviceModel : IModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceModel"/> class.
        /// </summary>
        /// <param name="name">The name of the device being targeted by the bootloader.</param>
        public DeviceModel(string name)
        {
            // The file name defaults to the device name until it is set separately.
            Name = name;
            FileName = name;
            ProtocolConfig = new ProtocolConfig();
            // Maps each protocol model to the block size in bytes used with it. The byte type
            // limits each block to 255.
            PackageByteSize = new Dictionary<IProtocolModel, byte>();
        }

        /// <summary>
        /// Gets or sets the name of the device being targeted by the bootloader.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a name for the firmware file being used to update the device.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the protocol configuration for using the specified protocol when interacting with the device.
        /// </summary>
        public ProtocolConfig ProtocolConfig { get; set; }

        /// <summary>
        /// Get-only, so the dictionary instance is fixed; its entries are still changed in place.
        /// </summary>
        public Dictionary<IProtocolModel, byte> PackageByteSize { get; }
    }
}
