/*
 * Describes one node of an observable tree of tabs and controls, with a title, a kind, links to a
 * tab (by Guid, legacy index and object) and to a control, plus expansion and selection flags.
 * Every setter routes through SetField, which raises PropertyChanged only when the value actually
 * changes. CloneWithoutChildren copies these values into a new node whose Children collection
 * starts empty.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MViewer.Классы.Пульт;

public sealed class ControlTreeNode : INotifyPropertyChanged
{
    private string _title;
    private ControlTreeNodeKind _kind;
    private Guid _tabGuid;
    private TabClass _tab;
    private Класс_контрола _control;
    private bool _isExpanded;
    private bool _isSelected;
    private bool _isTreeSelectionHighlighted;
    /// <summary>
    /// Starts at -1 and keeps that value unless it is set.
    /// </summary>
    private int _legacyTabIndex = -1;

    public ControlTreeNode(string title, ControlTreeNodeKind kind)
    {
        _title = title;
        _kind = kind;
        // Children is created once and has no setter, so callers change its contents rather than
        // replace it, and anything bound to it stays attached.
        Children = new ObservableCollection<ControlTreeNode>();
    }

    public string Title
    {
        get => _title;
        set => SetField(ref _title, value);
    }

    public ControlTreeNodeKind Kind
    {
        get => _kind;
        set => SetField(ref _kind, value);
    }

    public ObservableCollection<ControlTreeNode> Children { get; }

    public Guid TabGuid
    {
        get => _tabGuid;
        set => SetField(ref _tabGuid, value);
    }

    public int LegacyTabIndex
    {
        get => _legacyTabIndex;
        set => SetField(ref _legacyTabIndex, value);
    }

    public TabClass Tab
    {
        get => _tab;
        set => SetField(ref _tab, value);
    }

    public Класс_контрола Control
    {
        get => _control;
        set => SetField(ref _control, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetField(ref _isExpanded, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetField(ref _isSelected, value);
    }

    public bool IsTreeSelectionHighlighted
    {
        get => _isTreeSelectionHighlighted;
        set => SetField(ref _isTreeSelectionHighlighted, value);
    }

    /// <summary>
    /// The clone shares the same Tab and Control instances rather than copies of them, and it gets
    /// a fresh, empty Children collection.
    /// </summary>
    public ControlTreeNode CloneWithoutChildren()
    {
        return new ControlTreeNode(Title, Kind)
        {
            TabGuid = TabGuid,
            LegacyTabIndex = LegacyTabIndex,
            Tab = Tab,
            Control = Control,
            IsExpanded = IsExpanded,
            IsSelected = IsSelected,
            IsTreeSelectionHighlighted = IsTreeSelectionHighlighted
        };
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so each setter raises the event under
    /// its own property name.
    /// </summary>
    private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // object.Equals is used, so equal values raise no event and return false; value-type
        // fields are boxed for the comparison.
        if (Equals(field, value)) return false;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }
}
