// Stand-in for Xceed.Wpf.Toolkit (Extended.Wpf.Toolkit, not served here): the toolkit's rich text box,
// a WPF RichTextBox that can also be cleared.
namespace Xceed.Wpf.Toolkit
{
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        /// <summary>Removes all of the document's content.</summary>
        public void Clear() => Document.Blocks.Clear();
    }
}
