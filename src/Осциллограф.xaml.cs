/*
 * Drives an oscilloscope window. The user picks a device and one of its cases, and each case line
 * gets a channel toggle button and a plotted line series. Each button's IsChecked is two-way bound
 * to a flag on Состояние_приложения. Checking a button points its series at the device's point
 * list, turns on buffer and parameter updates, and starts the main window's read thread.
 * Unchecking the last checked button turns updating off again. Static entry points find and parse
 * a .dfi file into the device's Осцилл, then bind the device and case combos. Trigger controls
 * copy their settings into Осцилл and mark the buffer settings as unwritten.
 */
using MViewer.LogService;
using MViewer.SimpleHelpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using static MViewer.Классы.Приложение.Данные;
using Binding = System.Windows.Data.Binding;
using CheckBox = System.Windows.Controls.CheckBox;
using ColorPicker = Xceed.Wpf.Toolkit.ColorPicker;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DoubleUpDown = Xceed.Wpf.Toolkit.DoubleUpDown;
using Label = System.Windows.Controls.Label;
using LineSeries = OxyPlot.Wpf.LineSeries;
using MenuItem = System.Windows.Controls.MenuItem;
using Path = System.IO.Path;
using Plot = OxyPlot.Wpf.Plot;
using ProgressBar = System.Windows.Controls.ProgressBar;
using Selector = System.Windows.Controls.Primitives.Selector;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using Window = System.Windows.Window;
using Приложение = MViewer.Классы.Приложение;
using Класс_кейса = MViewer.Классы.Осциллограф.Класс_кейса;
using static MViewer.Core.Helpers.ProjectInformationHelper;
using static MViewer.Классы.Осциллограф.Класс_кейса;
using Point = OxyPlot.DataPoint;
using MViewer.Core.Classes;

namespace MViewer
{
	public partial class Осциллограф
	{
		/// <summary>
		/// Labels put into TriggerChanelComboBox, taken by channel index 0..5, so at most six
		/// trigger channels can be listed.
		/// </summary>
		List<string> _namesNumberChannel = [
			"Первый",
			"Второй",
			"Третий",
			"Четвертый",
			"Пятый",
			"Шестой"
		];
#region Общие функции


		public Осциллограф()
		{
			// The handler is attached before InitializeComponent so that it is already in place
			// when the native window handle is created.
			SourceInitialized += Window_SourceInitialized;
			InitializeComponent();
			// The value 40 is also passed to HandleMouseLeftButtonDown in
			// Window_MouseLeftButtonDown; both calls use it for the same drag and restore
			// behaviour.
			WindowDragRestoreBehavior.Attach(this, 40d);
			// Initialization uses elements created by InitializeComponent, so it must run after
			// it.
			Initialization();
		}

		void Window_SourceInitialized(object sender, EventArgs e)
		{
			// Once the HWND exists, the window procedure is hooked so that min/max size messages
			// can be answered.
			HwndSource source = new WindowInteropHelper(this).Handle is IntPtr handle ? HwndSource.FromHwnd(handle) : null;
			source?.AddHook(WindowProc);
		}

		/// <summary>
		/// Only WM_GETMINMAXINFO is handled, and Native.WmGetMinMaxInfo fills it with this window's
		/// MinWidth and MinHeight. Every other message passes through unhandled, and the return
		/// value is always zero.
		/// </summary>
		IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case Native.WM_GETMINMAXINFO:
					Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
					handled = true;
					break;
			}
			return (IntPtr)0;
		}

#endregion

#region Кнопки осциллографа

		/// <summary>
		/// Builds one unchecked channel toggle with the given border colour and no Content. Content
		/// stays null until a case assigns a line name, and the Checked and Unchecked handlers
		/// ignore buttons whose Content is null. If the style resource lookup throws, the error is
		/// logged and null is returned.
		/// </summary>
		ToggleButton Новая_кнопка_осциллографа(System.Windows.Media.Color цвет)
		{
			try
			{
				ToggleButton Кнопка = new()
				{
					Style = (Style)FindResource("SpecToggleButton_2"),
					Height = 30,
					Width = 150,
					HorizontalContentAlignment = HorizontalAlignment.Center,
					VerticalContentAlignment = VerticalAlignment.Center,
					IsChecked = false,
					Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
					BorderBrush = new System.Windows.Media.SolidColorBrush(цвет),
					Content = null
				};

				return Кнопка;
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось создать кнопку осциллографа. Ошибка: {ex}");
				return null;
			}
		}

		/// <summary>
		/// A null button, as returned when creation fails, is skipped, so no handlers are attached
		/// and nothing is added.
		/// </summary>
		void Добавить_кнопку_осциллографа(ToggleButton кнопка, RoutedEventHandler событие_нажатия, RoutedEventHandler событие_отжатия)
		{
			if (кнопка == null) return;
			кнопка.Checked += событие_нажатия;
			кнопка.Unchecked += событие_отжатия;
			// The button is also appended to the collection that Кнопки_осциллографа holds at this
			// moment, if there is one. During the first call from Initialization that field is
			// still null.
			Кнопки_осциллографа?.Add(кнопка);
		}

		public ObservableCollection<ToggleButton> Кнопки_осциллографа;

		/// <summary>
		/// Builds up to six buttons in a fixed colour order. For example, countChannels 3 gives
		/// Yellow, DeepSkyBlue and Orchid buttons wired to the first three handler pairs. Values
		/// above 6 still give six buttons, and 0 or less gives an empty collection. The buttons are
		/// bound to the state flags before the collection is returned.
		/// </summary>
		ObservableCollection<ToggleButton> NewOscilloscopeChannelButtons(int countChannels = 6)
		{
			ObservableCollection<ToggleButton> Кнопки = [];
			if (countChannels > 0)
			{
				Кнопки.Add(Новая_кнопка_осциллографа(System.Windows.Media.Colors.Yellow));
				Добавить_кнопку_осциллографа(Кнопки[0], Первая_кнопка_осциллографа_Checked, Первая_кнопка_осциллографа_Unchecked);
				if (countChannels > 1)
				{
					Кнопки.Add(Новая_кнопка_осциллографа(System.Windows.Media.Colors.DeepSkyBlue));
					Добавить_кнопку_осциллографа(Кнопки[1], Вторая_кнопка_осциллографа_Checked, Вторая_кнопка_осциллографа_Unchecked);
					if (countChannels > 2)
					{
						Кнопки.Add(Новая_кнопка_осциллографа(System.Windows.Media.Colors.Orchid));
						Добавить_кнопку_осциллографа(Кнопки[2], Третья_кнопка_осциллографа_Checked, Третья_кнопка_осциллографа_Unchecked);
						if (countChannels > 3)
						{
							Кнопки.Add(Новая_кнопка_осциллографа(System.Windows.Media.Colors.Lime));
							Добавить_кнопку_осциллографа(Кнопки[3], Четвертая_кнопка_осциллографа_Checked, Четвертая_кнопка_осциллографа_Unchecked);
							if (countChannels > 4)
							{
								Кнопки.Add(Новая_кнопка_осциллографа(System.Windows.Media.Colors.DarkSlateBlue));
								Добавить_кнопку_осциллографа(Кнопки[4], Пятая_кнопка_осциллографа_Checked, Пятая_кнопка_осциллографа_Unchecked);
								if (countChannels > 5)
								{
									Кнопки.Add(Новая_кнопка_осциллографа(System.Windows.Media.Colors.DarkSeaGreen));
									Добавить_кнопку_осциллографа(Кнопки[5], Шестая_кнопка_осциллографа_Checked, Шестая_кнопка_осциллографа_Unchecked);
								}
							}
						}
					}
				}
			}
			// A null element from a failed creation would occupy that index here, and SetBinding
			// would then receive null.
			BindiongOscilloscopeButtons(Кнопки);
			return Кнопки;
		}

		/// <summary>
		/// The binding is two-way, so setting a flag on Состояние_приложения checks or unchecks the
		/// button and fires its handler. Кнопка_запустить_всё_Click and Кнопка_остановить_всё_Click
		/// rely on this.
		/// </summary>
		static Binding Привязка_состояния_приложения(string Свойство)
		{
			return new()
			{
				Source = Состояние_приложения,
				Path = new(Свойство),
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			};
		}

		/// <summary>
		/// Button i is bound to the i-th flag name. The list holds six names, matching the six
		/// buttons NewOscilloscopeChannelButtons can create.
		/// </summary>
		void BindiongOscilloscopeButtons(ObservableCollection<ToggleButton> oscilloscopeButtons)
		{
			List<string> properties = [
				nameof(Состояние_приложения.Первая_кнопка_осциллографа_нажата),
				nameof(Состояние_приложения.Вторая_кнопка_осциллографа_нажата),
				nameof(Состояние_приложения.Третья_кнопка_осциллографа_нажата),
				nameof(Состояние_приложения.Четвертая_кнопка_осциллографа_нажата),
				nameof(Состояние_приложения.Пятая_кнопка_осциллографа_нажата),
				nameof(Состояние_приложения.Шестая_кнопка_осциллографа_нажата)];
			for (int i = 0; i < oscilloscopeButtons.Count; i++)
			{
				BindingOperations.SetBinding(oscilloscopeButtons[i], ToggleButton.IsCheckedProperty,
					Привязка_состояния_приложения(properties[i]));
			}
		}

#endregion

#region Работа с параметрами осциллографа

#region Создание каналов

		/// <summary>
		/// Six series, one per channel index. AddChannelsToChart replaces the whole list each time
		/// it runs.
		/// </summary>
		private List<LineSeries> Channels;

		/// <summary>
		/// DataFieldX and DataFieldY name the X and Y properties of the DataPoint items that are
		/// later assigned as ItemsSource.
		/// </summary>
		static LineSeries NewOscilloscopeChannel(
			System.Windows.Media.Color цвет,
			string имя)
		{
			return new()
			{
				DataFieldX = "X",
				DataFieldY = "Y",
				Color = цвет,
				Name = имя,
			};
		}
		/// <summary>
		/// Creates fresh series named Chart0..Chart5 in DefaultColors order. If the chart has no
		/// Series collection, the new list is built but not plotted. Otherwise the old series are
		/// cleared first, so calling this twice does not leave duplicates.
		/// </summary>
		void AddChannelsToChart()
		{
			Channels = [];
			for (int i = 0; i < 6; i++)
			{
				Channels.Add(NewOscilloscopeChannel(DefaultColors[i], $"Chart{i}"));
			}

			if (Чарт_осцилл?.Series == null) return;
			Чарт_осцилл.Series.Clear();
			Чарт_осцилл.Series.AddRange(Channels);
		}

#endregion

#region Привязки

		/// <summary>
		/// Two-way binding to a property of this window. It is used to keep the Поверх_всех_окон
		/// toggle and Topmost in sync in both directions.
		/// </summary>
		private Binding WindowBinding(string property)
		{
			return new()
			{
				Source = this,
				Path = new(property),
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			};
		}

		/// <summary>
		/// Свойства_линии is enabled or disabled by whatever Свойства_Линий_Converter returns for
		/// the selected button index. The binding is one-way, so that panel never changes the
		/// selection.
		/// </summary>
		private Binding Биндинг_активность_свойств()
		{
			return new()
			{
				Source = Лист_кнопок_осциллографа,
				Path = new("SelectedIndex"),
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Converter = new Свойства_Линий_Converter()
			};
		}

		/// <summary>
		/// One-time setup from the constructor. The "always on top" toggle is bound, an empty
		/// button list is set up because no case is known yet, and the six empty series are
		/// created.
		/// </summary>
		void Initialization()
		{
			if (Поверх_всех_окон != null)
				BindingOperations.SetBinding(Поверх_всех_окон, ToggleButton.IsCheckedProperty, WindowBinding(nameof(Topmost)));
			#region кнопки осциллографа
			Кнопки_осциллографа = NewOscilloscopeChannelButtons(countChannels: 0);
			Лист_кнопок_осциллографа.ItemsSource = Кнопки_осциллографа;
			BindingOperations.SetBinding(Свойства_линии, IsEnabledProperty,
				Биндинг_активность_свойств());
			AddChannelsToChart();

			#endregion
		}
#endregion
		/// <summary>
		/// Holds only the converter parameter. The int overload adds the child bindings and the
		/// converter.
		/// </summary>
		static MultiBinding Привязка_заголовка_линии(MViewer.Классы.График.Класс_линии_графика линия_кейса)
		{
			MultiBinding multiBinding = new()
			{
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				ConverterParameter = линия_кейса,
			};

			return multiBinding;
		}

		/// <summary>
		/// The path is built from the one-based line number. For example, номер_линии 2 binds
		/// "Название_3" on the case. It is OneTime, so a later rename of the case does not update
		/// the title.
		/// </summary>
		static Binding Привязка_названия_линии_кейса(MViewer.Классы.Осциллограф.Класс_кейса текущий_кейс, int номер_линии)
		{
			return new()
			{
				Source = текущий_кейс,
				Path = new("Название_" + (номер_линии + 1).ToString()),
				Mode = BindingMode.OneTime,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		Binding Привязка_минимального_значения_линии_Кейса(MViewer.Классы.График.Класс_линии_графика линия_кейса)
		{
			return new()
			{
				Source = линия_кейса,
				Path = new(nameof(линия_кейса.Мин)),
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		/// <summary>
		/// Builds the series title binding for line номер_линии of the current case. The two child
		/// bindings, the line name and the line's Мин, are combined by Заголовок_осцилл_Convert. It
		/// returns null for a negative index, a missing case or line, or an index past the case's
		/// lines, and callers then leave the title unbound.
		/// </summary>
		MultiBinding Привязка_заголовка_линии(int номер_линии)
		{
			if (номер_линии < 0) return null;
			var текущий_кейс = Приложение.Данные.Текущее_устройство?.Осцилл?.Текущий_кейс;
			if (текущий_кейс == null) return null;
			var линии_кейса = текущий_кейс.Линии_кейсов;
			if (линии_кейса == null || линии_кейса.Count <= номер_линии) return null;
			var линия_кейса = линии_кейса[номер_линии];
			if (линия_кейса == null) return null;
			MultiBinding multiBinding = Привязка_заголовка_линии(линия_кейса);
			if (multiBinding == null) return null;
			multiBinding.Bindings.Add(Привязка_названия_линии_кейса(текущий_кейс, номер_линии));
			multiBinding.Bindings.Add(Привязка_минимального_значения_линии_Кейса(линия_кейса));
			multiBinding.Converter = new Заголовок_осцилл_Convert();

			return multiBinding;
		}

		/// <summary>
		/// The progress indicator is shown first. The read thread starts only if the main window
		/// exists and the current device is still one of Устройства, so a device that has been
		/// removed is never read.
		/// </summary>
		void Запуск_осциллографа()
		{
			Logger.Debug("Запуск осциллографа");
			var прогресс = Приложение.Данные.Текущее_устройство?.Прогресс;
			if (прогресс != null)
			{
				прогресс.Видимость = Visibility.Visible;
			}

			if (Приложение.Данные.Главное_окно != null
				&& Приложение.Данные.Устройства != null
				&& Приложение.Данные.Текущее_устройство != null
				&& Приложение.Данные.Устройства.Contains(Приложение.Данные.Текущее_устройство))
			{
				Приложение.Данные.Главное_окно.Включить_поток_чтения();
			}
		}

		/// <summary>
		/// If the scale reset toggle is checked, every axis is reset before new data arrives. The
		/// two flags set here turn on buffer work and parameter updates, and Отключить_обновление
		/// clears them later.
		/// </summary>
		void Подготовка_к_запуску_осциллографа()
		{
			if (Кнопка_сброс_масштаба != null)
			{
				if (Кнопка_сброс_масштаба.IsChecked == true)
				{
					Чарт_осцилл?.ResetAllAxes();
				}
			}

			if (Приложение.Данные.Состояние_приложения != null)
				Приложение.Данные.Состояние_приложения.Работает_буфер = true;

			Приложение.Данные.Обновление_параметров = true;
			Logger.Debug("Обновление параметров включено");
		}

		/// <summary>
		/// An index beyond Channels is ignored. Channels holds six series once AddChannelsToChart
		/// has run.
		/// </summary>
		void Установить_источники_каналов_осциллографа(int index, List<Point> pointOfLine)
		{
			if (Channels.Count > index)
			{
				Channels[index].ItemsSource = pointOfLine;
			}
		}

		void Привязка_заголовков_каналов_осцилла(int index)
		{
			var binding = Привязка_заголовка_линии(index);
			if (binding == null) return;
			Channels[index]?.SetBinding(LineSeries.TitleProperty, binding);
		}

		/// <summary>
		/// Shared Checked handler for channel Индекс. It does nothing for a button that has no line
		/// name, or when the device has no point list for that index. Otherwise it prepares
		/// updating, attaches the points and title to series Индекс, and starts reading, in that
		/// order.
		/// </summary>
		void Кнопка_осциллографа_Checked(object sender, int Индекс)
		{
			Logger.Info("Нажата " + (Индекс + 1).ToString() + " кнопка осциллографа");
			if ((sender as ToggleButton)?.Content == null) return;
			var линии_осцилла = Приложение.Данные.Текущее_устройство?.Осцилл?.Линии_осциллографа;
			if (линии_осцилла == null || линии_осцилла.Count <= Индекс) return;
			var точки = линии_осцилла[Индекс]?.Точки;
			if (точки == null) return;
			Подготовка_к_запуску_осциллографа();
			Установить_источники_каналов_осциллографа(Индекс, точки);
			Привязка_заголовков_каналов_осцилла(Индекс);
			Запуск_осциллографа();
		}

		void Первая_кнопка_осциллографа_Checked(object sender, RoutedEventArgs e) => Кнопка_осциллографа_Checked(sender, 0);
		void Вторая_кнопка_осциллографа_Checked(object sender, RoutedEventArgs e) => Кнопка_осциллографа_Checked(sender, 1);
		void Третья_кнопка_осциллографа_Checked(object sender, RoutedEventArgs e) => Кнопка_осциллографа_Checked(sender, 2);
		void Четвертая_кнопка_осциллографа_Checked(object sender, RoutedEventArgs e) => Кнопка_осциллографа_Checked(sender, 3);
		void Пятая_кнопка_осциллографа_Checked(object sender, RoutedEventArgs e) => Кнопка_осциллографа_Checked(sender, 4);
		void Шестая_кнопка_осциллографа_Checked(object sender, RoutedEventArgs e) => Кнопка_осциллографа_Checked(sender, 5);

		/// <summary>
		/// Hides the progress indicator and resets its value to zero, ready for the next run.
		/// </summary>
		private static void Сбросить_прогресс_осцилла()
		{
			var прогресс = Приложение.Данные.Текущее_устройство?.Прогресс;
			if (прогресс == null) return;
			прогресс.Видимость = Visibility.Hidden;
			прогресс.Значение = 0.0;
		}

		/// <summary>
		/// Buffer work always stops. Обновление_параметров is cleared only when
		/// Считываемые_параметры exists and is empty, so other parameter reads keep updates
		/// running.
		/// </summary>
		private static void Отключить_обновление()
		{
			if (Состояние_приложения != null)
				Состояние_приложения.Работает_буфер = false;

			if (Считываемые_параметры != null && Считываемые_параметры.Count == 0)
			{
				Приложение.Данные.Обновление_параметров = false;
				Logger.Debug("Обновление параметров выключено");
			}

			Сбросить_прогресс_осцилла();
		}

		/// <summary>
		/// Shared Unchecked handler. Buttons without a line name are ignored. If the scale reset
		/// toggle is on, only axis 0 of the rendered model is reset.
		/// </summary>
		void Кнопка_осциллографа_Unchecked(object sender, ref ToggleButton кнопка)
		{
			if ((sender as ToggleButton)?.Content == null) return;

			if (Кнопка_сброс_масштаба != null)
			{
				if (Кнопка_сброс_масштаба.IsChecked == true)
				{
					var axes = Чарт_осцилл?.ActualModel?.Axes;
					if (axes != null && axes.Count > 0)
						axes[0]?.Reset();
				}
			}

			// The value is true while any channel button is still checked. Updating is turned off
			// only after the last checked button is released.
			bool all_button_off = Кнопки_осциллографа.Any(b => b.IsChecked == true);
			if (!all_button_off)
				Отключить_обновление();
		}

		/// <summary>
		/// This and the five handlers below each take their button by index from
		/// Кнопки_осциллографа, so that collection must hold at least that many buttons when the
		/// event fires.
		/// </summary>
		void Первая_кнопка_осциллографа_Unchecked(object sender, RoutedEventArgs e)
		{
			Logger.Info("Отжата 1 кнопка осциллографа");
			var кнопка = Кнопки_осциллографа[0];
			Кнопка_осциллографа_Unchecked(sender, ref кнопка);
		}

		void Вторая_кнопка_осциллографа_Unchecked(object sender, RoutedEventArgs e)
		{
			Logger.Info("Отжата 2 кнопка осциллографа");
			var кнопка = Кнопки_осциллографа[1];
			Кнопка_осциллографа_Unchecked(sender, ref кнопка);
		}

		void Третья_кнопка_осциллографа_Unchecked(object sender, RoutedEventArgs e)
		{
			Logger.Info("Отжата 3 кнопка осциллографа");
			var кнопка = Кнопки_осциллографа[2];
			Кнопка_осциллографа_Unchecked(sender, ref кнопка);
		}

		void Четвертая_кнопка_осциллографа_Unchecked(object sender, RoutedEventArgs e)
		{
			Logger.Info("Отжата 4 кнопка осциллографа");
			var кнопка = Кнопки_осциллографа[3];
			Кнопка_осциллографа_Unchecked(sender, ref кнопка);
		}

		void Пятая_кнопка_осциллографа_Unchecked(object sender, RoutedEventArgs e)
		{
			Logger.Info("Отжата 5 кнопка осциллографа");
			var кнопка = Кнопки_осциллографа[4];
			Кнопка_осциллографа_Unchecked(sender, ref кнопка);
		}

		void Шестая_кнопка_осциллографа_Unchecked(object sender, RoutedEventArgs e)
		{
			Logger.Info("Отжата 6 кнопка осциллографа");
			var кнопка = Кнопки_осциллографа[5];
			Кнопка_осциллографа_Unchecked(sender, ref кнопка);
		}

#region Операции со строкой заголовка

		void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-clicking the title label toggles between maximized and normal. Minimized is
			// not handled here.
			WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
		}
		void Свернуть_Click(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// A minimized window matches neither case and is left as it is.
		/// </summary>
		void Развернуть_Click(object sender, RoutedEventArgs e)
		{
			switch (WindowState)
			{
				case WindowState.Normal:
					WindowState = WindowState.Maximized;
					break;
				case WindowState.Maximized:
					WindowState = WindowState.Normal;
					break;
			}
		}
		void Закрыть_Click(object sender, RoutedEventArgs e)
		{
			// The window is hidden, not closed, so the same instance and its bindings can be shown
			// again.
			Hide();
		}
		void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			WindowDragRestoreBehavior.HandleMouseLeftButtonDown(this, e, 40d);
		}

#endregion

#region Свойства осциллограмм

#region Привязки

		/// <summary>
		/// Binds each series' thickness and colour to the current case lines, and binds the
		/// progress controls to the device's progress object.
		/// </summary>
		public void CasesBinding()
		{
			Привязки_линий_кейсов();
			Привязки_прогресса();
		}

		static Binding Привязка_линии_кейса(MViewer.Классы.График.Класс_линии_графика линия_кейса, string Свойство)
		{
			return new()
			{
				Source = линия_кейса,
				Path = new(Свойство),
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		static Binding Привязка_прогресса(string Свойство, MViewer.Классы.Приложение.Прогресс_класс прогресс)
		{
			return new()
			{
				Source = прогресс,
				Path = new(Свойство),
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		/// <summary>
		/// Series i gets two-way bindings to line i's Толщина and Цвет, so editing either property
		/// on the case line restyles the plotted line. The loop runs over the case lines, so there
		/// must be no more lines than Channels.
		/// </summary>
		void Привязки_линий_кейсов()
		{
			var линии_кейсов = Приложение.Данные.Текущее_устройство?.Осцилл?.Текущий_кейс?.Линии_кейсов;
			if (линии_кейсов == null) return;
			const string Text_Толщина = "Толщина", Text_Цвет = "Цвет";

			for (int i = 0; i < линии_кейсов.Count; i++)
			{
				if (Channels[i] != null)
				{
					BindingOperations.SetBinding(
						Channels[i],
						LineSeries.StrokeThicknessProperty,
						Привязка_линии_кейса(линии_кейсов[i], Text_Толщина));
					BindingOperations.SetBinding(
						Channels[i],
						LineSeries.ColorProperty,
						Привязка_линии_кейса(линии_кейсов[i], Text_Цвет));
				}
			}
		}

		/// <summary>
		/// The progress bar and the percent label both take their Visibility from the same
		/// Видимость. Запуск_осциллографа and Сбросить_прогресс_осцилла show and hide both by
		/// setting only that one property.
		/// </summary>
		void Привязки_прогресса()
		{
			var прогресс = Приложение.Данные.Текущее_устройство?.Прогресс;
			if (прогресс == null) return;
			if (Прогресс_осциллограф != null)
			{
				BindingOperations.SetBinding(Прогресс_осциллограф, ProgressBar.ValueProperty,
					Привязка_прогресса(nameof(Приложение.Прогресс_класс.Значение), прогресс));
				BindingOperations.SetBinding(Прогресс_осциллограф, VisibilityProperty,
					Привязка_прогресса(nameof(Приложение.Прогресс_класс.Видимость), прогресс));
			}
			if (Текст_процент_осциллограф != null)
			{
				BindingOperations.SetBinding(Текст_процент_осциллограф, Label.ContentProperty,
					Привязка_прогресса(nameof(Приложение.Прогресс_класс.Проценты), прогресс));
				BindingOperations.SetBinding(Текст_процент_осциллограф, VisibilityProperty,
					Привязка_прогресса(nameof(Приложение.Прогресс_класс.Видимость), прогресс));
			}
		}

#endregion

#region Выбор кейса осциллографа

		/// <summary>
		/// Sets the points and, when a title binding can be built, the title. If there is no points
		/// list, the series is left unchanged.
		/// </summary>
		void Установить_источник_канала_осциллографа(LineSeries channel, int index, List<Point> points)
		{
			if (channel == null || points == null) return;
			channel.ItemsSource = points;
			var binding = Привязка_заголовка_линии(index);
			if (binding != null)
			{
				channel.SetBinding(LineSeries.TitleProperty, binding);
			}
		}
		static Binding Привязка_кейса(MViewer.Классы.Осциллограф.Класс_кейса кейс, string Свойство)
		{
			return new()
			{
				Source = кейс,
				Mode = BindingMode.TwoWay,
				Path = new(Свойство),
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		/// <summary>
		/// Rebuilds the buttons for the current case, one per line name and up to six. Each case
		/// line that has a button is marked Активна, and the button is labelled and given its
		/// default colour. Lines past the button count are marked inactive. When triggers are used,
		/// one trigger combo entry is added per active channel and the first is selected.
		/// </summary>
		void Выбрать_названия_кнопок_текущего_кейса()
		{
			var кейс = Приложение.Данные.Текущее_устройство?.Осцилл?.Текущий_кейс;
			if (кейс == null || Кнопки_осциллографа == null) return;
			Logger.Info("Выбран кейс осциллографа \"" + кейс.Название_кейса + "\"");
			Кнопки_осциллографа = NewOscilloscopeChannelButtons(countChannels: кейс.LineNames.Count);

			// Cleared first so that trigger channel entries from the previous case do not remain.
			TriggerChanelComboBox.Items.Clear();

			for (int i = 0; i < кейс.Линии_кейсов.Count; i++)
			{
				if (i < Кнопки_осциллографа.Count)
				{
					Приложение.Данные.Текущее_устройство.Осцилл.Линии_осциллографа[i].Активна = true;
					Кнопки_осциллографа[i].Content = кейс.LineNames[i];
					кейс.Линии_кейсов[i].Цвет = DefaultColors[i];
					if (Приложение.Данные.Текущее_устройство.Осцилл.TriggersAreUsed)
						TriggerChanelComboBox.Items.Add(_namesNumberChannel[i]);
				}
				else
				{
					Приложение.Данные.Текущее_устройство.Осцилл.Линии_осциллографа[i].Активна = false;
				}
			}
			if (Приложение.Данные.Текущее_устройство.Осцилл.TriggersAreUsed)
				TriggerChanelComboBox.SelectedIndex = 0;
			// The list control is pointed at the new collection; until then it still shows the old
			// buttons.
			Лист_кнопок_осциллографа.ItemsSource = Кнопки_осциллографа;
		}

		/// <summary>
		/// New series are created first, then each series i is attached to line i's points and
		/// title.
		/// </summary>
		void Установить_источники_каналов()
		{
			var линии = Приложение.Данные.Текущее_устройство?.Осцилл?.Линии_осциллографа;
			if (линии == null) return;
			AddChannelsToChart();

			for (int i = 0; i < Channels.Count; i++)
			{
				Установить_источник_канала_осциллографа(Channels[i], i, линии[i]?.Точки);
			}
		}

		/// <summary>
		/// Every case line's Текущее is set back to 0 when a case is chosen.
		/// </summary>
		private static void Сбросить_текущие_значения_кейсов()
		{
			var линии_кейсов = Приложение.Данные.Текущее_устройство?.Осцилл?.Текущий_кейс?.Линии_кейсов;
			if (линии_кейсов == null) return;

			foreach (var линия_кейса in линии_кейсов)
			{
				линия_кейса.Текущее = 0;
			}
		}

		private void Комбо_выбор_кейса_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateButtonOscilCase();

		/// <summary>
		/// Applies the case selected in Комбо_выбор_кейса. The order is: set Текущий_кейс, list its
		/// line names, rebuild the buttons, bind the series styles and progress, bind the
		/// decimation and continuous update controls, bind the selected line's editors, attach the
		/// points, and reset Текущее. Finally Настройки_буфера_записаны is cleared, so the buffer
		/// settings count as not yet written for the new case.
		/// </summary>
		public void UpdateButtonOscilCase()
		{
			if (Комбо_выбор_кейса == null || Комбо_выбор_кейса.SelectedIndex < 0) return;

			var осциллограф = Приложение.Данные.Текущее_устройство?.Осцилл;
			if (осциллограф == null) return;
			var кейсы = осциллограф.Кейсы;
			if (кейсы == null || кейсы.Count <= Комбо_выбор_кейса.SelectedIndex) return;

			осциллограф.Текущий_кейс = кейсы[Комбо_выбор_кейса.SelectedIndex];

			// Название_кнопки lists the same line names as the buttons, by the same index. The two
			// SelectionChanged handlers use this to keep both selections in step.
			Название_кнопки.Items.Clear();
			foreach (var линия in Приложение.Данные.Текущее_устройство?.Осцилл?.Текущий_кейс.LineNames)
			{
				Название_кнопки.Items.Add(линия);
			}

			Выбрать_названия_кнопок_текущего_кейса();
			CasesBinding();
			BindingOperations.SetBinding(Текст_децимация, DoubleUpDown.ValueProperty,
				Привязка_кейса(осциллограф.Текущий_кейс, nameof(осциллограф.Текущий_кейс.Децимация)));
			BindingOperations.SetBinding(Чек_непрерывно, CheckBox.IsCheckedProperty,
				Привязка_кейса(осциллограф.Текущий_кейс, nameof(осциллограф.Текущий_кейс.ContinuousUpdating)));
			Биндинг_толщины_и_коэффициента();
			Установить_источники_каналов();
			Сбросить_текущие_значения_кейсов();
			if (Состояние_приложения != null)
				Состояние_приложения.Настройки_буфера_записаны = false;
		}

		/// <summary>
		/// Two-way binding to a case line property. The converter is attached only when one is
		/// given.
		/// </summary>
		static Binding Биндинг_линии_кейса(string Свойство, MViewer.Классы.График.Класс_линии_графика линия_кейса, IValueConverter Конвертер)
		{
			Binding binding = new()
			{
				Mode = BindingMode.TwoWay,
				Source = линия_кейса,
				Path = new(Свойство),
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
			if (Конвертер != null)
			{
				binding.Converter = Конвертер;
			}
			return binding;
		}

		/// <summary>
		/// Rebinds the line property editors to the case line with the same index as the selected
		/// button. Nothing is rebound when there is no selection or the selected button has no line
		/// name. The editors then keep their previous line.
		/// </summary>
		private void Биндинг_толщины_и_коэффициента()
		{
			if (Лист_кнопок_осциллографа == null || Лист_кнопок_осциллографа.SelectedIndex < 0) return;
			if ((Лист_кнопок_осциллографа.SelectedItem as ToggleButton)?.Content == null) return;
			var линии_кейса = Приложение.Данные.Текущее_устройство?.Осцилл?.Текущий_кейс?.Линии_кейсов;
			if (линии_кейса == null || линии_кейса.Count <= Лист_кнопок_осциллографа.SelectedIndex) return;
			var линия_кейса = линии_кейса[Лист_кнопок_осциллографа.SelectedIndex];
			if (линия_кейса == null) return;
			if (Текст_коэффициент != null)
			{
				BindingOperations.SetBinding(Текст_коэффициент, DoubleUpDown.ValueProperty,
					Биндинг_линии_кейса(nameof(линия_кейса.Коэффициент), линия_кейса, null));
			}
			if (Чек_знаковые != null)
			{
				BindingOperations.SetBinding(Чек_знаковые, CheckBox.IsCheckedProperty,
					Биндинг_линии_кейса(nameof(линия_кейса.Знаковый), линия_кейса, null));
			}
			if (Чек_мин_макс != null)
			{
				BindingOperations.SetBinding(Чек_мин_макс, CheckBox.IsCheckedProperty,
					Биндинг_линии_кейса(nameof(линия_кейса.Текущее), линия_кейса, new Локальный_мин_макс_Converter()));
			}
			if (Текст_толщина != null)
			{
				BindingOperations.SetBinding(Текст_толщина, DoubleUpDown.ValueProperty,
					Биндинг_линии_кейса(nameof(линия_кейса.Толщина), линия_кейса, null));
			}
			if (Выбранный_цвет != null)
			{
				BindingOperations.SetBinding(Выбранный_цвет, ColorPicker.SelectedColorProperty,
					Биндинг_линии_кейса(nameof(линия_кейса.Цвет), линия_кейса, null));
			}
		}

		private void Лист_кнопок_осциллографа_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Биндинг_толщины_и_коэффициента();
			// The combo selects the same line name as the chosen button's Content, or none when
			// the button has no name.
			Название_кнопки.SelectedValue = (Лист_кнопок_осциллографа.SelectedItem as ToggleButton)?.Content;
		}

#endregion

#region Команды контекстного меню

		void Кнопка_сохранить_Click(object sender, RoutedEventArgs e)
		{
			var окно_графика = Приложение.Данные.Главное_окно?.Окно_графика;
			// The chart is passed by reference to the graph window's SaveChart together with true.
			окно_графика?.SaveChart(ref Чарт_осцилл, true);
		}

		/// <summary>
		/// Empties every channel's points through MainWindow.ClearCollection and then redraws. A
		/// redraw failure is logged, not thrown.
		/// </summary>
		void Кнопка_очистить_всё_Click(object sender, RoutedEventArgs e)
		{
			Logger.Info("Нажата кнопка Очистить поле осциллографа");
			var линии_осцилла = Приложение.Данные.Текущее_устройство?.Осцилл?.Линии_осциллографа;
			if (линии_осцилла != null)
			{
				for (int i = 0; i < линии_осцилла.Count; i++)
				{
					MainWindow.ClearCollection(линии_осцилла[i]?.Точки);
				}
			}

			try
			{
				Чарт_осцилл?.InvalidatePlot(false);
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось обновить график осциллографа. Ошибка: {ex}");
			}
		}

		/// <summary>
		/// Clearing the six state flags unchecks the buttons through their two-way bindings, and
		/// each Unchecked handler then runs. Работает_буфер is also cleared directly.
		/// </summary>
		void Кнопка_остановить_всё_Click(object sender, RoutedEventArgs e)
		{
			if (Состояние_приложения == null) return;
			Logger.Info("Остановлено обновление осциллографа");
			Состояние_приложения.Первая_кнопка_осциллографа_нажата = false;
			Состояние_приложения.Вторая_кнопка_осциллографа_нажата = false;
			Состояние_приложения.Третья_кнопка_осциллографа_нажата = false;
			Состояние_приложения.Четвертая_кнопка_осциллографа_нажата = false;
			Состояние_приложения.Пятая_кнопка_осциллографа_нажата = false;
			Состояние_приложения.Шестая_кнопка_осциллографа_нажата = false;
			Состояние_приложения.Работает_буфер = false;
		}

		/// <summary>
		/// Setting the flags checks the buttons through their bindings. Each Checked handler then
		/// starts its channel, and buttons without a line name are skipped. Работает_буфер is left
		/// for Подготовка_к_запуску_осциллографа to set.
		/// </summary>
		void Кнопка_запустить_всё_Click(object sender, RoutedEventArgs e)
		{
			if (Состояние_приложения == null) return;
			Logger.Info("Запущено обновление осциллографа");
			Состояние_приложения.Первая_кнопка_осциллографа_нажата = true;
			Состояние_приложения.Вторая_кнопка_осциллографа_нажата = true;
			Состояние_приложения.Третья_кнопка_осциллографа_нажата = true;
			Состояние_приложения.Четвертая_кнопка_осциллографа_нажата = true;
			Состояние_приложения.Пятая_кнопка_осциллографа_нажата = true;
			Состояние_приложения.Шестая_кнопка_осциллографа_нажата = true;
		}

		// Включить/отключить сетку.
		void Установить_толщину_сетки_оси(int Толщина, OxyPlot.Wpf.Axis ось)
		{
			if (ось == null) return;
			ось.MinorGridlineThickness = Толщина;
			ось.MajorGridlineThickness = Толщина;
		}

		/// <summary>
		/// Negative thickness is ignored. At least two axes are needed, and the first two both get
		/// the same minor and major gridline thickness.
		/// </summary>
		void Установить_толщину_линий_сетки(int Толщина)
		{
			if (Толщина < 0) return;
			var оси = Чарт_осцилл?.Axes;
			if (оси == null || оси.Count <= 1) return;
			Установить_толщину_сетки_оси(Толщина, оси[0]);
			Установить_толщину_сетки_оси(Толщина, оси[1]);
		}

		/// <summary>
		/// The thickness depends only on whether действие contains "включена": 1 if it does, 0 if
		/// not. заголовок becomes the first word of the menu header.
		/// </summary>
		void Включить_отключить_сетку(string заголовок, string действие)
		{
			if (string.IsNullOrWhiteSpace(действие) || Кнопка_сетка == null) return;
			Установить_толщину_линий_сетки(действие.Contains("включена") ? 1 : 0);
			Кнопка_сетка.Header = заголовок + " сетку";
			Logger.Info("Сетка осциллографа " + действие);
		}

		/// <summary>
		/// The header text holds the state. For example, a header containing "Включить" means the
		/// grid is off, so the grid is drawn at thickness 1 and the header becomes "Отключить
		/// сетку". Any other header turns the grid off and restores "Включить сетку".
		/// </summary>
		void Кнопка_сетка_Click(object sender, RoutedEventArgs e)
		{
			if (Кнопка_сетка?.Header != null && Кнопка_сетка.Header.ToString().Contains("Включить"))
			{
				Включить_отключить_сетку("Отключить", "включена");
			}
			else
			{
				Включить_отключить_сетку("Включить", "отключена");
			}
		}

		/// <summary>
		/// Clears only the points of the line whose button is selected. An empty line is skipped
		/// without a redraw.
		/// </summary>
		void Очистить_один_график_Click(object sender, RoutedEventArgs e)
		{
			Logger.Info("Нажата кнопка очистки одной линии осциллографа");
			if (Лист_кнопок_осциллографа == null || Лист_кнопок_осциллографа.SelectedIndex < 0) return;
			var линии = Приложение.Данные.Текущее_устройство?.Осцилл?.Линии_осциллографа;
			if (линии == null || линии.Count <= Лист_кнопок_осциллографа.SelectedIndex) return;
			var точки = линии[Лист_кнопок_осциллографа.SelectedIndex]?.Точки;
			if (точки == null || точки.Count <= 0) return;
			точки.Clear();

			try
			{
				Чарт_осцилл?.InvalidatePlot(false);
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось обновить осциллограф. Ошибка: {ex}");
			}
		}

		// Включить отключить масштабирование по осям.
		private void Включить_отключить_масштабирование_по_оси(string включено, int ось)
		{
			// Axis index 1 is treated as X and index 0 as Y, both here and in the log text. Only
			// the exact string "включено" enables zoom; any other value disables it.
			if (Чарт_осцилл?.Axes == null || Чарт_осцилл.Axes.Count <= ось || Чарт_осцилл.Axes[ось] == null) return;
			Чарт_осцилл.Axes[ось].IsZoomEnabled = (включено == "включено");
			Logger.Info("Масштабирование осциллографа по оси " + (ось == 1 ? "X " : "Y ") + включено);
		}

		void Масштабирование_X_Checked(object sender, RoutedEventArgs e) => Включить_отключить_масштабирование_по_оси("включено", 1);
		void Масштабирование_X_Unchecked(object sender, RoutedEventArgs e) => Включить_отключить_масштабирование_по_оси("отключено", 1);
		void Масштабирование_Y_Checked(object sender, RoutedEventArgs e) => Включить_отключить_масштабирование_по_оси("включено", 0);
		void Масштабирование_Y_Unchecked(object sender, RoutedEventArgs e) => Включить_отключить_масштабирование_по_оси("отключено", 0);

#endregion

#endregion

#endregion

#region Запуск и остановка всех каналов.
		// Включить/отключить состояние у всех кнопок:
		private void Включить_отключить_кнопки_осциллографа(bool включить)
		{
			// Changing IsChecked fires each button's Checked or Unchecked handler, so this starts
			// or stops every named channel.
			Logger.Info("Осциллограф " + (включить ? "запущен" : "остановлен"));
			foreach (var каналFg in Кнопки_осциллографа)
			{
				каналFg.IsChecked = включить;
			}
		}

		// Очистить осциллограмму по всем линиям.
		private void Очистить_осциллограф(List<MViewer.Классы.График.Класс_линии_графика> линии_осцилла)
		{
			if (линии_осцилла == null) return;
			foreach (var линия_осциллограммы in линии_осцилла)
			{
				MainWindow.ClearCollection(линия_осциллограммы?.Точки);
			}

			try
			{
				Чарт_осцилл?.InvalidatePlot(false);
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось обновить осциллограф. Ошибка: {ex}");
			}
		}
		#endregion

		/// <summary>
		/// F1 shows the chart help. F5 checks all buttons when none is checked and unchecks all
		/// when any is checked. For example, with one of three buttons checked, all three end up
		/// unchecked. F6 clears all lines, but only while the chart exists.
		/// </summary>
		void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e == null) return;

			switch (e.Key)
			{
				case Key.F1:
					MainWindow.HotKey.ShowChartHelp();
					break;
				case Key.F5:
					// Кнопка остановки все каналы осциллографа.
					Включить_отключить_кнопки_осциллографа(!Кнопки_осциллографа.Any(b => b.IsChecked == true));
					break;
				case Key.F6:
					// Кнопка очистки всех графиков осциллографа.
					var линии_осцилла = Приложение.Данные.Текущее_устройство?.Осцилл?.Линии_осциллографа;
					if (линии_осцилла != null && Чарт_осцилл != null)
					{
						Очистить_осциллограф(линии_осцилла);
					}
					break;
			}
		}

		/// <summary>
		/// Resets axis 0 of the rendered model and redraws. Failures are logged, not thrown.
		/// </summary>
		private void Сбросить_временную_ось()
		{
			try
			{
				var axes = Чарт_осцилл?.ActualModel?.Axes;
				if (axes != null && axes.Count > 0)
				{
					axes[0]?.Reset();
					Чарт_осцилл.InvalidatePlot(false);
				}
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось сбросить временную ось осциллографа. Ошибка: {ex}");
			}
		}

		void Контекстное_меню_осциллографа_Opened(object sender, RoutedEventArgs e)
		{
			// обнуление графика перед началом работы.
			Сбросить_временную_ось();
		}

		static Binding Привязка_содержимого_комбо(ObservableCollection<Класс_кейса> кейсы)
		{
			return new()
			{
				Source = кейсы,
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		/// <summary>
		/// The case combo is bound to the device's cases and the first case is selected when there
		/// is one. That selection fires Комбо_выбор_кейса_SelectionChanged, which applies the case.
		/// </summary>
		private void Сбросить_комбо_выбор_кейса(ObservableCollection<Класс_кейса> кейсы)
		{
			if (!string.IsNullOrWhiteSpace(Приложение.Данные.Текущее_устройство?.Название))
			{
				Logger.Info("На осциллографе выбрано устройство \"" + Приложение.Данные.Текущее_устройство.Название + "\"");
			}

			if (Комбо_выбор_кейса == null || кейсы == null) return;

			BindingOperations.SetBinding(Комбо_выбор_кейса, ItemsControl.ItemsSourceProperty,
				Привязка_содержимого_комбо(кейсы));

			if (Комбо_выбор_кейса.Items.Count > 0)
			{
				Комбо_выбор_кейса.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Removes the items binding if there is one and clears the selection. The case combo is
		/// then empty for a device without cases.
		/// </summary>
		private void Очистить_комбо_выбор_кейса()
		{
			if (Комбо_выбор_кейса == null) return;

			if (BindingOperations.GetBinding(Комбо_выбор_кейса, ItemsControl.ItemsSourceProperty) != null)
			{
				BindingOperations.ClearBinding(Комбо_выбор_кейса, ItemsControl.ItemsSourceProperty);
			}

			Комбо_выбор_кейса.SelectedIndex = -1;
		}

		/// <summary>
		/// Makes the selected device current and loads its cases. When the device uses triggers,
		/// the mode panel is shown and trigger mode index 0 is selected. Otherwise all trigger
		/// controls are collapsed. The case is then applied again at the end, which may follow an
		/// earlier apply from the case combo event.
		/// </summary>
		private void Комбо_выбор_устройства_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (Приложение.Данные.Устройства == null) return;
			if (Комбо_выбор_устройства?.Items == null ||
				Комбо_выбор_устройства.SelectedIndex < 0 ||
				Приложение.Данные.Устройства.Count <= Комбо_выбор_устройства.SelectedIndex ||
				Комбо_выбор_кейса == null) return;

			Приложение.Данные.Текущее_устройство = Приложение.Данные.Устройства[Комбо_выбор_устройства.SelectedIndex];

			ObservableCollection<Класс_кейса> кейсы = Приложение.Данные.Текущее_устройство?.Осцилл?.Кейсы;
			if (кейсы != null)
			{
				Сбросить_комбо_выбор_кейса(кейсы);
				if (Приложение.Данные.Текущее_устройство.Осцилл.TriggersAreUsed)
				{
					Приложение.Данные.Главное_окно.Окно_осциллографа.OscilModeDockPanel.Visibility = Visibility.Visible;
					TriggerEnableComboBox.SelectedIndex = 0;
				}
				else
				{
					Приложение.Данные.Главное_окно.Окно_осциллографа.OscilModeDockPanel.Visibility = Visibility.Collapsed;
					Приложение.Данные.Главное_окно.Окно_осциллографа.TriggerStackPanel.Visibility = Visibility.Collapsed;
					Приложение.Данные.Главное_окно.Окно_осциллографа.ActivationTriggerCheckBox.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				Очистить_комбо_выбор_кейса();
			}

			UpdateButtonOscilCase();
		}

		void Window_Closing(object sender, CancelEventArgs e)
		{
			if (e == null) return;
			e.Cancel = true; // cancel the window closing event
			// The same Hide as the close button, so the window object survives for later reuse.
			Закрыть_Click(null, null);
		}

		void HelpWindowButton_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.HotKey.ShowChartHelp();
		}

		/// <summary>
		/// Changes visibility only when it differs. ActivationTriggerCheckBox always follows
		/// TriggerStackPanel.
		/// </summary>
		void UpdateTriggerElementsVisible(Visibility visible)
		{
			if (TriggerStackPanel != null && TriggerStackPanel.Visibility != visible)
			{
				TriggerStackPanel.Visibility = visible;
				ActivationTriggerCheckBox.Visibility = visible;
			}
		}

		/// <summary>
		/// Index 0 hides the trigger settings and unchecks activation, which runs
		/// ActivationTrigger_Unchecked and sets ActiveTrigger to 0. Any other index shows the
		/// settings.
		/// </summary>
		void TriggerEnableComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (((System.Windows.Controls.ComboBox)e.Source).SelectedIndex == 0)
			{
				UpdateTriggerElementsVisible(Visibility.Collapsed);
				if (ActivationTriggerCheckBox != null)
				{
					ActivationTriggerCheckBox.IsChecked = false;
				}
			}
			else
			{
				UpdateTriggerElementsVisible(Visibility.Visible);
			}
		}

		void TriggerElementEnabled(bool enabled)
		{
			if (TriggerStackPanel.IsEnabled != enabled) TriggerStackPanel.IsEnabled = enabled;
		}

		/// <summary>
		/// The trigger settings are locked while the trigger is active. Mode, channel, level and
		/// shift are copied from the controls into Осцилл, and a missing numeric value counts as 0.
		/// </summary>
		void ActivationTrigger_Checked(object sender, RoutedEventArgs e)
		{
			TriggerElementEnabled(false);
			var осцилл = Приложение.Данные.Текущее_устройство.Осцилл;
			осцилл.ModeTrigger = (short)TriggerModeComboBox.SelectedIndex;
			осцилл.ChannelTrigger = (short)TriggerChanelComboBox.SelectedIndex;
			осцилл.LevelTrigger = (int)(TriggerValueDoubleUpDown.Value ?? 0);
			осцилл.ShiftTrigger = (short)(TriggerShiftDoubleUpDown.Value ?? 0);
			осцилл.ActiveTrigger = 1;
			try
			{
				// The level is divided by the trigger channel's Коэффициент, with truncation
				// toward zero. For example, level 101 with Коэффициент 2 gives 50, and with 0.5
				// gives 202. A coefficient of 1 or 0 leaves the level unchanged. If the lookup
				// throws, the unscaled level is kept.
				double Коэффициент = осцилл.Текущий_кейс.Линии_кейсов[осцилл.ChannelTrigger].Коэффициент;
				if (Коэффициент != 1 && Коэффициент != 0)
				{
					осцилл.LevelTrigger = (int)(осцилл.LevelTrigger / Коэффициент);
				}
			}
			catch
			{
			}
			// Marks the buffer settings as not yet written after the trigger settings change.
			Приложение.Данные.Состояние_приложения.Настройки_буфера_записаны = false;
		}

		/// <summary>
		/// Reverses ActivationTrigger_Checked: the trigger is deactivated, the settings are marked
		/// unwritten, and the trigger controls are unlocked again.
		/// </summary>
		void ActivationTrigger_Unchecked(object sender, RoutedEventArgs e)
		{
			Приложение.Данные.Текущее_устройство.Осцилл.ActiveTrigger = 0;
			Приложение.Данные.Состояние_приложения.Настройки_буфера_записаны = false;
			TriggerElementEnabled(true);
		}

		public static void DfiAndOscilloscopeParsing()
		{
			DfiAndOscilloscopeParsing(Приложение.Данные.Текущее_устройство);
		}

		/// <summary>
		/// Parses a .dfi file only when the device has UseDfiFile set and a file can be found. Any
		/// exception is logged, and all channel buttons then lose their labels.
		/// </summary>
		public static void DfiAndOscilloscopeParsing(MViewer.Классы.Устройство.Устройство device)
		{
			try
			{
				if (device == null) return;
				if (!device.Осцилл.UseDfiFile) return;
				string dfiPath = ResolveDfiPath(device);
				if (string.IsNullOrWhiteSpace(dfiPath) || !File.Exists(dfiPath)) return;
				Logger.Debug("Парсинг dfi и осциллографа");
				AddDfi(device, dfiPath);
			}
			catch (Exception ex)
			{
				Logger.Error($"Не удалось выполнить парсинг dfi файлов и осциллографа. Ошибка: {ex}");
				ClearOscilloscopeButtons();
			}
		}

		static void ClearOscilloscopeButtons()
		{
			var Кнопки_осциллографа = Приложение.Данные.Главное_окно?.Окно_осциллографа.Кнопки_осциллографа;
			if (Кнопки_осциллографа == null) return;
			foreach (var кнопка in Кнопки_осциллографа)
			{
				кнопка.Content = null;
			}
		}

		/// <summary>
		/// Search order: first the device's FullName with its extension changed to .dfi (for
		/// example Dev.cfg becomes Dev.dfi). Next, &lt;Название&gt;.dfi in the device's folder
		/// under MyDevicesDirectory. Last, the first *.dfi file in that folder, not searching
		/// subfolders. Returns null when there is no Название, no such folder, or no match.
		/// </summary>
		static string ResolveDfiPath(MViewer.Классы.Устройство.Устройство device)
		{
			if (!string.IsNullOrWhiteSpace(device.FullName))
			{
				var pathFromFullName = Path.ChangeExtension(device.FullName, ".dfi");
				if (File.Exists(pathFromFullName)) return pathFromFullName;
			}

			if (string.IsNullOrWhiteSpace(device.Название)) return null;
			string deviceDirectory = Path.Combine(MyDevicesDirectory, device.Название);
			if (!Directory.Exists(deviceDirectory)) return null;

			string namedPath = Path.Combine(deviceDirectory, device.Название + ".dfi");
			if (File.Exists(namedPath)) return namedPath;

			return Directory.GetFiles(deviceDirectory, "*.dfi", SearchOption.TopDirectoryOnly).FirstOrDefault();
		}

		static void AddDfi(MViewer.Классы.Устройство.Устройство device, string dfiPath)
		{
			Logger.Debug("Добавить DFI");
			if (!File.Exists(dfiPath)) return;
			List<string> readAllLines = [];
			// The file's encoding is detected before reading. Splitting on '\n' alone leaves any
			// '\r' at the end of each line.
			using (StreamReader streamReader = new(dfiPath, FileEncoding.DetectFileEncoding(dfiPath)))
			{
				var text = streamReader.ReadToEnd();
				string[] parts = text.Split('\n');
				readAllLines.AddRange(parts);
			}
			device.Осцилл ??= new();
			// Lines containing '=' are joined back together and passed as address data. Lines
			// containing "Scr[" are passed as case data. A line containing both goes to both.
			device.Осцилл.FillOscilloscopeAddress(string.Join("\n", readAllLines.Where(st => st.Contains('=')).ToArray()));
			device.Осцилл.FillOscilloscopeCases(readAllLines.Where(st => st.Contains("Scr[")).ToList());
		}

		static Binding Привязка_осциллографа_текущего_устройства(string Свойство, BindingMode режим, MViewer.Классы.Осциллограф.Класс_осциллографа осцилл)
		{
			return new()
			{
				Source = осцилл,
				Path = new(Свойство),
				Mode = режим,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		static Binding Проверка_содержимого_комбо(ObservableCollection<Класс_кейса> кейсы)
		{
			return new()
			{
				Source = кейсы,
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		static Binding Биндинг_содержимого_комбо_устройств(ObservableCollection<MViewer.Классы.Устройство.Устройство> список_устройств)
		{
			return new()
			{
				Source = список_устройств,
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		/// <summary>
		/// The binding has no path, so the bound value is the device object itself. Used for
		/// SelectedItem, this selects that device in the combo.
		/// </summary>
		static Binding Биндинг_названия_текущего_устройства(MViewer.Классы.Устройство.Устройство device)
		{
			return new()
			{
				Source = device,
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
		}

		// Биндинги для окна осциллографа
		public static void OscilloscopeBinding()
		{
			// Entry point that sets up the oscilloscope window for the current device, falling
			// back to the first device when none is chosen. After parsing, if the device has
			// cases, the device and case combos are bound and selected and the series are bound,
			// and the method returns there. In every other case the case combo is unbound and the
			// first two buttons lose their labels.
			var oscilloscopeWindow = Приложение.Данные.Главное_окно?.Окно_осциллографа;
			if (oscilloscopeWindow == null) return;

			if (Приложение.Данные.Текущее_устройство == null && Приложение.Данные.Устройства.Count > 0)
			{
				Приложение.Данные.Текущее_устройство = Приложение.Данные.Устройства.First();
			}

			DfiAndOscilloscopeParsing(Приложение.Данные.Текущее_устройство);

			if (Приложение.Данные.Устройства.Count > 0)
			{
				if (Приложение.Данные.Текущее_устройство?.Осцилл != null)
				{
					OscilloscopeWindowBinding(oscilloscopeWindow);
				}
			}

			if (Приложение.Данные.Устройства.Count > 0)
			{
				var осцилл = Приложение.Данные.Текущее_устройство?.Осцилл;
				var кейсы = осцилл?.Кейсы;
				if (кейсы != null && кейсы.Count > 0 && oscilloscopeWindow.Комбо_выбор_кейса != null)
				{
					BindingOperations.SetBinding(oscilloscopeWindow.Комбо_выбор_кейса, ItemsControl.ItemsSourceProperty,
						Проверка_содержимого_комбо(кейсы));
					try
					{
						int deviceIndex = Приложение.Данные.Устройства.IndexOf(Приложение.Данные.Текущее_устройство);
						oscilloscopeWindow.Комбо_выбор_устройства.SelectedIndex = deviceIndex >= 0 ? deviceIndex : 0;
						// If the current case is missing or belongs to another device, the first
						// case becomes current.
						if (Приложение.Данные.Текущее_устройство.Осцилл.Текущий_кейс == null || !кейсы.Contains(Приложение.Данные.Текущее_устройство.Осцилл.Текущий_кейс))
						{
							Приложение.Данные.Текущее_устройство.Осцилл.Текущий_кейс = кейсы.FirstOrDefault();
						}
						int caseIndex = Приложение.Данные.Текущее_устройство.Осцилл.Текущий_кейс != null
							? кейсы.IndexOf(Приложение.Данные.Текущее_устройство.Осцилл.Текущий_кейс)
							: -1;
						// An index that is not found falls back to 0, so the case combo always
						// shows a selection once cases exist.
						oscilloscopeWindow.Комбо_выбор_кейса.SelectedIndex = caseIndex >= 0 ? caseIndex : 0;
					}
					catch (Exception ex)
					{
						Logger.Warn(ex.Message);
					}
					oscilloscopeWindow.CasesBinding();
					return;
				}
			}

			if (oscilloscopeWindow.Комбо_выбор_кейса != null &&
				BindingOperations.GetBinding(oscilloscopeWindow.Комбо_выбор_кейса, ItemsControl.ItemsSourceProperty) != null)
			{
				BindingOperations.ClearBinding(oscilloscopeWindow.Комбо_выбор_кейса, ItemsControl.ItemsSourceProperty);
			}
			SetOscilloscopeButtonsName(oscilloscopeWindow.Кнопки_осциллографа, firstName: null, secondName: null);
		}

		/// <summary>
		/// Does nothing unless there are at least two buttons. Only the first two buttons are
		/// relabelled.
		/// </summary>
		private static void SetOscilloscopeButtonsName(IReadOnlyList<ToggleButton> buttons, string firstName, string secondName)
		{
			if (buttons == null || buttons.Count <= 1) return;
			buttons[0].Content = firstName;
			buttons[1].Content = secondName;
		}

		/// <summary>
		/// Shows each device by its Название in the device combo, binds the list and the selected
		/// device, and binds the packet and buffer sizes. The sizes are two-way, and their Maximum
		/// values are one-way from Осцилл. When triggers are used, the trigger panel and checkbox
		/// start collapsed until TriggerEnableComboBox shows them. Otherwise the mode panel is
		/// collapsed too.
		/// </summary>
		static void OscilloscopeWindowBinding(Осциллограф oscilloscopeWindow)
		{
			var осцилл = Приложение.Данные.Текущее_устройство?.Осцилл;
			if (осцилл == null) return;

			if (oscilloscopeWindow.Комбо_выбор_устройства != null)
			{
				var device = Приложение.Данные.Текущее_устройство;
				if (device != null)
				{
					DataTemplate template = new(typeof(MViewer.Классы.Устройство.Устройство));
					FrameworkElementFactory textBlockFactory = new(typeof(TextBlock));
					textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding("Название"));
					template.VisualTree = textBlockFactory;
					oscilloscopeWindow.Комбо_выбор_устройства.ItemTemplate = template;
					var devices = Приложение.Данные.Устройства;
					if (devices != null)
					{
						BindingOperations.SetBinding(oscilloscopeWindow.Комбо_выбор_устройства, ItemsControl.ItemsSourceProperty,
							Биндинг_содержимого_комбо_устройств(devices));
					}
					BindingOperations.SetBinding(oscilloscopeWindow.Комбо_выбор_устройства, Selector.SelectedItemProperty,
						Биндинг_названия_текущего_устройства(device));

					BindingOperations.SetBinding(oscilloscopeWindow.Текст_размер_пакета, DoubleUpDown.ValueProperty,
						Привязка_осциллографа_текущего_устройства(nameof(осцилл.Размер_посылки), BindingMode.TwoWay, осцилл));
					BindingOperations.SetBinding(oscilloscopeWindow.Текст_размер_пакета, DoubleUpDown.MaximumProperty,
						Привязка_осциллографа_текущего_устройства(nameof(осцилл.Максимальный_размер_посылки), BindingMode.OneWay, осцилл));
					BindingOperations.SetBinding(oscilloscopeWindow.Текст_размер_буфера, DoubleUpDown.ValueProperty,
						Привязка_осциллографа_текущего_устройства(nameof(осцилл.Размер_буфера), BindingMode.TwoWay, осцилл));
					BindingOperations.SetBinding(oscilloscopeWindow.Текст_размер_буфера, DoubleUpDown.MaximumProperty,
						Привязка_осциллографа_текущего_устройства(nameof(осцилл.Максимальный_размер_буфера), BindingMode.OneWay, осцилл));

					if (осцилл.TriggersAreUsed)
					{
						oscilloscopeWindow.TriggerStackPanel.Visibility = Visibility.Collapsed;
						oscilloscopeWindow.ActivationTriggerCheckBox.Visibility = Visibility.Collapsed;
					}
					else
					{
						oscilloscopeWindow.OscilModeDockPanel.Visibility = Visibility.Collapsed;
						oscilloscopeWindow.TriggerStackPanel.Visibility = Visibility.Collapsed;
						oscilloscopeWindow.ActivationTriggerCheckBox.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		private void Название_кнопки_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selecting a name selects the button with the same index, which then rebinds that
			// line's editors.
			Лист_кнопок_осциллографа.SelectedIndex = Название_кнопки.SelectedIndex;
		}
	}
}
