/*
 * Builds and wires the chart's toggle buttons and lines. Each chart parameter gets a ToggleButton
 * whose IsChecked is two-way bound to the parameter's На_графике flag, and a Класс_линии_графика
 * whose ID equals the parameter's Индекс_на_графике; the button's ClipToBounds mirrors the line's
 * На_оси_X. Buttons are kept in Данные.Данные_графика.Кнопки_графика and lines in Линии_графика,
 * and the line-list changes in this file happen under Синхронизация_линий. Restoring a saved chart
 * runs Перенос_данных_графика under График.ChartLock: it adopts the saved chart data, drops the
 * old series, and reconciles saved buttons, parameter indices and lines so that their positions
 * line up. It then rebuilds a button for each saved entry, restores the grid colour and resets the
 * axes.
 */
using MViewer.LogService;
using MViewer.Классы.Приложение;
using MViewer.Классы.График;
using MViewer.Классы.Дерево;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;


namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Единственный экземпляр Параметра на графике для заданного индекса
        /// </summary>
        /// <param name="относится_к_монитору"></param>
        /// <param name="Индекс_параметра"></param>
        /// <returns></returns>
        private static Parameter Найденный_параметр_на_графике(bool относится_к_монитору, double Индекс_параметра)
        {
            // For a monitor-owned button no parameter is looked up, so the caller leaves only the
            // event handlers attached. Otherwise devices with a parameter collection are
            // flattened, and the first parameter whose Индекс_на_графике equals the index is
            // returned. A null device list gives null.
            if (относится_к_монитору) return null;
            else
                return Данные.Устройства?.Where(устройство => устройство?.Параметры is System.Collections.ObjectModel.ObservableCollection<Parameter> параметры).SelectMany(устройство => устройство.Параметры).FirstOrDefault(параметр => параметр?.Индекс_на_графике == Индекс_параметра);
        }
        /// <summary>
        /// Привязка состояния кнопки графика к найденному параметру на графике
        /// </summary>
        /// <param name="относится_к_монитору"></param>
        /// <param name="Индекс_параметра"></param>
        /// <param name="выбранный"></param>
        /// <returns></returns>
        public Binding Привязка_нажатия_кнопки_графика(bool относится_к_монитору, double Индекс_параметра, Parameter выбранный)
        {
            // Only выбранный is used. The binding ties the button's state two-way to its
            // На_графике flag and pushes each change back to the parameter at once.
            return new Binding()
            {
                Source = выбранный,
                Path = new PropertyPath(nameof(Parameter.На_графике)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        /// <summary>
        /// Привязка параметра для кнопки монитора/параметра
        /// </summary>
        /// <param name="Новая_кнопка_графика"></param>
        /// <param name="относится_к_монитору"></param>
        /// <param name="Событие_Checked"></param>
        /// <param name="Событие_Unchecked"></param>
        /// <param name="Индекс_параметра"></param>
        private void Привязка_кнопки_графика(ref ToggleButton Новая_кнопка_графика, bool относится_к_монитору, RoutedEventHandler Событие_Checked, RoutedEventHandler Событие_Unchecked, double Индекс_параметра)
        {
            // Nothing is wired when the button or either handler is missing, or when there are no
            // devices at all.
            if (Новая_кнопка_графика == null || Событие_Checked == null || Событие_Unchecked == null || Данные.Устройства == null || Данные.Устройства.Count <= 0) return;
            Parameter найденный = Найденный_параметр_на_графике(относится_к_монитору, Индекс_параметра);
            // Handlers are attached before the lookup result is checked, so a button without a
            // matching parameter still raises Checked and Unchecked into them.
            Новая_кнопка_графика.Checked += Событие_Checked;
            Новая_кнопка_графика.Unchecked += Событие_Unchecked;
            if (найденный == null) return;
            // The found parameter is set to off before binding, so the bound button starts
            // unchecked.
            найденный.На_графике = false;
            Binding привязка_состояния_кнопки = Привязка_нажатия_кнопки_графика(относится_к_монитору, Индекс_параметра, найденный);
            if (привязка_состояния_кнопки != null) BindingOperations.SetBinding(Новая_кнопка_графика, ToggleButton.IsCheckedProperty, привязка_состояния_кнопки);
        }

        /// <summary>
        /// Привязка границ графика монитора/параметра к линии графика
        /// </summary>
        /// <returns></returns>
        private static Binding Привязка_линии_графика_Ось_Х(Класс_линии_графика линия)
        {
            // One-way binding: the button only reads the line's На_оси_X, and nothing flows back
            // into the line.
            return new Binding()
            {
                Source = линия,
                Path = new PropertyPath(nameof(Класс_линии_графика.На_оси_X)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        #region Параметры
        /// <summary>
        /// Добавление параметра на график: привязка кнопки графика, новый объект в Буфер_графика 
        /// </summary>
        /// <returns>Новая кнопка графика или null, если её не удалось создать</returns>
        private ToggleButton Новая_Кнопка_графика(double Индекс_на_графике, Parameter параметр_на_графике)
        {
            // NaN is rejected because the index becomes the button-name suffix and the line ID,
            // and NaN never compares equal to itself, so such a line could never be matched by ID.
            if (параметр_на_графике == null || Double.IsNaN(Индекс_на_графике)) return null;
            ToggleButton Новая_кнопка_графика = Заготовка_кнопки_графика(Индекс_на_графике, параметр_на_графике);
            if (Новая_кнопка_графика == null) return null;
            // Handlers are attached before the binding. When the parameter is already on the
            // chart, the binding's first transfer flips IsChecked to true and raises Checked.
            Новая_кнопка_графика.Checked += Новая_кнопка_графика_Checked;
            Новая_кнопка_графика.Unchecked += Новая_кнопка_графика_Unchecked;
            BindingOperations.SetBinding(Новая_кнопка_графика, ToggleButton.IsCheckedProperty, Привязка_на_графике(параметр_на_графике));
            return Новая_кнопка_графика;
        }
        /// <summary>
        /// Заготовка кнопки для привязки
        /// </summary>
        /// <returns></returns>
        private ToggleButton Заготовка_кнопки_графика(double Индекс_на_графике, Parameter параметр_на_графике)
        {
            if (параметр_на_графике is null) return null;
            // The label includes the transport and the unit or request id, so the same parameter
            // name on two devices gives different labels. Кнопка_графика_отсутствует compares this
            // label.
            string buttonName = Название_кнопки_графика(параметр_на_графике);
            // Name is "Линия_" plus the index text, which Добавить_кнопку_на_график uses to reject
            // duplicates. Tag holds the parameter address, which Кнопка_графика_отсутствует
            // compares.
            return new ToggleButton()
            {
                Content = buttonName,
                ToolTip = buttonName,
                Style = (Style)FindResource("SpecToggleButton_ChartList"),
                MinWidth = 175,
                MaxWidth = 175,
                MinHeight = 30,
                MaxHeight = 60,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.White),
                Name = "Линия_" + Индекс_на_графике.ToString(),
                Tag = параметр_на_графике.Адрес,
                IsChecked = false
            };
        }
        /// <summary>
        /// Подпись канала параметра для кнопки графика
        /// </summary>
        private static string Название_кнопки_графика(Parameter параметр_на_графике)
        {
            // Without a valid device number, for example -1 or a number equal to the device count,
            // the plain parameter name is returned, or null for a null parameter.
            if (параметр_на_графике == null || Данные.Устройства == null
                || параметр_на_графике.Номер_устройства < 0
                || параметр_на_графике.Номер_устройства >= Данные.Устройства.Count)
                return параметр_на_графике?.Название;

            Классы.Устройство.Устройство устройство = Данные.Устройства[параметр_на_графике.Номер_устройства];
            var model = устройство?.Connection.Properties.ProtocolConfig.GetSelectedModel();
            // Patterns are tried top to bottom and the first match wins. A ModbusConfigModel takes
            // the first case only if its transport model is Bluetooth; otherwise it is tested
            // against the remaining cases. A null model or an unlisted type falls to default.
            switch (model)
            {
                case Connection.Models.ModbusConfigModel _ when
                    ((Connection.Models.ModbusConfigModel)model).GetTransportModel() is Connection.Models.BluetoothConfigModel:
                    return $"{параметр_на_графике.Название} (BT {((Connection.Models.ModbusConfigModel)model).UnitId})";
                // For example, a parameter named "Давление" on an RTU model with UnitId 3 is
                // labelled "Давление (RS 3)".
                case Connection.Models.ModbusRtuConfigModel _:
                    return $"{параметр_на_графике.Название} (RS {((Connection.Models.ModbusRtuConfigModel)model).UnitId})";
                case Connection.Models.ModbusTcpConfigModel _:
                    return $"{параметр_на_графике.Название} (ETH {((Connection.Models.ModbusTcpConfigModel)model).UnitId})";
                // The CAN variants append the request identifier as hex text instead of a unit id.
                case Connection.Models.CanCanableConfigModel _:
                    return параметр_на_графике.Название + " (CANable " + ((Connection.Models.CanCanableConfigModel)model).RequestIdHex + ")";
                case Connection.Models.Can3ConfigModel _:
                    return параметр_на_графике.Название + " (CAN3 " + ((Connection.Models.Can3ConfigModel)model).RequestIdHex + ")";
                case Connection.Models.CanConfigModel _:
                    return параметр_на_графике.Название + " (CAN " + ((Connection.Models.CanConfigModel)model).RequestIdHex + ")";
                default:
                    return параметр_на_графике.Название;
            }
        }
        /// <summary>
        /// Привязка кнопки со свойством Параметра 
        /// </summary>
        /// <returns></returns>
        private static Binding Привязка_на_графике(Parameter параметр_на_графике)
        {
            // Same two-way link as Привязка_нажатия_кнопки_графика: the button's IsChecked both
            // follows and sets На_графике.
            return new Binding()
            {
                Source = параметр_на_графике,
                Path = new PropertyPath(nameof(Parameter.На_графике)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        /// <summary>
        /// Заготовка новой линии графика с цветом, отличным от цветов первой и последней линий
        /// </summary>
        /// <param name="Индекс_на_графике">Индекс линии на графике</param>
        /// <param name="Название">Название линии</param>
        /// <param name="количество_линий_графика">Текущее количество линий графика</param>
        /// <returns></returns>
        public Класс_линии_графика Заготовка_новой_линии_графика(double Индекс_на_графике, string Название, int количество_линий_графика)
        {
            // The starting slot is the line count taken modulo the palette size. цвета must be
            // non-empty or the modulo throws; Новая_линия_графика checks this before calling.
            int i = количество_линий_графика % цвета.Count;
            var линии_графика = Данные.Данные_графика?.Линии_графика;

            // Поиск ближайшего подходящего цвета
            if (линии_графика != null && линии_графика.Count > 0)
            {
                // Each palette entry is tried at most once, skipping colours equal to the first or
                // last existing line. For example, with 5 colours and 3 lines, slot 3 is tried
                // first; if it matches the last line, slot 4 is tried, then slot 0 after wrapping.
                // If every colour clashes, i ends back at its starting slot after a full round.
                for (int tryNo = 0; tryNo < цвета.Count; tryNo++)
                {
                    Color color = (Color)ColorConverter.ConvertFromString(цвета[i]);
                    if (линии_графика.Last().Цвет != color && линии_графика.First().Цвет != color) break;
                    else i = ++i % цвета.Count;
                }
            }
            // Макс starts at negative infinity and Мин at positive infinity, so any real value
            // compares above and below them respectively. The line starts off the X axis, solid,
            // with empty point lists.
            return new Класс_линии_графика()
            {
                #region Класс_линии_графика
                Коэффициент = 1,
                Точки = new List<DataPoint>(),
                Точки_функции = new List<DataPoint>(),
                Цвет = (Color)ColorConverter.ConvertFromString(цвета[i]),
                ID = Индекс_на_графике,
                Дистанция_оси = 10,
                Маркеры = MarkerType.None,
                Толщина = 2,
                На_оси_X = false,
                Макс = Double.NegativeInfinity,
                Мин = Double.PositiveInfinity,
                Название = Название,
                Тип_линии = Тип_линии_графика.Сплошная
                #endregion

            };
        }
        /// <summary>
        /// Добавление новой линии графика для кнопки графика
        /// </summary>
        /// <param name="Индекс_на_графике"></param>
        /// <param name="Кнопка_графика"></param>
        private Класс_линии_графика Новая_линия_графика(double Индекс_на_графике, ref ToggleButton Кнопка_графика)
        {
            // A line needs a labelled button, an existing line list and a non-empty palette. The
            // button text becomes the line name.
            if (Кнопка_графика?.Content is null
                || Данные.Данные_графика?.Линии_графика is not { } линии_графика
                || цвета == null || цвета.Count == 0)
                return null;
            Класс_линии_графика новая_линия_графика = Заготовка_новой_линии_графика(Индекс_на_графике, Кнопка_графика.Content.ToString(), линии_графика.Count);
            // The shared line list is only added to while holding Синхронизация_линий.
            lock (Данные.Данные_графика.Синхронизация_линий)
            {
                линии_графика.Add(новая_линия_графика);
            }
            // The button's ClipToBounds carries the line's На_оси_X value, read one-way.
            BindingOperations.SetBinding(Кнопка_графика, ClipToBoundsProperty, Привязка_графика_На_оси_Х(новая_линия_графика));
            return новая_линия_графика;
        }
        /// <summary>
        /// Same one-way binding as Привязка_линии_графика_Ось_Х.
        /// </summary>
        private static Binding Привязка_графика_На_оси_Х(Класс_линии_графика линия)
        {
            return new Binding()
            {
                Source = линия,
                Path = new PropertyPath(nameof(Класс_линии_графика.На_оси_X)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        private void Добавить_новую_кнопку_графика(Parameter параметр_на_графике, double Индекс_на_графике)
        {
            // If the button could not be built, the null passes through,
            // Кнопка_графика_отсутствует rejects it, and an error is logged.
            Добавить_кнопку_графика(Новая_Кнопка_графика(Индекс_на_графике, параметр_на_графике), параметр_на_графике, Индекс_на_графике);
        }
        private static bool Кнопка_графика_отсутствует(ToggleButton Кнопка_графика, Parameter параметр_на_графике)
        {
            // Returns true only when all inputs exist and no listed button has both the same label
            // text and a Tag equal to the parameter's address. For example, a button "Ток (RS 1)"
            // with the same address blocks a second one, while the same address under a different
            // label does not.
            string buttonName = Название_кнопки_графика(параметр_на_графике);
            return Кнопка_графика != null
                && Данные.Данные_графика?.Кнопки_графика is { } кнопки_графика
                && Данные.Данные_графика.Линии_графика != null
                && параметр_на_графике != null
                && (кнопки_графика.Count == 0
                    || кнопки_графика.Count(кнопка =>
                            кнопка?.Tag != null
                            && кнопка.Content != null
                            && кнопка.Content.ToString() == buttonName
                            && кнопка.Tag.ToString() == параметр_на_графике.Адрес) == 0);
        }

        /// <summary>
        /// Добавление кнопки графика в список
        /// </summary>
        private void Добавить_кнопку_графика(ToggleButton Кнопка_графика, Parameter параметр_на_графике, double Индекс_на_графике)
        {
            // A parameter without a name is never added.
            if (Данные.Данные_графика?.Кнопки_графика is not { } кнопки_графика || параметр_на_графике?.Название == null) return;
            if (Кнопка_графика_отсутствует(Кнопка_графика, параметр_на_графике))
            {
                // The button is listed before its line is created.
                кнопки_графика.Add(Кнопка_графика);
                if (Новая_линия_графика(Индекс_на_графике, ref Кнопка_графика) != null)
                {
                    // Присвоить значение, чтоб кнопка и линия были связаны
                    параметр_на_графике.Индекс_на_графике = Индекс_на_графике;
                    Logger.Info($"Параметр \"{параметр_на_графике.Название}\" добавлен на график");
                    // The chart is redrawn only after a line was actually created.
                    Окно_графика?.Обновить_график_не_во_время_обновления_осей();
                }
                else Logger.Error($"Не удалось добавить линию графика для параметра \"{параметр_на_графике.Название}\"");
            }
            else Logger.Error($"Не удалось добавить на график кнопку \"{параметр_на_графике.Название}\"");
        }
        /// <summary>
        /// Добавление кнопки графика в список графика и окно графика
        /// </summary>
        /// <param name="Индекс_на_графике"></param>
        /// <param name="Новая_кнопка_графика">Новая кнопка графика</param>
        /// <param name="Индекс_параметра"></param>
        /// <param name="линия"></param>
        private void Добавить_кнопку_на_график(string Индекс_на_графике, ToggleButton Новая_кнопка_графика, double Индекс_параметра, Класс_линии_графика линия)
        {
            // The press wiring runs before the button and line are checked for null.
            Привязка_нажатий_кнопки_графика(Индекс_на_графике, ref Новая_кнопка_графика, Индекс_параметра);

			if (Новая_кнопка_графика != null && линия != null)
            {
				var кнопки_графика = Данные.Данные_графика?.Кнопки_графика;

				// Duplicates are detected by Name, that is "Линия_" plus the index, so a second
				// button for the same index is silently ignored.
				if (кнопки_графика != null && !кнопки_графика.Any(кнопка => кнопка != null && кнопка.Name == Новая_кнопка_графика.Name))
				{
					Данные.Данные_графика.Кнопки_графика.Add(Новая_кнопка_графика);
					// Missing point lists are created so the line has lists before its points are
					// counted below.
					линия.Точки ??= new();
					линия.Точки_функции ??= new();
					BindingOperations.SetBinding(Новая_кнопка_графика, ClipToBoundsProperty, Привязка_линии_графика_Ось_Х(линия));

					// An axis and series are drawn only for a checked button whose line already
					// has points; otherwise the line is marked as having its axis removed.
					if (Новая_кнопка_графика.IsChecked == true && линия.Количество_точек() > 0) Добавить_ось_и_серию_на_график(линия, Новая_кнопка_графика);
					else линия.Ось_удалена = true;
				}
			}
        }
        #endregion
        /// <summary>
        /// Перемещение параметра с данными из монитора на график
        /// </summary>
        /// <param name="i">Индекс сохранённой кнопки графика</param>
        private void Перенос_параметра_на_график(int i)
        {
            // Runs only when i indexes both the line list and the saved button list, the saved
            // address is non-negative, and the saved index text parses as a number after removing
            // "монитор_" (for example, "монитор_4" gives 4). Line i is paired with saved button i
            // by position.
            if (i >= 0 && Данные.Устройства != null
                && Данные.Данные_графика?.Кнопки_графика != null
                && Данные.Данные_графика.Линии_графика is List<Класс_линии_графика> линии && линии.Count > i
                && линии[i] is Класс_линии_графика линия
                && Данные.Сохраняемые_данные?.Кнопки_графика is List<Сохраняемые_кнопки_графика> кнопки && кнопки.Count > i
                && кнопки[i] is Сохраняемые_кнопки_графика кнопка && кнопка.Адрес_параметра >= 0
                && !string.IsNullOrWhiteSpace(кнопка.Индекс_на_графике)
                && double.TryParse(кнопка.Индекс_на_графике.Replace("монитор_", ""), out var Индекс_на_графике))
            {
                if (Сохранённая_кнопка_графика(кнопка) is ToggleButton Кнопка_графика)
                    Добавить_кнопку_на_график(кнопка.Индекс_на_графике, Кнопка_графика, Индекс_на_графике, линия);
                else
                    Logger.Error($"Не удалось добавить кнопку графика для параметра {кнопка.Название}", "Перенос_параметра_на_график");
                // Returning here skips the generic failure log below.
                return;
            }
            Logger.Error($"Не удалось перенести параметр {i} на график", "Перенос_параметра_на_график");
        }

        /// <summary>
        /// Списки параметров, параметры по номеру устройства, линии графика по тегу Node'а, синхронизация точек по кнопке графика
        /// </summary>
        private static void Сопоставление_кнопок_и_линий_графика()
        {
            // Collects the indices of saved buttons that still match a device parameter. This list
            // decides which lines survive and in what order.
            List<double> лист_ID = new List<double>();
            // Переместить линии обратно из параметров и найти новые по тегу
            var кнопки = Данные.Сохраняемые_данные?.Кнопки_графика;
            if (кнопки is null || Данные.Устройства == null || Данные.Устройства.Count <= 0) return;

            // Saved buttons are filtered first to produce the ID list that both later passes read.
            Проверка_кнопок_графика_на_наличие_параметров(ref лист_ID, ref кнопки);

            var линии = Данные.Данные_графика?.Линии_графика;
            if (линии == null) return;

            // Both passes remove and reorder lines, so they run under the line lock.
            lock (Данные.Данные_графика.Синхронизация_линий)
            {
                Проверка_списка_индексов_на_наличие_линий(ref лист_ID, ref линии);
                Проверка_линий_графика_на_наличие_индексов(лист_ID, ref кнопки, ref линии);
            }
        }

        /// <summary>
        /// Проверка кнопок графика на наличие соответствующих параметров
        /// </summary>
        /// <param name="лист_ID"></param>
        /// <param name="кнопки"></param>
        private static void Проверка_кнопок_графика_на_наличие_параметров(ref List<double> лист_ID, ref List<Сохраняемые_кнопки_графика> кнопки)
        {
            // Indices are parsed here without stripping any prefix, so an entry like "монитор_4"
            // fails to parse and is removed, as is any entry whose index matches no parameter.
            if (кнопки == null || лист_ID == null) return;
            for (int i = 0; i < кнопки.Count; i++)
            {
                Сохраняемые_кнопки_графика cur = кнопки[i];
                if (cur != null
                    && !string.IsNullOrWhiteSpace(cur.Индекс_на_графике)
                    && double.TryParse(cur.Индекс_на_графике, out var Индекс_на_графике)
                    && Устройство_содержащее_параметр_графика(Индекс_на_графике) is not null)
                {
                    лист_ID.Add(Индекс_на_графике);
                }
                else
                {
                    // Decrementing i after RemoveAt makes the loop revisit the slot that now holds
                    // the next entry; for example, removing at 2 moves the old entry 3 into slot
                    // 2.
                    кнопки.RemoveAt(i);
                    --i;
                }
            }
        }
        /// <summary>
        /// Устройство, содержащее любой параметр графика для заданного индекса
        /// </summary>
        private static Классы.Устройство.Устройство Устройство_содержащее_параметр_графика(double индекс)
        {
            // Returns the first device that has a parameter with this chart index, or null when
            // none does or the device list is null.
            return Данные.Устройства?.FirstOrDefault(устройство => устройство != null && устройство.Параметры != null && устройство.Параметры.Count > 0 && устройство.Параметры.FirstOrDefault(параметр => параметр != null && параметр.Индекс_на_графике == индекс) is
                    Parameter параметр);
        }

        /// <summary>
        /// Очистка точек линий графика и удаление линий, для которых нет индекса в списке
        /// </summary>
        private static void Проверка_списка_индексов_на_наличие_линий(ref List<double> лист_ID, ref List<Класс_линии_графика> линии)
        {
            if (линии == null || лист_ID == null) return;
			for (int i = 0; i < линии.Count; i++)
			{
				Класс_линии_графика cur = линии[i];
				if (cur == null) continue;

				// Points are cleared on every non-null line, kept or not. Null entries are skipped
				// and stay in the list.
				cur.Очистить_точки();
				// Lines whose ID is not among the valid saved indices are dropped.
				if (!лист_ID.Contains(cur.ID))
				{
					линии.RemoveAt(i);
					--i;
				}
			}
		}
		/// <summary>
		/// Переместить найденную линию в соответствие с индексом в списке (для кнопок в настройках)
		/// </summary>
		private static void Переместить_линию_в_соответствие_с_индексом(int i, Класс_линии_графика линия_графика, ref List<Класс_линии_графика> линии, List<Сохраняемые_кнопки_графика> кнопки)
        {
            // Points are transferred even when the line is already at position i.
            Перенос_точек_линии_графика(кнопки, линия_графика);
			if (линии == null || линии.Count <= 0 || линии.IndexOf(линия_графика) == i) return;
			// Remove followed by Insert places the line at i. For example, a line at 3 with i = 1
			// moves to 1, and the lines at 1 and 2 shift to 2 and 3.
			линии.Remove(линия_графика);
			линии.Insert(i, линия_графика);
		}
		/// <summary>
		/// Есть индекс, но нет кнопки для него - удалить линию и кнопку из списка по индексу
		/// </summary>
		private static void Удалить_линию_и_кнопку_по_индексу(ref int i, ref List<double> лист_ID, ref List<Сохраняемые_кнопки_графика> кнопки, ref List<Класс_линии_графика> линии)
        {
			// Entry i is removed from each list long enough to have it, then i is decremented so
			// the caller's loop examines the same position again.
			if (лист_ID != null && i >= 0 && лист_ID.Count > i) лист_ID.RemoveAt(i);
			if (кнопки != null && кнопки.Count > i) кнопки.RemoveAt(i);
			if (линии != null && линии.Count > i) линии.RemoveAt(i);
			--i;
		}
        /// <summary>
        /// Проверка линий графика на наличие индексов и перенос точек линий графика
        /// </summary>
        private static void Проверка_линий_графика_на_наличие_индексов(List<double> лист_ID, ref List<Сохраняемые_кнопки_графика> кнопки, ref List<Класс_линии_графика> линии)
        {
            if (лист_ID == null || линии == null) return;

            for (int i = 0; i < лист_ID.Count; i++)
            {
                // Each line is found by the ID equal to the i-th valid index. A found line is
                // moved to position i so the line order follows лист_ID and the saved buttons. An
                // index with no line removes entry i from all three lists.
                Класс_линии_графика cur = линии?.FirstOrDefault(линия => линия != null && линия.ID == лист_ID[i]);
                if (cur == null)
                    Удалить_линию_и_кнопку_по_индексу(ref i, ref лист_ID, ref кнопки, ref линии);
                else
                    Переместить_линию_в_соответствие_с_индексом(i, cur, ref линии, кнопки);
            }
        }
        /// <summary>
        /// Сброс отображения всего графика в области построения
        /// </summary>
        private void Сброс_области_построения_графика()
        {
            // Both the chart data and the plot control are required.
            if (Данные.Данные_графика is null || Окно_графика?.Чарт_график is null) return;

            // Switches to time-relative display, resets every axis, then redraws.
            Данные.Данные_графика.Относительно_времени = true;
            Окно_графика.Чарт_график.ResetAllAxes();
            Окно_графика.Обновить_график_не_во_время_обновления_осей();
        }
        /// <summary>
        /// Проинициализировать данные графика перед переносом точек и очисткой списков
        /// </summary>
        private static void Проинициализировать_данные_графика_перед_переносом()
        {
            // The saved chart data object itself becomes the live one. Its button list is replaced
            // with an empty one, since Перенос_параметров_на_график rebuilds the buttons, and a
            // missing line list is created.
            var данные_графика = Данные.Сохраняемые_данные?.Данные_графика;
            if (данные_графика == null) return;
            Данные.Данные_графика = данные_графика;
			Данные.Данные_графика.Кнопки_графика = new();
			Данные.Данные_графика.Линии_графика ??= new();
			// The saved time limit is stored as ticks.
			Данные.Данные_графика.Ограничение_времени = TimeSpan.FromTicks(Данные.Сохраняемые_данные.Ограничение_по_времени);
        }
        /// <summary>
        /// Перенос сохраненного цвета сетки графика
        /// </summary>
        private void Перенос_цвета_сетки_графика()
        {
            Color? color = Цвет_сетки_при_переносе();
            // Null and fully transparent colours (transparent black and the named Transparent)
            // leave the grid colour unchanged.
            if (color != null && color != Color.FromArgb(0, 0, 0, 0) && color != Colors.Transparent)
            {
                if (Окно_графика?.Цвет_сетки != null) Окно_графика.Цвет_сетки.SelectedColor = color;
            }
        }
        /// <summary>
        /// Перенос параметров на график, если они на нём были 
        /// </summary>
        private void Перенос_параметров_на_график()
        {
            if (Данные.Сохраняемые_данные is { } параметры_графика && параметры_графика.Кнопки_графика != null)
            {
                // One attempt is made per saved button index. Failures are logged per entry and do
                // not stop the loop.
                for (int i = 0; i < параметры_графика.Кнопки_графика.Count; i++) Перенос_параметра_на_график(i);
            }
        }

        private void Удалить_серии()
        {
            ClearCollection(Окно_графика?.Чарт_график?.Series);
        }

        /// <summary>
        /// Перенести данные графика монитора в окно графика (по нажатию кнопки)
        /// </summary>
        private void Перенос_данных_графика()
        {
            // The whole restore sequence holds График.ChartLock. Live chart data is created first,
            // so it is non-null even if the restore stops at the next check.
            lock (График.ChartLock)
            {
                if (Данные.Данные_графика == null) Данные.Данные_графика = new();
                if (Данные.Сохраняемые_данные?.Данные_графика == null || Данные.Сохраняемые_данные.Кнопки_графика == null || Окно_графика?.Чарт_график == null) return;
                // Order matters. The saved data is adopted before settings are bound and lists are
                // matched, and old series are removed before new ones are added. Lines are
                // reordered before buttons are paired with them by position, and the axes are
                // reset last.
                Проинициализировать_данные_графика_перед_переносом();
                Окно_графика.Привязка_настроек_графика();
                Удалить_серии();
                Сопоставление_кнопок_и_линий_графика();
                Перенос_параметров_на_график();
                Перенос_цвета_сетки_графика();
                Сброс_области_построения_графика();
            }
        }

        /// <summary>
        /// Добавить параметр на график монитора
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Контекст_кнопка_на_график_Click(object sender, RoutedEventArgs e)
        {
            // Only a selected Node supplies a parameter; any other selection does nothing.
            var выбранный = Дерево_параметров_главного_окна?.SelectedItem as Node;
            if (выбранный != null) Добавить_параметр_на_график(выбранный.Параметр);
        }
    }
}
