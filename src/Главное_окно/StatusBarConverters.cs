/*
 * Provides one-way WPF converters for the status bar. Each one formats only a value of its
 * expected boxed type and otherwise returns an empty string, or black for the colour. Every
 * ConvertBack returns Binding.DoNothing, so nothing is written back to the source.
 */
using System.Globalization;
using System.Windows.Media;

namespace MViewer
{
    /// <summary>Загрузка процессора (Состояние.CPLoadValue, проценты) для строки состояния.</summary>
    public class CPUConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is float загрузка ? $"{загрузка:0} %" : string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            Binding.DoNothing;
    }

    /// <summary>Среднее время пакета (Состояние.Среднее_время) в миллисекундах.</summary>
    public class TimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TimeSpan время ? $"{время.TotalMilliseconds:0} мс" : string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            Binding.DoNothing;
    }

    /// <summary>Процент удачных посылок (Состояние.Процент_удачных_посылок).</summary>
    public class ПроцентConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int процент ? $"{процент} %" : string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            Binding.DoNothing;
    }

    /// <summary>
    /// Цвет процента удачных посылок: зелёный от 90 %, оранжевый от 50 %, ниже — красный.
    /// </summary>
    public class Цвет_процента_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int процент
                ? процент >= 90 ? Brushes.LimeGreen : процент >= 50 ? Brushes.Orange : Brushes.Red
                : Brushes.Black;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            Binding.DoNothing;
    }
}
