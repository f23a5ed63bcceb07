using System.Globalization;
using MViewer.Классы.График;
using OxyPlot;

namespace MViewer
{
    /// <summary>
    /// Номер выбранной кнопки линии → доступность свойств линии: свойства правятся, только пока линия выбрана.
    /// </summary>
    public class Свойства_Линий_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is int индекс && индекс >= 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Тип линии графика ↔ номер пункта в списке типов линии (пункты идут в порядке перечисления).
    /// </summary>
    public class Тип_линии_комбо_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Тип_линии_графика тип ? (int)тип : -1;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int индекс && Enum.IsDefined(typeof(Тип_линии_графика), индекс) ? (Тип_линии_графика)индекс : Binding.DoNothing;
    }

    /// <summary>
    /// Тип линии графика → стиль линии серии OxyPlot.
    /// </summary>
    public class Тип_линии_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
        {
            Тип_линии_графика.Пунктирная => LineStyle.Dash,
            Тип_линии_графика.Штрихпунктирная => LineStyle.DashDot,
            _ => LineStyle.Solid
        };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Заголовок серии графика: название кнопки линии (первая привязка), без него — название линии из параметра.
    /// Вторая привязка (свойство линии) только обновляет заголовок при своём изменении.
    /// </summary>
    public class Заголовок_линии_Convert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values?.Length > 0 && values[0] is string название && !string.IsNullOrWhiteSpace(название)
                ? название
                : (parameter as Класс_линии_графика)?.Название ?? string.Empty;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    /// <summary>
    /// Заголовок канала осциллографа: название линии кейса (первая привязка); вторая привязка (минимум линии)
    /// только обновляет заголовок при своём изменении.
    /// </summary>
    public class Заголовок_осцилл_Convert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values?.Length > 0 && values[0] is string название ? название : (parameter as Класс_линии_графика)?.Название ?? string.Empty;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    /// <summary>
    /// «Локальный мин/макс» линии кейса: Текущее = 0 — мин/макс считаются заново по каждому чтению буфера,
    /// иначе копятся от прошлых чтений.
    /// </summary>
    public class Локальный_мин_макс_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is double текущее && текущее == 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? 0d : 1d;
    }

    /// <summary>
    /// Название группы личного меню → доступность кнопки «Добавить»/«Переименовать»: пустое название не принимается.
    /// </summary>
    public class Добавить_группу_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrWhiteSpace(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
