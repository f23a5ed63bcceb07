// Stand-in for Xceed.Wpf.Toolkit (Extended.Wpf.Toolkit, not served here): the up-down base. It holds a
// value bounded by Minimum and Maximum (null bounds nothing), shows it as text in PART_TextBox, takes
// typed text back as the value, and steps it with the PART_IncreaseButton/PART_DecreaseButton buttons,
// the arrow keys and the mouse wheel, raising Spinned first.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class UpDownBase<T> : InputBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).ShowValue(), (d, v) => ((UpDownBase<T>)d).Bound((T)v)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), OnLimitChanged));

        private bool showingValue;
        private bool takingText;

        protected UpDownBase()
        {
            DefaultStyleKey = new ComponentResourceKey(typeof(InputBase), "UpDown");
        }

        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public T Minimum { get => (T)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public T Maximum { get => (T)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        /// <summary>When true, typed text becomes the value only on Enter or when focus leaves.</summary>
        public bool UpdateValueOnEnterKey { get; set; }

        public event EventHandler<SpinEventArgs> Spinned;

        /// <summary>Parses text into a value; false when the text is not one.</summary>
        protected abstract bool TryParse(string text, out T value);

        protected abstract string Format(T value);

        /// <summary>The value one step up or down from the given one (a null value counts from zero).</summary>
        protected abstract T Step(T value, SpinDirection direction);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_TextBox") is TextBox textBox)
            {
                textBox.PreviewKeyDown += (s, e) =>
                {
                    if (e.Key == Key.Enter) { Commit(); }
                    else if (e.Key == Key.Up) { Spin(SpinDirection.Increase); e.Handled = true; }
                    else if (e.Key == Key.Down) { Spin(SpinDirection.Decrease); e.Handled = true; }
                };
                textBox.LostKeyboardFocus += (s, e) => Commit();
            }
            if (GetTemplateChild("PART_IncreaseButton") is ButtonBase up) up.Click += (s, e) => Spin(SpinDirection.Increase);
            if (GetTemplateChild("PART_DecreaseButton") is ButtonBase down) down.Click += (s, e) => Spin(SpinDirection.Decrease);
            ShowValue();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (IsKeyboardFocusWithin && !e.Handled)
            {
                Spin(e.Delta > 0 ? SpinDirection.Increase : SpinDirection.Decrease);
                e.Handled = true;
            }
        }

        protected override void OnTextChanged(string text)
        {
            if (!showingValue && !UpdateValueOnEnterKey) TryTake(text);
        }

        /// <summary>Steps the value, unless the control is read-only or a Spinned handler cancels.</summary>
        public void Spin(SpinDirection direction)
        {
            if (IsReadOnly || !IsEnabled) return;
            var args = new SpinEventArgs(direction);
            Spinned?.Invoke(this, args);
            if (args.Handled) return;
            Commit();
            Value = Step(Value, direction);
        }

        /// <summary>Takes the typed text as the value, then shows the value as it now stands.</summary>
        private void Commit()
        {
            TryTake(Text);
            ShowValue();
        }

        /// <summary>Takes text that parses (or is blank, for no value); the text itself is left as typed.</summary>
        private void TryTake(string text)
        {
            var value = default(T);
            if (!string.IsNullOrWhiteSpace(text) && !TryParse(text.Trim(), out value)) return;
            takingText = true;
            Value = value;
            takingText = false;
        }

        protected void ShowValue()
        {
            if (takingText) return;
            showingValue = true;
            Text = Format(Value);
            showingValue = false;
        }

        private T Bound(T value)
        {
            if (value == null) return value;
            var comparer = Comparer<T>.Default;
            if (Maximum != null && comparer.Compare(value, Maximum) > 0) value = Maximum;
            if (Minimum != null && comparer.Compare(value, Minimum) < 0) value = Minimum;
            return value;
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => d.CoerceValue(ValueProperty);
    }
}
