/*
 * Multi-binding converter that gives true only when each bound value is a boxed true; nulls and
 * non-booleans count as false, an empty set gives true, and converting back throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MViewer.Connection.Converters;

public class IsValidMultiValueConverter : IMultiValueConverter
{
    public static IsValidMultiValueConverter Instance { get; } = new();

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.All(x => x is true);

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new System.NotSupportedException();
}
