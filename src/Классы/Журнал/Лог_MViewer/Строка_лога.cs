/*
 * One log row stored as text columns: date, time, event, parameter name and value. A row is built
 * either from a logged parameter or as a marker row that records the end of logging.
 */
using System;

namespace MViewer.Классы.Журнал.Лог_MViewer;

public class Строка_лога
{
    public const string Событие_завершение_логирования = "Завершение логирования";

    public string Дата { get; set; }
    public string Время { get; set; }
    public string Событие { get; set; }
    public string Параметр { get; set; }
    public string Значение { get; set; }

    public Строка_лога()
    { }

    public Строка_лога(DateTime дата, Логируемый_параметр параметр)
    {
        // The date uses the current culture's short format and the time keeps milliseconds, e.g.
        // 14:05:09.123; a null parameter leaves the other three fields null.
        Дата = дата.ToShortDateString();
        Время = дата.ToString("HH:mm:ss.fff");
        Параметр = параметр?.Название_параметра;
        Значение = параметр?.Значение;
        Событие = параметр?.Строка_события;
    }

    public static Строка_лога Новая_строка_завершения_логирования(DateTime дата)
    {
        return new Строка_лога
        {
            Дата = дата.ToShortDateString(),
            Время = дата.ToString("HH:mm:ss.fff"),
            Событие = Событие_завершение_логирования,
            Параметр = string.Empty,
            Значение = string.Empty
        };
    }
    /// <summary>
    /// Marker rows are recognised only by an exact, case-sensitive match of Событие.
    /// </summary>
    public bool Это_завершение_логирования => string.Equals(Событие, Событие_завершение_логирования, StringComparison.Ordinal);
}
