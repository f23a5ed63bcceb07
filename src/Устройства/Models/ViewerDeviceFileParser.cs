/*
 * Loads a device from a saved viewer file and picks the format from the first line of text. If
 * that line mentions utf-8 or utf-16, the file is read with XmlSerializer as a Сохранение.
 * Otherwise it is read with BinaryFormatter, whose binder depends on whether the file text
 * contains "MViewer_2". In both cases the first entry of Устройства is returned; the result is
 * null when that list is missing, the root is another type, or an exception occurs.
 */
using System.Diagnostics.CodeAnalysis;
using MViewer.Классы.Сохраняемые_данные;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using MViewer.Классы.Приложение;
using MViewer.LogService;
using MViewer.Классы.Устройство;

namespace MViewer.Устройства.Models
{
    public class ViewerDeviceFileParser : IFileDeviceParser
    {
        public static IFileDeviceParser Instance { get; } = new ViewerDeviceFileParser();
        
        private ViewerDeviceFileParser()
        {
        }

        public Классы.Устройство.Устройство? ParseFileDevice(FileInfo fileInfo)
        {
            try
            {
                Logger.Debug("Парсинг нового mviewer устройства");
                using var fileStream = fileInfo.OpenRead();
                // This second reader, opened by path, only peeks at the first line. An empty file
                // makes ReadLine return null, which throws, and the catch then returns null.
                using var streamReader = new StreamReader(fileInfo.FullName, Encoding.UTF8);
                Классы.Устройство.Устройство? device;

                var read = streamReader.ReadLine() ?? throw new Exception();
                if (read.Contains("utf-8") || read.Contains("utf-16"))
                {
                    // Rewinds the stream so deserialization starts at the beginning of the file.
                    fileStream.Position = 0;
                    // "utf-16" takes precedence and selects little-endian UTF-16; otherwise UTF-8
                    // is used.
                    Encoding encoding = !read.Contains("utf-16")
                        ? new UTF8Encoding(false)
                        : new UnicodeEncoding(false, false);
                    
                    using var reader = new StreamReader(fileStream, encoding);
                    device = new XmlSerializer(typeof(Сохранение)).Deserialize(reader) 
                        is Сохранение info
                        ? info.Устройства?.FirstOrDefault()
                        : null;
                }
                else
                {
                    // Simple assembly style matches saved type names by assembly name without
                    // version details.
                    var formatter = new BinaryFormatter
                    {
                        AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
                    };

                    // The whole file is read again as text only to choose the binder.
                    if (File.ReadAllText(fileInfo.FullName).Contains("MViewer_2"))
                        formatter.Binder = new MViewer_2_To_MViewer_DeserializationBinder();
                    else
                        formatter.Binder = new Binary_DeserializationBinder();
                
                    if (formatter.Deserialize(fileStream) is Сохранение info)
                        device = info.Устройства?.FirstOrDefault();
                    else
                        device = null;
                }
                return device;
            }
            catch (Exception exception)
            {
                Logger.Error("Ошибка парсинга двоичного файла: " + exception);
                return null;
            }
        }
    }
}
