/*
 * Code editor window with its own title-bar buttons, a line-number scroller kept in step with the
 * code panes, and a search box that filters the parameter tree. Closing only hides it, so the same
 * instance can be shown again. Each change in Поиск_текст gathers matches from the displayed tree
 * into Результаты_поиска, mirrors them into the scratch Результаты_поиска_дерево, then reads that
 * tree back into a new Нод_коллекция, appends every matching node of Дерево_параметров, and shows
 * the collection with a template built in code; blank text restores
 * MainWindow.Окно_пульта.Дерево_параметров.
 */
using MViewer.Классы.Дерево;
using MViewer.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;

namespace MViewer
{
	public partial class Редактор_кода : Window
	{
		/// <summary>
		/// Searched on each text change; if it is null or empty, the search adds nothing from it.
		/// </summary>
		public Нод_коллекция Дерево_параметров;

		/// <summary>
		/// Cleared before every search, so it holds only the matches for the current text, in
		/// depth-first order.
		/// </summary>
		private ObservableCollection<Node> Результаты_поиска = new ObservableCollection<Node>();

		/// <summary>
		/// Rebuilt by Отобразить_результаты_поиска and read back by
		/// Добавить_результаты_в_коллекцию; it serves only as an intermediate tree.
		/// </summary>
		private TreeView Результаты_поиска_дерево = new TreeView();

		public Редактор_кода()
		{
			((Window)this).SourceInitialized += Window_SourceInitialized;
			InitializeComponent();
			// The same 40.0 is passed to HandleMouseLeftButtonDown, so both calls share one
			// setting.
			WindowDragRestoreBehavior.Attach(this, 40.0);
			((FrameworkElement)Текст_компилируемый).Width = 2000.0;
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			WindowDragRestoreBehavior.HandleMouseLeftButtonDown(this, e, 40.0);
		}

		private void Закрыть_Click(object sender, RoutedEventArgs e)
		{
			Hide();
		}

		private void Развернуть_Click(object sender, RoutedEventArgs e)
		{
			WindowState windowState = ((Window)this).WindowState;
			if (windowState == WindowState.Normal)
			{
				((Window)this).WindowState = WindowState.Maximized;
			}
			else if (windowState == WindowState.Maximized)
			{
				((Window)this).WindowState = WindowState.Normal;
			}
		}

		private void Свернуть_Click(object sender, RoutedEventArgs e)
		{
			((Window)this).WindowState = WindowState.Minimized;
		}

		private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			((Window)this).WindowState = ((((Window)this).WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (e != null)
			{
				// Cancelling the close keeps the window alive and hides it instead, so it can be
				// shown again later.
				e.Cancel = true;
				Закрыть_Click(null, null);
			}
		}

		private void RichTextBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (e == null)
			{
				return;
			}
			// Scrolling the number column drives both code panes, while scrolling either code pane
			// drives only the number column.
			if (sender == Скролл_нумерации)
			{
				Скролл_кода?.ScrollToVerticalOffset(e.VerticalOffset);
				Скролл_компилируемого_кода?.ScrollToVerticalOffset(e.VerticalOffset);
			}
			else
			{
				Скролл_нумерации?.ScrollToVerticalOffset(e.VerticalOffset);
			}
		}

		private void ShowCodeEditorDirectory_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Any failure to open the folder, such as a missing directory, is swallowed so the
				// button cannot crash the editor.
				Process.Start(ProjectInformationHelper.MyMacrosDirectory);
			}
			catch
			{
			}
		}

		private void Window_SourceInitialized(object sender, EventArgs e)
		{
			// The hook needs a window handle, which exists only from SourceInitialized onward, not
			// in the constructor.
			HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper((Window)(object)this).Handle)?.AddHook(WindowProc);
		}

		private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Message 36 is passed to Native.WmGetMinMaxInfo with MinWidth and MinHeight and
			// marked handled; every other message falls through returning zero.
			if (msg == 36)
			{
				Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
				handled = true;
			}
			return IntPtr.Zero;
		}

		private void Поиск_текст_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.Панель_дерево_редактора != null)
			{
				// Names and text are both lowercased, so matching ignores case: a node named
				// "Speed" matches the text "PE".
				string text = this.Поиск_текст.Text.ToLower();
				this.Результаты_поиска.Clear();
				this.Поиск_элементов(this.Панель_дерево_редактора.Items.Cast<Node>(), text);
				this.Отобразить_результаты_поиска();
				string text2 = this.Поиск_текст.Text.ToLower();
				// Whitespace-only text counts as empty and brings back the full tree from the main
				// window's Пульт.
				if (string.IsNullOrWhiteSpace(text2))
				{
					this.Панель_дерево_редактора.ItemsSource = MainWindow.Окно_пульта.Дерево_параметров;
					return;
				}
				Нод_коллекция ветви = new Нод_коллекция();
				this.Добавить_результаты_в_коллекцию(this.Результаты_поиска_дерево, ветви);
				// Appends every matching node at any depth of Дерево_параметров after the items
				// taken from the result tree.
				Редактор_кода.Подготовить_все_ветви_поискового_дерева(this.Дерево_параметров, ветви, text2);
				// The results are plain Node objects, so a template binding Имя for the label and
				// Nodes for the children is set before they are shown.
				this.Панель_дерево_редактора.ItemTemplate = Редактор_кода.Структура_дерева();
				this.Панель_дерево_редактора.ItemsSource = ветви;
			}
		}

		private static HierarchicalDataTemplate Структура_дерева()
		{
			return new HierarchicalDataTemplate
			{
				ItemsSource = new Binding("Nodes"),
				VisualTree = Редактор_кода.Текст_названия_ветки_дерева()
			};
		}

		private static FrameworkElementFactory Текст_названия_ветки_дерева()
		{
			FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(TextBlock));
			frameworkElementFactory.SetBinding(TextBlock.TextProperty, new Binding("Имя"));
			return frameworkElementFactory;
		}

		private static void Подготовить_все_ветви_поискового_дерева(Нод_коллекция ветви, Нод_коллекция поисковые_пункты, string текст)
		{
			// Blank text, a null or empty branch list, or a null target ends the walk without
			// adding anything.
			if (string.IsNullOrWhiteSpace(текст) || ветви == null || ветви.Count == 0 || поисковые_пункты == null)
			{
				return;
			}
			foreach (Node ветви2 in ветви)
			{
				if (ветви2 == null)
				{
					continue;
				}
				if (!string.IsNullOrWhiteSpace(ветви2.Имя) && ветви2.Имя.ToLower().Contains(текст))
				{
					поисковые_пункты.Add(ветви2);
				}
				// The walk goes on into children even after a match, so a matching parent and a
				// matching child each become their own entry.
				Редактор_кода.Подготовить_все_ветви_поискового_дерева(ветви2.Nodes, поисковые_пункты, текст);
			}
		}

		private void Поиск_текст_LostFocus(object sender, RoutedEventArgs e)
		{
			if (this.Поиск_текст != null && string.IsNullOrWhiteSpace(this.Поиск_текст.Text))
			{
				// Placeholder text is put back only when the box is left empty, and the full tree
				// is restored with it.
				this.Поиск_текст.Text = "Введите строку...";
				this.Панель_дерево_редактора.ItemsSource = MainWindow.Окно_пульта.Дерево_параметров;
			}
		}

		private void Поиск_текст_GotFocus(object sender, RoutedEventArgs e)
		{
			// Contains rather than equality also clears text that merely includes the placeholder.
			if (this.Поиск_текст != null && this.Поиск_текст.Text.Contains("Введите строку..."))
			{
				this.Поиск_текст.Clear();
			}
		}

		private void Поиск_элементов(IEnumerable<Node> nodes, string searchText)
		{
			foreach (Node item in nodes)
			{
				if (item.Имя.ToLower().Contains(searchText))
				{
					this.Результаты_поиска.Add(item);
				}
				// A node is added before its descendants, giving depth-first order.
				this.Поиск_элементов(item.Nodes.Cast<Node>(), searchText);
			}
		}

		private void Отобразить_результаты_поиска()
		{
			((ItemsControl)this.Результаты_поиска_дерево).Items.Clear();
			foreach (Node item in this.Результаты_поиска)
			{
				// Items are matched by Tag reference, so a node listed twice in the results is
				// only expanded again, not added twice.
				TreeViewItem treeViewItem = ((ItemsControl)this.Результаты_поиска_дерево).Items.Cast<TreeViewItem>().FirstOrDefault((TreeViewItem i) => i.Tag == item);
				if (treeViewItem != null)
				{
					treeViewItem.IsExpanded = true;
					continue;
				}
				TreeViewItem treeViewItem2 = new TreeViewItem();
				treeViewItem2.Header = item.Имя;
				treeViewItem2.Tag = item;
				((ItemsControl)this.Результаты_поиска_дерево).Items.Add(treeViewItem2);
				treeViewItem2.IsExpanded = true;
				this.Добавить_дочерние_элементы(item.Nodes.Cast<Node>(), ((ItemsControl)treeViewItem2).Items.Cast<TreeViewItem>(), item.ParentId);
			}
		}

		private void Добавить_дочерние_элементы(IEnumerable<Node> nodes, IEnumerable<TreeViewItem> parentItems, Guid parentId)
		{
			foreach (Node node in nodes)
			{
				// Only nodes whose ParentId equals the given id are added at this level.
				if (!(node.ParentId == parentId))
				{
					continue;
				}
				TreeViewItem treeViewItem = parentItems.FirstOrDefault((TreeViewItem i) => i.Tag == node);
				if (treeViewItem != null)
				{
					treeViewItem.IsExpanded = true;
					continue;
				}
				TreeViewItem treeViewItem2 = new TreeViewItem();
				treeViewItem2.Header = node.Имя;
				treeViewItem2.Tag = node;
				TreeViewItem treeViewItem3 = parentItems.FirstOrDefault((TreeViewItem i) => (Guid)i.Tag == node.ParentId);
				if (treeViewItem3 != null)
				{
					((ItemsControl)treeViewItem3).Items.Add(treeViewItem2);
					treeViewItem2.IsExpanded = true;
					this.Добавить_дочерние_элементы(node.Nodes.Cast<Node>(), ((ItemsControl)treeViewItem2).Items.Cast<TreeViewItem>(), node.Id);
				}
			}
		}

		private void Добавить_результаты_в_коллекцию(TreeView treeView, Нод_коллекция коллекция)
		{
			// Walks the result tree depth-first, adding each item's Tag node before its children;
			// entries that are not TreeViewItem are skipped.
			foreach (object item in ((ItemsControl)treeView).Items)
			{
				if (item is TreeViewItem treeViewItem)
				{
					Node item2 = (Node)treeViewItem.Tag;
					коллекция.Add(item2);
					this.Добавить_результаты_в_коллекцию(treeViewItem, коллекция);
				}
			}
		}

		private void Добавить_результаты_в_коллекцию(TreeViewItem treeViewItem, Нод_коллекция коллекция)
		{
			// Same walk for nested items, called by the TreeView overload and by itself for each
			// level.
			foreach (object item in ((ItemsControl)treeViewItem).Items)
			{
				if (item is TreeViewItem treeViewItem2)
				{
					Node item2 = (Node)treeViewItem2.Tag;
					коллекция.Add(item2);
					this.Добавить_результаты_в_коллекцию(treeViewItem2, коллекция);
				}
			}
		}
	}
}
