using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace MViewer.Design.CustomControls;

/// <summary>
/// A combo box whose drop-down is a list box of check boxes (PART_ListBox, exposed as _listbox).
/// The checked items and SelectedItemsText follow each other: checking items rewrites the text,
/// and a text set through the binding checks the items it names. How text and items map is up to
/// the derived control.
/// </summary>
public abstract class MultiSelectComboBox : ComboBox
{
    public static readonly DependencyProperty SelectedItemsTextProperty = DependencyProperty.Register(
        nameof(SelectedItemsText), typeof(string), typeof(MultiSelectComboBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((MultiSelectComboBox)d).SelectItemsFromText()));

    /// <summary>
    /// The list box inside the drop-down; null until the template is applied.
    /// </summary>
    public ListBox _listbox;

    private bool _synchronizing;

    public string SelectedItemsText
    {
        get => (string)GetValue(SelectedItemsTextProperty);
        set => SetValue(SelectedItemsTextProperty, value);
    }

    /// <summary>
    /// The checked items in the order they were checked; null until the template is applied.
    /// </summary>
    public IList SelectedItems => _listbox?.SelectedItems;

    public override void OnApplyTemplate()
    {
        if (_listbox != null)
        {
            _listbox.SelectionChanged -= OnListSelectionChanged;
            ((INotifyCollectionChanged)_listbox.Items).CollectionChanged -= OnListItemsChanged;
        }

        base.OnApplyTemplate();

        _listbox = GetTemplateChild("PART_ListBox") as ListBox;
        if (_listbox != null)
        {
            _listbox.SelectionChanged += OnListSelectionChanged;
            ((INotifyCollectionChanged)_listbox.Items).CollectionChanged += OnListItemsChanged;
            SelectItemsFromText();
        }
    }

    private void OnListItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => SelectItemsFromText();

    /// <summary>
    /// The text for the list's items and which of them are checked, based on the current text.
    /// </summary>
    protected abstract string ComposeText(string currentText, IList<object> items, IList<bool> checkedFlags);

    /// <summary>
    /// Whether the item at index is one of the items the text names.
    /// </summary>
    protected abstract bool IsNamedByText(string text, int index, object item);

    private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_synchronizing || _listbox == null)
        {
            return;
        }

        var items = _listbox.Items.Cast<object>().ToList();
        var flags = items.Select(item => _listbox.SelectedItems.Contains(item)).ToList();

        _synchronizing = true;
        try
        {
            SetCurrentValue(SelectedItemsTextProperty, ComposeText(SelectedItemsText, items, flags));
        }
        finally
        {
            _synchronizing = false;
        }
    }

    private void SelectItemsFromText()
    {
        if (_synchronizing || _listbox == null)
        {
            return;
        }

        _synchronizing = true;
        try
        {
            var items = _listbox.Items.Cast<object>().ToList();
            _listbox.SelectedItems.Clear();
            for (var i = 0; i < items.Count; i++)
            {
                if (IsNamedByText(SelectedItemsText, i, items[i]))
                {
                    _listbox.SelectedItems.Add(items[i]);
                }
            }
        }
        finally
        {
            _synchronizing = false;
        }
    }
}
