/*
 * Presents one record field for editing. Each configuration property reads and writes the matching
 * member of the wrapped DataItem, then raises a change notification, so nothing is cached here.
 * The optional device link serves the chart part of the class, which takes the journal, the rows
 * and the item's position from it; without a device the item can still be edited but draws no
 * line. The service lines command opens a modal editor on the item's table and assigns the
 * editor's dictionary back through ServiceLines only when the dialog returns true.
 */
using System.Collections.Generic;
using System.Windows.Input;
using MViewer.Base;
using MViewer.MrpJournal.Enums;
using MViewer.MrpJournal.Models;
using MViewer.MrpJournal.Views;
using MViewer.Классы.Приложение;
using ReactiveUI;

namespace MViewer.MrpJournal.ViewModels
{
    /// <summary>
    /// One field of a device record. Edits go straight into the wrapped DataItem (Data), which the
    /// configuration editor saves. In the journal window the item can also be drawn as a chart line
    /// of its values over time (DataItemViewModel.Chart.cs).
    /// </summary>
    public partial class DataItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Null when the item is built without a device; ChartLineName then falls back to the bare
        /// item name, and the chart part draws nothing.
        /// </summary>
        private readonly MrpDeviceDataViewModel _device;

        public DataItemViewModel(DataItem data, MrpDeviceDataViewModel device = null)
        {
            Data = data;
            _device = device;
            EditServiceLinesCommand = new RelayCommand(_ => EditServiceLines());
        }

        public DataItem Data { get; }

        #region Configuration

        public string Name
        {
            get => Data.Name;
            set { Data.Name = value; this.RaisePropertyChanged(); }
        }

        public DataType DataType
        {
            get => Data.DataType;
            set { Data.DataType = value; this.RaisePropertyChanged(); }
        }

        public int Address
        {
            get => Data.Address;
            set { Data.Address = value; this.RaisePropertyChanged(); }
        }

        public int Size
        {
            get => Data.Size;
            set { Data.Size = value; this.RaisePropertyChanged(); }
        }

        public ByteOrder ByteOrder
        {
            get => Data.ByteOrder;
            set { Data.ByteOrder = value; this.RaisePropertyChanged(); }
        }

        public EventCategory EventCategory
        {
            get => Data.EventCategory;
            set { Data.EventCategory = value; this.RaisePropertyChanged(); }
        }

        public string Unit
        {
            get => Data.Unit;
            set { Data.Unit = value; this.RaisePropertyChanged(); }
        }

        public double? Coefficient
        {
            get => Data.Coefficient;
            set { Data.Coefficient = value; this.RaisePropertyChanged(); }
        }

        public double? Offset
        {
            get => Data.Offset;
            set { Data.Offset = value; this.RaisePropertyChanged(); }
        }

        public Dictionary<int, string> ServiceLines
        {
            get => Data.ServiceLines;
            set { Data.ServiceLines = value; this.RaisePropertyChanged(); }
        }

        /// <summary>
        /// Opens the code-to-text table (STR codes, UNION bits) of the item; saving replaces it.
        /// </summary>
        public ICommand EditServiceLinesCommand { get; }

        private void EditServiceLines()
        {
            // A null table is edited as an empty one, so the editor always gets a dictionary; the
            // item's own value stays null unless the dialog is confirmed.
            var viewModel = new ServiceLinesEditorViewModel(ServiceLines ?? new Dictionary<int, string>());
            var window = new ServiceLinesEditorWindow(viewModel);
            // ShowDialog gives false or null on cancel; only true stores the result, through the
            // setter so the change notification is raised.
            if (window.ShowDialog() == true)
                ServiceLines = viewModel.Dictionary;
        }

        #endregion
    }
}
