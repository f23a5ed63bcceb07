// Stand-in for Xceed.Wpf.Toolkit (Extended.Wpf.Toolkit, not served here): the time-span up-down. Text is
// [d.]hh:mm:ss (hours run past 23 when ShowDays is off); a step adds or takes one CurrentDateTimePart.
using System;
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimePart
    {
        Day,
        Hour,
        Minute,
        Second,
        Millisecond
    }

    public abstract class DateTimeUpDownBase<T> : UpDownBase<T>
    {
        public static readonly DependencyProperty CurrentDateTimePartProperty = DependencyProperty.Register(nameof(CurrentDateTimePart), typeof(DateTimePart),
            typeof(DateTimeUpDownBase<T>), new PropertyMetadata(DateTimePart.Second));

        /// <summary>The part that one step changes.</summary>
        public DateTimePart CurrentDateTimePart { get => (DateTimePart)GetValue(CurrentDateTimePartProperty); set => SetValue(CurrentDateTimePartProperty, value); }
    }

    public class TimeSpanUpDown : DateTimeUpDownBase<TimeSpan?>
    {
        public static readonly DependencyProperty ShowDaysProperty = DependencyProperty.Register(nameof(ShowDays), typeof(bool), typeof(TimeSpanUpDown),
            new PropertyMetadata(true, (d, e) => ((TimeSpanUpDown)d).ShowValue()));

        public bool ShowDays { get => (bool)GetValue(ShowDaysProperty); set => SetValue(ShowDaysProperty, value); }

        protected override string Format(TimeSpan? value)
        {
            if (value is not TimeSpan span) return string.Empty;
            var sign = span < TimeSpan.Zero ? "-" : "";
            span = span.Duration();
            var head = ShowDays ? (span.Days > 0 ? $"{span.Days}.{span.Hours:00}" : $"{span.Hours:00}") : $"{(int)span.TotalHours:00}";
            var ms = span.Milliseconds > 0 ? $".{span.Milliseconds:000}" : "";
            return $"{sign}{head}:{span.Minutes:00}:{span.Seconds:00}{ms}";
        }

        protected override bool TryParse(string text, out TimeSpan? value)
        {
            value = null;
            if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var span))
            {
                value = span;
                return true;
            }
            // Hours past 23 (as shown without days): h:mm[:ss[.fff]].
            var parts = text.Split(':');
            if (parts.Length < 2 || parts.Length > 3
                || !int.TryParse(parts[0], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var hours)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var minutes)) return false;
            var seconds = 0.0;
            if (parts.Length == 3 && !double.TryParse(parts[2], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out seconds)) return false;
            var magnitude = TimeSpan.FromHours(Math.Abs(hours)) + TimeSpan.FromMinutes(minutes) + TimeSpan.FromSeconds(seconds);
            value = hours < 0 || parts[0].StartsWith("-") ? magnitude.Negate() : magnitude;
            return true;
        }

        protected override TimeSpan? Step(TimeSpan? value, SpinDirection direction)
        {
            // A step here always changes CurrentDateTimePart; Xceed's TimeSpanUpDown steps the
            // part at the caret in its text.
            var step = CurrentDateTimePart switch
            {
                DateTimePart.Day => TimeSpan.FromDays(1),
                DateTimePart.Hour => TimeSpan.FromHours(1),
                DateTimePart.Minute => TimeSpan.FromMinutes(1),
                DateTimePart.Millisecond => TimeSpan.FromMilliseconds(1),
                _ => TimeSpan.FromSeconds(1)
            };
            return (value ?? TimeSpan.Zero) + (direction == SpinDirection.Increase ? step : step.Negate());
        }
    }
}
