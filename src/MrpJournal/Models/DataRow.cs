/*
 * Holds one decoded journal line for a device: its time text, an optional event text, and a number
 * with its display string for each converted field.
 */
using System.Collections.Generic;

namespace MViewer.MrpJournal.Models
{
    public class DataRow
    {
        public string Time { get; set; } = string.Empty;
        public string Event { get; set; } = string.Empty;
        public List<(double key, string value)> Data { get; set; } = [];
    }
}
