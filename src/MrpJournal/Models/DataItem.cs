/*
 * Describes one field of a journal record as it is loaded from JSON. It gives where the field
 * sits, its size, byte order and data type, and the offset, coefficient and unit that
 * DataConverter applies to the raw number.
 */
using MViewer.MrpJournal.Enums;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MViewer.MrpJournal.Models
{
    public class DataItem
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("dataType")]
        public DataType DataType { get; set; }

        [JsonPropertyName("address")]
        public int Address { get; set; }

        /// <summary>
        /// Byte count of the field, one unless the JSON sets it. DataConverter decodes no more than
        /// the first four bytes.
        /// </summary>
        [JsonPropertyName("size")]
        public int Size { get; set; } = 1;

        [JsonPropertyName("byteOrder")]
        public ByteOrder ByteOrder { get; set; }

        [JsonPropertyName("eventCategory")]
        public EventCategory EventCategory { get; set; }

        [JsonPropertyName("unit")]
        public string Unit { get; set; } = string.Empty;

        [JsonPropertyName("coefficient")]
        public double? Coefficient { get; set; } = 1.0;

        [JsonPropertyName("offset")]
        public double? Offset { get; set; } = 0.0;

        /// <summary>
        /// Maps a code or a bit number to its text. DataConverter reads it only for STR and UNION
        /// values that are not zero.
        /// </summary>
        [JsonPropertyName("serviceLines")]
        public Dictionary<int, string> ServiceLines { get; set; }
    }
}
