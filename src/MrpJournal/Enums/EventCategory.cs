using System.Text.Json.Serialization;

namespace MViewer.MrpJournal.Enums;

/// <summary> Категории событий в журнале диагностики</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum EventCategory
{
    /// <summary> Общая информация </summary>
    GeneralInfo = 0,
    /// <summary> Предупреждение </summary>
    Warning = 1,
    /// <summary> Авария </summary>
    Alarm = 2,
    /// <summary> Защита </summary>
    Protect = 3
}
