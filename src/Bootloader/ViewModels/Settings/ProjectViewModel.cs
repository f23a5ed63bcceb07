/*
 * Holds the editable settings of one project: its name, its list of device view models and its
 * boot addresses, each wrapping a model. Edits stay on the view models until ChangeModel copies
 * them into the models and records the current device list in `_itemsSnapshot`. RevertModel undoes
 * edits and restores that list. Device view models are owned here: each has a change subscription
 * in `_subscriptions`, and they are disposed when they leave through a commit or a revert, or when
 * the project is disposed. `_lock` serialises insertion, deletion, commit and revert.
 */
using DynamicData;
using DynamicData.Binding;
using MoreLinq;
using MViewer.Base;
using MViewer.Bootloader.Model;
using MViewer.Connection.ViewModels.Protocol;
using MViewer.Core.Classes;
using MViewer.Design.Dialogs;
using MViewer.LogService;
using MViewer.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace MViewer.Bootloader.ViewModels.Settings
{
    public class ProjectViewModel : ViewModelBase, IViewModel<ProjectModel>, IDisposable
    {
        /// <summary>
        /// Guards `Devices`, `_subscriptions` and `_itemsSnapshot` against overlapping insert,
        /// delete, commit and revert.
        /// </summary>
        private readonly object _lock = new object();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Device list as of the last commit; ChangeModel and RevertModel compare `Devices` against
        /// it.
        /// </summary>
        private readonly List<DeviceViewModel> _itemsSnapshot = new List<DeviceViewModel>();
        private readonly SourceList<DeviceViewModel> _itemsSource = new SourceList<DeviceViewModel>();
        /// <summary>
        /// Maps each device view model made by InsertDevice to its change subscription, so both can
        /// be disposed together.
        /// </summary>
        private readonly Dictionary<DeviceViewModel, IDisposable> _subscriptions = new Dictionary<DeviceViewModel, IDisposable>();

        public ProjectViewModel(string name, DialogManager dialogManager) : this(new ProjectModel(name), dialogManager)
        {
        }

        public ProjectViewModel(ProjectModel model, DialogManager dialogManager)
        {
            Model = model;
            Name = model.Name;
            _dialogManager = dialogManager;

            _itemsSource.AddRange(Devices);
            _itemsSnapshot.AddRange(Devices);

            CreateDeviceCommand = ReactiveCommand.Create(CreateDevice);
            // Deletion is enabled only while more than one device is listed, re-evaluated on each
            // change to `Devices`.
            DeleteDeviceCommand = ReactiveCommand.Create<DeviceViewModel>(DeleteDevice, Devices.ToObservableChangeSet().Select(_ => Devices.Count > 1));
            RenameDeviceCommand = ReactiveCommand.Create<DeviceViewModel>(RenameDevice);
            ExportToClipboardCommand = ReactiveCommand.Create(ExportToClipboard);
            ImportFromClipboardCommand = ReactiveCommand.Create(ImportFromClipboard);
            // Clipboard failures from either command, including an exception while building the
            // export dictionary, are logged instead of escaping.
            ExportToClipboardCommand.ThrownExceptions.Merge(ImportFromClipboardCommand.ThrownExceptions).Subscribe(exception => Logger.Error($"Ошибка работы с буфером обмена. Исключение: {exception}")).DisposeWith(_disposables);

            model.Devices.ForEach(InsertDevice);
            SelectedDevice = Devices.FirstOrDefault();
            BootAddresses.AddRange(model.BootAddresses.Select(x => new BootAddressViewModel(x)));

            // Guarantees at least one device, even for a project whose model has none.
            if (Devices.Count == 0)
                CreateDevice();

            _itemsSource.AddRange(Devices);
            _itemsSnapshot.AddRange(Devices);

            // Mirrors every add and remove on `Devices` into `_itemsSource`, so the source list
            // follows the visible collection.
            Devices.ObserveCollectionChanges()
                .Subscribe(x =>
                {
                    var args = x.EventArgs;
                    if (args.NewItems != null)
                        _itemsSource.AddRange(args.NewItems.Cast<DeviceViewModel>());
                    if (args.OldItems != null)
                        _itemsSource.RemoveMany(args.OldItems.Cast<DeviceViewModel>());
                })
                .DisposeWith(_disposables);

            // Raises a change for the whole `Devices` property on any collection change, so
            // bindings on the collection as a whole refresh.
            Devices.ToObservableChangeSet().Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(Devices));
            }).DisposeWith(_disposables);

            // A property change on any boot address is reported as a change of `BootAddresses`.
            BootAddresses.ToObservableChangeSet().AutoRefresh(x => x.Value)
                .MergeMany(x => x.Changed)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(BootAddresses)))
                .DisposeWith(_disposables);
        }

        private readonly DialogManager _dialogManager;
        [Reactive]
        public string Name { get; set; }

        [Reactive]
        public DeviceViewModel SelectedDevice { get; set; }

        public ObservableCollection<DeviceViewModel> Devices { get; } = new ObservableCollection<DeviceViewModel>();

        public ObservableCollection<BootAddressViewModel> BootAddresses { get; } = new ObservableCollection<BootAddressViewModel>();

        public ICommand CreateDeviceCommand { get; }
        public ICommand DeleteDeviceCommand { get; }
        public ICommand RenameDeviceCommand { get; }
        public ReactiveCommand<Unit, Unit> ExportToClipboardCommand { get; }
        public ReactiveCommand<Unit, Unit> ImportFromClipboardCommand { get; }
        public ProjectModel Model { get; }

        public void ChangeModel()
        {
            lock (_lock)
            {
                Model.Name = Name;
                foreach (var bootAddressViewModel in BootAddresses)
                    bootAddressViewModel.ChangeModel();

                foreach (var deviceViewModel in Devices)
                    deviceViewModel.ChangeModel();

                // The second output of this comparison is the set of devices to dispose; their
                // subscriptions go first.
                if (!_itemsSnapshot.SequenceEqual(Devices, out _, out var removedItems))
                    foreach (var item in removedItems)
                    {
                        if (_subscriptions.TryGetValue(item, out var s))
                        {
                            s.Dispose();
                            _subscriptions.Remove(item);
                        }

                        item.Dispose();
                    }
                // The snapshot is refreshed before the models are synchronised, so the next two
                // loops work against the committed list.
                _itemsSnapshot.Clear();
                _itemsSnapshot.AddRange(Devices);

                //удаляем лишние модели
                foreach (var deviceModel in Model.Devices.ToArray())
                {
                    if (!_itemsSnapshot.Select(x => x.Model).Contains(deviceModel))
                        Model.Devices.Remove(deviceModel);
                }

                foreach (var deviceViewModel in _itemsSnapshot)
                {
                    if (!Model.Devices.Contains(deviceViewModel.Model))
                        Model.Devices.Add(deviceViewModel.Model);
                }
            }
        }

        public void RevertModel()
        {
            lock (_lock)
            {
                // Devices added since the last commit are disposed, and `Devices` is rebuilt from
                // the snapshot.
                if (!Devices.SequenceEqual(_itemsSnapshot, out _, out var addedItems))
                {
                    foreach (var item in addedItems)
                    {
                        if (_subscriptions.TryGetValue(item, out var s))
                        {
                            s.Dispose();
                            _subscriptions.Remove(item);
                        }

                        item.Dispose();
                    }

                    Devices.Clear();
                    Devices.AddRange(_itemsSnapshot);
                }

                foreach (var bootAddressViewModel in BootAddresses)
                    bootAddressViewModel.RevertModel();

                foreach (var deviceViewModel in Devices)
                    deviceViewModel.RevertModel();

                // Keeps the at-least-one-device rule; CreateDevice already selects the new device,
                // so the selection check is skipped.
                if (Devices.Count == 0)
                {
                    CreateDevice();
                    return;
                }

                // After Clear the selection may point to a device no longer listed or be null;
                // both cases are reset here.
                if (SelectedDevice == null || !Devices.Contains(SelectedDevice))
                    SelectedDevice = Devices.FirstOrDefault();
            }
        }

        private void CreateDevice()
        {
            // Numbers the name by the current count plus one: with two devices listed, the name
            // ends in "#3".
            InsertDevice(new DeviceModel($"Новое устройство #{Devices.Count + 1}"));
        }

        private void InsertDevice(DeviceModel deviceModel)
        {
            lock (_lock)
            {
                var vm = new DeviceViewModel(deviceModel);
                // Property changes of the device are re-raised on this view model under the same
                // property name.
                var sub = vm.Changed.Subscribe(x => this.RaisePropertyChanged(x.PropertyName));
                _subscriptions.Add(vm, sub);

                // The new device goes right after the selected one and becomes selected. With the
                // selection at index 0, it is inserted at index 1. If the selection is not in
                // `Devices`, IndexOf gives -1 and the insert lands at index 0.
                if (SelectedDevice != null)
                {
                    var selectedIndex = Devices.IndexOf(SelectedDevice) + 1;
                    Devices.Insert(selectedIndex, vm);
                }
                else Devices.Add(vm);

                SelectedDevice = vm;
            }
        }

        private void DeleteDevice(DeviceViewModel device)
        {
            if (device == null) return;

            lock (_lock)
            {
                // Selects the device before the removed one. For [A, B, C], removing B gives index
                // 0, so A is selected. Removing A gives -1, clamped to 0, so B is selected.
                var index = Devices.IndexOf(device) - 1;
                Devices.Remove(device);

                SelectedDevice = Devices.Count == 0 ? null : Devices[Math.Max(0, index)];
            }
        }

        private void RenameDevice(DeviceViewModel device)
        {
            // The dialog opens with the current name, and the name changes only on a successful
            // close.
            var renameDialogViewModel = new RenameDialogViewModel("Переименование устройства", _dialogManager) { Text = device.Name };
            _dialogManager.CreateDialog(renameDialogViewModel)
                .WithSuccessCallback(() =>
                {
                    device.Name = renameDialogViewModel.Text;
                    renameDialogViewModel.Dispose();
                })
                .Show();
        }

        private void ExportToClipboard()
        {
            bool success = ClipboardHelper.TrySetText(Newtonsoft.Json.JsonConvert.SerializeObject(BootAddresses.Select(x=> new KeyValuePair<string, ushort>(x.Name, x.Value)).ToDictionary(), Newtonsoft.Json.Formatting.Indented));
            if (!success)
            {
                Logger.Warn("Не удалось скопировать адреса загрузчика в буфер обмена: буфер занят другим приложением");
                MessageBox.Show("Буфер обмена занят другим приложением. Повторите копирование.", "Копирование", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Only addresses whose name appears in the clipboard JSON are updated; the others keep
        /// their values. Any failure, such as text that is not JSON, is swallowed.
        /// </summary>
        private void ImportFromClipboard()
        {
            try
            {
                var addresses = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, ushort>>(Clipboard.GetText());
                foreach (var item in BootAddresses)
                    if (addresses.TryGetValue(item.Name, out var val))
                        item.Value = val;
            }
            catch {}          
        }

        public void Dispose()
        {
            // Each tracked subscription is disposed along with its device before the shared
            // subscriptions and the source list.
            _subscriptions.ForEach(x =>
            {
                x.Value.Dispose();
                x.Key.Dispose();
            });
            _disposables.Dispose();
            _itemsSource.Dispose();
            SelectedDevice?.Dispose();
            Devices.ForEach(x => x.Dispose());
            Devices.Clear();
            _subscriptions.Clear();
            _itemsSnapshot.Clear();
        }
    }

    /// <summary>
    /// Wraps a protocol together with a use flag and a package size, re-raising the protocol's
    /// property changes under the same names. The cast needs a protocol that also implements
    /// IReactiveNotifyPropertyChanged, or the constructor throws InvalidCastException.
    /// </summary>
    public class ProtocolViewModel : ReactiveObject, IDisposable
    {
        private readonly IDisposable _disposable;
        public ProtocolViewModel(IProtocolViewModel protocol, bool isUsed, byte packageSize)
        {
            Protocol = protocol;
            IsUsed = isUsed;
            PackageSize = packageSize;
            _disposable = ((IReactiveNotifyPropertyChanged<IReactiveObject>)Protocol).Changed.Subscribe(e => this.RaisePropertyChanged(e.PropertyName));
        }

        [Reactive]
        public IProtocolViewModel Protocol { get; set; }
        [Reactive]
        public bool IsUsed { get; set; }
        [Reactive]
        public byte PackageSize { get; set; }
        public void Dispose() => _disposable.Dispose();
    }
}
