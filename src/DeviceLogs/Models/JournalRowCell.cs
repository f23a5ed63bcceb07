/*
 * Bindable journal cell holding display text, a numeric value and a text brush. Each shorter
 * constructor chains into the three-argument one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace MViewer.DeviceLogs.Models;

public class JournalRowCell : INotifyPropertyChanged
{
    private string _value;
    private double _numericValue;
    private SolidColorBrush _foreground;

    /// <summary>
    /// The defaults fill the gaps: empty text, a numeric value of NaN and a white foreground.
    /// </summary>
    public JournalRowCell()
        : this(string.Empty)
    {
    }

    public JournalRowCell(string value)
        : this(value, double.NaN)
    {
    }

    public JournalRowCell(string value, double numericValue)
        : this(value, numericValue, Colors.White)
    {
    }

    public JournalRowCell(string value, Color color)
        : this(value, double.NaN, color)
    {
    }

    public JournalRowCell(string value, double numericValue, Color color)
    {
        Value = value;
        NumericValue = numericValue;
        // Each cell gets its own brush object, so replacing one cell's brush leaves other cells
        // unchanged.
        Foreground = new SolidColorBrush(color);
    }

    public string Value 
    { 
        get => _value; 
        set
        {
            _value = value;
            NotifyPropertyChanged();
        }
    }
    /// <summary>
    /// No constructor sets this, so it starts false, and it raises no change notification.
    /// </summary>
    public bool IsNumericForExport { get; set; }
    public double NumericValue
    {
        get => _numericValue;
        set
        {
            _numericValue = value;
            NotifyPropertyChanged();
        }
    }
    public SolidColorBrush Foreground
    {
        get => _foreground;
        set
        {
            _foreground = value;
            NotifyPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void NotifyPropertyChanged([CallerMemberName] string property = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
