using System;

namespace MViewer.SignalGenerator.Models;

/// <summary>
/// Сведения о генерации, которые экспорт записанных значений выводит над таблицей.
/// </summary>
public sealed class WrittenValuesExportContext
{
    public string? DeviceName { get; set; }
    public string? ParameterName { get; set; }
    public string? ParameterUnit { get; set; }
    public string? SignalTypeName { get; set; }
    public double FrequencyHz { get; set; }
    public DateTime ExportedAt { get; set; }
    public int ValuesCount { get; set; }
}
