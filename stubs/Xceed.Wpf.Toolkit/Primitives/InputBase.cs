// Stand-in for Xceed.Wpf.Toolkit (Extended.Wpf.Toolkit, not served here): the text-entry base of the up-down controls.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>A control that shows and edits its value as text.</summary>
    public abstract class InputBase : Control
    {
        /// <summary>
        /// Xceed's InputBase also has CultureInfo and Watermark properties; here each subclass
        /// fixes the culture it parses with.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(InputBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((InputBase)d).OnTextChanged((string)e.NewValue)));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(nameof(TextAlignment), typeof(TextAlignment), typeof(InputBase),
            new PropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(InputBase),
            new PropertyMetadata(false));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }

        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        protected virtual void OnTextChanged(string text) { }
    }
}
