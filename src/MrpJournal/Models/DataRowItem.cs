namespace MViewer.MrpJournal.Models
{
    /// <summary>
    /// One cell of a table row: the numeric value and the text the table shows.
    /// </summary>
    public class DataRowItem
    {
        public double Key { get; set; }
        public string Value { get; set; } = string.Empty;
    }
}
