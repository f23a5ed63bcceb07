/*
 * Builds the filtered, selectable list behind the parameter picker dialog. The constructor copies
 * the items into `AllParameters`, takes the collection's default view and attaches
 * `FilterParameter` to it. It then subscribes to changes of the search text, the writable-only
 * flag and the selection. Search and flag changes lead to `RefreshView`, which re-runs the filter,
 * recounts the visible items and keeps the selection inside the view. `Dispose` ends the
 * subscriptions, so the owner must call it when the dialog is done.
 */
using MViewer.Base;
using MViewer.SignalGenerator.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Data;

namespace MViewer.SignalGenerator.ViewModels
{
    public sealed class ParameterPickerWindowViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Holds every subscription made in the constructor so that `Dispose` can end them all.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new();

        public ParameterPickerWindowViewModel(IEnumerable<ParameterPickerItem> parameters,
            ParameterPickerItem? selectedItem)
        {
            // Set before the first refresh so that the initial view already hides unsupported
            // items.
            this.OnlyWritable = true;
            // A null sequence yields an empty collection, so `TotalCount` is 0 and `CanAccept`
            // becomes false.
            this.AllParameters = new System.Collections.ObjectModel.ObservableCollection<ParameterPickerItem>(parameters ?? Enumerable.Empty<ParameterPickerItem>());
            // The filter goes on the collection's shared default view, so it applies to any
            // control bound to `AllParameters` without its own view.
            this.ParametersView = CollectionViewSource.GetDefaultView(this.AllParameters);
            this.ParametersView.Filter = FilterParameter;
            // Falls back to the first item; if that item is filtered out, the `RefreshView` call
            // at the end replaces it.
            this.SelectedItem = selectedItem ?? this.AllParameters.FirstOrDefault();

            // `WhenAnyValue` also emits the current value, and `Throttle` only passes a value
            // after 200 ms without another change, so a burst of keystrokes causes one refresh.
            _subscriptions.Add(this.WhenAnyValue(x => x.SearchText)
                .Throttle(TimeSpan.FromMilliseconds(200), ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => RefreshView()));

            // `Skip(1)` drops the initial emission because the constructor refreshes explicitly.
            _subscriptions.Add(this.WhenAnyValue(x => x.OnlyWritable)
                .Skip(1)
                .Subscribe(_ => RefreshView()));

            _subscriptions.Add(this.WhenAnyValue(x => x.SelectedItem)
                .Skip(1)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(this.CanAccept))));

            RefreshView();
        }

        public System.Collections.ObjectModel.ObservableCollection<ParameterPickerItem> AllParameters { get; }

        public ICollectionView ParametersView { get; }

        [Reactive]
        public string? SearchText { get; set; }

        [Reactive]
        public bool OnlyWritable { get; set; }

        [Reactive]
        public ParameterPickerItem? SelectedItem { get; set; }

        [Reactive]
        public int FilteredCount { get; private set; }

        /// <summary>
        /// Not reactive itself; `ResultsText` is re-announced only from `RefreshView`.
        /// </summary>
        public int TotalCount => this.AllParameters.Count;

        public bool CanAccept => this.SelectedItem is not null;

        public string ResultsText => $"Показано: {this.FilteredCount} из {this.TotalCount}";

        public void RefreshView()
        {
            this.ParametersView.Refresh();
            // The count is taken after `Refresh`, so it reflects the current filter.
            this.FilteredCount = this.ParametersView.Cast<object>().Count();

            // If the selection is hidden, the first visible item takes its place, or null when
            // nothing is visible, which turns `CanAccept` false.
            if (this.SelectedItem is not null &&
                !this.ParametersView.Cast<ParameterPickerItem>().Contains(this.SelectedItem))
            {
                this.SelectedItem = this.ParametersView.Cast<ParameterPickerItem>().FirstOrDefault();
            }

            this.RaisePropertyChanged(nameof(this.CanAccept));
            this.RaisePropertyChanged(nameof(this.ResultsText));
        }

        private bool FilterParameter(object candidate)
        {
            if (candidate is not ParameterPickerItem item) return false;
            if (this.OnlyWritable && !item.IsSupported) return false;
            // A blank query accepts every item that passed the writable check.
            if (string.IsNullOrWhiteSpace(this.SearchText)) return true;

            // For example, " abc " becomes "ABC" and matches an item whose `SearchText` is "XABCX"
            // but not "xabcx", because the ordinal comparison needs the stored text to be upper
            // case.
            var upperSearch = this.SearchText.Trim().ToUpperInvariant();
            return item.SearchText.AsSpan().Contains(upperSearch, StringComparison.Ordinal);
        }

        public void Dispose()
        {
            foreach (var sub in _subscriptions)
                sub.Dispose();
            // Clearing the list makes a second `Dispose` call do nothing.
            _subscriptions.Clear();
        }
    }
}
