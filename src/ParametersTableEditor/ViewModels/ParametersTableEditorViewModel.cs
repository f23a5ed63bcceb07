/*
 * Edits a cloned copy of a device's parameter tree and writes it back to the device only on Apply.
 * The constructor clones each top-level branch of the device into DeviceParametersTreeCopy, and
 * the commands add, delete, copy, paste and reorder nodes in that copy, almost always relative to
 * SelectedNode. Every node created or pasted in this session is also listed in AddedParameters,
 * which shares the same node instances as the tree. Apply flattens the copy depth-first into a new
 * parameter list, renumbers it and assigns both to the device. Apply and Cancel both clear
 * AddedParameters and close the window.
 */
using MViewer.Base;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using NModbus;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MViewer.ParametersTableEditor.ViewModels
{
    public class ParametersTableEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Leaves CurrentDevice and every command unset; only the device constructor wires the
        /// commands.
        /// </summary>
        public ParametersTableEditorViewModel() { }

        public ParametersTableEditorViewModel(Классы.Устройство.Устройство currentDevice)
        {
            CurrentDevice = currentDevice;
            // Edits go to the copied collection; the device's Ветви is replaced only in
            // AcceptUserChanges.
            FillParametersTreeCopy(currentDevice.Ветви);

            AddGroupCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnAddGroupCommandExecuted, CanAddGroupCommandExecut);
            AddSubGroupCommand_Tree = new MViewer.Core.ViewModel.Command.LambdaCommand(OnAddSubGroupCommand_TreeExecuted, CanAddSubGroupCommand_TreeExecut);
            AddSubGroupCommand_Table = new MViewer.Core.ViewModel.Command.LambdaCommand(OnAddSubGroupCommand_TableExecuted, CanAddSubGroupCommand_TableExecut);
            AddParameterCommand_Tree = new MViewer.Core.ViewModel.Command.LambdaCommand(OnAddParameterCommand_TreeExecuted, CanAddParameterCommand_TreeExecut);
            AddParameterCommand_Table = new MViewer.Core.ViewModel.Command.LambdaCommand(OnAddParameterCommand_TableExecuted, CanAddParameterCommand_TableExecut);
            DeleteTreeItemCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnDeleteTreeItemCommandExecuted, CanDeleteTreeItemCommandExecut);
            CopyCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnCopyCommandExecuted, CanCopyCommandExecut);
            PasteCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnPasteCommandExecuted, CanPasteCommandExecut);
            UpCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnUpCommandExecuted, CanUpCommandExecut);
            DownCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnDownCommandExecuted, CanDownCommandExecut);
            DeleteParameterFromAddedCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnDeleteParameterFromAddedCommandExecuted, CanDeleteParameterFromAddedCommandExecut);
            ApplyCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnApplyCommandExecuted, CanApplyCommandExecut);
            CancelCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnCancelCommandExecuted, CanCancelCommandExecut);
            OpenHelpWindowCommand = new MViewer.Core.ViewModel.Command.LambdaCommand(OnOpenHelpWindowCommandExecuted, CanOpenHelpWindowCommandExecut);
        }

        #region Свойства
        /// <summary>
        /// Holds a reference to the copied node, not a clone; Paste clones it each time, so changes
        /// made to the original before pasting appear in the pasted copy.
        /// </summary>
        private MViewer.Классы.Дерево.Node _copy;
        /// <summary>
        /// The node every add, delete, copy, paste and move command works on.
        /// </summary>
        private Node _selectedNode;
        public Node SelectedNode
        {
            get => _selectedNode;
            set
            {
                _selectedNode = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set to 1 by the group command and the tree-side add commands, switching the view to the
        /// second tab.
        /// </summary>
        private int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                _selectedTabIndex = value;
                this.RaisePropertyChanged();
            }
        }

        private Классы.Устройство.Устройство _currentDevice;
        public Классы.Устройство.Устройство CurrentDevice
        {
            get => _currentDevice;
            set
            {
                // The reference check avoids raising PropertyChanged when the same device is
                // assigned again.
                if (!ReferenceEquals(_currentDevice, value))
                {
                    _currentDevice = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Number of nodes one add-parameter command creates under the selected group; zero or a
        /// negative value creates none, since the loops run while k is below it.
        /// </summary>
        private int _defaultAddedParametersCount = 3;
        public int DefaultAddedParametersCount
        {
            get => _defaultAddedParametersCount; 
            set
            {
                _defaultAddedParametersCount = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Копия коллекции параметров устройства.
        /// </summary>
        private Нод_коллекция _deviceParametersTreeCopy = new();
        public Нод_коллекция DeviceParametersTreeCopy
        {
            get => _deviceParametersTreeCopy;
            set
            {
                _deviceParametersTreeCopy = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Flat list of nodes created or pasted in this session, including every descendant of a
        /// pasted subtree; the same instances also sit in the tree.
        /// </summary>
        private ObservableCollection<Node> _addedParameters = new();
        public ObservableCollection<Node> AddedParameters
        {
            get => _addedParameters;
            set
            {
                _addedParameters = value;
                this.RaisePropertyChanged();
            }
        }
        #endregion

        #region Команды

        #region Добавить группу

        public ICommand AddGroupCommand { get; }
        private void OnAddGroupCommandExecuted(object p)
        {
            SelectedTabIndex = 1;
            // New groups have ParentId Guid.Empty and go straight into the top level of the copied
            // tree.
            CreateGroup();
        }
        private bool CanAddGroupCommandExecut(object p) => true;

        #endregion

        #region Добавить дочернюю группу из дерева

        public ICommand AddSubGroupCommand_Tree { get; }
        private void OnAddSubGroupCommand_TreeExecuted(object p)
        {
            SelectedTabIndex = 1;
            // Children can only be added under a group; a null selection or a full parameter shows
            // the message instead.
            if (!IsGroupSelected())
            {
                _ = MessageBox.Show("Для добавления дочернего элемента необходимо выбрать существующую группу", "Редактор таблицы параметров", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            CreateChildItem(SelectedNode, false);
        }
        private bool CanAddSubGroupCommand_TreeExecut(object p) => true;

        #endregion

        #region Добавить дочернюю группу из таблицы

        public ICommand AddSubGroupCommand_Table { get; }
        private void OnAddSubGroupCommand_TableExecuted(object p)
        {
            if (!IsGroupSelected())
            {
                _ = MessageBox.Show("Для добавления дочернего элемента необходимо выбрать существующую группу", "Редактор таблицы параметров", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            CreateChildItem(SelectedNode, false);
        }
        private bool CanAddSubGroupCommand_TableExecut(object p) => true;

        #endregion

        #region Добавить параметр из дерева

        public ICommand AddParameterCommand_Tree { get; }
        private void OnAddParameterCommand_TreeExecuted(object p)
        {
            SelectedTabIndex = 1;
            if (!IsGroupSelected())
            {
                _ = MessageBox.Show("Для добавления дочернего элемента необходимо выбрать существующую группу", "Редактор таблицы параметров", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // With the default count of 3, one click appends three nodes named "Parameter" to the
            // selected group.
            for (int k = 0; k < DefaultAddedParametersCount; k++)
            {
                CreateChildItem(SelectedNode, true); 
            }                
        }
        private bool CanAddParameterCommand_TreeExecut(object p) => true;

        #endregion

        #region Добавить параметр из таблицы

        public ICommand AddParameterCommand_Table { get; }
        private void OnAddParameterCommand_TableExecuted(object p)
        {
            if (!IsGroupSelected())
            {
                _ = MessageBox.Show("Для добавления дочернего элемента необходимо выбрать существующую группу", "Редактор таблицы параметров", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            for (int k = 0; k < DefaultAddedParametersCount; k++)
            {
                CreateChildItem(SelectedNode, true);
            }
        }
        private bool CanAddParameterCommand_TableExecut(object p) => true;

        #endregion

        #region Удалить из дерева

        public ICommand DeleteTreeItemCommand { get; }
        private void OnDeleteTreeItemCommandExecuted(object p)
        {
            // A null selection is ignored inside RemoveItem.
            RemoveItem(SelectedNode);
        }
        private bool CanDeleteTreeItemCommandExecut(object p) => true;

        #endregion

        #region Удалить из таблицы

        //Удаление группы и параметра из таблицы
        public ICommand DeleteParameterFromAddedCommand { get; }
        private void OnDeleteParameterFromAddedCommandExecuted(object p)
        {
            RemoveItem(SelectedNode);
        }
        private bool CanDeleteParameterFromAddedCommandExecut(object p) => true;

        #endregion

        #region Копировать

        public ICommand CopyCommand { get; }
        private void OnCopyCommandExecuted(object p)
        {
            // Repeats the CanExecute check because Execute can still be invoked directly.
            if (SelectedNode is null) return;

            _copy = SelectedNode;
        }
        private bool CanCopyCommandExecut(object p) => SelectedNode != null;

        #endregion

        #region Вставить

        public ICommand PasteCommand { get; }
        private void OnPasteCommandExecuted(object p)
        {
            // Nothing happens unless something was copied and the paste target is a group.
            if (_copy is null || !IsGroupSelected()) return;

            // Pasting clones the copied node at paste time, so one copy can be pasted many times;
            // every node of the clone gets a new Id and a ParentId that points at its new parent.
            var pasted = (Node)_copy.Clone();

            // Resets На_графике to false and Индекс_на_графике to -1 on every parameter in the
            // clone.
            ResetGraphState(pasted);

            // Only the root of the clone is re-parented here; its descendants keep the ParentId
            // values the clone gave them.
            pasted.ParentId = SelectedNode.Id;
            // Nodes loaded from the device may have a null Nodes collection, so one is created
            // before adding.
            SelectedNode.Nodes ??= new();
            SelectedNode.Nodes.Add(pasted);

            // Adds the pasted root and then all its descendants to AddedParameters.
            AddToAddedCollection(pasted);
        }
        private bool CanPasteCommandExecut(object p) => _copy != null && IsGroupSelected();

        /// <summary>
        /// Recurses through Nodes; a node without Параметр is left as is, but its children are
        /// still visited.
        /// </summary>
        private static void ResetGraphState(Node node)
        {
            if (node is null) return;

            if (node.Параметр is not null)
            {
                node.Параметр.На_графике = false;
                node.Параметр.Индекс_на_графике = -1;
            }

            if (node.Nodes is null) return;
            foreach (var child in node.Nodes)
                ResetGraphState(child);
        }

        #endregion

        #region Вверх и вниз

        public ICommand UpCommand { get; }
        /// <summary>
        /// Moves the selected node one place earlier (-1) or later (+1) among its siblings.
        /// </summary>
        private void OnUpCommandExecuted(object p) { MoveItem(-1); }
        private bool CanUpCommandExecut(object p) => true;

        public ICommand DownCommand { get; }
        private void OnDownCommandExecuted(object p) { MoveItem(1); }
        private bool CanDownCommandExecut(object p) => true;

        #endregion

        #region Применить

        public ICommand ApplyCommand { get; }
        private void OnApplyCommandExecuted(object p) { AcceptUserChanges(); }
        private bool CanApplyCommandExecut(object p) => true;

        #endregion

        #region Отмена

        public ICommand CancelCommand { get; }
        private void OnCancelCommandExecuted(object p) { UndoUserChanges(); }
        private bool CanCancelCommandExecut(object p) => true;

        #endregion

        #region Справка

        public ICommand OpenHelpWindowCommand { get; }
        private void OnOpenHelpWindowCommandExecuted(object p)
        {
            // Uses the first open HotKeyWindow; if none is open, the help request does nothing.
            var window = Application.Current.Windows
                .OfType<HotKeyWindow>()
                .FirstOrDefault();

            window?.ShowParametersEditorHelp();
        }
        private bool CanOpenHelpWindowCommandExecut(object p) => true;

        #endregion

        #endregion

        #region Методы

        /// <summary>
        /// Clones each non-null top-level node and appends it to whatever DeviceParametersTreeCopy
        /// already holds.
        /// </summary>
        private void FillParametersTreeCopy(ObservableCollection<Node> nodes)
        {
            if (nodes is null) return;

            foreach (Node n in nodes)
            {
                if (n is null) continue;

                DeviceParametersTreeCopy.Add((Node)n.Clone());
            }
        }

        /// <summary>
        /// Searches depth-first for the node whose Id equals childNode.ParentId and returns null
        /// when none matches, which callers treat as a top-level node. The recursive call only runs
        /// while nothing has been found, and once a deeper call sets parrentNode, the next sibling
        /// with children returns at once. Example: A contains B, and B contains C; for C, A does
        /// not match, the search descends into A.Nodes, finds B, and the result stays B.
        /// </summary>
        private void FindParrent(ObservableCollection<MViewer.Классы.Дерево.Node> nodes, MViewer.Классы.Дерево.Node childNode, out MViewer.Классы.Дерево.Node parrentNode)
        {
            parrentNode = null;
            if (nodes is null || childNode is null)
            {
                return;
            }

            foreach (var n in nodes)
            {
                // Only nodes with at least one child are checked, since a childless node cannot be
                // anyone's parent.
                if (n?.Nodes is not null && n.Nodes.Any())
                {
                    if (n.Id == childNode.ParentId)
                    {
                        parrentNode = n;
                        return;
                    }
                    else if (parrentNode is not null) return;
                    else FindParrent(n.Nodes, childNode, out parrentNode);
                }
            }
        }

        /// <summary>
        /// The same node instance goes into both AddedParameters and the top level of the tree, so
        /// edits made through either one show in both.
        /// </summary>
        private void CreateGroup()
        {
            //Если коллекция не инициализирована
            AddedParameters ??= new();

            var parrentId = Guid.Empty;
            Node node = CreateNodeTemplate(parrentId, false);

            AddedParameters.Add(node);
            DeviceParametersTreeCopy.Add(node);
        }

        private void CreateChildItem(Node parrentNode, bool isParam)
        {
            //Если коллекция не инициализирована
            if (AddedParameters is null)
                AddedParameters = new();

            //Задать идентификатор родительскому нод, если его нет
            if (parrentNode.Id == Guid.Empty)
                parrentNode.Id = Guid.NewGuid();

            // The new node's ParentId is the parent's Id, which FindParrent matches later when the
            // node is deleted or moved.
            Node node = CreateNodeTemplate(parrentNode.Id, isParam);
            AddedParameters.Add(node);

            //Добавить свойству "Nodes" любой нод значение-коллекцию, если оно null
            parrentNode.Nodes ??= new();

            parrentNode.Nodes.Add(node);
        }

        /// <summary>
        /// Pre-order walk: the node is added before its children, so a pasted group A{B{C}} is
        /// added as A, B, C.
        /// </summary>
        private void AddToAddedCollection(Node parrentNode)
        {
            AddedParameters.Add(parrentNode);
            if (parrentNode.Nodes is not null && parrentNode.Nodes.Any())
            {
                foreach (var n in parrentNode.Nodes)
                {
                    AddToAddedCollection(n);
                }
            }
        }

        /// <summary>
        /// The whole subtree leaves AddedParameters node by node, but leaves the tree in one step
        /// when its root is detached from its parent, or from the top level when FindParrent finds
        /// no parent.
        /// </summary>
        private void RemoveItem(MViewer.Классы.Дерево.Node node)
        {
            if (node is null) return;

            RemoveChildsFromAddedCollection(node);

            FindParrent(DeviceParametersTreeCopy, node, out MViewer.Классы.Дерево.Node parrentNode);
            if (parrentNode is null)
                DeviceParametersTreeCopy.Remove(node);
            else
                parrentNode.Nodes.Remove(node);
        }

        /// <summary>
        /// Post-order: children are removed before their parent. Nodes that came from the device
        /// were never in AddedParameters, so Remove simply returns false for them.
        /// </summary>
        private void RemoveChildsFromAddedCollection(MViewer.Классы.Дерево.Node currentNode)
        {
            if (currentNode.Nodes?.Any() is true)
            {
                foreach (var n in currentNode.Nodes)
                {
                    RemoveChildsFromAddedCollection(n);
                }
            }
            AddedParameters.Remove(currentNode);
        }

        /// <summary>
        /// Each new node gets a fresh Guid, an empty Nodes collection and the name "Parameter" or
        /// "Group".
        /// </summary>
        private Node CreateNodeTemplate(Guid parrentId, bool isParam)
        {
            return new Node()
            {
                Id = Guid.NewGuid(),
                ParentId = parrentId,
                Имя = isParam ? "Parameter" : "Group",
                Параметр = CreateParameterTemplate(isParam),
                Nodes = new()
            };
        }

        /// <summary>
        /// Group and parameter templates differ in their names and in Полный_параметр, which is
        /// Visible for a parameter and Hidden for a group; IsGroupSelected relies on this. The
        /// format and view start as "UINT16" and "DEC" with Отмеченный 0 while their Элементы lists
        /// are empty. Номер_устройства comes from the device's first parameter, or 0 if it has
        /// none.
        /// </summary>
        private Parameter CreateParameterTemplate(bool isParam)
        {
            return new Parameter()
            {
                Название = isParam ? "Parameter" : "Group",
                Значение_и_формат = new Отображаемое_значение()
                {
                    Значение = new Класс_Комбо()
                    {
                        Элементы = new ObservableCollection<string>()
                    },
                    Формат = new Класс_Комбо()
                    {
                        Элементы = new ObservableCollection<string>(),
                        Отмеченный = 0,
                        Текущий_элемент = "UINT16",
                    },
                },
                Вид = new Класс_Комбо()
                {
                    Элементы = new ObservableCollection<string>(),
                    Отмеченный = 0,
                    Текущий_элемент = "DEC"
                },
                Размер = new Класс_Комбо()
                {
                    Элементы = new ObservableCollection<string>()
                },
                Номер_устройства = CurrentDevice.Параметры.FirstOrDefault()?.Номер_устройства ?? 0,
                Шрифт = new Шрифт(),
                Порядок_байт = new Класс_Комбо()
                {
                    Элементы = new ObservableCollection<string>()
                },
                Строки = new List<Элемент_Комбо>(),
                Полный_параметр = isParam ? Visibility.Visible : Visibility.Hidden,
                Коэффициент = 0,
            };
        }

        /// <summary>
        /// Принятие изменений
        /// </summary>
        private void AcceptUserChanges()
        {
            // Only the answer No aborts; Yes goes on to commit.
            if (MessageBox.Show("Вы уверены, что хотите применить внесённые изменения?", "Редактор таблицы параметров", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            var parameterCollection = new ObservableCollection<Parameter>();
            // Flattens parents before their children: the tree A{B, C}, D gives A, B, C, D.
            UpdateDeviceParameters(DeviceParametersTreeCopy, parameterCollection);

            // Renumbers by position in the flattened list, so for A, B, C, D the indexes are 0, 1,
            // 2, 3.
            for (int k = 0; k < parameterCollection.Count; k++)
            {
                parameterCollection[k].Индекс_среди_всех_параметров = k;
            }

            // The device receives the edited copy itself, not a further clone.
            CurrentDevice.Ветви = DeviceParametersTreeCopy;
            CurrentDevice.Параметры = parameterCollection;

            AddedParameters?.Clear();
            CloseWindow();
        }

        /// <summary>
        /// Отмена изменений
        /// </summary>
        private void UndoUserChanges()
        {
            // Only the answer No keeps the editor open.
            if (MessageBox.Show("Вы уверены, что хотите отменить внесённые изменения?", "Редактор таблицы параметров", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            AddedParameters?.Clear();
            CloseWindow();
        }

        /// <summary>
        /// Обновить коллекцию параметров устройства
        /// </summary>
        private void UpdateDeviceParameters(ObservableCollection<Node> nodes, ObservableCollection<Parameter> deviceParameterCollection)
        {
            // A node with a null Параметр is skipped along with its whole subtree, so its children
            // never reach the device's parameter list.
            foreach (Node node in nodes)
            {
                if (node?.Параметр is not null)
                {
                    deviceParameterCollection.Add(node.Параметр);
                    if (node.Nodes is not null && node.Nodes.Any())
                    {
                        UpdateDeviceParameters(node.Nodes, deviceParameterCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Перемещение элемента
        /// </summary>
        /// <param name="step">Шаг перемещения</param>
        private void MoveItem(int step)
        {
            // Moves only among siblings and never changes a node's level. Example: with siblings
            // [A, B, C] and B selected, step -1 moves index 1 to 0, giving [B, A, C]; step -1 on A
            // at index 0 gives -1, and nothing happens.
            if (SelectedNode is null) return;

            FindParrent(DeviceParametersTreeCopy, SelectedNode, out MViewer.Классы.Дерево.Node parrentNode);
            // A null parent means the node is at the top level; if it is not found there either,
            // IndexOf returns -1 and the move stops.
            var targetCollection = parrentNode?.Nodes ?? DeviceParametersTreeCopy;
            var index = targetCollection.IndexOf(SelectedNode);

            if (index < 0) return;

            var newIndex = index + step;
            if (newIndex < 0 || newIndex >= targetCollection.Count) return;

            targetCollection.Move(index, newIndex);
        }

        /// <summary>
        /// Является ли выделенный элемент группой параметров
        /// </summary>
        private bool IsGroupSelected()
        {
            // A node without Параметр does not count as a group, so commands that need a group
            // reject it.
            return SelectedNode?.Параметр is not null && SelectedNode.Параметр.Полный_параметр != Visibility.Visible;
        }

        /// <summary>
        /// Закрыть окно редактора таблицы параметров
        /// </summary>
        private void CloseWindow()
        {
            //Закрыть окно редактора таблицы параметров
            Application.Current.Windows
                .OfType<Window>()
                .FirstOrDefault(w => w.DataContext == this)?.Close();

            //Изменить выделение дерева устройств в соответствии с выделенным ранее
            Application.Current.Windows.OfType<MainWindow>().FirstOrDefault()?.Выделить_устройство(CurrentDevice);
        }
        #endregion
    }
}
