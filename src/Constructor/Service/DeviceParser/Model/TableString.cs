/*
 * Pairs a table string with its description. Tabs in the description become spaces and it is
 * trimmed, and a description that then parses as an int is dropped, so " 12\t" gives "".
 */
using System;

namespace MViewer.Constructor.Service.DeviceParser.Model
{
    /// <summary>
    /// Запись таблицы со строкой и её расшифровкой
    /// </summary>
    public class TableString
    {
        public TableString(string str, string description)
        {
            this.String = str;
            Description = string.Empty;

            var newDescription = description.Replace("\t", " ").Trim();

            if (int.TryParse(newDescription, out _))
            {
                return;
            }

            this.Description = newDescription;
        }

        public string String { get; }
        public string Description { get; }
    }
}
