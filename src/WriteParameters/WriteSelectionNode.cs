/*
 * Builds a tri-state checkbox tree of writable device parameters from the application's Node tree.
 * Build passes each root to Create. Create keeps a parameter leaf only when CanWrite accepts it
 * for the chosen value source, and keeps a group only if at least one descendant survives, so
 * empty branches vanish. Each leaf's Value is display text produced by FormatValue. Checking a
 * node pushes the state down to all of its children, then recomputes each ancestor, which becomes
 * null when its children disagree; every change raises PropertyChanged for binding.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.WriteParameters
{
    public sealed class WriteSelectionNode : INotifyPropertyChanged
    {
        /// <summary>
        /// Current-value text equal to this placeholder counts as not writable in CanWrite.
        /// </summary>
        private const string NoDataValue = "нет данных";

        private readonly List<WriteSelectionNode> _children = new();
        /// <summary>
        /// Set only by Create when it links a child; it stays null on roots, so upward propagation
        /// stops there.
        /// </summary>
        private WriteSelectionNode _parent;
        /// <summary>
        /// Nodes start checked, so a freshly built tree selects every writable parameter.
        /// </summary>
        private bool? _isChecked = true;
        private bool _isExpanded;
        private WriteNodeState _state;

        private WriteSelectionNode(string name, string tag, string value, Parameter parameter)
        {
            Name = name;
            Tag = tag;
            Value = value;
            Parameter = parameter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public string Tag { get; }

        public string Value { get; }

        public Parameter Parameter { get; }

        /// <summary>
        /// A node without a Parameter is a group made by Create; leaves always carry one.
        /// </summary>
        public bool IsGroup => Parameter == null;

        public IReadOnlyList<WriteSelectionNode> Children => _children;

        public bool? IsChecked
        {
            get => _isChecked;
            set => SetIsChecked(value, updateChildren: true, updateParent: true);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetField(ref _isExpanded, value);
        }

        public WriteNodeState State
        {
            get => _state;
            set => SetField(ref _state, value);
        }

        /// <summary>
        /// Returns an empty list for null input, and roots that yield nothing writable are dropped.
        /// </summary>
        public static IReadOnlyList<WriteSelectionNode> Build(IEnumerable<Node> nodes, WriteValueSource source)
        {
            var result = new List<WriteSelectionNode>();
            if (nodes == null)
                return result;

            foreach (var node in nodes)
            {
                var item = Create(node, source);
                if (item != null)
                    result.Add(item);
            }

            // A lone root is expanded so its contents show at once instead of a single collapsed
            // row.
            if (result.Count == 1)
                result[0].IsExpanded = true;

            return result;
        }

        /// <summary>
        /// Requires a value object, Полный_параметр set to Visible and Запись true. The Factory
        /// source then needs a non-NaN Заводские; any other source needs a current element that is
        /// non-blank and not the placeholder.
        /// </summary>
        public static bool CanWrite(Parameter parameter, WriteValueSource source)
        {
            if (parameter?.Значение_и_формат?.Значение == null ||
                parameter.Полный_параметр != Visibility.Visible ||
                !parameter.Запись)
            {
                return false;
            }

            if (source == WriteValueSource.Factory)
                return !double.IsNaN(parameter.Заводские);

            var value = parameter.Значение_и_формат.Значение.Текущий_элемент;
            return !string.IsNullOrWhiteSpace(value) && value != NoDataValue;
        }

        /// <summary>
        /// Depth-first pre-order, excluding this node: for children A (which has child B) and D, it
        /// yields A, B, D.
        /// </summary>
        public IEnumerable<WriteSelectionNode> Descendants()
        {
            return _children.SelectMany(child => child.Descendants().Prepend(child));
        }

        /// <summary>
        /// Recursive: a visible parameter becomes a leaf or is dropped, and anything else becomes a
        /// group that is kept only if it has a kept child.
        /// </summary>
        private static WriteSelectionNode Create(Node node, WriteValueSource source)
        {
            if (node == null)
                return null;

            // The name prefers the parameter's Название, then the node's Имя, then an empty
            // string.
            var name = node.Параметр?.Название ?? node.Имя ?? string.Empty;
            var parameter = node.Параметр;

            // A parameter whose Полный_параметр is not Visible falls through and is treated as a
            // group over node.Nodes.
            if (parameter != null && parameter.Полный_параметр == Visibility.Visible)
            {
                if (!CanWrite(parameter, source))
                    return null;

                return new WriteSelectionNode(name, parameter.Тэг, FormatValue(parameter, source), parameter);
            }

            var group = new WriteSelectionNode(name, node.Тэг, null, null);
            if (node.Nodes != null)
            {
                foreach (Node child in node.Nodes)
                {
                    var childItem = Create(child, source);
                    if (childItem != null)
                    {
                        // The parent link must be set so that checking this child can update the
                        // group's mixed state.
                        childItem._parent = group;
                        group._children.Add(childItem);
                    }
                }
            }

            // Returning null for a childless group lets the caller skip it, which prunes empty
            // branches at every level.
            return group._children.Count > 0 ? group : null;
        }

        private static string FormatValue(Parameter parameter, WriteValueSource source)
        {
            // Factory values format the double with the current culture, so the decimal separator
            // follows the UI locale.
            var value = source == WriteValueSource.Factory
                ? parameter.Заводские.ToString(CultureInfo.CurrentCulture)
                : parameter.Значение_и_формат.Значение.Текущий_элемент;

            // Flattens multi-line text, e.g. "1\r\n2\n" becomes "1\n2\n", then "1\n2", then "1,
            // 2"; with unit "V" the result is "1, 2 V".
            value = value.Replace("\r", string.Empty).Trim('\n').Replace("\n", ", ");
            return string.IsNullOrEmpty(parameter.Единица_измерения)
                ? value
                : value + " " + parameter.Единица_измерения;
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // This early return ends the recursion when nothing changes and suppresses redundant
            // notifications.
            if (_isChecked == value)
                return;

            _isChecked = value;

            // Only true or false cascades; a null (mixed) state is never pushed down. Children
            // skip the parent update because this node already holds their new value.
            if (updateChildren && value.HasValue)
            {
                foreach (var child in _children)
                    child.SetIsChecked(value, updateChildren: true, updateParent: false);
            }

            // After the downward pass, the parent recomputes from its children, and each ancestor
            // climbs further through its own SetIsChecked.
            if (updateParent)
                _parent?.UpdateCheckStateFromChildren();

            // The event is raised only after children and ancestors have been updated.
            OnPropertyChanged(nameof(IsChecked));
        }

        private void UpdateCheckStateFromChildren()
        {
            // Uses the first child as the reference, and any differing child makes the state null:
            // children true and false give null. Create links only parents that get at least one
            // child, so the index is valid.
            var state = _children[0].IsChecked;
            if (_children.Any(child => child.IsChecked != state))
                state = null;

            // updateChildren is false so the children's differing states are not overwritten.
            SetIsChecked(state, updateChildren: false, updateParent: true);
        }

        /// <summary>
        /// Raises PropertyChanged only on an actual change; CallerMemberName supplies the property
        /// name.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
