using System.Collections.ObjectModel;
using MViewer.MrpJournal.Models;

namespace MViewer.MrpJournal.ViewModels;

/// <summary>Строка страницы таблицы журнала МРП: номер, время и значения полей по порядку.</summary>
public class DataRowViewModel
{
    public int Number { get; set; }
    public string Time { get; set; }
    public string Event { get; set; }
    public ObservableCollection<DataRowItem> DataItems { get; set; } = [];

    /// <summary>Строка журнала с теми же временем, событием и значениями (для выгрузки страницы).</summary>
    public DataRow ToDataRow() => new()
    {
        Time = Time,
        Event = Event,
        Data = DataItems.Select(item => (item.Key, item.Value)).ToList()
    };
}

/// <summary>Значение поля: число (Key) и его текст для таблицы (Value).</summary>
public class DataRowItem
{
    public double Key { get; set; }
    public string Value { get; set; }
}
