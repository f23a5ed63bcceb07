using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MViewer.Design.Converters;

/// <summary>
/// A one-way value converter built from a delegate. A value of another type than TIn gives
/// DependencyProperty.UnsetValue, so the binding falls back to its FallbackValue.
/// </summary>
public class FuncValueConverter<TIn, TOut> : IValueConverter
{
    private readonly Func<TIn, TOut> _convert;

    public FuncValueConverter(Func<TIn, TOut> convert)
    {
        _convert = convert ?? throw new ArgumentNullException(nameof(convert));
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return ConvertArgument(value, out TIn argument) ? _convert(argument) : DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Null passes as default(TIn) when TIn can hold null; an unset binding value never converts.
    /// </summary>
    internal static bool ConvertArgument<T>(object value, out T argument)
    {
        switch (value)
        {
            case T typed:
                argument = typed;
                return true;
            case null when default(T) is null:
                argument = default;
                return true;
            default:
                argument = default;
                return false;
        }
    }
}
