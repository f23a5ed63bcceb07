using MViewer.MrpJournal.Models;

namespace MViewer.MrpJournal.ViewModels
{
    public partial class MrpDeviceDataViewModel
    {
        /// <param name="device">Configuration of the device.</param>
        /// <param name="journal">The journal window's view model, on whose chart the device's items
        /// draw their lines.</param>
        public MrpDeviceDataViewModel(DeviceData device, MrpJournalViewModel journal) : this(device)
        {
            Journal = journal;
        }

        /// <summary>Null in the configuration editor, which draws no chart.</summary>
        public MrpJournalViewModel Journal { get; }
    }
}
