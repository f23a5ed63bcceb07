namespace MViewer.Классы.Устройство;

/// <summary>
/// Представляет аргументы события, передаваемые при завершении операций чтения или записи всех параметров,
/// обеспечивая общий доступ к сведениям об успешных и неудачных операциях.
/// </summary>
/// <remarks>Используйте этот класс для получения информации о результатах операций с параметрами.
/// Свойства класса позволяют определить, какие параметры потерпели неудачу и
/// связаны ли они с операцией чтения или записи.</remarks>
/// <param name="isRead">Признак, указывающий, была ли операция чтением.</param>
/// <param name="totalCount">Общее количество параметров, обработанных в ходе операции.</param>
/// <param name="failedParameters">Содержит коллекцию параметров, которые не удалось обработать в ходе операции.</param>
/// <param name="report">Содержит сводный отчет о результатах операции.</param>
public sealed class ReadWriteAllCompletedEventArgs(
    bool isRead,
    int totalCount,
    IReadOnlyList<Параметр.Parameter> failedParameters,
    string report) : EventArgs
{
    /// <summary>
    /// Показывает, была ли операция чтением.
    /// </summary>
    public bool IsRead { get; } = isRead;

    /// <summary>
    /// Представляет количество параметров, обработанных в ходе операции.
    /// </summary>
    public int TotalCount { get; } = totalCount;

    /// <summary>
    /// Коллекция параметров, для которых не удалось выполнить операцию.
    /// </summary>
    public IReadOnlyList<Параметр.Parameter> FailedParameters { get; } = failedParameters;

    /// <summary>
    /// Сообщение, содержащее результаты операции.
    /// </summary>
    public string Report { get; } = report;

    /// <summary>
    /// Устанавливает или задает значение, указывающее, обработано ли событие.
    /// </summary>
    public bool Handled { get; set; }
}
