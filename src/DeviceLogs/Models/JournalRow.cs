/*
 * Bindable journal row that keeps date and time of day separately and recomputes the combined
 * DateTime field whenever either one is set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;

namespace MViewer.DeviceLogs.Models;

public class JournalRow : INotifyPropertyChanged
{
    private DateTime date;
    private TimeSpan time;
    /// <summary>
    /// This is a plain field, so bindings get no change notice for it. Example: a Time of 1.5 s
    /// makes it Data plus 1500 ms.
    /// </summary>
    public DateTime DateTime;
    private uint _rowNumber;
    private ObservableCollection<JournalRowCell> cells;

    public DateTime Data
    {
        get => date; 
        set
        {
            date = value;
            DateTime = date.AddMilliseconds(time.TotalMilliseconds);
            NotifyPropertyChanged();
        }
    }
    public TimeSpan Time
    {
        get => time; 
        set
        {
            time = value;
            DateTime = date.AddMilliseconds(time.TotalMilliseconds);
            NotifyPropertyChanged();
        }
    }
    public uint RowNumber
    {
        get => _rowNumber;
        set
        {
            _rowNumber = value;
            NotifyPropertyChanged();
        }
    }
    public ObservableCollection<JournalRowCell> Cells
    {
        get => cells;
        set
        {
            cells = value;
            NotifyPropertyChanged();
        }
    }
    /// <summary>
    /// Unlike the other properties, this raises no change notification.
    /// </summary>
    public string Подсказка { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void NotifyPropertyChanged([CallerMemberName] string info = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
