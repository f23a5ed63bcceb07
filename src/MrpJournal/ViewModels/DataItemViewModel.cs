using MViewer.MrpJournal.Models;
using ReactiveUI;

namespace MViewer.MrpJournal.ViewModels;

/// <summary>
/// Поле записи устройства МРП в редакторе конфигурации. Правки пишутся прямо в модель Data,
/// поэтому сохранение конфигурации видит их без копирования.
/// </summary>
public class DataItemViewModel(DataItem data) : ReactiveObject
{
    public DataItem Data { get; } = data;

    public string Name
    {
        get => Data.Name;
        set { Data.Name = value; this.RaisePropertyChanged(); }
    }

    public string Unit
    {
        get => Data.Unit;
        set { Data.Unit = value; this.RaisePropertyChanged(); }
    }

    public int Address
    {
        get => Data.Address;
        set { Data.Address = value; this.RaisePropertyChanged(); }
    }

    public int Size
    {
        get => Data.Size;
        set { Data.Size = value; this.RaisePropertyChanged(); }
    }
}
