using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;

namespace MViewer
{
    /// <summary>
    /// Контрол виден на своей вкладке (значение — номер выбранной вкладки, параметр — контрол).
    /// </summary>
    public class Вкладка_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            parameter is Класс_контрола контрол && value is int вкладка && контрол.Вкладка == вкладка
                ? Visibility.Visible
                : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Системная команда видна только при редактировании пульта и только на своей вкладке
    /// (значения — флаг редактирования и номер выбранной вкладки, параметр — контрол).
    /// </summary>
    public class Отображение_системной_команды_Convert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Length >= 2 && values[0] is true && values[1] is int вкладка
            && parameter is Класс_контрола контрол && контрол.Вкладка == вкладка
                ? Visibility.Visible
                : Visibility.Collapsed;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    /// <summary>Номер бита в списке битовой группы контрола (параметр — контрол).</summary>
    public class Индекс_бита_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            parameter is Класс_контрола { Элементы_битовой_группы: { } элементы } && value is Элемент_битовой_группы элемент
                ? (double)элементы.IndexOf(элемент)
                : Binding.DoNothing;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Чтение параметра: первое значение привязки — числовое значение параметра устройства.</summary>
    public class Значение_параметра_пульта_Converter : IMultiValueConverter
    {
        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Length > 0 && values[0] is double значение ? значение : Binding.DoNothing;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            targetTypes.Select(_ => Binding.DoNothing).ToArray();

        internal static bool Бит_установлен(double значение, int номер_бита) =>
            !double.IsNaN(значение) && номер_бита is >= 0 and < 64 && (((long)значение >> номер_бита) & 1) == 1;
    }

    /// <summary>
    /// Лампочка: значения — числовое значение, параметр пульта, параметр устройства, номер бита.
    /// Горит (цвет контрола) при установленном бите, а вне режима бита — при ненулевом значении;
    /// иначе второй цвет контрола.
    /// </summary>
    public class Триггер_индикатора_Converter : Значение_параметра_пульта_Converter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 4 || values[0] is not double значение || values[1] is not Класс_параметра_пульта параметр)
                return Binding.DoNothing;
            var горит = параметр.Бит ? Бит_установлен(значение, values[3] is int номер ? номер : параметр.Номер_бита) : значение != 0;
            var контрол = параметр.Текущий_контрол;
            return (горит ? контрол?.Цвет : контрол?.Цвет_2) ?? (Brush)Brushes.Transparent;
        }
    }

    /// <summary>Тумблер включён, когда параметр равен значению, которое тумблер записывает при включении.</summary>
    public class Триггер_тумблера_Converter : Значение_параметра_пульта_Converter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Length >= 2 && values[0] is double значение && values[values.Length - 1] is double включение
                ? значение == включение
                : Binding.DoNothing;
    }

    /// <summary>
    /// Битовая группа: отметки битов повторяют биты значения; группа доступна, когда параметр
    /// можно записывать (значения — числовое значение и параметр пульта, параметр — контрол).
    /// </summary>
    public class Битовая_группа_Converter : Значение_параметра_пульта_Converter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || values[0] is not double значение || values[values.Length - 1] is not Класс_параметра_пульта параметр)
                return Binding.DoNothing;
            if (parameter is Класс_контрола { Элементы_битовой_группы: { } элементы })
                foreach (var элемент in элементы)
                    элемент.Отмечен = Бит_установлен(значение, элемент.Индекс);
            return параметр.Разрешена_запись;
        }
    }

    /// <summary>Значение параметра текстом с числом знаков после запятой контрола (параметр — контрол).</summary>
    public class Не_пустой_текст_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not double значение || double.IsNaN(значение))
                return "";
            var знаков = parameter is Класс_контрола контрол ? контрол.Количество_знаков_после_запятой : 0;
            return значение.ToString("F" + знаков, CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Системная команда активна, пока параметр команды не равен нулю (команда не выполнена).</summary>
    public class Системная_команда_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double значение && !double.IsNaN(значение) && значение != 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Подпись прогрессбара: ничего, значение или процент между минимумом и максимумом контрола.</summary>
    public class Значение_прогрессбара_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not double значение || double.IsNaN(значение) || parameter is not Класс_контрола контрол)
                return "";
            switch (контрол.Текст_прогресса)
            {
                case Отображение_прогресса.Значение:
                    return значение.ToString("F" + контрол.Количество_знаков_после_запятой, CultureInfo.CurrentCulture);
                case Отображение_прогресса.Проценты:
                    var диапазон = контрол.Максимум - контрол.Минимум;
                    return диапазон == 0 ? "" : $"{Math.Round((значение - контрол.Минимум) / диапазон * 100)} %";
                default:
                    return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Флаг «только на этой вкладке»: контрол с пустым TabGuid виден на всех вкладках; отметка
    /// привязывает его к выбранной вкладке пульта.
    /// </summary>
    public class BindingATabConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Guid guid && guid != Guid.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? MainWindow.Окно_пульта?.SelectTab?.Guid ?? Guid.Empty : Guid.Empty;
    }
}
