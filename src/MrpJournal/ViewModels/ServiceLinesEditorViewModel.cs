/*
 * Backs an editor for a map from integer keys to text. The constructor mirrors the given
 * dictionary into DictionaryItems. Adding and deleting change the dictionary and the list
 * together, while Save rebuilds Dictionary from the list and raises RequestClose with true.
 */
using MViewer.Base;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using MViewer.Классы.Приложение;

namespace MViewer.MrpJournal.ViewModels
{
    public class ServiceLinesEditorViewModel : ViewModelBase
    {
        public ObservableCollection<EditableKeyValuePairViewModel> DictionaryItems { get; set; }
        public Dictionary<int, string> Dictionary { get; private set; }

        private int _newKey;
        public int NewKey
        {
            get => _newKey;
            set
            {
                _newKey = value;
                this.RaisePropertyChanged();
            }
        }

        private string _newValue;
        public string NewValue
        {
            get => _newValue;
            set
            {
                _newValue = value;
                this.RaisePropertyChanged();
            }
        }

        private EditableKeyValuePairViewModel _selectedItem;
        public EditableKeyValuePairViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                this.RaisePropertyChanged();
            }
        }

        public ICommand AddRowCommand { get; }
        public ICommand DeleteRowCommand { get; }
        public ICommand SaveCommand { get; }

        public event Action<bool> RequestClose;

        public ServiceLinesEditorViewModel(Dictionary<int, string> dictionary)
        {
            // Keeps the caller's dictionary object, so adds and deletes show up in it directly
            // until Save swaps in a new one.
            Dictionary = dictionary;
            DictionaryItems = new ObservableCollection<EditableKeyValuePairViewModel>(Dictionary.Select(kv => new EditableKeyValuePairViewModel(kv.Key, kv.Value)));

            AddRowCommand = new RelayCommand(AddItem);
            DeleteRowCommand = new RelayCommand(DeleteItem);
            SaveCommand = new RelayCommand(Save);
        }

        private void AddItem(object parameter)
        {
            // A key that is already present is ignored without notice. NewKey and NewValue keep
            // their values afterwards.
            if (!Dictionary.ContainsKey(NewKey))
            {
                var newItem = new EditableKeyValuePairViewModel(NewKey, NewValue);
                Dictionary[NewKey] = NewValue;
                DictionaryItems.Add(newItem);
            }
        }

        private void DeleteItem(object parameter)
        {
            // The row to delete comes from the command parameter, not from SelectedItem; any other
            // parameter is ignored.
            if (parameter is EditableKeyValuePairViewModel item)
            {
                Dictionary.Remove(item.Key);
                DictionaryItems.Remove(item);
            }
        }

        private void Save(object parameter)
        {
            // Обновляем словарь из редактируемых элементов
            Dictionary = DictionaryItems.ToDictionary(kv => kv.Key, kv => kv.Value);
            
            // The line above replaces Dictionary with a new object built from the rows, so a
            // caller holding the old reference does not see the rebuild. ToDictionary throws if
            // two rows share a key.
            RequestClose?.Invoke(true);
        }
    }
}
