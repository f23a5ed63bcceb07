using System.Text.Json.Serialization;

namespace MViewer.MrpJournal.Enums;

/// <summary> Представляет порядок байт для многобайтных типов данных </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ByteOrder
{
    /// <summary> Little Endian – младший байт первым </summary>
    LittleEndian = 0,
    /// <summary> Big Endian – старший байт первым</summary>
    BigEndian = 1
}
