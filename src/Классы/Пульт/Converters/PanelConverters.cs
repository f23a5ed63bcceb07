using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CircularGauge;

namespace MViewer
{
    /// <summary>Логическое отрицание в обе стороны.</summary>
    public class InversConverter : IValueConverter
    {
        /// <summary>
        /// A non-bool value leaves the other side unchanged in both directions.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b ? !b : Binding.DoNothing;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b ? !b : Binding.DoNothing;
    }

    /// <summary>Сохранённая ширина колонки окна (double) и ширина колонки сетки (GridLength).</summary>
    public class Отображение_Converter : IValueConverter
    {
        /// <summary>
        /// A width that is zero, negative or not a double falls back to a star column that fills
        /// the remaining space. For example, 250 gives an absolute width of 250.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double ширина && ширина > 0 ? new GridLength(ширина) : new GridLength(1, GridUnitType.Star);

        /// <summary>
        /// Only absolute lengths are written back; Star and Auto leave the stored width unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is GridLength длина && длина.IsAbsolute ? длина.Value : Binding.DoNothing;
    }

    /// <summary>Элемент виден, пока флаг (режим редактирования) установлен.</summary>
    public class Отображение_элемента_Converter : IValueConverter
    {
        /// <summary>
        /// Only a boxed true makes the element visible; null collapses it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? Visibility.Visible : Visibility.Collapsed;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is Visibility v ? v == Visibility.Visible : Binding.DoNothing;
    }

    /// <summary>У изображения без картинки (формат не задан) видна рамка, чтобы его можно было найти на пульте.</summary>
    public class Толщина_границы_Converter : IValueConverter
    {
        /// <summary>
        /// A non-string value becomes null and so gets the border.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            new Thickness(string.IsNullOrWhiteSpace(value as string) ? 1 : 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Размер контрола из модели; размер не бывает отрицательным или нечисловым.</summary>
    public class Ширина_контрола_Converter : IValueConverter
    {
        /// <summary>
        /// NaN, zero, negative or non-double values give 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double размер && !double.IsNaN(размер) && размер > 0 ? размер : 0d;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }

    /// <summary>Координата контрола на холсте; нечисловая координата ставит контрол в 0.</summary>
    public class Позиция_x_контрола_Converter : IValueConverter
    {
        /// <summary>
        /// Negative coordinates are kept; only NaN and the infinities are replaced by 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double позиция && !double.IsNaN(позиция) && !double.IsInfinity(позиция) ? позиция : 0d;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }

    /// <summary>
    /// The same rule applies on the vertical axis.
    /// </summary>
    public class Позиция_y_контрола_Converter : Позиция_x_контрола_Converter
    {
    }

    /// <summary>Рамка выделения стоит там же, где контрол.</summary>
    public class Выделение_Рамка_Позиция_X_Converter : Позиция_x_контрола_Converter
    {
    }

    public class Выделение_Рамка_Позиция_Y_Converter : Позиция_x_контрола_Converter
    {
    }

    /// <summary>Размер рамки выделения по фактическому размеру контрола.</summary>
    public class Выделение_Рамка_Размер_Converter : Ширина_контрола_Converter
    {
    }

    /// <summary>Рамка видна у выделенного контрола в режиме редактирования, пока виден сам контрол.</summary>
    public class Выделение_Рамка_Visibility_Converter : IMultiValueConverter
    {
        /// <summary>
        /// The first two values must be true and the third must be Visible; with fewer than three
        /// values the frame stays collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Length >= 3 && values[0] is true && values[1] is true && values[2] is Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    /// <summary>
    /// Положение ручки рамки выделения по ширине и высоте рамки: код положения (LT, T, RT, R, RB, B,
    /// LB, L) говорит, у какого угла или края стоит ручка; ручка центрируется на своей точке.
    /// </summary>
    public abstract class Выделение_Ручка_Converter : IMultiValueConverter
    {
        private const double Размер_ручки = 10;

        protected abstract double Доля(string позиция);

        protected abstract double Размер(object[] values);

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If either value is not a double (for example while bindings are still unset), the
            // result is 0. This holds for both subclasses, even though each one reads only one of
            // the values.
            if (values.Length < 2 || values[0] is not double || values[1] is not double)
                return 0d;
            // The handle is 10 wide, so half of it is subtracted to centre it on its point. A null
            // parameter becomes "", which gives a fraction of 0.5 on both axes, placing the handle
            // in the middle.
            return Размер(values) * Доля(parameter as string ?? "") - Размер_ручки / 2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    public class Выделение_Ручка_Left_Converter : Выделение_Ручка_Converter
    {
        /// <summary>
        /// Only the first letter counts: L gives 0, R gives 1, anything else gives 0.5. For
        /// example, width 200 with "RB" gives 200 × 1 − 5 = 195.
        /// </summary>
        protected override double Доля(string позиция) => позиция.StartsWith("L") ? 0 : позиция.StartsWith("R") ? 1 : 0.5;
        protected override double Размер(object[] values) => (double)values[0];
    }

    public class Выделение_Ручка_Top_Converter : Выделение_Ручка_Converter
    {
        /// <summary>
        /// Only the last letter counts: "LT", "T" and "RT" give 0; "LB", "B" and "RB" give 1; "L"
        /// and "R" give 0.5.
        /// </summary>
        protected override double Доля(string позиция) => позиция.EndsWith("T") ? 0 : позиция.EndsWith("B") ? 1 : 0.5;
        protected override double Размер(object[] values) => (double)values[1];
    }

    /// <summary>Угол поворота контрола (градусы) и его поворот вокруг центра.</summary>
    public class Угол_поворота_Converter : IValueConverter
    {
        /// <summary>
        /// A non-double angle gives 0 degrees; each call creates a new transform.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            new RotateTransform(value is double угол ? угол : 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is RotateTransform поворот ? поворот.Angle : Binding.DoNothing;
    }

    /// <summary>Обратный поворот: подпись внутри повёрнутого контрола остаётся горизонтальной.</summary>
    public class Угол_поворота_обратный_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            new RotateTransform(value is double угол ? -угол : 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is RotateTransform поворот ? -поворот.Angle : Binding.DoNothing;
    }

    /// <summary>Кисть контрола и цвет палитры (или цвет, которого ждёт элемент).</summary>
    public class Выбор_цвета_Converter : IValueConverter
    {
        /// <summary>
        /// Only solid brushes carry a single colour; any other brush leaves the target unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is SolidColorBrush кисть ? кисть.Color : Binding.DoNothing;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Color цвет ? new SolidColorBrush(цвет) : Binding.DoNothing;
    }

    /// <summary>Цвет модели и кисть элемента.</summary>
    public class Выбор_цвета_Converter_2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Color цвет ? new SolidColorBrush(цвет) : Binding.DoNothing;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is SolidColorBrush кисть ? кисть.Color : Binding.DoNothing;
    }

    public class Вертикальный_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? Orientation.Vertical : Orientation.Horizontal;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Orientation ориентация ? ориентация == Orientation.Vertical : Binding.DoNothing;
    }

    /// <summary>
    /// Стрелочный индикатор квадратный: его ширина равна высоте контрола, а радиусы шкалы, стрелки
    /// и подписей меняются в той же пропорции, что и радиус циферблата.
    /// </summary>
    public class Стрелочный_конвертер : IValueConverter
    {
        /// <summary>
        /// The gauge passed as the converter parameter is rescaled in place as a side effect. The
        /// factor comes from its current Radius, so every size keeps its proportion and repeated
        /// calls do not compound. For example, height 200 with Radius 50 gives k = 2 and Radius
        /// 100; a second call at 200 gives k = 1. The height is returned to serve as the width.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A height that is not positive, is NaN, or is not a double leaves both the gauge and
            // the target untouched.
            if (value is not double высота || double.IsNaN(высота) || высота <= 0)
                return Binding.DoNothing;
            // A zero or negative radius is skipped because it would make k infinite or flip the
            // signs.
            if (parameter is CircularGaugeControl индикатор && индикатор.Radius > 0)
            {
                var k = высота / 2 / индикатор.Radius;
                индикатор.Radius *= k;
                индикатор.ScaleRadius *= k;
                индикатор.ScaleLabelRadius *= k;
                индикатор.RangeIndicatorRadius *= k;
                индикатор.PointerLength *= k;
                индикатор.PointerThickness *= k;
                индикатор.PointerCapRadius *= k;
                индикатор.DialBorderThickness *= k;
                индикатор.DialTextOffset *= k;
            }
            return высота;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// При смене минимума или максимума индикатор перерисовывает шкалу; фон остаётся прежним.
    /// </summary>
    public class Конвертер_обновление_стрелочного : IValueConverter
    {
        /// <summary>
        /// The bound value is ignored and the binding only acts as a trigger: the gauge is redrawn
        /// and its own Background is returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is not CircularGaugeControl индикатор)
                return Binding.DoNothing;
            индикатор.InvalidateVisual();
            return индикатор.Background;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>У анимации без кадров видна рамка, чтобы пустой контрол можно было найти на пульте.</summary>
    public class Толщина_рамки_анимации_Converter : IValueConverter
    {
        /// <summary>
        /// The frame count is read from the parameter, not from the bound value. A parameter that
        /// is not a key-frame collection counts as empty and gets the border.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            new Thickness(parameter is ObjectKeyFrameCollection кадры && кадры.Count > 0 ? 0 : 1);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Включённый тумблер берёт первое значение (Цвет, Подпись), выключенный — второе.</summary>
    public class Цвет_тумблера_Convert : IMultiValueConverter
    {
        /// <summary>
        /// A null or false switch state selects the second value; with fewer than three values the
        /// target is left unchanged.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Length < 3 ? Binding.DoNothing : values[0] is true ? values[1] : values[2];

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    public class Подпись_тумблера_Convert : Цвет_тумблера_Convert
    {
    }

    /// <summary>Список доступен, когда параметр можно записывать и пульт не редактируется.</summary>
    public class Выпадающий_список_Convert : IMultiValueConverter
    {
        /// <summary>
        /// A null editing flag counts as not editing.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Length >= 2 && values[0] is true && values[1] is not true;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }

    /// <summary>Системная дата или время для текстового индикатора.</summary>
    public class Системные_дата_время_Converter : IValueConverter
    {
        /// <summary>
        /// Invariant culture keeps the format fixed regardless of locale. Any parameter other than
        /// Системная_дата shows the time; a non-DateTime value shows an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DateTime время)
                return "";
            return parameter is Тип_текстового_индикатора.Системная_дата
                ? время.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)
                : время.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Радиокнопка выбора значения перечисления: параметр — номер кнопки, он же номер значения.
    /// </summary>
    public abstract class Радио_перечисления_Converter<T> : IValueConverter where T : struct, Enum
    {
        /// <summary>
        /// The number is compared with the enum's underlying integer value, not its position in the
        /// declaration. The parameter must be a boxed int; a string parameter never matches.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is T значение && parameter is int номер && System.Convert.ToInt32(значение) == номер;

        /// <summary>
        /// Only a button becoming checked writes back. Unchecking returns DoNothing, so the newly
        /// checked button alone sets the value. Enum.ToObject also accepts numbers that have no
        /// declared member.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true && parameter is int номер ? Enum.ToObject(typeof(T), номер) : Binding.DoNothing;
    }

    public class Текстовый_индикатор_Converter : Радио_перечисления_Converter<Тип_текстового_индикатора>
    {
    }

    public class Прогрессбар_Converter : Радио_перечисления_Converter<Отображение_прогресса>
    {
    }

    public class Режим_анимации_Converter : Радио_перечисления_Converter<Режим_анимированного_изображения>
    {
    }

    /// <summary>Максимум прямого хода и нейтраль задаются в режиме «Позиция».</summary>
    public class Макс_нейтрал_анимация_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Режим_анимированного_изображения.Позиция;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Максимум обратного хода задаётся в режимах от параметра.</summary>
    public class Макс_обрат_анимация_Converter : IValueConverter
    {
        /// <summary>
        /// This is true in every mode except Фикс; a non-enum value gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Режим_анимированного_изображения режим && режим != Режим_анимированного_изображения.Фикс;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Строка частоты видна только в режиме фиксированной частоты.</summary>
    public class Актуальность_частоты_Converter : IValueConverter
    {
        /// <summary>
        /// A row height of 0 hides the row in every mode other than Фикс.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Режим_анимированного_изображения.Фикс ? GridLength.Auto : new GridLength(0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Группа значений параметра видна, когда анимацией управляет параметр.</summary>
    public class Актуальность_параметров_анимации_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Режим_анимированного_изображения.Фикс ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Шрифт настраивается у контролов, которые показывают текст.</summary>
    public class Группа_шрифта_Converter : IValueConverter
    {
        /// <summary>
        /// A type not listed here shows the font group; a non-enum value hides it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Тип_контрола тип && тип is not (Тип_контрола.Лампочка or Тип_контрола.Лампочка_1 or Тип_контрола.Изображение
                or Тип_контрола.Анимация or Тип_контрола.Слайдер or Тип_контрола.Линейка or Тип_контрола.Прогрессбар);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    public class Привязка_контрола_к_сетке_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is true;
    }

    /// <summary>Выбранный элемент не стирает значение источника пустым выбором.</summary>
    public class Без_null_в_источник_Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value;
        /// <summary>
        /// A null coming from the target returns DoNothing, so the source keeps its previous value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value ?? Binding.DoNothing;
    }
}
