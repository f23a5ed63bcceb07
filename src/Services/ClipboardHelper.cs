/*
 * Puts Unicode text on the Windows clipboard and retries while the clipboard can't be opened,
 * returning false instead of throwing.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Threading;

namespace MViewer.Services;

public static class ClipboardHelper
{
    private const int RetryCount = 10;
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);

    public static bool TrySetText(string text)
    {
        if (text == null) throw new ArgumentNullException(nameof(text));

        // The loop makes up to ten attempts with nine 50 ms waits between them. The filter lets
        // the tenth ExternalException fall through to return false.
        for (int i = 1; ; i++)
        {
            try
            {
                Clipboard.SetDataObject(new DataObject(DataFormats.UnicodeText, text), true);
                return true;
            }
            catch (ExternalException) when (i < RetryCount)
            {
                Thread.Sleep(RetryDelay);
            }
            catch (ExternalException)
            {
                return false;
            }
        }
    }
}
