using System.Collections.ObjectModel;
using System.Linq;
using MViewer.MrpJournal.Models;

namespace MViewer.MrpJournal.ViewModels
{
    /// <summary>
    /// One row of the journal table page: its number in the device's visible rows, its time and
    /// its cells, one per data item.
    /// </summary>
    public class DataRowViewModel
    {
        public int Number { get; set; }
        public string Time { get; set; } = string.Empty;
        public string Event { get; set; } = string.Empty;
        public ObservableCollection<DataRowItem> DataItems { get; set; } = [];

        /// <summary>
        /// Turns the row back into a model row, so a table page is exported as the journal rows.
        /// </summary>
        public DataRow ToDataRow() => new()
        {
            Time = Time,
            Event = Event,
            Data = DataItems.Select(item => (item.Key, item.Value)).ToList()
        };
    }
}
