using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MViewer.MrpJournal.Models
{
    /// <summary>
    /// One device of an MRP journal configuration: its CAN/Modbus id, its name and the fields of
    /// its records.
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// Id as it appears, in hex, in the second column of a journal line.
        /// </summary>
        [JsonPropertyName("deviceId")]
        public uint DeviceId { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("data")]
        public List<DataItem> Data { get; set; } = [];
    }
}
