using System.IO;
using System.Text;
using Ude;

namespace MViewer.SimpleHelpers;

/// <summary>
/// Кодировка текстового файла (осциллограммы .dfi, файлы проекта Keil).
/// </summary>
public static class FileEncoding
{
    /// <summary>
    /// The encoding the content of the file shows; when none can be told, defaultIfNotDetected, or
    /// windows-1251 where the caller gives none.
    /// </summary>
    public static Encoding DetectFileEncoding(string inputFilename, Encoding defaultIfNotDetected = null)
    {
        using (var stream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            var detector = new CharsetDetector();
            detector.Feed(stream);
            detector.DataEnd();
            if (detector.Charset != null)
            {
                try
                {
                    return Encoding.GetEncoding(detector.Charset);
                }
                catch (System.ArgumentException)
                {
                }
            }
        }

        return defaultIfNotDetected ?? Encoding.GetEncoding(1251);
    }
}
