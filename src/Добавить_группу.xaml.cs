/*
 * Dialog that adds a named group node to the personal menu tree. The typed name flows through a
 * two-way binding into the shared Группа_личного_меню object, which also holds the target
 * TreeView. The Add button's enabled state is bound to the same name through a converter. On Add,
 * a node is built from the name and a tick-based tag and inserted under the selected node or at
 * the top level. Then the window hides; closing also only hides it, so one instance can be shown
 * again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MViewer.Классы.Дерево;
using static MViewer.Классы.Приложение.Данные;
using MViewer.Классы.Устройство.Личное_меню;
using MViewer.LogService;

namespace MViewer
{
	/// <summary>
	/// Класс отвечает за добавление групп в личное меню.
	/// </summary>
	public partial class Добавить_группу : Window
	{
		#region Конструктор.

		public Добавить_группу()
		{
			InitializeComponent();
			Привязать_компоненты_к_источникам();
		}

		#endregion

		#region Привязки.

		private static Binding Привязка_названия_группы_личного_меню(BindingMode Режим, IValueConverter Конвертер)
		{
			return new Binding()
			{
				Source = Группа_личного_меню,
				Path = new PropertyPath(nameof(Группа_личного_меню.Название)),
				Mode = Режим,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Converter = Конвертер
			};
		}

		private void Привязать_компоненты_к_источникам()
		{
			// The shared group object is replaced before the bindings are built, because each
			// binding captures the current object as its Source.
			Группа_личного_меню = new Добавление_группы_в_личное_меню();

			Текст_название.SetBinding(
				TextBox.TextProperty,
				Привязка_названия_группы_личного_меню(
					BindingMode.TwoWay,
					null));

			Добавить.SetBinding(
				IsEnabledProperty,
				Привязка_названия_группы_личного_меню(
					BindingMode.OneWay,
					new Добавить_группу_Converter()));
		}

		#endregion

		#region Методы.

		/// <summary>
		/// Returns null when there is no group object, the name or tag is blank, or the main window
		/// is absent; callers treat null as nothing to add. The node starts with an empty child
		/// collection and a parameter built from the name, the tag and -1.
		/// </summary>
		public static Node Новый_нод(String Тэг, Int32 Номер)
		{
			if (Группа_личного_меню == null) return null;
			var Название = Группа_личного_меню.Название;
			if (String.IsNullOrWhiteSpace(Название)) return null;
			if (String.IsNullOrWhiteSpace(Тэг)) return null;
			if (Классы.Приложение.Данные.Главное_окно == null) return null;

			return new Node()
			{
				Nodes = new Нод_коллекция(),
				Имя = Название,
				Тэг = Тэг,
				Номер = Номер,
				Параметр = new Классы.Устройство.Параметр.Parameter(Название, Тэг, -1),
            };
        }

        private static void Добавить_новую_ветку_в_личное_меню(String тэг,Int32 номер, Нод_коллекция коллекция)
        {
            var added = Новый_нод(тэг, номер);
            if (added == null || коллекция == null) return;
            added.Параметр.Номер_устройства = -1;
            коллекция.Add(added);
            MViewer.LogService.Logger.Info($"В личное меню добавлена группа \"{added.Имя}\"");
        }

        private static void Добавить_ветку_в_выделенный_пункт_личного_меню(String тэг,Node ветка)
        {
            if (ветка == null) return;
            var элемент_дерева = ветка;
            if (элемент_дерева.Nodes == null) элемент_дерева.Nodes = new Нод_коллекция();
            // A child is added only when the selected node has no parameter or its Полный_параметр
            // is not Visible, and it takes the selected node's Номер. Otherwise the click adds
            // nothing.
            if (ветка.Параметр == null || ветка.Параметр.Полный_параметр != Visibility.Visible)
                Добавить_новую_ветку_в_личное_меню(тэг,ветка.Номер, ветка.Nodes);
        }


		private void Добавить_ветку_как_новый_пункт_личного_меню(TreeView дерево, String тэг)
		{
			// Top-level groups are added only if the tree's ItemsSource is a Нод_коллекция, and
			// they get Номер -1.
			var коллекция = дерево?.ItemsSource as Нод_коллекция;
			if (коллекция == null) return;
            Добавить_новую_ветку_в_личное_меню(тэг, -1, коллекция);
		}

		#endregion

        #region Обработчики событий.

        public void Добавить_Click(Object sender, RoutedEventArgs e)
        {
            MViewer.LogService.Logger.Debug("Добавить группу Click");
            // The tag is the current DateTime tick count as a decimal string, so groups made at
            // different moments get different tags.
            String тэг = DateTime.Now.Ticks.ToString();
            var дерево = Группа_личного_меню?.Дерево;
            if (дерево != null)
            {
                if (дерево.SelectedItem is Node выделенный_нод)
                    Добавить_ветку_в_выделенный_пункт_личного_меню(тэг,выделенный_нод);
                else
                    Добавить_ветку_как_новый_пункт_личного_меню(дерево, тэг);
            }
            Hide();
        }

        private void Отменить_Click(Object sender, RoutedEventArgs e)
        {
            // Скрываем это окно как диалоговое.
            Hide();
        }

        public void Текст_название_TextChanged(Object sender, TextChangedEventArgs e)
        {
            // Edits made while the window is hidden, such as during setup, are neither logged nor
            // stored. The stored name is trimmed.
            if (!IsVisible) return;
            var группа_меню = Группа_личного_меню;
            var текст_название = this.Текст_название;
            if (группа_меню == null || текст_название == null) return;
            MViewer.LogService.Logger.Info($"В личном меню ветка \"{группа_меню.Название}\" переименована в \"{текст_название.Text}\"");
            группа_меню.Название = текст_название.Text.Trim();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Нажался Enter.
            if (e != null && e.Key == Key.Return)
            {
                Добавить?.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Устанавливаем курсор в поле ввода имени группы для сразу возможности начать текст вводить.
            Текст_название?.Focus();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (e == null) return;
            // Cancelling the close and hiding instead keeps this window reusable, since a closed
            // WPF window cannot be shown again.
            e.Cancel = true;
            Отменить_Click(null, null);
        }

        #endregion
    }
}
