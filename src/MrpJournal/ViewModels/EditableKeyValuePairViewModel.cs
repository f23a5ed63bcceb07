using MViewer.Base;
using ReactiveUI;

namespace MViewer.MrpJournal.ViewModels
{
    /// <summary>
    /// One editable row of the service lines table: a code (or bit number) and its text.
    /// </summary>
    public class EditableKeyValuePairViewModel : ViewModelBase
    {
        private int _key;
        private string _value;

        public EditableKeyValuePairViewModel(int key, string value)
        {
            _key = key;
            _value = value;
        }

        public int Key
        {
            get => _key;
            set => this.RaiseAndSetIfChanged(ref _key, value);
        }

        public string Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }
    }
}
