using System.Globalization;

namespace MViewer.Классы.Карта_сети
{
    /// <summary>
    /// Конец линии связи на карте сети: середина кнопки интерфейса в группе устройства.
    /// Привязки: элемент-интерфейс, число элементов устройства (только обновляет линию), положение устройства по оси;
    /// параметр — "x" или "y". Размеры — те, что задаёт Контрол_карты: группа шириной 200, заголовок шрифтом 20,
    /// список с отступом 10, кнопки высотой 30 с полями 4.
    /// </summary>
    public class Точка_линии_связи_Converter : IMultiValueConverter
    {
        private const double Ширина_группы = 200, Заголовок_группы = 28, Отступ_списка = 10, Высота_кнопки = 30, Поле_кнопки = 4;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 3 || values[2] is not double положение) return 0d;
            if (!string.Equals(parameter as string, "y", StringComparison.OrdinalIgnoreCase)) return положение + Ширина_группы / 2;

            var элемент = values[0] as Элемент_дерева_карты;
            int номер = Math.Max(0, элемент?.Предыдущий_элемент?.Элементы_дерева?.IndexOf(элемент) ?? 0);
            return положение + Заголовок_группы + Отступ_списка + номер * (Высота_кнопки + 2 * Поле_кнопки) + Поле_кнопки + Высота_кнопки / 2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }
}
