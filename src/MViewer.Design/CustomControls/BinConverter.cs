using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace MViewer.Design.CustomControls;

/// <summary>
/// Turns a parameter's list of bit names into the items of a BinComboBox: one item per bit, in
/// bit order, so that names repeated in the list still stand for different bits.
/// </summary>
public class BinConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is IEnumerable names and not string
            ? names.Cast<object>().Select(name => new BinItem(name?.ToString() ?? "")).ToList()
            : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}

/// <summary>
/// One bit of a BinComboBox; shown by its name.
/// </summary>
public sealed class BinItem
{
    public BinItem(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
}
