using System.Globalization;
using System.Windows.Data;

namespace MViewer.Converters;

/// <summary>
/// Текст уровня события (Класс_Комбо.Текущий_элемент) для числового поля DoubleUpDown и обратно.
/// Текст, который не читается как число, даёт пустое поле.
/// </summary>
public class Дабл_значение_Converter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string текст = (value as string)?.Trim().Replace(',', '.');
        return double.TryParse(текст, NumberStyles.Float, CultureInfo.InvariantCulture, out double число) ? число : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is double число ? число.ToString(CultureInfo.InvariantCulture) : string.Empty;
    }
}
