// Stand-in for Xceed.Wpf.Toolkit (Extended.Wpf.Toolkit, not served here): the numeric up-downs. Text is
// read and written in the current culture; a step adds or takes Increment and stays within Minimum,
// Maximum and the range of the number type.
using System;
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public abstract class CommonNumericUpDown<T> : UpDownBase<T?> where T : struct, IFormattable, IComparable<T>
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(nameof(Increment), typeof(T?), typeof(CommonNumericUpDown<T>),
            new PropertyMetadata((T?)(T)Convert.ChangeType(1, typeof(T))));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(CommonNumericUpDown<T>),
            new PropertyMetadata(string.Empty, (d, e) => ((CommonNumericUpDown<T>)d).ShowValue()));

        private static readonly double TypeMin = Convert.ToDouble(typeof(T).GetField("MinValue").GetValue(null));
        private static readonly double TypeMax = Convert.ToDouble(typeof(T).GetField("MaxValue").GetValue(null));

        public T? Increment { get => (T?)GetValue(IncrementProperty); set => SetValue(IncrementProperty, value); }

        /// <summary>A .NET numeric format string ("F2", "N0", ...); empty shows the general form.</summary>
        public string FormatString { get => (string)GetValue(FormatStringProperty); set => SetValue(FormatStringProperty, value); }

        protected abstract bool TryParse(string text, IFormatProvider culture, out T value);

        protected override bool TryParse(string text, out T? value)
        {
            // Always parses with CultureInfo.CurrentCulture and the number styles each subclass
            // fixes; Xceed's up-downs take the culture from their CultureInfo property and the
            // styles from ParsingNumberStyle.
            var ok = TryParse(text, CultureInfo.CurrentCulture, out var parsed);
            value = parsed;
            return ok;
        }

        protected override string Format(T? value) => value?.ToString(FormatString, CultureInfo.CurrentCulture) ?? string.Empty;

        protected override T? Step(T? value, SpinDirection direction)
        {
            var step = Convert.ToDouble(Increment ?? default(T));
            var next = Convert.ToDouble(value ?? default(T)) + (direction == SpinDirection.Increase ? step : -step);
            next = Math.Max(TypeMin, Math.Min(TypeMax, next));
            return (T)Convert.ChangeType(next, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class DoubleUpDown : CommonNumericUpDown<double>
    {
        protected override bool TryParse(string text, IFormatProvider culture, out double value) => double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, culture, out value);
    }

    public class IntegerUpDown : CommonNumericUpDown<int>
    {
        protected override bool TryParse(string text, IFormatProvider culture, out int value) => int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out value);
    }

    public class UIntegerUpDown : CommonNumericUpDown<uint>
    {
        protected override bool TryParse(string text, IFormatProvider culture, out uint value) => uint.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out value);
    }

    public class UShortUpDown : CommonNumericUpDown<ushort>
    {
        protected override bool TryParse(string text, IFormatProvider culture, out ushort value) => ushort.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out value);
    }

    public class ByteUpDown : CommonNumericUpDown<byte>
    {
        protected override bool TryParse(string text, IFormatProvider culture, out byte value) => byte.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out value);
    }
}
