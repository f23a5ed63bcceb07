/*
 * Holds the panel window's editing handlers for the control currently being edited, which every
 * method reads from the static Данные.Текущий_контрол and skips when it is null or of the wrong
 * type. For phase portraits, points can be deleted, moved up or down, and switched between their X
 * and Y parameter, and the editor fields are rebound to whichever point is current. For
 * animations, images are loaded from a chosen folder and reordered, with their times, indexes and
 * key frames kept in step. The remaining handlers pick a text indicator's data source, keep the
 * properties tab's scroll position, swap a password box with a plain text view, and route window
 * closing through the close button.
 */
using Microsoft.Win32;
using MViewer.Классы;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using Line = OxyPlot.Series.LineSeries;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;

namespace MViewer
{
	public partial class Пульт
	{
		#region Вспомогательные методы

		/// <summary>
		/// Makes the first remaining point current, then redraws. With an empty list the current
		/// point is left unchanged and only the graph is redrawn.
		/// </summary>
		private static void Обновить_фазовый_портрет_после_удаления_параметра(Класс_фазового_портрета данные_портрета, ObservableCollection<Точка_фазового_портрета> лист_параметров)
		{
			if (лист_параметров == null || данные_портрета == null)
			{
				return;
			}

			if (лист_параметров.Count > 0)
			{
				данные_портрета.Текущий_параметр = лист_параметров[0];
			}

			данные_портрета.Обновить_график();
		}

		/// <summary>
		/// Selecting index 0 hands selection to the list's own handling. Only when the list is null
		/// or empty is the control's title cleared.
		/// </summary>
		private void Обновить_список_параметров_после_удаления()
		{
			if (Список_параметров != null && Список_параметров.Items.Count > 0)
			{
				Список_параметров.SelectedIndex = 0;
				return;
			}

			if (Данные.Текущий_контрол != null)
			{
				Данные.Текущий_контрол.Название = "";
			}
		}

		/// <summary>
		/// There are two paths. A phase portrait with a current point has that point removed and
		/// then returns. Every other case falls through to removing the control's selected
		/// parameter.
		/// </summary>
		private void Кнопка_удалить_параметр_Click(object sender, RoutedEventArgs e)
		{
			Logger.Debug("Нажата кнопка удаления параметра контрола из списка параметров");

			if (Данные.Текущий_контрол != null && Данные.Текущий_контрол.Тип == Тип_контрола.Фазовый_портрет)
			{
				var данные_портрета = Данные.Текущий_контрол.Данные_фазового_портрета;

				if (данные_портрета != null)
				{
					var лист_параметров = данные_портрета.Лист_параметров;

					if (лист_параметров != null)
					{
						var выделенная_точка = данные_портрета.Текущий_параметр;

						if (выделенная_точка != null)
						{
							// Reading stops while the point is still current and in the list,
							// before it is removed. The list is refreshed only after both steps.
							Прекратить_чтение_параметров_фазового_портрета(выделенная_точка);
							Удалить_текущий_параметр_фазового_портрета(данные_портрета, лист_параметров, выделенная_точка);
							Обновить_фазовый_портрет_после_удаления_параметра(данные_портрета, лист_параметров);

							return;
						}
					}
				}
			}

			// Reached for non-portrait controls, and also for a phase portrait whose data, list or
			// current point is null.
			if (Список_параметров != null)
			{
				if (Список_параметров.SelectedIndex >= 0)
				{
					Удалить_параметр_контрола(Данные.Текущий_контрол);

					// Once a text indicator loses its parameter, it is bound to system date and
					// time instead.
					if (Данные.Текущий_контрол.Тип == Тип_контрола.Текстовый_индикатор)
					{
						Привязка_системных_даты_времени(Данные.Текущий_контрол);
					}
				}

				// Runs even when nothing was selected, so the list selection and title are still
				// refreshed.
				Обновить_список_параметров_после_удаления();
			}
		}

		/// <summary>
		/// Switches to the parameters tab, then stores on the current point whether the Y parameter
		/// (true) or the X parameter (false) is being chosen. Nothing happens without a current
		/// point or the tab.
		/// </summary>
		private void Выбрать_параметр(bool Y)
		{
			var выделенная_точка = Данные.Текущий_контрол?.Данные_фазового_портрета?.Текущий_параметр;

			if (выделенная_точка == null || Вкладка_параметры == null)
			{
				return;
			}

			Вкладка_параметры.IsSelected = true;

			выделенная_точка.Y = Y;
		}

		/// <summary>
		/// Clears all seven editor bindings so that edits made after switching points no longer
		/// reach the previous point.
		/// </summary>
		private void Удалить_привязки_свойства_текущего_параметра_фазового_портрета()
		{
			Удалить_привязку(Название_выбранного_параметра, TextBox.TextProperty);
			Удалить_привязку(Кнопка_выбор_параметра_X, ContentControl.ContentProperty);
			Удалить_привязку(Кнопка_выбор_параметра_Y, ContentControl.ContentProperty);
			Удалить_привязку(Чтение_Y, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
			Удалить_привязку(Запись_Y, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
			Удалить_привязку(Чтение_X, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
			Удалить_привязку(Запись_X, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
		}

		/// <summary>
		/// TwoWay with the PropertyChanged trigger writes each edit back to the point immediately,
		/// not when focus leaves the field.
		/// </summary>
		private static System.Windows.Data.Binding Привязка_точки_фазового_портрета(Точка_фазового_портрета точка, string свойство)
		{
			return new System.Windows.Data.Binding()
			{
				Source = точка,
				Path = new PropertyPath(свойство),
				Mode = System.Windows.Data.BindingMode.TwoWay,
				UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
			};
		}

		/// <summary>
		/// Same settings as the point binding, but the source is one axis parameter of the point,
		/// used for its read and write flags.
		/// </summary>
		private static System.Windows.Data.Binding Привязка_параметра_фазового_портрета
			(Параметр_фазового_портрета параметр, string свойство)
		{
			return new System.Windows.Data.Binding()
			{
				Source = параметр,
				Path = new PropertyPath(свойство),
				Mode = System.Windows.Data.BindingMode.TwoWay,
				UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
			};
		}

		/// <summary>
		/// Returns without binding when the axis has no Parameter behind it or any control is null.
		/// The button shows the Parameter's Название with the default binding mode. The checkboxes
		/// bind two-way to flags on the axis parameter, not on the Parameter.
		/// </summary>
		private void Привязка_названия_и_чтения_фазового_портрета(Параметр_фазового_портрета параметр,
			Button кнопка_выбор_параметра, CheckBox чек_чтение, CheckBox чек_запись)
		{
			if (параметр?.Параметр_точки is not Parameter параметр_точки || кнопка_выбор_параметра == null ||
				чек_чтение == null || чек_запись == null)
			{
				return;
			}

			var привязка_выбранного_параметра = new System.Windows.Data.Binding()
			{
				Source = параметр_точки,
				Path = new PropertyPath("Название")
			};

			System.Windows.Data.BindingOperations.SetBinding
				(кнопка_выбор_параметра, ContentControl.ContentProperty, привязка_выбранного_параметра);
			System.Windows.Data.BindingOperations.SetBinding
				(чек_чтение, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
				Привязка_параметра_фазового_портрета(параметр, nameof(параметр.Чтение_разрешено)));
			System.Windows.Data.BindingOperations.SetBinding
				(чек_запись, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
				Привязка_параметра_фазового_портрета(параметр, nameof(параметр.Запись_разрешена)));
		}

		/// <summary>
		/// Old bindings are removed first and only then are new ones set. Without a current point
		/// or the title box, existing bindings are left untouched.
		/// </summary>
		public void Привязка_свойств_текущего_параметра_фазового_портрета()
		{
			var выделенная_точка = Данные.Текущий_контрол?.Данные_фазового_портрета?.Текущий_параметр;

			if (выделенная_точка == null || Название_выбранного_параметра == null)
			{
				return;
			}

			Удалить_привязки_свойства_текущего_параметра_фазового_портрета();

			System.Windows.Data.BindingOperations.SetBinding
				(Название_выбранного_параметра, TextBox.TextProperty,
				Привязка_точки_фазового_портрета(выделенная_точка, nameof(выделенная_точка.Заголовок)));

			// The X and Y rows use the same helper, each with its own button and read and write
			// checkboxes.
			Привязка_названия_и_чтения_фазового_портрета(выделенная_точка.Параметр_x, Кнопка_выбор_параметра_X, Чтение_X, Запись_X);
			Привязка_названия_и_чтения_фазового_портрета(выделенная_точка.Параметр_y, Кнопка_выбор_параметра_Y, Чтение_Y, Запись_Y);
		}

		/// <summary>
		/// Used by both axis commands. The Y flag is set on the point before it becomes current.
		/// </summary>
		private void Выделен_параметр_списка_точек(Точка_фазового_портрета выделенная_точка, bool Y)
		{
			if (выделенная_точка == null || (Данные.Текущий_контрол == null ||
				Данные.Текущий_контрол.Тип != Тип_контрола.Фазовый_портрет) ||
				Данные.Текущий_контрол.Данные_фазового_портрета is not
				Класс_фазового_портрета данные_портрета || OscilloscopePoint_WidgetContainer == null)
			{
				return;
			}

			выделенная_точка.Y = Y;
			данные_портрета.Текущий_параметр = выделенная_точка;
			// A default-constructed GridLength has unit type Auto, so the row sizes itself to its
			// content.
			OscilloscopePoint_WidgetContainer.Height = new GridLength();
		}

		/// <summary>
		/// The same move is applied to Лист_параметров and Точки so that items at equal indexes
		/// still belong together. ObservableCollection.Move throws on out-of-range indexes, so
		/// callers must pass valid ones.
		/// </summary>
		private static void Переместить_точку_по_списку_вниз_вверх(int прежний_индекс, int новый_индекс, string заголовок,
			Класс_фазового_портрета данные_портрета)
		{
			if (данные_портрета?.Лист_параметров == null || данные_портрета.Точки == null)
			{
				return;
			}

			Logger.Info("Точка фазового портрета " + заголовок + " перемещена вверх");
			// The parameter list is moved first, then the points, both with the same pair of
			// indexes.
			данные_портрета.Лист_параметров.Move(прежний_индекс, новый_индекс);
			данные_портрета.Точки.Move(прежний_индекс, новый_индекс);
		}

		/// <summary>
		/// Example: a list of three with the point at index 2. Moving up gives new index 1. Moving
		/// down is refused because 2 &gt;= 3 - 1. Lists of zero or one item, or a point not in the
		/// list, are also refused.
		/// </summary>
		private static void Переместить_точку_по_списку(Точка_фазового_портрета выделенная_точка, bool Вверх)
		{
			if (выделенная_точка == null || (Данные.Текущий_контрол == null ||
				Данные.Текущий_контрол.Тип != Тип_контрола.Фазовый_портрет) ||
				Данные.Текущий_контрол.Данные_фазового_портрета is not
				Класс_фазового_портрета данные_портрета)
			{
				return;
			}

			var лист_параметров = данные_портрета.Лист_параметров;

			if (лист_параметров == null || лист_параметров.Count <= 1 || !лист_параметров.Contains(выделенная_точка) ||
				Вверх && лист_параметров.IndexOf(выделенная_точка) <= 0 ||
				!Вверх && (лист_параметров.IndexOf(выделенная_точка) >= лист_параметров.Count - 1))
			{
				return;
			}

			// The index is read after validation, so it is never -1 here.
			var прежний_индекс = лист_параметров.IndexOf(выделенная_точка);
			var новый_индекс = прежний_индекс + (Вверх ? -1 : 1);

			Переместить_точку_по_списку_вниз_вверх(прежний_индекс, новый_индекс, выделенная_точка.Заголовок, данные_портрета);
			данные_портрета.Текущий_параметр = Данные.Текущий_контрол.Данные_фазового_портрета.Текущий_параметр;
			// Redraws once both collections are reordered.
			данные_портрета.Обновить_график();
		}

		/// <summary>
		/// OneWay means a key frame's time follows the image's Время, but the frame never writes
		/// back to the image.
		/// </summary>
		private static System.Windows.Data.Binding Привязка_изображения(Класс_картинки изображение, string свойство)
		{
			return new System.Windows.Data.Binding()
			{
				Source = изображение,
				Path = new PropertyPath(свойство),
				Mode = System.Windows.Data.BindingMode.OneWay,
				UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
			};
		}

		/// <summary>
		/// Swaps Время and Индекс so that timing and index stay with the position, not the picture.
		/// Example: A(Индекс 1, Время t1) and B(Индекс 2, Время t2) become A(2, t2) and B(1, t1).
		/// </summary>
		private static void Поменять_местами_интервал_индекс_и_время_изображений(Класс_картинки выделенное_изображение,
			Класс_картинки картинка)
		{
			if (выделенное_изображение == null || картинка == null)
			{
				return;
			}

			// Both old values are saved first, because each field is overwritten before the other
			// image receives it.
			var последний_интервал = выделенное_изображение.Время;
			var последний_индекс = выделенное_изображение.Индекс;
			выделенное_изображение.Время = картинка.Время;
			картинка.Время = последний_интервал;
			выделенное_изображение.Индекс = картинка.Индекс;
			картинка.Индекс = последний_индекс;
		}

		/// <summary>
		/// Moves the frame at Индекс to Новый_индекс and rebinds its KeyTime to the selected
		/// image's Время, which already holds the swapped time. Out-of-range or null input leaves
		/// the frames unchanged.
		/// </summary>
		private static void Поменять_местами_фреймы_изображений(ObjectKeyFrameCollection фреймы, int Индекс, int Новый_индекс,
			Класс_картинки выделенное_изображение)
		{
			if (выделенное_изображение == null || фреймы == null || Индекс < 0 || фреймы.Count <= Индекс)
			{
				return;
			}

			var выделенный_объектный_фрейм = фреймы[Индекс];

			if (выделенный_объектный_фрейм == null)
			{
				return;
			}

			// Removing first and then inserting at Новый_индекс gives a one-step move in either
			// direction, because the two indexes are adjacent.
			фреймы.RemoveAt(Индекс);
			фреймы.Insert(Новый_индекс, выделенный_объектный_фрейм);
			System.Windows.Data.BindingOperations.SetBinding
				(выделенный_объектный_фрейм, ObjectKeyFrame.KeyTimeProperty,
				Привязка_изображения(выделенное_изображение, nameof(выделенное_изображение.Время)));
		}

		/// <summary>
		/// Order: swap times and indexes, move the image, then move the frame. Frames are touched
		/// only when their count equals the image count, so frame positions can match image
		/// positions.
		/// </summary>
		private static void Переместить_изображение(Класс_картинки выделенное_изображение, Класс_анимированного_изображения экземпляр_класса,
			int Индекс, int Новый_индекс)
		{
			// A Новый_индекс past the end, or a null image at that slot, rejects the move before
			// anything changes.
			if (выделенное_изображение == null || экземпляр_класса?.Байты_картинок is not
				ObservableCollection<Класс_картинки> лист_байтов_картинок || лист_байтов_картинок.Count <= Новый_индекс ||
				лист_байтов_картинок[Новый_индекс] is not Класс_картинки картинка)
			{
				return;
			}

			Поменять_местами_интервал_индекс_и_время_изображений(выделенное_изображение, картинка);
			лист_байтов_картинок.Move(Индекс, Новый_индекс);

			ObjectKeyFrameCollection фреймы = экземпляр_класса.Анимация?.KeyFrames;

			if (фреймы != null && фреймы.Count == лист_байтов_картинок.Count)
			{
				Поменять_местами_фреймы_изображений(фреймы, Индекс, Новый_индекс, выделенное_изображение);
			}
		}

		/// <summary>
		/// Example: four images with the selected one at index 0. Moving up is refused. Moving down
		/// calls Переместить_изображение(…, 0, 1). The last image cannot move down.
		/// </summary>
		private static void Переместить_изображение_по_списку(Класс_картинки выделенное_изображение, bool Вверх)
		{
			if (выделенное_изображение == null || (Данные.Текущий_контрол == null ||
				Данные.Текущий_контрол.Тип != Тип_контрола.Анимация) ||
				Данные.Текущий_контрол.Данные_анимированного_изображения is not
				Класс_анимированного_изображения данные_анимации)
			{
				return;
			}

			var лист_байтов_картинок = данные_анимации.Байты_картинок;

			if (лист_байтов_картинок == null || лист_байтов_картинок.Count <= 1 ||
				!лист_байтов_картинок.Contains(выделенное_изображение) || Вверх &&
				лист_байтов_картинок.IndexOf(выделенное_изображение) <= 0 ||
				!Вверх && (лист_байтов_картинок.IndexOf(выделенное_изображение) >= лист_байтов_картинок.Count - 1))
			{
				return;
			}

			var индекс = лист_байтов_картинок.IndexOf(выделенное_изображение);
			// The log text names the direction actually taken.
			Logger.Info("Изображение анимации " + выделенное_изображение.Название + " перемещено " + (Вверх ? "вверх" : "вниз"));
			Переместить_изображение(выделенное_изображение, данные_анимации, индекс, индекс + (Вверх ? -1 : 1));
			данные_анимации.Текущий_байт = данные_анимации.Текущий_байт;
			// Rebuilds the animation after the list, times and frames are reordered.
			данные_анимации.Обновить_анимацию();
		}

		#endregion Вспомогательные методы

		#region Реализация интерфейсов команд

		/// <summary>
		/// Выделить параметр X в списке точек фазового портрета
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public RelayCommand Клик_по_кнопке_x
		{
			get
			{
				return клик_по_кнопке_x ?? (клик_по_кнопке_x = new RelayCommand(obj =>
				{
					Выделен_параметр_списка_точек(obj as Точка_фазового_портрета, false);
				}));
			}
		}

		/// <summary>
		/// Выделить параметр Y в списке точек фазового портрета
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public RelayCommand Клик_по_кнопке_y
		{
			get
			{
				return клик_по_кнопке_y ?? (клик_по_кнопке_y = new RelayCommand(obj =>
				{
					Выделен_параметр_списка_точек(obj as Точка_фазового_портрета, true);
				}));
			}
		}

		/// <summary>
		/// Переместить выделенный параметр выше по списку параметров фиксированного и меняющегося фазовых портретов
		/// </summary>
		public RelayCommand Точка_вверх
		{
			get
			{
				return точка_вверх ?? (точка_вверх = new RelayCommand(obj =>
				{
					Переместить_точку_по_списку(obj as Точка_фазового_портрета, true);
				}));
			}
		}

		/// <summary>
		/// Переместить выделенный параметр ниже по списку параметров фиксированного и меняющегося фазовых портретов
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public RelayCommand Точка_вниз
		{
			get
			{
				return точка_вниз ?? (точка_вниз = new RelayCommand(obj =>
				{
					Переместить_точку_по_списку(obj as Точка_фазового_портрета, false);
				}));
			}
		}

		/// <summary>
		/// Переместить выделенное изображение выше по списку изображений контрола-анимации
		/// </summary>
		public RelayCommand Изображение_вверх
		{
			get
			{
				return изображение_вверх ?? (изображение_вверх = new RelayCommand(obj =>
				{
					Переместить_изображение_по_списку(obj as Класс_картинки, true);
				}));
			}
		}

		/// <summary>
		/// Переместить выделенное изображение ниже по списку изображений контрола-анимации
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public RelayCommand Изображение_вниз
		{
			get
			{
				return изображение_вниз ?? (изображение_вниз = new RelayCommand(obj =>
				{
					Переместить_изображение_по_списку(obj as Класс_картинки, false);
				}));
			}
		}

		/// <summary>
		///  Выбрать параметр X или Y в динамической точке фазового портрета
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public RelayCommand Выбор_параметра
		{
			get
			{
				return выбор_параметра ?? (выбор_параметра = new RelayCommand(obj =>
				{
					if (obj is not bool флаг_кнопки)
					{
						return;
					}

					Выбрать_параметр(флаг_кнопки);
				}));
			}
		}

		#endregion Реализация интерфейсов команд

		#region Обработчики событий

		/// <summary>
		/// Отработка события при открытии вкладки свойств для настройки контрола
		/// В своойство Скролл_вкладки_свойства.Tag записывается занчение вертикальной позиции полосы прокрутки
		/// Если не выполнить прокрутку на записанную вертикальную позицию, после закрытия вкладки свойств и открытия снова, полоса прокруткиs будет в начале
		/// </summary>
		private void Скролл_вкладки_свойства_Loaded(object sender, RoutedEventArgs e)
		{
			// On the first load Tag is null, the pattern fails and no scrolling happens. Later
			// loads parse the double that was stored at unload, with both conversions using the
			// current culture.
			if (Скролл_вкладки_свойства?.Tag is object отступ && double.TryParse(отступ.ToString(), out double прокрутка))
			{
				Скролл_вкладки_свойства.ScrollToVerticalOffset(прокрутка);
			}
		}

		/// <summary>
		/// Отработка события при закрытии вкладки свойств для настройки контрола
		/// В своойство Скролл_вкладки_свойства.Tag записывается занчение вертикальной позиции полосы прокрутки
		/// </summary>
		private void Скролл_вкладки_свойства_Unloaded(object sender, RoutedEventArgs e)
		{
			if (Скролл_вкладки_свойства != null)
			{
				Скролл_вкладки_свойства.Tag = Скролл_вкладки_свойства.VerticalOffset;
			}
		}

		/// <summary>
		/// Отработка события при выборе радиокнопки связи настраиваемого контрола
		/// На данный момент применяется только для контрола типа текстового индикатора и прогрессбара
		/// </summary>
		private void Радио_параметр_Checked(object sender, RoutedEventArgs e)
		{
			// An empty parameter list ends the handler before the switch, because both branches
			// read element 0. Control types other than the two listed are ignored.
			var параметры_контрола = Данные.Текущий_контрол?.Параметры_контрола;

			if (параметры_контрола == null || параметры_контрола.Count <= 0)
			{
				return;
			}

			switch (Данные.Текущий_контрол.Тип)
			{
				case Тип_контрола.Текстовый_индикатор:

					// The indicator's mode decides between binding to the first parameter and
					// binding to system date and time.
					if (Данные.Текущий_контрол.Текстовый_индикатор == Тип_текстового_индикатора.Параметр)
					{
						Logger.Info("Для контрола " + Данные.Текущий_контрол.Кнопка + " задан параметр");
						Привязка_текстового_индикатора(Данные.Текущий_контрол, параметры_контрола[0]);
					}
					else
					{
						Logger.Info("Для контрола " + Данные.Текущий_контрол.Кнопка + " заданы системные дата и время");
						Привязка_системных_даты_времени(Данные.Текущий_контрол);
					}

					break;

				case Тип_контрола.Прогрессбар:
					Привязка_прогрессбара(Данные.Текущий_контрол, параметры_контрола[0]);
					break;
			}
		}

		/// <summary>
		/// Both the date and time radio buttons call the same binder. That binder receives only the
		/// control, so the difference between date and time must come from the control's own state.
		/// </summary>
		private void Радио_системная_дата_Checked(object sender, RoutedEventArgs e)
		{
			if (Данные.Текущий_контрол == null || Данные.Текущий_контрол.Тип != Тип_контрола.Текстовый_индикатор)
			{
				return;
			}

			Logger.Info("Для контрола " + Данные.Текущий_контрол.Кнопка + " задана системная дата");
			Привязка_системных_даты_времени(Данные.Текущий_контрол);
		}

		private void Радио_системное_время_Checked(object sender, RoutedEventArgs e)
		{
			if (Данные.Текущий_контрол == null || Данные.Текущий_контрол.Тип != Тип_контрола.Текстовый_индикатор)
			{
				return;
			}

			Logger.Info("Для контрола " + Данные.Текущий_контрол.Кнопка + " задано системное время");
			Привязка_системных_даты_времени(Данные.Текущий_контрол);
		}

		/// <summary>
		/// Each extension becomes a search pattern "*" + extension. A new array is returned on each
		/// call.
		/// </summary>
		private static string[] Форматы_изображений() => new string[] { ".jpeg", ".jpg", ".gif", ".bmp", ".tiff", ".png" };

		/// <summary>
		/// Each inner array holds the files of one extension. Добавить_картинку receives the path,
		/// that array's length and the position within it, so positions restart at 0 for every
		/// format. Blank or missing paths are skipped but still count toward Length.
		/// </summary>
		private static void Цикл_заполнения_анимации_изображениями(List<string[]> Лист_файлов, Класс_анимированного_изображения данные_анимации)
		{
			if (Лист_файлов == null || данные_анимации == null)
			{
				return;
			}

			foreach (var файл in Лист_файлов.Where(файл => файл != null))
			{
				if (файл == null)
				{
					continue;
				}

				for (var индекс = 0; индекс < файл.Length; индекс++)
				{
					if (string.IsNullOrWhiteSpace(файл[индекс]) || !File.Exists(файл[индекс]))
					{
						continue;
					}

					данные_анимации.Добавить_картинку(файл[индекс], файл.Length, индекс);
				}
			}
		}

		private void Кнопка_обзор_изображений_Click(object sender, RoutedEventArgs e)
		{
			if (Данные.Текущий_контрол == null || Данные.Текущий_контрол.Тип != Тип_контрола.Анимация)
			{
				return;
			}

			using FolderBrowserDialog диалог = new();
			string Папка;

			// Cancelling the dialog, or choosing a folder that does not exist, leaves the current
			// images unchanged.
			if (диалог.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				Папка = диалог.SelectedPath;

				if (Папка == null || !Directory.Exists(Папка))
				{
					return;
				}
			}
			else
			{
				return;
			}

			var форматы = Форматы_изображений();
			// For each format, subfolders are searched recursively and paths are sorted by length,
			// then alphabetically. Example: "a\img2.png" (10 characters) comes before
			// "a\img10.png" (11), where plain alphabetical order would reverse them.
			var лист_файлов = форматы?.Select(t => Directory.GetFiles(Папка, string.Concat("*", t), SearchOption.AllDirectories).
			OrderBy(f => f?.Length).ThenBy(f => f)?.ToArray())?.ToList();

			if (Данные.Текущий_контрол.Данные_анимированного_изображения is not Класс_анимированного_изображения
				данные_анимации)
			{
				return;
			}

			// Old images are cleared only after a valid folder and animation data are confirmed.
			// The list is then refilled and the animation rebuilt.
			данные_анимации.Удалить_картинки();
			Цикл_заполнения_анимации_изображениями(лист_файлов, данные_анимации);
			данные_анимации.Обновить_анимацию();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			// Closing is always cancelled here and handed to Закрыть_Click with null arguments, so
			// the window closes only through that handler.
			e.Cancel = true;
			Закрыть_Click(null, null);
		}


		/// <summary>
		/// While the mouse is over the password field, it is swapped for the plain text view that
		/// shows the same characters.
		/// </summary>
		private void Поле_пароля_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Текст_отображение_пароля != null)
			{
				Текст_отображение_пароля.Visibility = System.Windows.Visibility.Visible;
			}

			if (Поле_пароля != null)
			{
				Поле_пароля.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Leaving the plain text view swaps back to the password field.
		/// </summary>
		private void Текст_отображение_пароля_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Текст_отображение_пароля != null)
			{
				Текст_отображение_пароля.Visibility = System.Windows.Visibility.Collapsed;
			}

			if (Поле_пароля != null)
			{
				Поле_пароля.Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// Text typed in the plain view is copied into the password field, so both always hold the
		/// same password.
		/// </summary>
		private void Текст_отображение_пароля_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (Текст_отображение_пароля != null && Поле_пароля != null)
			{
				Поле_пароля.Password = Текст_отображение_пароля.Text;
			}
		}

		/// <summary>
		/// Starts the player of the given indicator state only when the state index, the current
		/// parameter index and both lists are all valid. Any null or out-of-range value does
		/// nothing.
		/// </summary>
		private void Проиграть_состояние_текущего_параметра_контрола(int индекс_состояния)
		{
			if (индекс_состояния >= 0 && Данные.Текущий_контрол?.Параметры_контрола is var параметры_контрола &&
				параметры_контрола != null && Данные.Текущий_контрол.Индекс_текущего_параметра >= 0 &&
				параметры_контрола.Count > Данные.Текущий_контрол.Индекс_текущего_параметра &&
				параметры_контрола[Данные.Текущий_контрол.Индекс_текущего_параметра]?.Состояния_индикатора is var состояния_контрола &&
				состояния_контрола != null && состояния_контрола.Count > индекс_состояния)
			{
				состояния_контрола[индекс_состояния]?.Включить_проигрыватель();
			}
		}

		#endregion Обработчики событий
	}
}
