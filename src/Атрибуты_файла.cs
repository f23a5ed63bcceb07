/*
 * Describes a file by path, name and human-readable size. Assigning the path checks the disk. When
 * the file exists, the name and formatted size are filled in from it; otherwise those two keep
 * their previous values.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace MViewer
{
    public class Атрибуты_файла : Атрибуты_типа
    {
        /// <summary>Используемый файл</summary>
        private string имя_файла;

        /// <summary>Размер файла</summary>
        private string размер_файла;

        /// <summary>Путь к файлу</summary>
        private string путь_к_файлу;

        public string Имя_файла
        {
            get { return имя_файла; }
            set
            {
                имя_файла = value;
                NotifyPropertyChanged(nameof(Имя_файла));
            }
        }

        public string Размер_файла
        {
            get { return размер_файла; }
            set
            {
                размер_файла = value;
                NotifyPropertyChanged(nameof(Размер_файла));
            }
        }

        public string Путь_к_файлу
        {
            get { return путь_к_файлу; }
            set
            {
                путь_к_файлу = value;

                // Every path assignment reads the file from disk, whether it comes from the
                // constructor, the UI or XML loading. So the name and size reflect the file as it
                // is at that moment.
                if (File.Exists(путь_к_файлу))
                {
                    // Устанавливаем имя файла.
                    Имя_файла = Path.GetFileName(путь_к_файлу);

                    // Отображаем размер файла.
                    FileInfo fileInfo = new FileInfo(путь_к_файлу);
                    Размер_файла = BytesToString(fileInfo.Length);
                }

                NotifyPropertyChanged(nameof(Путь_к_файлу));
            }
        }

        //Method to Calculate size of file.
        private static String BytesToString(long byteCount)
        {
            string[] suf = { " байт", " КБ", " МБ", " ГБ", " ТБ" };
            // Zero is returned directly because Math.Log(0) is negative infinity. Otherwise the
            // unit is floor(log base 1024). For 1536 bytes the log is about 1.06, so the index is
            // 1, and 1536/1024 rounds to 1.5. The result is 1.5 КБ, with the current culture's
            // decimal separator.
            if (byteCount == 0)
                return "0" + suf[0];
            long bytes = Math.Abs(byteCount);
            int index = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, index), 1);
            return (Math.Sign(byteCount) * num).ToString() + suf[index];
        }

        public Атрибуты_файла()
        {
        }
        public Атрибуты_файла(string _путь_к_файлу)
        {
            Путь_к_файлу = _путь_к_файлу;
        }
    }
}
