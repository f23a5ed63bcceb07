using System.Text.Json.Serialization;

namespace MViewer.MrpJournal.Enums;

/// <summary>
/// Представляет поддерживаемые в МРП УСЦ типы данных для информации о неисправностях
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum DataType
{
    /// <summary> Знаковый целочисленный 8 бит </summary>
    INT8 = 0,
    /// <summary> Беззнаковый целочисленный 8 бит </summary>
    UINT8 = 1,
    /// <summary> Беззнаковый целочисленный 16 бит </summary>
    UINT16 = 2,
    /// <summary> Знаковый целочисленный 16 бит </summary>
    INT16 = 3,
    /// <summary> Беззнаковый целочисленный 32 бита </summary>
    UINT32 = 4,
    /// <summary> Знаковый целочисленный 32 бита </summary>
    INT32 = 5,
    /// <summary> Дробное число типа float </summary>
    FLOAT = 6,
    /// <summary> Число с фиксированной точкой в формате IQ1 </summary>
    IQ1 = 7,
    /// <summary> Число с фиксированной точкой в формате IQ2 </summary>
    IQ2 = 8,
    /// <summary> Число с фиксированной точкой в формате IQ3 </summary>
    IQ3 = 9,
    /// <summary> Число с фиксированной точкой в формате IQ4 </summary>
    IQ4 = 10,
    /// <summary> Число с фиксированной точкой в формате IQ5 </summary>
    IQ5 = 11,
    /// <summary> Число с фиксированной точкой в формате IQ6 </summary>
    IQ6 = 12,
    /// <summary> Число с фиксированной точкой в формате IQ7 </summary>
    IQ7 = 13,
    /// <summary> Число с фиксированной точкой в формате IQ8 </summary>
    IQ8 = 14,
    /// <summary> Число с фиксированной точкой в формате IQ9 </summary>
    IQ9 = 15,
    /// <summary> Число с фиксированной точкой в формате IQ10 </summary>
    IQ10 = 16,
    /// <summary> Число с фиксированной точкой в формате IQ11 </summary>
    IQ11 = 17,
    /// <summary> Число с фиксированной точкой в формате IQ12 </summary>
    IQ12 = 18,
    /// <summary> Число с фиксированной точкой в формате IQ13 </summary>
    IQ13 = 19,
    /// <summary> Число с фиксированной точкой в формате IQ14 </summary>
    IQ14 = 20,
    /// <summary> Число с фиксированной точкой в формате IQ15 </summary>
    IQ15 = 21,
    /// <summary> Число с фиксированной точкой в формате IQ16 </summary>
    IQ16 = 22,
    /// <summary> Число с фиксированной точкой в формате IQ17 </summary>
    IQ17 = 23,
    /// <summary> Число с фиксированной точкой в формате IQ18 </summary>
    IQ18 = 24,
    /// <summary> Число с фиксированной точкой в формате IQ19 </summary>
    IQ19 = 25,
    /// <summary> Число с фиксированной точкой в формате IQ20 </summary>
    IQ20 = 26,
    /// <summary> Число с фиксированной точкой в формате IQ21 </summary>
    IQ21 = 27,
    /// <summary> Число с фиксированной точкой в формате IQ22 </summary>
    IQ22 = 28,
    /// <summary> Число с фиксированной точкой в формате IQ23 </summary>
    IQ23 = 29,
    /// <summary> Число с фиксированной точкой в формате IQ24 </summary>
    IQ24 = 30,
    /// <summary> Число с фиксированной точкой в формате IQ25 </summary>
    IQ25 = 31,
    /// <summary> Число с фиксированной точкой в формате IQ26 </summary>
    IQ26 = 32,
    /// <summary> Число с фиксированной точкой в формате IQ27 </summary>
    IQ27 = 33,
    /// <summary> Число с фиксированной точкой в формате IQ28 </summary>
    IQ28 = 34,
    /// <summary> Число с фиксированной точкой в формате IQ29 </summary>
    IQ29 = 35,
    /// <summary> Число с фиксированной точкой в формате IQ30 </summary>
    IQ30 = 36,
    /// <summary> Дата в формате RTC </summary>
    DATE = 37,
    /// <summary> Время в формате RTC </summary>
    TIME = 38,
    /// <summary> Составной тип данных (объединение) </summary>
    UNION = 39,
    /// <summary> Текстовая строка </summary>
    STR = 40
}
