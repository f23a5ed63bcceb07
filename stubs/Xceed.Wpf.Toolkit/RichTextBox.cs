// Stand-in for Xceed.Wpf.Toolkit (Extended.Wpf.Toolkit, not served here): the toolkit's rich text box,
// a WPF RichTextBox that can also be cleared and whose text can be bound (as plain text).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Xceed.Wpf.Toolkit
{
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(RichTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        private bool _syncing;

        /// <summary>The document's text; setting it replaces the document, editing the document updates it.</summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        /// <summary>Removes all of the document's content.</summary>
        public void Clear() => Document.Blocks.Clear();

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_syncing) return;
            _syncing = true;
            SetCurrentValue(TextProperty, new TextRange(Document.ContentStart, Document.ContentEnd).Text);
            _syncing = false;
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RichTextBox)d;
            if (box._syncing) return;
            box._syncing = true;
            box.Clear();
            box.AppendText(e.NewValue as string ?? string.Empty);
            box._syncing = false;
        }
    }
}
