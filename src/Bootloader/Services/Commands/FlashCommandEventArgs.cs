using MViewer.Bootloader.Model.Settings;
using MViewer.Services.Protocols;
using System.Collections.Generic;
using System.IO;

namespace MViewer.Bootloader.Services.Commands
{
    /// <summary>
    /// Arguments passed for write commands such as sending firmware or CRC-contaning memory map.
    /// </summary>
    /// <param name="protocol">Connection the data is sent over.</param>
    /// <param name="addresses">Memory map addresses of the board.</param>
    /// <param name="chunkSize">Size of the buffer that is sent to board at once.</param>
    /// <param name="stream">Memory map or firmware as bytes.</param>
    /// <param name="timeout">Timeout in milliseconds.</param>
    public class FlashCommandEventArgs(IApplicationProtocol protocol, List<BootAddressModel> addresses, byte chunkSize,
        Stream stream, int timeout = 3000) : CommandEventArgs(protocol, addresses, timeout)
    {
        /// <summary>
        /// Size of the buffer that is sent to board at once.
        /// </summary>
        public byte ChunkSize { get; } = chunkSize;

        /// <summary>
        /// Memory map or firmware as bytes.
        /// </summary>
        public Stream Stream { get; } = stream;
    }
}
