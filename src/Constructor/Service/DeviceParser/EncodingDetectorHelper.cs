/*
 * Guesses a text file's encoding for the parsers. It first checks for a byte-order mark, then
 * tests whether the whole content is valid UTF-8, then checks for a UTF-16 LE byte pattern. If
 * none of these match, it falls back to Windows code page 1251.
 */
using System.IO;
using System.Text;

namespace MViewer.Constructor.Service.DeviceParser;

/// <summary>
/// Определяет кодировку файла для парсеров проекта устройства.
/// </summary>
public static class EncodingDetectorHelper
{
    public static Encoding DetectEncoding(string filePath)
    {
        // In a file shorter than four bytes the unread slots stay zero, and DetectByBom then
        // compares them as zeros.
        var bom = new byte[4];

        using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            file.Read(bom, 0, 4);
        }

        var encodingByBom = DetectByBom(bom);

        if (encodingByBom != null)
            return encodingByBom;

        // The whole file is read a second time, because the UTF-8 and UTF-16 checks need more than
        // the first four bytes.
        var bytes = File.ReadAllBytes(filePath);

        // Content with only bytes up to 0x7F passes this check, so plain ASCII is reported as
        // UTF-8.
        if (IsUtf8(bytes))
            return Encoding.UTF8;

        if (IsUtf16Le(bytes))
            return Encoding.Unicode;

        return Encoding.GetEncoding(1251);
    }

    private static Encoding? DetectByBom(byte[] bom)
    {
        // Each branch compares the leading bytes against one known byte-order-mark pattern and
        // returns the first match.
        if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
            return Encoding.UTF8;

        if (bom[0] == 0xff && bom[1] == 0xfe)
            return Encoding.Unicode;

        if (bom[0] == 0xfe && bom[1] == 0xff)
            return Encoding.BigEndianUnicode;

        if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76)
            return Encoding.UTF7;

        if (bom[0] == 0x0 && bom[1] == 0x0 && bom[2] == 0xfe && bom[3] == 0xff)
            return Encoding.UTF32;

        if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0)
            return Encoding.UTF32;

        return null;
    }

    /// <summary>
    /// Walks the bytes as UTF-8 sequences: a lead byte in C0–DF, E0–EF or F0–F4 must be followed by
    /// one, two or three bytes in 80–BF. For example, D0 9F advances by two. A stray 80–BF byte, a
    /// lead byte above F4, or a sequence cut off at the end returns false.
    /// </summary>
    private static bool IsUtf8(byte[] bytes)
    {
        var index = 0;

        while (index < bytes.Length)
        {
            if (bytes[index] <= 0x7f)
            {
                index++;
                continue;
            }

            if (bytes[index] >= 0xc0 && bytes[index] <= 0xdf)
            {
                if (index + 1 >= bytes.Length ||
                    bytes[index + 1] < 0x80 ||
                    bytes[index + 1] > 0xbf)
                {
                    return false;
                }

                index += 2;
                continue;
            }

            if (bytes[index] >= 0xe0 && bytes[index] <= 0xef)
            {
                if (index + 2 >= bytes.Length ||
                    bytes[index + 1] < 0x80 ||
                    bytes[index + 1] > 0xbf ||
                    bytes[index + 2] < 0x80 ||
                    bytes[index + 2] > 0xbf)
                {
                    return false;
                }

                index += 3;
                continue;
            }

            if (bytes[index] >= 0xf0 && bytes[index] <= 0xf4)
            {
                if (index + 3 >= bytes.Length ||
                    bytes[index + 1] < 0x80 ||
                    bytes[index + 1] > 0xbf ||
                    bytes[index + 2] < 0x80 ||
                    bytes[index + 2] > 0xbf ||
                    bytes[index + 3] < 0x80 ||
                    bytes[index + 3] > 0xbf)
                {
                    return false;
                }

                index += 4;
                continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs only after IsUtf8 has failed, and samples at most 500 two-byte units, counting the
    /// units whose second byte is zero. With 10 bytes and 4 zero second bytes the ratio is 0.8 and
    /// the result is true; with 3 it is 0.6 and false. A file under two bytes is false.
    /// </summary>
    private static bool IsUtf16Le(byte[] bytes)
    {
        var evenZeroBytes = 0;
        var pairs = bytes.Length / 2;

        if (pairs == 0)
            return false;

        var sampleSize = pairs > 500 ? 500 : pairs;

        for (var index = 0; index < sampleSize; index++)
        {
            if (bytes[index * 2 + 1] == 0)
                evenZeroBytes++;
        }

        return (double)evenZeroBytes / sampleSize > 0.7;
    }
}
