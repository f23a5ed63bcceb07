/*
 * Handles the main window's per-device menus, parameter table editors and personal-menu tree.
 * Device commands take the grid row of the clicked menu, subtract one, and use it as an index into
 * Данные.Устройства; they then open the write dialog, start a one-shot read of all parameters,
 * show device information or switch on continuous polling. Reading works through three shared
 * pieces: the Данные.Считываемые_параметры list, the Данные.Обновление_параметров flag and the
 * Поток_чтения worker, which is started only when it is not already busy. Editors in table cells
 * find the device number and parameter behind the control and pass the entered text to
 * Записать_чек_параметр. Context-menu handlers copy, cut, paste and add branches in the project's
 * personal menu, and give copied nodes new tags.
 */
using MViewer.Design.CustomControls;
using MViewer.LogService;
using MViewer.WriteParameters;
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Личное_меню;
using MViewer.Классы.Устройство.Параметр;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MViewer
{
	/// <summary>
	/// Логика взаимодействия для MainWindow
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		//Остановка всех потоков
		private static void Остановить_запись_всего()
		{
			// Copy the shared worker into a local so that the null check, the IsBusy check and
			// CancelAsync all act on the same instance.
			BackgroundWorker? backgroundWorker = Поток_записи;
			if (backgroundWorker != null && backgroundWorker.IsBusy)
			{
				// CancelAsync only raises a cancellation request, so the write loop may still be
				// running when the message below is logged.
				backgroundWorker.CancelAsync();
			}
			// Logged even when no write was in progress.
			Logger.Info("Запись параметров остановлена пользователем");
		}

		//Определяет устройство по нажатой кнопке мыши
		private bool Устройство_меню(object sender, out Устройство устройство)
		{
			устройство = null;
			// The clicked item must sit two levels below the Menu: its parent is the top-level
			// MenuItem, and that item's parent is the Menu placed in a grid row. Any other nesting
			// gives null.
			Menu кнопка_меню = ((sender as MenuItem)?.Parent as MenuItem)?.Parent as Menu;
			if (кнопка_меню == null)
			{
				return false;
			}
			// Grid row r maps to device index r-1. A menu in row 3 selects Данные.Устройства[2],
			// and one in row 0 gives -1 and is rejected.
			int номер_строки = Grid.GetRow(кнопка_меню) - 1;
			if (номер_строки < 0
				|| Данные.Устройства == null
				|| Данные.Устройства.Count <= номер_строки)
			{
				return false;
			}
			устройство = Данные.Устройства[номер_строки];
			// A null entry in the list also counts as failure.
			return устройство != null;
		}

		//Окно записи всех параметров
		private void Показать_окно_записи_параметров(object sender, WriteValueSource source)
		{
			if (!Устройство_меню(sender, out var устройство))
			{
				Logger.Error("Не удалось определить устройство для записи параметров");
				return;
			}
			var connection = устройство.Connection;
			// The dialog opens only for a connection whose check has passed; otherwise the user
			// gets a notice titled with the device name.
			if (connection == null || !connection.HasCheckedConnect)
			{
				MessageBox.Show(
					"Устройство не подключено.",
					устройство.Название,
					MessageBoxButton.OK,
					MessageBoxImage.Information
				);
				return;
			}
			// The dialog gets two callbacks: one runs Записать_все_параметры for the chosen
			// selection with the same value source, and the other cancels the write worker.
			WriteParametersWindow окно = new WriteParametersWindow(устройство, source, selection =>
				Записать_все_параметры(устройство, source, selection), Остановить_запись_всего)
			{
				Owner = this
			};
			// ShowDialog blocks until the dialog closes.
			окно.ShowDialog();
		}

		//Кнопка Записать всё
		private void Кнопка_Записать_Всё_Click(object sender, RoutedEventArgs e)
		{
			Logger.Debug("Кнопка Записать всё");
			// Writes the parameters' current values.
			Показать_окно_записи_параметров(sender, WriteValueSource.Current);
		}

		//Записать заводские параметры
		private void Кнопка_Записать_заводские_Click(object sender, RoutedEventArgs e)
		{
			Logger.Debug("Кнопка Записать заводские");
			// Writes the parameters' factory values.
			Показать_окно_записи_параметров(sender, WriteValueSource.Factory);
		}

		//Заполадка параметров для чтения при нажатии кнопки Считать всё и Непрерывное обновление
		private void Заполнить_считываемые_параметры(
			ObservableCollection<Parameter> параметры,
			ObservableCollection<Parameter> Параметры_Считать_Записать_Всё
		){
			// Both lists must exist; otherwise nothing is queued and an error is logged. The
			// second list may be null and is then skipped.
			if(параметры != null && Данные.Считываемые_параметры != null)
			{
				foreach (var пар in параметры)
				{
					// Only parameters whose Полный_параметр is Visible are queued. Each one gets a
					// new read entry in the shared list and is also added to the read/write-all
					// list, so that list's count can serve as the total.
					if (пар != null && пар.Полный_параметр == Visibility.Visible)
					{
						var Параметр = Новый_читаемый_параметр(пар);
						Данные.Считываемые_параметры.Add(Параметр);
						Параметры_Считать_Записать_Всё?.Add(пар);
					}
				}
			}
			else
			{
				Logger.Error("Не удалось заполнить считываемые параметры");
			}
		}

		//Запуск потока чтения параметров при нажатии кнопки Непрерывное обновление
		public void Включить_поток_чтения()
		{
			// The flag is set first. The worker is started only when idle, because RunWorkerAsync
			// throws on a busy BackgroundWorker.
			Данные.Обновление_параметров = true;
			if (Поток_чтения != null && !Поток_чтения.IsBusy)
			{
				Поток_чтения.RunWorkerAsync();
			}
			Logger.Debug("Обновление параметров включено");
		}

		//Кнопка Считать всё
		private void Кнопка_Считать_Всё_Click(object sender, RoutedEventArgs e)
		{
			// The confirmation appears only when the menu is found. Answering No is logged the
			// same way as a lookup failure.
			if(!(((sender as MenuItem)?.Parent as MenuItem)?.Parent is Menu кнопка_меню 
				&& MessageBox.Show("Считать значения всех параметров?", "Таблица параметров", 
					MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
			{
				Logger.Error("Не удалось выполнить команду \"Считать всё\"");
				return;
			}
			int номер_строки = Grid.GetRow(кнопка_меню) - 1;
			// Same row-to-device mapping. The device must also have a ConnectionViewModel and a
			// read/write-all object.
			if(номер_строки < 0 || Данные.Устройства == null || Данные.Устройства.Count <= номер_строки || !(Данные.Устройства[номер_строки] is Устройство устройство)
				|| !(устройство.Connection is ConnectionViewModel connection) || !(устройство.СчитатьЗаписатьВсё is Чтение_запись_всего чтение_всего))
			{
				Logger.Error("Не удалось выполнить команду \"Считать всё\"");
				return;
			}
			// Raises a click on the graph window's stop-all item so that plotting stops before the
			// full read starts.
			Окно_графика?.Кнопка_остановить_всё?.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
			// Without a checked connection the command ends silently, after the graph has already
			// been stopped.
			if (!connection.HasCheckedConnect)
			{
				return;
			}
			if (Кнопка_непрерывное_обновление?.IsChecked == true)
			{
				Кнопка_непрерывное_обновление.IsChecked = false;
			}
			// Order matters: clear the old lists, stop running workers, refill, then take
			// TotalCount from the refilled list. For example, 40 visible full parameters give
			// TotalCount 40 before the mode is set and reading starts.
			Очистить_все_считываемые_записываемые_параметры(чтение_всего.Параметры);
			Остановить_потоки_записи_и_чтения(устройство);
			Заполнить_считываемые_параметры(устройство.Параметры, чтение_всего.Параметры);
			чтение_всего.TotalCount = чтение_всего.Параметры.Count;
			чтение_всего.Режим = Режим_записи_чтения.Считать_всё;
			Включить_поток_чтения();
			Logger.Info($"Запущено чтение всех параметров устройства \"{устройство.Название}\"");
		}

		//Кнопка Об устройстве
		private void Кнопка_Об_устройстве_Click(object sender, RoutedEventArgs e)
		{
			if(((sender as MenuItem)?.Parent as MenuItem)?.Parent is Menu кнопка_меню)
			{
				int номер_строки = Grid.GetRow(кнопка_меню) - 1;
				if(номер_строки >= 0 && Данные.Устройства != null && Данные.Устройства.Count > номер_строки && Данные.Устройства[номер_строки] is Устройство устройство)
				{
					// Запуск запроса в фоновом потоке
					Task? задача = Task.Run(() =>
					{
						// The main window is read from Данные when the task runs; if it is null,
						// the request is skipped.
						var главноеОкно = Данные.Главное_окно;
						главноеОкно?.Запрос_информации_устройства(устройство);
					});
					// The task is not awaited, so the dialog opens without waiting for the
					// information request to finish.
					Logger.Info($"Запрос информации об устройстве \"{устройство.FullName}\"");

					// Используем найденное окно или создаем новое
					DeviceInformationWindow окно = Application.Current.Windows.OfType<DeviceInformationWindow>().FirstOrDefault()
						?? new DeviceInformationWindow();
					// An already open information window is reused if one exists; its content is
					// bound to the device's Information object.
					окно.DataContext = устройство.Information;
					окно.Owner = this;
					окно.ShowDialog();
					return;
				}
			}
			// Reached whenever the menu or device lookup fails.
			Logger.Info("Информация об устройстве отсутствует");
			MessageBox.Show("Информация об устройстве отсутствует", "Устройство", 
				MessageBoxButton.OK, MessageBoxImage.Information);
		}

		//Изменение значения в комбобоксе
		private void FormatChange(object sender, SelectionChangedEventArgs e)
		{
			// Acts only while the pointer is over the combo box, so selection changes made while
			// the pointer is elsewhere are ignored.
			if (!(sender is ComboBox комбо) || !комбо.IsMouseOver || комбо.BindingGroup == null)
			{
				return;
			}
			Определение_номера_устройства_и_параметра(
				комбо, out int Номер_устройства, out Parameter параметр);
			try
			{
				// The table is refreshed so that cells reflect the newly chosen format.
				Таблица_устройства_главного_окна?.Items.Refresh();
				if (Окно_пульта == null || Данные.Контролы_пульта == null)
				{
					return;
				}
				// Every remote-panel control holding a parameter of this device number is rebound.
				// A control with several matching parameters is rebound once per match.
				foreach (var контрол in Данные.Контролы_пульта)
				{
					if (контрол?.Параметры_контрола == null)
					{
						continue;
					}
					foreach (var параметр_пульта in контрол.Параметры_контрола)
					{
						if (параметр_пульта?.Параметр_устройства != null && параметр_пульта.Параметр_устройства.Номер_устройства == Номер_устройства)
						{
							Окно_пульта.Привязка_чтения_состояния_контрола(контрол);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось выполнить привязку чтения состояния контрола. Исключение: {ex}");
			}
		}

		//Изменение значения в комбоксах
		private bool Выбор_значения_комбо(ComboBox комбобокс)
		{
			object? выбранное_значение;
			try
			{
				// Nothing is written when there is no selection, no binding group, or the item's
				// text is blank.
				выбранное_значение = (комбобокс as Selector)?.SelectedItem;
				if(выбранное_значение == null 
					|| комбобокс.BindingGroup == null
					|| string.IsNullOrWhiteSpace(выбранное_значение.ToString()))
				{
					return false;
				}
				Определение_номера_устройства_и_параметра(
					комбобокс, out int Номер_устройства, out Parameter Выбранный_параметр
				);
				// The selected item's text goes through the same write routine as the other
				// editors.
				Записать_чек_параметр(выбранное_значение.ToString(), Выбранный_параметр);
			}
			catch(Exception ex)
			{
				Logger.Error($"Не удалось записать значение из комбобокса. Исключение: {ex}");
				return false;
			}
			return true;
		}

		//Разделение текста построчно
		private static string[] Строки_UNION(string текст)
		{
			// Splits on CR and LF and drops empty or whitespace-only lines without trimming; for
			// example, "a\r\n\r\n b \n" gives "a" and " b ".
			return текст.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Where(строка => !string.IsNullOrWhiteSpace(строка))
				.ToArray();
		}

		//Записать чек параметр
		private bool Выбор_значения_чек(object sender)
		{
			try
			{
				// The checked items' text is converted together with the item list. Any result
				// that is not a string means there is nothing to write.
				if(!(sender is CheckedComboBox чек 
					&& чек.BindingGroup != null
					&& Значение_UNION_для_записи(чек.SelectedItemsText, чек.Items) is string выбранные_элементы))
				{
					return false;
				}
				Определение_номера_устройства_и_параметра(
					чек, out int Номер_устройства, out Parameter Выбранный_параметр
				);
				Записать_чек_параметр(выбранные_элементы, Выбранный_параметр);
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось записать значение из чекбокса. Исключение: {ex}");
				return false;
			}
			return true;
		}

		//Изменение значения в комбоксе с чекбоксами
		private bool Выбор_значения_бин(object sender)
		{
			try
			{
				// The bit combo box's selected text is written as is, with no conversion.
				if (!(sender is BinComboBox бин_чек) || бин_чек.BindingGroup == null || string.IsNullOrWhiteSpace(бин_чек.SelectedItemsText))
				{
					return false;
				}
				Определение_номера_устройства_и_параметра(
					бин_чек, out int Номер_устройства, out Parameter Выбранный_параметр
				);
				Записать_чек_параметр(бин_чек.SelectedItemsText, Выбранный_параметр);
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось записать значение из бинарного комбобокса. Исключение: {ex}");
				return false;
			}
			return true;
		}

		//Вставить содержимое буфера обмена
		private void Контекст_вставить_Click(object sender, RoutedEventArgs e)
		{
			// Paste works only when the project menu is the selected device and at least one
			// copied branch is waiting.
			if(!(Данные.Меню_проекта?.ЛичноеМеню?.Пункты is Нод_коллекция пункты
				&& Выделенное_устройство == Данные.Меню_проекта
				&& Данные.Меню_проекта.ЛичноеМеню.Скопированные_ветви is Нод_коллекция скопированные
				&& скопированные.Any()))
			{
				Logger.Error("Не удалось выполнить вставку ветви в личное меню");
				return;
			}
			var выделенное = Дерево_параметров_главного_окна?.SelectedItem as Node;
			// If a node is selected, the branches go into that node; otherwise they are appended
			// to the menu's top-level items.
			if (выделенное != null)
			{
				Вставить_коллекцию_в_выделенную_ветку(выделенное, скопированные);
				return;
			}
			foreach (var нод in скопированные)
			{
				пункты.Add(нод);
			}
		}

		//Добавить новую группу в личное меню
		private void Контекст_добавить_Click(object sender, RoutedEventArgs e)
		{
			// Groups can be added only while the project menu is selected.
			if(Выделенное_устройство == null || Выделенное_устройство != Данные.Меню_проекта)
			{
				return;
			}
			Logger.Debug("Контекст дерева Добавить Click");
			if (Данные.Группа_личного_меню != null && Дерево_параметров_главного_окна != null)
			{
				// The tree is handed to the group dialog and the name is reset before the dialog
				// is shown, so a previous name does not carry over.
				Данные.Группа_личного_меню.Дерево = Дерево_параметров_главного_окна;
				Данные.Группа_личного_меню.Название = string.Empty;
				Новая_группа?.Show();
				return;
			}
			Logger.Error("Не удалось добавить новую группу в личное меню");
		}

		//Вырезать копировать активны
		private static void Вырезать_копировать_активны(bool активна, Класс_личного_меню личное_меню)
		{
			if(личное_меню == null)
			{
				return;
			}
			// Copy and cut are always enabled or disabled together.
			личное_меню.Копировать_активна = активна;
			личное_меню.Вырезать_активна = активна;
		}

		//Скопировать ветку
		private void Скопировать_ветку(Node Оригинал)
		{
			Node? нод = Копия_ветки(Оригинал);
			// _random must exist because Заменить_тэги uses it. The copy gets new tags before it
			// is stored for pasting.
			if(нод != null && _random != null && Данные.Меню_проекта?.ЛичноеМеню?.Скопированные_ветви is Нод_коллекция скопированные)
			{
				Заменить_тэги(нод);
				скопированные.Add(нод);
				return;
			}
			Logger.Error("Не удалось скопировать ветвь дерева параметров");
		}

		//Личное меню контекстная Скопировать
		private void Контекст_копировать_Click(object sender, RoutedEventArgs e)
		{
			Logger.Debug("Контекст дерева Копировать Click");
			// Earlier copied branches are discarded first, so a later paste inserts just this
			// branch.
			ClearCollection(Данные.Меню_проекта?.ЛичноеМеню?.Скопированные_ветви);
			Скопировать_ветку(Дерево_параметров_главного_окна?.SelectedItem as Node);
		}

		//Рекурсивная замена тэгов у ветки
		public static void Заменить_тэги(Node ветка)
		{
			if (ветка != null)
			{
				// The new tag is the current tick count followed by a random number from 0 to 999,
				// unpadded; for example, ticks 1234 and random 56 give "123456".
				ветка.Тэг = DateTime.Now.Ticks.ToString() + _random.Next(0, 1000).ToString();
			}
			if (ветка?.Nodes == null || ветка.Nodes.Count <= 0 || _random == null)
			{
				return;
			}
			foreach (var нод in ветка.Nodes)
			{
				if(нод != null && !string.IsNullOrWhiteSpace(нод.Тэг))
				{
					нод.Тэг = DateTime.Now.Ticks.ToString() + _random.Next(0, 1000).ToString();
				}
				// Each recursive call first re-tags the node it receives, so every node in the
				// subtree ends up with a new tag.
				Заменить_тэги(нод);
			}
		}

		//Личное меню контекстная Вырезать
		private void Контекст_вырезать_Click(object sender, RoutedEventArgs e)
		{
			// The clipboard is cleared even when the cut conditions below fail. Otherwise the
			// branch is copied first and then removed from the menu items.
			ClearCollection(Данные.Меню_проекта?.ЛичноеМеню?.Скопированные_ветви);
			if(Данные.Меню_проекта?.ЛичноеМеню?.Пункты is Нод_коллекция ветви 
				&& Выделенное_устройство == Данные.Меню_проекта
				&& Дерево_параметров_главного_окна?.SelectedItem is Node ветка)
			{
				Скопировать_ветку(ветка);
				Удалить_выделенную_ветку(ветви, ветка);
			}
		}

		//Новое состояние индикатора
		private static Состояние_индикатора Новое_состояние_индикатора()
		{
			// A blank indicator: inactive, with no text and a transparent colour.
			return new Состояние_индикатора
			{
				Активно = false,
				Текст = string.Empty,
				Цвет = Colors.Transparent
			};
		}

		//Растянуть окно параметров
		private void Растянуть_Click(object sender, RoutedEventArgs e)
		{
			if(!(sender is Button кнопка) || Данные.Устройства == null)
			{
				return;
			}
			// The same grid-row-minus-one mapping is used to pick the device to expand.
			int номер_строки = Grid.GetRow(кнопка) - 1;
			if(номер_строки < 0 || Данные.Устройства.Count <= номер_строки)
			{
				return;
			}
			Выделить_устройство(Данные.Устройства[номер_строки]);
		}

		//Убрать свойство непрерывно у параметров
		private static void Убрать_свойство_непрерывно_у_параметров()
		{
			// A null or empty list leaves nothing to reset.
			if(Данные.Считываемые_параметры == null || Данные.Считываемые_параметры.Count <= 0)
			{
				return;
			}
			// Every entry linked to a table row gets -1, which unlinks it. The caller then
			// re-links only the entries of the device being shown.
			var Должны_быть_параметры = Данные.Считываемые_параметры.Where(элемент => элемент != null && элемент.Индекс_в_таблице != -1);
			foreach(var элемент in Должны_быть_параметры)
			{
				элемент.Индекс_в_таблице = -1;
			}
		}

		//Включить непрерывное обновление параметра
		private static void Включить_непрерывное_обновление_параметра(
			Устройство устройство,
			int Индекс,
			Parameter отображаемый_параметр,
			bool Снимать_отмеченные
		){
			if(Данные.Считываемые_параметры == null || устройство == null 
				|| Данные.Устройства == null || отображаемый_параметр == null)
			{
				return;
			}
			// Looks for an existing continuous entry for this parameter whose device number equals
			// the device's position in Данные.Устройства.
			var Читаемый_параметр = Данные.Считываемые_параметры
				.FirstOrDefault(элемент => элемент != null
				&& элемент.Параметр == отображаемый_параметр
				&& элемент.Непрерывно
				&& элемент.Параметр.Номер_устройства == Данные.Устройства.IndexOf(устройство));
			// There are three outcomes. Without an entry, a new continuous one is added at the
			// table index. With an entry and Снимать_отмеченные set, the entry is removed.
			// Otherwise the entry is re-linked to the parameter's current position in
			// ОтображаемыеПараметры.
			if(Читаемый_параметр == null)
			{
				Добавить_считываемый_параметр_из_таблицы(Индекс, true, отображаемый_параметр);
			}
			else if(Снимать_отмеченные)
			{
				Удалить_параметр_из_считываемых(устройство, отображаемый_параметр);
			}
			else
			{
				var отображаемые_параметры = устройство.ОтображаемыеПараметры;
				if (отображаемые_параметры != null)
				{
					Читаемый_параметр.Индекс_в_таблице = отображаемые_параметры.IndexOf(отображаемый_параметр);
				}
			}
		}

		//Непрерывное обновление одного параметра
		private void Непрерывное_обновление_параметра(
			Устройство устройство,
			int Индекс,
			bool Установить_непрерывное,
			bool Снимать_отмеченные,
			Parameter отображаемый_параметр
		){
			// Negative indices, null parameters and parameters that are not full are ignored.
			if(Индекс < 0 
				|| отображаемый_параметр == null 
				|| отображаемый_параметр.Полный_параметр != Visibility.Visible)
			{
				return;
			}
			// True enables or toggles continuous reading; false removes the parameter from
			// reading.
			if (Установить_непрерывное)
			{
				Включить_непрерывное_обновление_параметра(устройство, Индекс, отображаемый_параметр, Снимать_отмеченные);
			}
			else
			{
				Удалить_параметр_из_считываемых(устройство, отображаемый_параметр);
			}
		}

		//Добавить отображаемые параметры устройства в считываемые
		private void Добавить_отображаемые_параметры_устройства_в_считываемые(Устройство устройство)
		{
			var ОтображаемыеПараметры = устройство?.ОтображаемыеПараметры;
			if(ОтображаемыеПараметры != null)
			{
				for(int i = 0; i < ОтображаемыеПараметры.Count; i++)
				{
					// Each displayed parameter is passed with its row as the table index and
					// unchecking turned off, so existing entries are re-linked rather than
					// removed.
					Непрерывное_обновление_параметра(устройство, i, true, false, ОтображаемыеПараметры[i]);
				}
			}
		}

		//Включить непрерывное обновление 
		public void Включить_непрерывное_обновление(Устройство устройство)
		{
			var ОтображаемыеПараметры = устройство?.ОтображаемыеПараметры;
			// The displayed list, connection, read/write-all object and progress object must all
			// exist before anything changes.
			if(ОтображаемыеПараметры == null || устройство.Connection == null || устройство.СчитатьЗаписатьВсё == null || устройство.Прогресс == null)
			{
				return;
			}
			// Table links are reset to -1 before re-adding, so entries of other devices stay
			// unlinked.
			Убрать_свойство_непрерывно_у_параметров();
			// The project menu's parameters go through a separate routine.
			if (устройство == Данные.Меню_проекта)
			{
				Добавить_отображаемые_параметры_Меню_проекта_в_считываемые(ОтображаемыеПараметры);
			}
			else
			{
				Добавить_отображаемые_параметры_устройства_в_считываемые(устройство);
			}
			Данные.Обновление_параметров = true;
			устройство.Непрерывное_обновление = true;
			// Any read-all mode is stopped, and its progress bar is hidden and set to zero.
			устройство.СчитатьЗаписатьВсё.Режим = Режим_записи_чтения.Остановлен;
			устройство.Прогресс.Видимость = Visibility.Hidden;
			устройство.Прогресс.Значение = 0;
			if (Поток_чтения != null && !Поток_чтения.IsBusy)
			{
				Поток_чтения.RunWorkerAsync();
			}
			Logger.Info($"Включено непрерывное обновление устройства \"{устройство.Название}\"");
		}

		//Отключение обновления устройства при необходимости
		private void Отключение_обновления_устройства_при_необходимости()
		{
			// The flag is cleared only when the list exists and is empty; a null list leaves the
			// flag unchanged.
			if(Данные.Считываемые_параметры == null || Данные.Считываемые_параметры.Count != 0)
			{
				return;
			}
			Данные.Обновление_параметров = false;
		}

		//Текстовое значение параметра для клиента
		private static string? Текстовое_значение_параметра_клиента(Parameter? Выбранный_параметр)
		{
			// Returns null when either the current format or the current value is missing.
			string? формат = Выбранный_параметр?.Значение_и_формат?.Формат?.Текущий_элемент;
			if(формат == null)
			{
				return null;
			}
			string? значение = Выбранный_параметр.Значение_и_формат.Значение?.Текущий_элемент;
			if(значение == null)
			{
				return null;
			}
			// For UNION, colons become spaces and newlines become ", ", so "A:1\nB:0" becomes "A
			// 1, B 0". Other formats except STR and STRING swap commas for dots, so "3,5" becomes
			// "3.5".
			return формат == "UNION" ? 
				значение.Replace(":", " ").Replace("\n", ", ")
				: формат != "STR" && формат != "STRING" ?
				значение.Replace(",", ".")
				: значение;
		}

		//Текстове ячейки - отработка нажатия Enter
		private void Изменение_текстовой_ячейки(object sender, KeyEventArgs e)
		{
			try
			{
				if(e == null)
				{
					return;
				}
				// Only Enter in an editable, bound TextBox writes, and it writes the box's whole
				// text.
				if(!(sender as TextBox is TextBox текст 
					&& e.Key == Key.Return && текст.IsReadOnly == false && текст.BindingGroup != null))
				{
					return;
				}
				Определение_номера_устройства_и_параметра(
					текст, out int Номер_устройства, out Parameter Выбранный_параметр);
				Записать_чек_параметр(текст.Text, Выбранный_параметр);
			}
			catch(Exception ex)
			{
				// Errors are logged and not passed on to the key event.
				Logger.Error($"Ошибка записи в текстовую ячейку: {ex}");
			}
		}

		//Определить номер устройства и индекс выбранного параметра
		private void Определение_номера_устройства_и_индекса_параметра(
			object sender,
			out int Номер_устройства,
			out Parameter параметр
		){
			// These defaults are what the caller gets when the sender is not a bound
			// FrameworkElement.
			Номер_устройства = -1;
			параметр = null;
			if(!(sender as FrameworkElement is FrameworkElement элемент 
				&& элемент.BindingGroup != null))
			{
				return;
			}
			Определение_номера_устройства_и_параметра(элемент, out Номер_устройства, out параметр);
		}
	}
}
