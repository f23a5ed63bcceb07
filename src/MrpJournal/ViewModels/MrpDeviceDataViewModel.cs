using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MViewer.Base;
using MViewer.MrpJournal.Models;
using ReactiveUI;

namespace MViewer.MrpJournal.ViewModels
{
    /// <summary>
    /// A configured MRP device: the configuration it wraps (Device, saved as it is), its data items
    /// and the rows read from the journal files for it.
    /// </summary>
    public partial class MrpDeviceDataViewModel : ViewModelBase
    {
        /// <param name="device">Configuration of the device.</param>
        public MrpDeviceDataViewModel(DeviceData device)
        {
            Device = device;
            Device.Data ??= [];
            DataItems = new ObservableCollection<DataItemViewModel>(
                Device.Data.Select(item => new DataItemViewModel(item, this)));
            // Items added or removed in the editor reach the configuration that is saved.
            DataItems.CollectionChanged += (_, _) => Device.Data = DataItems.Select(item => item.Data).ToList();
        }

        public DeviceData Device { get; }

        public uint DeviceId
        {
            get => Device.DeviceId;
            set
            {
                Device.DeviceId = value;
                this.RaisePropertyChanged();
            }
        }

        public string Name
        {
            get => Device.Name;
            set
            {
                Device.Name = value;
                this.RaisePropertyChanged();
            }
        }

        public ObservableCollection<DataItemViewModel> DataItems { get; }

        /// <summary>
        /// Rows decoded from the journal files, in file order; power-on rows carry an Event.
        /// </summary>
        public List<DataRow> DataRows { get; set; } = [];
    }
}
