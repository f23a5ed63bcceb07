using MViewer.Connection.Models;

namespace MViewer.Bootloader.Model.Settings
{
    /// <summary>
    /// A wrapper for an address with a description displayed on the board.
    /// </summary>
    public class BootAddressModel : IModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BootAddressModel"/> class.
        /// </summary>
        /// <param name="name">A description of the address.</param>
        /// <param name="value">The address to apply.</param>
        public BootAddressModel(string name, ushort value = 0)
        {
            // A name fixed at construction keeps the lookup key stable while the address value can
            // still be edited.
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gets the name of the address or the segment in memory it points to.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the address of the segment in memory to write the firmware to.
        /// </summary>
        public ushort Value { get; set; }

        /// <summary>
        /// Produces the display form, for example "Сдвиг - 12".
        /// </summary>
        public override string ToString()
            => $"{Name} - {Value}";
    }
}
