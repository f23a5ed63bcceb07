using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MViewer.Design.Converters;

/// <summary>
/// A one-way multi-value converter built from a delegate over three bound values. When fewer
/// values arrive or one of them has another type, it gives DependencyProperty.UnsetValue.
/// </summary>
public class FuncMultiValueConverter<T1, T2, T3, TOut> : IMultiValueConverter
{
    private readonly Func<T1, T2, T3, TOut> _convert;

    public FuncMultiValueConverter(Func<T1, T2, T3, TOut> convert)
    {
        _convert = convert ?? throw new ArgumentNullException(nameof(convert));
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values is not { Length: >= 3 }
            || !FuncValueConverter<T1, TOut>.ConvertArgument(values[0], out T1 first)
            || !FuncValueConverter<T1, TOut>.ConvertArgument(values[1], out T2 second)
            || !FuncValueConverter<T1, TOut>.ConvertArgument(values[2], out T3 third))
        {
            return DependencyProperty.UnsetValue;
        }

        return _convert(first, second, third);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
