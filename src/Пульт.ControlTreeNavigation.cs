/*
 * Keeps the dashboard's control tree panel in step with the user's choice of controls. Filtering
 * builds a pruned copy of the node tree by title search. Tree clicks and keys switch tabs, go to a
 * control or toggle multi-selection through the shared selection service, and the tree's
 * highlights and selected item are then re-aligned to that service. The flag
 * _подавить_обработку_дерева_контролов is raised around the code's own changes to
 * TreeViewItem.IsSelected so the selection handler ignores the events they cause. Container
 * lookups and selection changes are queued with Dispatcher.BeginInvoke at Background priority so
 * they run after the TreeView has generated containers for newly expanded nodes.
 */
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.LogService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MViewer
{
    public partial class Пульт
    {
        #region Инициализация

        /// <summary>
        /// Строит отфильтрованную копию дерева контролов без изменения исходной структуры.
        /// </summary>
        private static bool Попробовать_отфильтровать_узел_дерева(ControlTreeNode sourceNode,
            string filter,
            out ControlTreeNode filteredNode)
        {
            // The out value is set first so that every false return leaves filteredNode null.
            filteredNode = null;
            if (sourceNode == null)
                return false;

            // A blank filter matches every node, so the result is a full copy that keeps the
            // source nodes' expansion state.
            bool isEmptyFilter = string.IsNullOrWhiteSpace(filter);
            // The match is a culture-aware, case-insensitive substring of Title, e.g. filter
            // "насос" matches the title "Насос 1"; nodes with a blank title survive only through
            // matching descendants.
            bool matches = isEmptyFilter
                           || (!string.IsNullOrWhiteSpace(sourceNode.Title)
                               && sourceNode.Title.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0);
            var filteredChildren = new List<ControlTreeNode>();
            // Children are filtered before the node's own verdict, so an ancestor is kept whenever
            // any descendant survives, even if its own title does not match.
            foreach (ControlTreeNode child in sourceNode.Children)
            {
                if (Попробовать_отфильтровать_узел_дерева(child, filter, out ControlTreeNode filteredChild))
                    filteredChildren.Add(filteredChild);
            }

            // For example, a tab node titled "Вкладка" under filter "кнопка" with no matching
            // descendants yields false and is dropped by its parent.
            if (!matches && filteredChildren.Count == 0)
                return false;

            // The node is copied without children so the source tree's child collections are never
            // changed; only the surviving filtered children are attached to the copy.
            filteredNode = sourceNode.CloneWithoutChildren();
            // Under an active filter every kept node is expanded so the matches deep in the tree
            // are visible at once.
            filteredNode.IsExpanded = isEmptyFilter ? sourceNode.IsExpanded : true;
            foreach (ControlTreeNode filteredChild in filteredChildren)
                filteredNode.Children.Add(filteredChild);

            return true;
        }

        /// <summary>
        /// Нормализует текст поиска и игнорирует placeholder-текст.
        /// </summary>
        private string Нормализовать_текст_поиска_дерева_контролов()
        {
            // The placeholder is compared by exact ordinal text. The empty result means no filter,
            // which the filtering method treats as matching every node.
            if (Поиск_дерева_контролов == null
                || string.IsNullOrWhiteSpace(Поиск_дерева_контролов.Text)
                || string.Equals(Поиск_дерева_контролов.Text, Подсказка_поиска_дерева_контролов, StringComparison.Ordinal))
            {
                return string.Empty;
            }

            // Trimming stops leading or trailing spaces from breaking substring matches.
            return Поиск_дерева_контролов.Text.Trim();
        }

        /// <summary>
        /// Активирует вкладку или контрол по выбору пользователя в дереве.
        /// </summary>
        private void Панель_дерево_контролов_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Ignored while the suppression flag is set, i.e. during the code's own selection
            // changes, and when the new item is not a node, such as null after deselection.
            if (_подавить_обработку_дерева_контролов || !(e?.NewValue is ControlTreeNode node))
                return;

            // Tab nodes switch the tab page, Control nodes go to their control, and any other kind
            // does nothing.
            switch (node.Kind)
            {
                case ControlTreeNodeKind.Tab:
                    Перейти_к_вкладке_узла_дерева(node);
                    break;

                case ControlTreeNodeKind.Control:
                    Перейти_к_контролу_из_дерева(node.Control);
                    break;
            }
        }

        #endregion

        #region Контроллер

        /// <summary>
        /// Ctrl+клик по узлу дерева: переключает выделение контрола.
        /// </summary>
        private void Панель_дерево_контролов_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only Ctrl+left click is taken here; plain clicks fall through to normal TreeView
            // selection and SelectedItemChanged.
            if (_подавить_обработку_дерева_контролов
                || e == null
                || (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                return;
            }

            if (!(sender is TreeView treeView))
                return;

            // Walks up from the clicked element to its TreeViewItem, using the logical parent for
            // non-visual elements such as text runs, which VisualTreeHelper cannot take, and stops
            // at the TreeView itself.
            DependencyObject current = e.OriginalSource as DependencyObject;
            while (current != null && !(current is TreeViewItem) && !ReferenceEquals(current, treeView))
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            var container = current as TreeViewItem;
            // Clicks on tab nodes, empty space or nodes without a control stay unhandled.
            if (!(container?.DataContext is ControlTreeNode node) || node.Kind != ControlTreeNodeKind.Control || node.Control == null)
                return;

            // Marked handled before any work so the TreeView does not also select the item and run
            // the single-selection path in SelectedItemChanged.
            e.Handled = true;

            // A control that belongs to another tab cannot join the multi-selection, so the click
            // falls back to going to that control alone.
            if (!Контрол_доступен_для_множественного_выделения_из_дерева(node.Control))
            {
                Перейти_к_контролу_из_дерева(node.Control);
                return;
            }

            // The new state is read back from Выделенный to decide which control becomes current.
            _dashboardSelectionService.ToggleControlSelection(node.Control, _selectTab?.Guid);

            if (node.Control.Выделенный)
            {
                Данные.Текущий_контрол = node.Control;
                Задать_свойства_текущего_контрола();
                if (Поле_свойств_пульта != null)
                    Поле_свойств_пульта.IsEnabled = true;
            }
            else
            {
                // When the control has just been removed, the first control still selected on this
                // tab becomes current; with none left the property panel is disabled.
                Данные.Текущий_контрол = _dashboardSelectionService.GetSelectedControls(_selectTab?.Guid).FirstOrDefault();
                if (Данные.Текущий_контрол != null)
                {
                    Задать_свойства_текущего_контрола();
                    if (Поле_свойств_пульта != null)
                        Поле_свойств_пульта.IsEnabled = true;
                }
                else if (Поле_свойств_пульта != null)
                {
                    Поле_свойств_пульта.IsEnabled = false;
                }
            }

            // Re-aligns the tree's highlights and selected item to the service's new selection.
            Синхронизировать_выделение_дерева_контролов();

        }

        /// <summary>
        /// Delete — действия с выделенными контролами, Ctrl+A — подсветка контролов.
        /// </summary>
        private void Панель_дерево_контролов_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null || _dashboardSelectionService == null)
                return;

            // Delete acts on the service's selection for the current tab; with nothing selected
            // the key stays unhandled and keeps its default behaviour.
            if (e.Key == Key.Delete)
            {
                System.Collections.Generic.List<Класс_контрола> selectedControls =
                    _dashboardSelectionService.GetSelectedControls(_selectTab?.Guid);

                if (selectedControls.Count > 0)
                {
                    Действия_с_выделенными_контролами(selectedControls, ref e);
                    e.Handled = true;
                }

                return;
            }

            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Button_control_highlight();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Выравнивает дерево по выделению, принятому общим сервисом.
        /// </summary>
        private void Синхронизировать_выделение_дерева_контролов()
        {
            if (Панель_дерево_контролов == null)
            {
                return;
            }

            // If the service is missing, the empty list clears every highlight.
            List<Класс_контрола> selectedControlsSnapshot =
                _dashboardSelectionService?.GetSelectedControls(_selectTab?.Guid)
                ?? new List<Класс_контрола>();
            Обновить_подсветку_дерева_контролов(selectedControlsSnapshot);

            // This first queued step clears whichever TreeViewItem is selected, on both its node
            // and its container, so the tree shows selection through highlights until the second
            // step reselects the current control.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Панель_дерево_контролов == null)
                    {
                        return;
                    }

                    if (Попробовать_найти_выбранный_контейнер(Панель_дерево_контролов, out TreeViewItem selectedContainer))
                    {
                        _подавить_обработку_дерева_контролов = true;
                        if (selectedContainer.DataContext is ControlTreeNode selectedNode)
                        {
                            selectedNode.IsSelected = false;
                        }

                        selectedContainer.IsSelected = false;
                        _подавить_обработку_дерева_контролов = false;
                    }
                }),
                DispatcherPriority.Background);

            // Forgetting the last synced control makes the next sync scroll the selected item into
            // view again.
            if (Данные.Текущий_контрол == null)
            {
                _последний_контрол_синхронизации_дерева = null;
                return;
            }

            // The path is searched in the displayed, possibly filtered tree; if the current
            // control is filtered out, nothing is selected.
            if (!Попробовать_найти_путь_к_контролу(
                    Отображаемое_дерево_контролов,
                    Данные.Текущий_контрол,
                    out List<ControlTreeNode> path))
            {
                return;
            }

            // Expanding every node on the path, the target included, lets the TreeView generate
            // containers down to the target.
            foreach (ControlTreeNode node in path)
            {
                node.IsExpanded = true;
            }

            // Queued after the clearing step at the same priority, so the dispatcher runs it after
            // that step and after the expansion has been processed.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!Попробовать_получить_контейнер_узла(path[path.Count - 1], Панель_дерево_контролов, out TreeViewItem treeViewItem))
                    {
                        return;
                    }

                    // Scrolls only when the current control differs from the one last synced, so
                    // repeated syncs for the same control do not move the view.
                    bool shouldBringIntoView = !ReferenceEquals(
                        _последний_контрол_синхронизации_дерева,
                        Данные.Текущий_контрол);

                    _подавить_обработку_дерева_контролов = true;
                    path[path.Count - 1].IsSelected = true;
                    treeViewItem.IsSelected = true;
                    if (shouldBringIntoView)
                    {
                        treeViewItem.BringIntoView();
                    }
                    _подавить_обработку_дерева_контролов = false;
                    _последний_контрол_синхронизации_дерева = Данные.Текущий_контрол;
                }),
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Clears every highlight and the tree's selection, and forgets the last synced control so
        /// the next sync scrolls again.
        /// </summary>
        private void Сбросить_выделение_дерева_контролов()
        {
            Обновить_подсветку_дерева_контролов(Array.Empty<Класс_контрола>());
            _последний_контрол_синхронизации_дерева = null;

            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Панель_дерево_контролов == null)
                    {
                        return;
                    }

                    if (Попробовать_найти_выбранный_контейнер(Панель_дерево_контролов, out TreeViewItem selectedContainer))
                    {
                        _подавить_обработку_дерева_контролов = true;
                        if (selectedContainer.DataContext is ControlTreeNode selectedNode)
                        {
                            selectedNode.IsSelected = false;
                        }

                        selectedContainer.IsSelected = false;
                        _подавить_обработку_дерева_контролов = false;
                    }
                }),
                DispatcherPriority.Background);
        }

        private void Обновить_подсветку_дерева_контролов(IEnumerable<Класс_контрола> selectedControls)
        {
            // Nulls are dropped and duplicates collapse into one entry.
            var actualControls = new HashSet<Класс_контрола>(
                (selectedControls ?? Enumerable.Empty<Класс_контрола>()).Where(control => control != null));

            // ToList takes a copy so the set can be changed inside the loop. Filtering makes
            // copies of nodes, so each flag is set separately in the full tree and in the
            // displayed tree.
            foreach (Класс_контрола control in _подсвеченные_контролы_дерева.Where(control => !actualControls.Contains(control)).ToList())
            {
                Установить_подсветку_узлов_дерева(_полное_дерево_контролов, control, false);
                Установить_подсветку_узлов_дерева(Отображаемое_дерево_контролов, control, false);
                _подсвеченные_контролы_дерева.Remove(control);
            }

            // Only the difference is applied; e.g. with {A, B} highlighted and selection {B, C}, A
            // is cleared, C is set and B is left alone.
            foreach (Класс_контрола control in actualControls.Where(control => !_подсвеченные_контролы_дерева.Contains(control)))
            {
                Установить_подсветку_узлов_дерева(_полное_дерево_контролов, control, true);
                Установить_подсветку_узлов_дерева(Отображаемое_дерево_контролов, control, true);
                _подсвеченные_контролы_дерева.Add(control);
            }
        }

        private bool Контрол_доступен_для_множественного_выделения_из_дерева(Класс_контрола control)
        {
            // A control with an empty TabGuid counts as belonging to any tab; otherwise it must be
            // on the selected tab, and with no selected tab it is excluded.
            return control != null && (control.TabGuid == Guid.Empty || (_selectTab != null && control.TabGuid == _selectTab.Guid));
        }

        private static bool Попробовать_найти_путь_к_контролу(IEnumerable<ControlTreeNode> nodes,
            Класс_контрола control,
            out List<ControlTreeNode> path)
        {
            // The path is a non-null list even when false is returned.
            path = new List<ControlTreeNode>();
            if (nodes == null || control == null)
            {
                return false;
            }

            foreach (ControlTreeNode node in nodes)
            {
                if (node == null)
                {
                    continue;
                }

                // Depth-first search with backtracking: the node is pushed and then popped if its
                // subtree lacks the control. For example, Tab T → Group G → Control C gives [T, G,
                // C]. Matching is by reference, and the first match in order wins.
                path.Add(node);

                if (node.Kind == ControlTreeNodeKind.Control && ReferenceEquals(node.Control, control))
                {
                    return true;
                }

                if (Попробовать_найти_путь_к_контролу(node.Children, control, out List<ControlTreeNode> childPath))
                {
                    path.AddRange(childPath);
                    return true;
                }

                path.RemoveAt(path.Count - 1);
            }

            return false;
        }

        private static bool Попробовать_получить_контейнер_узла(ControlTreeNode targetNode,
            ItemsControl parent,
            out TreeViewItem item)
        {
            item = null;
            if (targetNode == null || parent == null)
            {
                return false;
            }

            // UpdateLayout forces pending container generation for items that were just expanded;
            // without it ContainerFromItem can return null.
            parent.UpdateLayout();

            // Each ItemContainerGenerator knows only its direct items, so the search descends
            // container by container. Items without a generated container, such as collapsed ones,
            // are skipped.
            item = parent.ItemContainerGenerator.ContainerFromItem(targetNode) as TreeViewItem;
            if (item != null)
            {
                return true;
            }

            foreach (object currentItem in parent.Items)
            {
                if (!(parent.ItemContainerGenerator.ContainerFromItem(currentItem) is TreeViewItem currentContainer))
                {
                    continue;
                }

                currentContainer.UpdateLayout();
                if (Попробовать_получить_контейнер_узла(targetNode, currentContainer, out item))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool Попробовать_найти_выбранный_контейнер(ItemsControl parent, out TreeViewItem selectedItem)
        {
            selectedItem = null;
            if (parent == null)
            {
                return false;
            }

            // Descends the same way as the lookup above and stops at the first selected container;
            // only generated containers are checked.
            foreach (object currentItem in parent.Items)
            {
                if (!(parent.ItemContainerGenerator.ContainerFromItem(currentItem) is TreeViewItem currentContainer))
                {
                    continue;
                }

                if (currentContainer.IsSelected)
                {
                    selectedItem = currentContainer;
                    return true;
                }

                if (Попробовать_найти_выбранный_контейнер(currentContainer, out selectedItem))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the flag on the first node, depth-first, that references the control and stops
        /// there; it returns whether such a node was found.
        /// </summary>
        private static bool Установить_подсветку_узлов_дерева(IEnumerable<ControlTreeNode> nodes,
            Класс_контрола control,
            bool isHighlighted)
        {
            if (nodes == null || control == null)
            {
                return false;
            }

            foreach (ControlTreeNode node in (nodes ?? Enumerable.Empty<ControlTreeNode>()).Where(node => node != null))
            {
                if (node.Kind == ControlTreeNodeKind.Control && ReferenceEquals(node.Control, control))
                {
                    node.IsTreeSelectionHighlighted = isHighlighted;
                    return true;
                }

                if (Установить_подсветку_узлов_дерева(node.Children, control, isHighlighted))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The tab is resolved by the node's Tab Guid first, then by TabGuid, and last by
        /// LegacyTabIndex checked against the tab count. A node with Tab set never falls through to
        /// the other two ways, even if that tab is not found.
        /// </summary>
        private void Перейти_к_вкладке_узла_дерева(ControlTreeNode node)
        {
            if (node == null)
            {
                return;
            }

            if (node.Tab != null)
            {
                Перейти_к_вкладке(node.Tab.Guid);
                return;
            }

            if (node.TabGuid != Guid.Empty)
            {
                Перейти_к_вкладке(node.TabGuid);
                return;
            }

            if (node.LegacyTabIndex >= 0
                && Вкладки_пульта != null
                && node.LegacyTabIndex < Вкладки_пульта.Items.Count
                && Вкладки_пульта.SelectedIndex != node.LegacyTabIndex)
            {
                Вкладки_пульта.SelectedIndex = node.LegacyTabIndex;
            }
        }

        /// <summary>
        /// The tab is looked up by Guid in _tabs, and its Number is used as the page index; numbers
        /// out of range are ignored, and SelectedIndex is written only when it actually changes.
        /// </summary>
        private void Перейти_к_вкладке(Guid tabGuid)
        {
            if (tabGuid == Guid.Empty || _tabs == null || Вкладки_пульта == null)
            {
                return;
            }

            TabClass tab = _tabs.FirstOrDefault(item => item != null && item.Guid == tabGuid);
            if (tab == null || tab.Number < 0 || tab.Number >= Вкладки_пульта.Items.Count)
            {
                return;
            }

            if (Вкладки_пульта.SelectedIndex != tab.Number)
            {
                Вкладки_пульта.SelectedIndex = tab.Number;
            }
        }

        private void Перейти_к_контролу_из_дерева(Класс_контрола контрол)
        {
            if (контрол == null)
            {
                return;
            }

            // A node is built from the control only so the tab can be resolved the same way as for
            // tree nodes.
            ControlTreeNode контрольный_узел = Создать_узел_контрола(контрол);
            Перейти_к_вкладке_узла_дерева(контрольный_узел);

            // Queued so that selecting and focusing the control happen after the tab switch has
            // been processed.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_dashboardSelectionService == null)
                    {
                        return;
                    }

                    // The service's selection is replaced by this control alone.
                    _dashboardSelectionService.SelectSingleControl(контрол, _selectTab?.Guid);
                    Данные.Текущий_контрол = контрол;
                    Обновить_поле_перед_выделением_контрола();
                    Обновить_свойства_после_выбора_контрола_из_дерева();

                    // The element is found by the control's Тэг; if none is found, only the
                    // selection and the property panel change.
                    FrameworkElement матч_контрола = Найденный_контрол_по_тэгу(контрол.Тэг);
                    if (матч_контрола != null)
                    {
                        матч_контрола.BringIntoView();
                        матч_контрола.Focus();
                    }

                    Logger.Info($"Пульт: переход к контролу \"{Получить_имя_узла_контрола(контрол)}\" из дерева контролов");
                }),
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Loads the current control's name, phase portrait points and animated image data into the
        /// panel, updates the name and parameter visibility, then the service's current control,
        /// and fills the properties last.
        /// </summary>
        private void Обновить_свойства_после_выбора_контрола_из_дерева()
        {
            if (Данные.Текущий_контрол == null)
            {
                return;
            }

            Название_текущего_контрола = Данные.Текущий_контрол.Наименование;
            Обновить_список_точек_фазового_портрета(Данные.Текущий_контрол.Данные_фазового_портрета);
            Обновить_текущий_байт_анимированного_изображения(Данные.Текущий_контрол.Данные_анимированного_изображения);

            Скрыть_показать_название_и_список_параметров();

            _dashboardSelectionService.SelectCurrentControl();

            if (Поле_свойств_пульта != null)
            {
                Поле_свойств_пульта.IsEnabled = true;
            }

            Задать_свойства_текущего_контрола();
        }

        private void Поиск_дерева_контролов_GotFocus(object sender, RoutedEventArgs e)
        {
            // The box is cleared on focus only when it holds exactly the placeholder, so text
            // typed by the user stays.
            if (Поиск_дерева_контролов == null || !string.Equals(Поиск_дерева_контролов.Text, Подсказка_поиска_дерева_контролов, StringComparison.Ordinal))
            {
                return;
            }

            Поиск_дерева_контролов.Clear();
        }

        private void Поиск_дерева_контролов_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box gets the placeholder back on blur, and the filter is reapplied; the
            // placeholder normalises to no filter, so the full tree returns.
            if (Поиск_дерева_контролов == null || !string.IsNullOrWhiteSpace(Поиск_дерева_контролов.Text))
            {
                return;
            }

            Поиск_дерева_контролов.Text = Подсказка_поиска_дерева_контролов;
            Применить_фильтр_дерева_контролов();
        }

        private void Поиск_дерева_контролов_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (Поиск_дерева_контролов == null)
            {
                return;
            }

            // When the placeholder is written while the box has no keyboard focus, as on blur,
            // this branch skips filtering, and the blur handler applies it itself.
            if (!Поиск_дерева_контролов.IsKeyboardFocused
                && string.Equals(Поиск_дерева_контролов.Text, Подсказка_поиска_дерева_контролов, StringComparison.Ordinal))
            {
                return;
            }

            Применить_фильтр_дерева_контролов();
        }

        private void Поиск_дерева_контролов_KeyDown(object sender, KeyEventArgs e)
        {
            if (e == null || e.Key != Key.Escape || Поиск_дерева_контролов == null)
            {
                return;
            }

            // The text is emptied while the box still has keyboard focus, so the TextChanged
            // handler applies the empty filter; focus is cleared afterwards.
            Поиск_дерева_контролов.Text = string.Empty;
            Keyboard.ClearFocus();
            e.Handled = true;
        }
        #endregion


    }
}
