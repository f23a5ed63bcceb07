/*
 * Implements the chart window's behaviour on top of the shared chart data in
 * Приложение.Данные.Данные_графика: binding controls, removing lines with their buttons, axes and
 * series, laying out one vertical axis per line, pausing, clearing, zooming, and saving the plot
 * as BMP, PNG or XLS. A list button is tied to its line by text: its Name, stripped of the Линия_
 * and монитор_ prefixes, must equal the line's ID. Removal goes from device parameter to line
 * list, axis and series, and then the axes are laid out again. Export snapshots the lines, sorts
 * them longest first and spreads their points over sheets of 65534 rows.
 */
using System.ComponentModel;
using System.Windows.Interop;
using MViewer.LogService;
using MViewer.Классы;
using MViewer.Классы.График;
using Приложение = MViewer.Классы.Приложение;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using OxyPlot;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataPoint = OxyPlot.DataPoint;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using MarkerType = OxyPlot.MarkerType;
using Binding = System.Windows.Data.Binding;

namespace MViewer
{
    public partial class График
    {
        /// <summary>
        /// Number of the Win32 WM_GETMINMAXINFO message, which Windows sends when it needs the
        /// window's size limits, for example while maximizing or resizing; WindowProc watches for
        /// it.
        /// </summary>
        private const int WmGetMinMaxInfo = 0x0024;

        /// <summary>
        /// Cell styles of the workbook being built. They are static, so between saves they still
        /// hold the previous workbook's styles; SavingLinesInXLS replaces all three before any
        /// point is written. This one formats monitor X values as time of day.
        /// </summary>
        private static ICellStyle СolumnStyleWithTime;
        /// <summary>
        /// Used for oscilloscope X cells, where X is a sample number shown without decimals.
        /// </summary>
        private static ICellStyle ColumnStyleWithNum;
        /// <summary>
        /// Used for every Y value cell, shown with five decimals.
        /// </summary>
        private static ICellStyle СolumnStyleWithFloat;

        /// <summary>
        /// Exports oscilloscope lines instead of monitor lines; X values are written as sample
        /// numbers rather than times. The lines take the chosen case's names, as its channel
        /// buttons show them. Nothing is written when there is no current device or oscilloscope.
        /// </summary>
        private void ExportingOscilloscopeLinesToXLSFormat(string pathToFile)
        {
            // Either link may be null; названия is then null, the loop is skipped, and
            // ExportingChartLinesToXLS returns at once on a null list.
            var осциллограф = Приложение.Данные.Текущее_устройство?.Осцилл;
            var названия = осциллограф?.Текущий_кейс?.LineNames;
            for (var i = 0; названия != null && i < Math.Min(названия.Count, осциллограф.Линии_осциллографа.Count); i++)
                осциллограф.Линии_осциллографа[i].Название = названия[i];
            // Passing true makes the X column headed with № and written as plain sample numbers
            // instead of times.
            ExportingChartLinesToXLS(осциллограф?.Линии_осциллографа, pathToFile, true);
        }

        /// <summary>
        /// Dragging starts from the custom title area; 40 is the same value that the constructor
        /// passes to WindowDragRestoreBehavior.Attach.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowDragRestoreBehavior.HandleMouseLeftButtonDown(this, e, 40);
        }

        /// <summary>
        /// Returns the saved time limit from the application settings, or two minutes when the
        /// saved value is zero ticks. The window's chart data gets this value when it is created.
        /// </summary>
        private TimeSpan Ограничение_времени_по_умолчанию()
        {
            var Известное_ограничение = Properties.Settings.Default;
            if (Известное_ограничение != null && Известное_ограничение.Ограничение_времени.Ticks != 0)
            {
                return Известное_ограничение.Ограничение_времени;
            }

            return new TimeSpan(0, 2, 0);
        }

        /// <summary>
        /// Opens the chart help, the same action as F1 in Window_PreviewKeyDown.
        /// </summary>
        private void HelpWindowButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.HotKey.ShowChartHelp();
        }

        /// <summary>
        /// The window handle exists only once SourceInitialized fires, so the message hook is
        /// installed here; the constructor subscribes this handler before Инициализация_окна runs.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            var источник = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            источник?.AddHook(WindowProc);
        }

        /// <summary>
        /// Hook that sees every window message. WM_GETMINMAXINFO is answered from the window's
        /// MinWidth and MinHeight, and setting handled stops WPF's default handling from processing
        /// it further. Every other message passes through with handled left false, so the returned
        /// zero is not used.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmGetMinMaxInfo)
            {
                Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Two-way binding to the window's own Topmost property, so the always-on-top toggle and
        /// the window state follow each other.
        /// </summary>
        private Binding Биндинг_поверх_окон() => new()
        {
            Source = this,
            Path = new PropertyPath(nameof(Topmost)),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };

        /// <summary>
        /// One-way binding from the button list's SelectedIndex through Свойства_Линий_Converter;
        /// it drives whether the line properties panel is enabled, and it reacts as soon as the
        /// selection changes.
        /// </summary>
        private Binding Биндинг_активности_свойств_линии() => new()
        {
            Source = Лист_кнопок_графика,
            Path = new PropertyPath(nameof(Selector.SelectedIndex)),
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            Converter = new Свойства_Линий_Converter()
        };

        /// <summary>
        /// Builds a binding on a named property of the shared chart data. Returns null when no
        /// chart data exists; Привязка_настроек_графика checks for that before it calls this.
        /// </summary>
        private Binding Биндинг_данных_графика(string Свойство, BindingMode режим)
        {
            if (Приложение.Данные.Данные_графика == null)
            {
                return null;
            }

            return new Binding
            {
                Source = Приложение.Данные.Данные_графика,
                Path = new PropertyPath(Свойство),
                Mode = режим,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Binds to a property of the given line object. The source is captured when the binding is
        /// made, so if Текущий_график is later replaced by another object, the binding keeps
        /// following the old one until bindings are set again.
        /// </summary>
        private Binding Биндинг_текущей_линии_графика(string Свойство, BindingMode режим, Классы.График.Класс_выделенная_линия линия) => new()
        {
            Source = линия,
            Path = new PropertyPath(Свойство),
            Mode = режим,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
        
        /// <summary>
        /// Wires the window's controls to the current chart data: the topmost toggle, the button
        /// list's items, the line panel's enabled state, scale reset, the displayed line name, the
        /// time limit and the single-Y-axis switch. Each control is null-checked. Bindings keep the
        /// source objects they were given, so after Приложение.Данные.Данные_графика is replaced
        /// this has to run again.
        /// </summary>
        public void Привязка_настроек_графика()
        {
            if (Поверх_всех_окон != null)
            {
                // The topmost toggle depends only on the window, so it is bound before the
                // chart-data check and still works when no chart data exists.
                BindingOperations.SetBinding(Поверх_всех_окон, ToggleButton.IsCheckedProperty, Биндинг_поверх_окон());
            }

            if (Приложение.Данные.Данные_графика == null)
            {
                return;
            }

            var ЛистКнопокГрафика = Приложение.Данные.Данные_графика.Кнопки_графика;
            if (ЛистКнопокГрафика != null && Лист_кнопок_графика != null)
            {
                // The list shows the ToggleButtons kept in the chart data; Удаление_линии and
                // Удалить_кнопку_и_линию look up the same objects by index in that collection.
                Лист_кнопок_графика.ItemsSource = ЛистКнопокГрафика;
            }

            if (Свойства_линии != null)
            {
                var binding = Биндинг_активности_свойств_линии();
                if (binding != null)
                {
                    BindingOperations.SetBinding(Свойства_линии, IsEnabledProperty, binding);
                }
            }

            if (Кнопка_сброс_масштаба != null)
            {
                BindingOperations.SetBinding(Кнопка_сброс_масштаба, ToggleButton.IsCheckedProperty,
                    Биндинг_данных_графика("Возврат_масштаба", BindingMode.TwoWay));
            }
            
            // The name label is bound only if a current line object exists at this moment;
            // otherwise it stays unbound until this method runs again.
            if (Приложение.Данные.Данные_графика.Текущий_график != null)
            {
                if (Название_кнопки != null)
                {
                    BindingOperations.SetBinding(Название_кнопки, ContentProperty, Биндинг_текущей_линии_графика("Название",
                        BindingMode.OneWay,
                        Приложение.Данные.Данные_графика?.Текущий_график));
                }
            }

            if (Текст_отрезок_времени != null)
            {

                // Two-way, so edits in the time field change Ограничение_времени of the chart data
                // directly.
                BindingOperations.SetBinding(Текст_отрезок_времени, Xceed.Wpf.Toolkit.TimeSpanUpDown.ValueProperty,
                    Биндинг_данных_графика("Ограничение_времени", BindingMode.TwoWay));
            }

            if (Чек_одна_ось_Y != null)
            {
                // Two-way; Обновить_оси reads Одна_ось to choose between one shared axis and one
                // axis per line.
                BindingOperations.SetBinding(Чек_одна_ось_Y, ToggleButton.IsCheckedProperty,
                    Биндинг_данных_графика("Одна_ось", BindingMode.TwoWay));
            }
            
        }

        /// <summary>
        /// Creates fresh chart data with the default time limit first, so that
        /// Привязка_настроек_графика at the end finds it; any previous Данные_графика object is
        /// replaced.
        /// </summary>
        private void Инициализация_окна()
        {
            Приложение.Данные.Данные_графика = new Классы.График.Класс_графика
            {
                Ограничение_времени = Ограничение_времени_по_умолчанию()
            };

            InitializeComponent();
            // Needs the plot control, so it runs only after InitializeComponent has created it.
            MultipleAxesPlotCommands.SetDefaultMultipleAxesCommands(Чарт_график);
            
            if (Ось_X != null)
            {
                // The X axis can't be panned or zoomed to times earlier than DateTime(0);
                // Сбросить_время_начала_и_время_паузы resets the start time to that same zero
                // value.
                Ось_X.AbsoluteMinimum = OxyPlot.Axes.DateTimeAxis.ToDouble(new DateTime(0));
            }

            Привязка_настроек_графика();
        }

        private void Свернуть_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between Normal and Maximized; when the window is minimized neither case matches
        /// and nothing changes.
        /// </summary>
        private void Развернуть_Click(object sender, RoutedEventArgs e)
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

        /// <summary>
        /// Takes a button's parameter off the chart on the device side: it reads the graph index
        /// from the button's Name, finds the device that owns that index, clears the parameter's
        /// continuous-update mark and sets its На_графике flag to false. The line, axis and series
        /// stay; Закрыть_Click uses this when hiding the window.
        /// </summary>
        private static void Убрать_с_графика_линию(ToggleButton кнопка)
        {
            // The rest of the Name after removing Линия_ must parse as a number, e.g. Линия_12
            // gives 12; names that don't parse are skipped.
            if (string.IsNullOrWhiteSpace(кнопка?.Name) || !double.TryParse(кнопка.Name.Replace("Линия_", ""), out var индекс))
            {
                return;
            }


            var параметр = Приложение.Данные.Главное_окно?.Устройство_по_индексу_на_графике(индекс);
            // Stops unless the device found is still in the application's device list, so a device
            // that is no longer listed is not touched.
            if (параметр?.Параметры == null || Приложение.Данные.Устройства == null ||
                Приложение.Данные.Устройства.Count <= 0 ||
                !Приложение.Данные.Устройства.Contains(параметр))
            {
                return;
            }

            // The lambda parameter shadows the outer параметр: here it is each parameter of the
            // device, matched on its own graph index.
            var FoundParameter = параметр.Параметры.FirstOrDefault(параметр =>
                параметр != null && параметр.Индекс_на_графике == индекс);
            if (FoundParameter == null)
            {
                return;
            }

            // The device's continuous-update setting is passed along; the parameter's chart flag
            // is cleared only after this call.
            MainWindow.Убрать_у_параметра_свойство_Непрерывно(FoundParameter, параметр.Непрерывное_обновление);

            FoundParameter.На_графике = false;
        }

        /// <summary>
        /// Closing only hides the window. Each named button is first taken off the chart on the
        /// device side and unchecked, but the buttons and the line list are not removed here, so
        /// the window can be shown again.
        /// </summary>
        private void Закрыть_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Закрыть окно График");

            if (Приложение.Данные.Данные_графика?.Кнопки_графика != null)
            {
                foreach (var кнопка in Приложение.Данные.Данные_графика.Кнопки_графика.Where(кнопка => кнопка != null &&
                             !string.IsNullOrWhiteSpace(кнопка.Name)))
                {
                    Убрать_с_графика_линию(кнопка);
                    кнопка.IsChecked = false;
                }
            }

            Hide();
        }

        /// <summary>
        /// Removes the first LineSeries whose Tag is a boxed double equal to lineIndex; a series
        /// with any other Tag type, such as an int, never matches. Its bindings are cleared before
        /// removal so the detached series stops following its source. Each failure case only logs
        /// an error.
        /// </summary>
        public  void DeleteSelectSeries(double lineIndex)
        {

            // NaN never equals itself, so a NaN index could never match a Tag; it is rejected up
            // front along with infinity.
            if (double.IsNaN(lineIndex) || double.IsInfinity(lineIndex))
            {
                Logger.Error("Не удалось удалить серию");
                
                return;
            }
            
            var colSeries = Чарт_график?.Series;
            if (colSeries is not { Count: > 0 })
            {
                Logger.Error("Не удалось удалить серию");
                
                return;
            }

            var deletedSeries = colSeries.FirstOrDefault(sr =>
            {
                if (sr is not LineSeries { Tag: double index })
                {
                    return false;
                }

                return index == lineIndex;
            });

            if (deletedSeries == null)
            {
                Logger.Error("Не удалось удалить серию");
                
                return;
            }

            BindingOperations.ClearAllBindings(deletedSeries);
            colSeries.Remove(deletedSeries);
        }

        /// <summary>
        /// With separate axes (Одна_ось false) the line's own vertical axis is removed first; with
        /// one shared axis there is none to remove. The series goes next, and the grid settings are
        /// then reapplied to the remaining axes if the grid is on.
        /// </summary>
        private void Удалить_ось_и_серию_линии_монитора(double Индекс_на_графике)
        {
            if (Приложение.Данные.Данные_графика != null && !Приложение.Данные.Данные_графика.Одна_ось)
            {
                var ОсьДляУдаления = Приложение.Данные.Главное_окно?.Ось_по_индексу(Индекс_на_графике);
                if (ОсьДляУдаления != null)
                {
                    Чарт_график?.Axes?.Remove(ОсьДляУдаления);
                }
            }

            DeleteSelectSeries(Индекс_на_графике);
            Обновить_сетку();
        }

        /// <summary>
        /// Removes the line with the given ID and any null entries, under the chart data's line
        /// lock. Lines whose axis distance was greater than the removed one's are moved 30 closer:
        /// with distances 10, 40 and 70 and the middle line removed, the last becomes 40. The list
        /// of lines to shift is built before removal, because the removed line is the reference.
        /// </summary>
        private static void Удалить_линию(List<Класс_линии_графика> линии, double Индекс_на_графике)
        {
            if (линии == null || линии.Count == 0)
            {
                return;
            }

            var ВыбраннаяЛиния = линии.FirstOrDefault(линия => линия != null && линия.ID == Индекс_на_графике);
            var СледующиеЛинии = ВыбраннаяЛиния == null
                ? null
                : линии.Where(линия => линия != null && линия.Дистанция_оси > ВыбраннаяЛиния.Дистанция_оси && линия.ID != Индекс_на_графике).ToList();

            // The ! asserts that chart data exists; callers reach this after reading the line list
            // from it.
            lock (Приложение.Данные.Данные_графика!.Синхронизация_линий)
            {
                линии.RemoveAll(линия => линия == null || линия.ID == Индекс_на_графике);
            }

            // No line had that ID: nothing to shift, though null entries were still removed.
            if (СледующиеЛинии == null)
            {
                return;
            }

            foreach (var линия in СледующиеЛинии)
            {
                if (линия != null)
                {
                    линия.Дистанция_оси -= 30;
                }
            }
        }

        /// <summary>
        /// Reapplies the grid colour and thickness 1 only when the grid is on, which is read from
        /// the menu header: the header says Отключить while the grid is shown. With the grid off or
        /// no header nothing changes.
        /// </summary>
        public void Обновить_сетку()
        {
            Logger.Debug("Обновить сетку");
            var headerObject = Кнопка_сетка?.Header;
            if (headerObject == null || !headerObject.ToString().Contains("Отключить"))
            {
                return;
            }

            Приложение.Данные.Данные_графика?.Привязка_цвета_сетки();
            Установить_толщину_линий_сетки(1);
        }

        /// <summary>
        /// Removes a monitor line while keeping Индекс_линии_на_оси_X, a position in Линии_графика,
        /// on the same line. If the X-axis line is the one removed, or the index points at nothing,
        /// the index becomes -1. Otherwise it is recomputed after removal: with lines [A, B, C], X
        /// on C at 2 and B removed, it becomes 1.
        /// </summary>
        private static void Удалить_линию_графика_монитора(double Индекс_на_графике, double Индекс_параметра_на_графике)
        {
            var линии = Приложение.Данные.Данные_графика?.Линии_графика;
            if (линии == null)
            {
                return;
            }

            var индекс_на_оси_X = Приложение.Данные.Данные_графика!.Индекс_линии_на_оси_X;
            var линия_на_оси_X =
                индекс_на_оси_X >= 0 && индекс_на_оси_X < линии.Count
                    ? линии[индекс_на_оси_X]
                    : null;

            // An index past the end of the list also yields null here and is reset to -1.
            if (индекс_на_оси_X >= 0 &&
                (линия_на_оси_X == null || линия_на_оси_X.ID == Индекс_на_графике))
            {
                Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X = -1;
                линия_на_оси_X = null;
            }

            // The second argument is the parameter's graph index; -1 skips removal from the list.
            if (Индекс_параметра_на_графике != -1)
            {
                Удалить_линию(линии, Индекс_на_графике);
            }

            // Only when the X-axis line survived and its position changed.
            if (линия_на_оси_X != null &&
                линии.IndexOf(линия_на_оси_X) != индекс_на_оси_X)
            {
                Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X =
                    линии.IndexOf(линия_на_оси_X);
            }
        }


        /// <summary>
        /// Removes a button's line through its device parameter: clears the parameter's chart flag,
        /// removes it from the parameters being read, removes the line from the list, removes its
        /// axis and series, and finally sets the parameter's graph index to -1. The index is reset
        /// last because Удалить_линию_графика_монитора receives it and skips list removal when it
        /// is already -1.
        /// </summary>
        private void Удалить_линии_графика(ToggleButton кнопка)
        {
            // Unlike Убрать_с_графика_линию, the name must contain Линия_ before the number is
            // parsed.
            if (кнопка == null ||
                string.IsNullOrWhiteSpace(кнопка.Name) ||
                !кнопка.Name.Contains("Линия_") ||
                !double.TryParse(кнопка.Name.Replace("Линия_", ""), out var Индекс_на_графике))
            {
                return;
            }

            var параметр = Приложение.Данные.Главное_окно?.Устройство_по_индексу_на_графике(Индекс_на_графике);
            if (параметр == null ||
                Приложение.Данные.Устройства == null ||
                Приложение.Данные.Устройства.Count <= 0 ||
                !Приложение.Данные.Устройства.Contains(параметр))
            {
                return;
            }

            var FoundParameter =
                параметр.Параметры?.FirstOrDefault(параметр =>
                    параметр != null && параметр.Индекс_на_графике == Индекс_на_графике);
            if (FoundParameter == null)
            {
                return;
            }

            Logger.Debug($"Удалить линии графика, переменная \"{FoundParameter.Название}\"");

            FoundParameter.На_графике = false;

            Приложение.Данные.Главное_окно?.Убрать_из_считываемых_параметров_находящиеся_на_графике(FoundParameter, параметр);

            Удалить_линию_графика_монитора(Индекс_на_графике, FoundParameter.Индекс_на_графике);

            Удалить_ось_и_серию_линии_монитора(Индекс_на_графике);

            FoundParameter.Индекс_на_графике = -1;
        }

        /// <summary>
        /// Clears a line's stored points and logs it; a null line is ignored.
        /// </summary>
        private static void Очистить_точки_линии(Класс_линии_графика линия)
        {
            if (линия == null)
            {
                return;
            }

            линия.Очистить_точки();
            Logger.Info($"savedPoints линии {линия.Название} очищены");
        }

        /// <summary>
        /// Removes a line that is still in Линии_графика after Удаление_линии, for example when no
        /// listed device owns its index and the device path returned early. The ID is passed as
        /// both indexes, so list removal runs unless the ID is -1; its axis and series follow.
        /// </summary>
        private void Удалить_оставшуюся_линию_кнопки(ToggleButton кнопка)
        {
            var линия = Линия_кнопки_графика(кнопка);
            if (линия == null)
            {
                return;
            }

            Logger.Warn($"Линия графика \"{линия.Название}\" удалена без параметра устройства");
            Удалить_линию_графика_монитора(линия.ID, линия.ID);
            Удалить_ось_и_серию_линии_монитора(линия.ID);
        }

        /// <summary>
        /// Validates the index and hands the button to the device-based removal; indexes out of
        /// range and unnamed buttons do nothing.
        /// </summary>
        private void Удаление_линии(int Индекс_кнопки)
        {
            var кнопки = Приложение.Данные.Данные_графика?.Кнопки_графика;
            if (кнопки == null || Индекс_кнопки < 0 ||
                кнопки.Count <= Индекс_кнопки)
            {
                return;
            }

            var кнопка = кнопки[Индекс_кнопки];
            if (кнопка == null || string.IsNullOrWhiteSpace(кнопка.Name))
            {
                return;
            }

            Logger.Info($"Удалена кнопка графика \"{кнопка.Content}\"");
            Удалить_линии_графика(кнопка);
        }

        /// <summary>
        /// Deletes a button's line through both paths and then removes the button from the chart
        /// data's list. The button is read first so that Удалить_оставшуюся_линию_кнопки can still
        /// find its line if the device path left it behind.
        /// </summary>
        public void Удалить_кнопку_и_линию(int Индекс_кнопки)
        {
            var кнопки = Приложение.Данные.Данные_графика?.Кнопки_графика;
            if (кнопки == null || кнопки.Count <= Индекс_кнопки)
            {
                return;
            }

            var кнопка = Индекс_кнопки >= 0 ? кнопки[Индекс_кнопки] : null;
            Удаление_линии(Индекс_кнопки);
            Удалить_оставшуюся_линию_кнопки(кнопка);
            // Removed last, after both line removals have used the button and its index.
            кнопки.RemoveAt(Индекс_кнопки);
        }

        /// <summary>
        /// Deletes every selected button and its line. Positions are taken from the list,
        /// deduplicated and sorted descending, so each removal leaves the positions still to be
        /// processed unchanged: with selections at 1 and 3, position 3 goes first and 1 still
        /// points at the right button.
        /// </summary>
        private void Удалить_выделенную_линию(object sender)
        {
            Logger.Debug("Удалить выделенную линию");
            if (Приложение.Данные.Данные_графика == null || sender is not ListBox listbox || listbox.SelectedItems.Count == 0)
            {
                return;
            }

            var ВыделенныеИндексы = listbox.SelectedItems.Cast<object>()
                .Select(item => listbox.Items.IndexOf(item))
                .Where(index => index >= 0)
                .Distinct()
                .OrderByDescending(index => index)
                .ToList();

            if (ВыделенныеИндексы.Count == 0)
            {
                return;
            }

            // If a deleted position equals Индекс_линии_на_оси_X, that index is reset to -1 before
            // anything is removed.
            if (ВыделенныеИндексы.Contains(Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X))
            {
                Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X = -1;
            }

            foreach (var index in ВыделенныеИндексы)
            {
                Удалить_кнопку_и_линию(index);
            }

            // The axes are laid out once after all removals rather than once per line.
            Обновить_график_не_во_время_обновления_осей();
        }

        /// <summary>
        /// Lays out the axes again unless the chart data flags an axis update in progress, and logs
        /// errors instead of throwing, so UI handlers can call it freely. With no chart data
        /// nothing runs, because the property pattern fails on null.
        /// </summary>
        public void Обновить_график_не_во_время_обновления_осей()
        {
            try
            {
                if (Приложение.Данные.Данные_графика is { Обновление_осей: false })
                {
                    Обновить_оси();
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Не удалось обновить график не во время обновления осей. Исключение: {e}");
            }
        }

        /// <summary>
        /// Toggles the X-axis line from the selected button: it finds the line whose ID text equals
        /// the button name without its prefixes and stores that line's position, or -1 if that
        /// position was already stored or no line matches. Pressing X twice on the same button
        /// turns the choice on and then off.
        /// </summary>
        private static void Выбрать_линию_на_оси_X(ListBox listbox)
        {
            if (Приложение.Данные.Данные_графика == null)
            {
                return;
            }

            var ВыделеннаяКнопка = listbox.SelectedItem is ToggleButton { Name: var название }
                ? Приложение.Данные.Данные_графика.Линии_графика?.FirstOrDefault(линия => линия != null && линия.ID.ToString() == название.Replace("Линия_", "")
                    .Replace("монитор_", ""))
                : null;

            Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X = ВыделеннаяКнопка != null &&
                                       Приложение.Данные.Данные_графика.Линии_графика.IndexOf(ВыделеннаяКнопка) !=
                                       Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X
                ? Приложение.Данные.Данные_графика.Линии_графика.IndexOf(ВыделеннаяКнопка)
                : -1;
        }

        /// <summary>
        /// Keys on the button list: Delete removes the selected lines, Backspace clears the points
        /// of the first selected line and lays out the axes again, and X toggles that line as the
        /// X-axis source. X first reaches Window_PreviewKeyDown, which turns Y zoom off while the
        /// key is held.
        /// </summary>
        private void Лист_кнопок_графика_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not ListBox listbox || listbox.SelectedItems.Count <= 0 || e == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Delete:
                    Logger.Debug("Кнопка графика Key.Delete");
                    Удалить_выделенную_линию(sender);
                    break;
                case Key.Back:
                    Logger.Debug("Кнопка графика Key.Back");
                    Очистить_точки_линии(Линия_кнопки_графика(listbox.SelectedItem as ToggleButton));
                    Обновить_график_не_во_время_обновления_осей();
                    break;
                case Key.X:
                    Logger.Debug("Кнопка графика Key.X");
                    Выбрать_линию_на_оси_X(listbox);
                    break;
            }
        }

        /// <summary>
        /// Two-way binding from a property of the given line, with an optional converter; null
        /// passes values through unconverted.
        /// </summary>
        private static Binding Биндинг_линии(Классы.График.Класс_линии_графика выбранная_линия, string Свойство, IValueConverter Конвертер) =>
            new()
            {
                Source = выбранная_линия,
                Path = new PropertyPath(Свойство),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = Конвертер
            };

        /// <summary>
        /// Binds the line property controls to the selected line: coefficient, colour, X-axis flag,
        /// absolute value, thickness, and line type through a converter between type and combo
        /// index. A new binding replaces the previous one on each control, so edits then go only to
        /// the newly selected line. Markers are not bound; Выделена_линия_графика sets the points
        /// checkbox by hand.
        /// </summary>
        private void Привязка_линии_графика(Классы.График.Класс_линии_графика выбранная_линия)
        {
            if (выбранная_линия == null)
            {
                return;
            }

            (DependencyObject objParam, DependencyProperty depProperty, string propPath, IValueConverter converter)[] dependencyBindings =
            [
                (Текст_коэффициент, Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty, nameof(Класс_линии_графика.Коэффициент), null),
                (Чек_цвет, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, nameof(Класс_линии_графика.Цвет), null),
                (Чек_на_оси, ToggleButton.IsCheckedProperty, nameof(Класс_линии_графика.На_оси_X), null),
                (Чек_модуль, ToggleButton.IsCheckedProperty, nameof(Класс_линии_графика.Модуль_числа), null),
                (Текст_толщина, Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty, nameof(Класс_линии_графика.Толщина), null),
                (Тип_линии, Selector.SelectedIndexProperty, nameof(Класс_линии_графика.Тип_линии), new Тип_линии_комбо_Converter())
            ];

            foreach (var (objParam, depProperty, propPath, converter) in dependencyBindings)
            {
                BindingOperations.SetBinding(objParam, depProperty,
                    Биндинг_линии(выбранная_линия, propPath, converter));
            }
            
        }

        /// <summary>
        /// Returns the selected item if it is a ToggleButton; with several selected, SelectedItem
        /// is the first one selected.
        /// </summary>
        private ToggleButton Выделенная_кнопка()
        {
            if (Лист_кнопок_графика == null || Лист_кнопок_графика.SelectedIndex < 0 ||
                Лист_кнопок_графика.SelectedItem is not ToggleButton кнопка)
            {
                return null;
            }

            return кнопка;
        }

        /// <summary>
        /// Finds a button's line by comparing the line's ID.ToString() with the Name after removing
        /// Линия_ and монитор_: a button named Линия_7 matches a line whose ID prints as 7. The
        /// comparison is textual, so the name must carry the ID exactly as it prints.
        /// </summary>
        private Класс_линии_графика Линия_кнопки_графика(ToggleButton button)
        {
            if (!string.IsNullOrWhiteSpace(button?.Name))
            {
                var lines = Приложение.Данные.Данные_графика?.Линии_графика;
                if (lines != null)
                {
                    var line = lines.FirstOrDefault(line =>
                        line != null && line.ID.ToString() == button.Name.Replace("Линия_", "")
                            .Replace("монитор_", ""));
                    if (line != null)
                    {
                        return line;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Binds the properties panel to the button's line and sets the points checkbox from the
        /// line's markers, where Circle means points are shown.
        /// </summary>
        private void Выделена_линия_графика(ToggleButton button)
        {
            var line = Линия_кнопки_графика(button);
            if (line == null)
            {
                return;
            }

            Привязка_линии_графика(line);

            if (Чек_точки != null)
            {
                Чек_точки.IsChecked = line.Маркеры == MarkerType.Circle;
            }
        }

        /// <summary>
        /// Copies the selected button's caption into Текущий_график.Название, which the name label
        /// is bound to, then rebinds the panel. It stops early with no selection or no lines; the
        /// log about removed selection is written when there is no current line object or the
        /// button has no content.
        /// </summary>
        private void Лист_кнопок_графика_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("Выбран элемент листа кнопок графика");

            var selectedToggleButton = Выделенная_кнопка();
            if (selectedToggleButton == null || Приложение.Данные.Данные_графика?.Линии_графика is not { Count: > 0 })
            {
                return;
            }

            var Текущий_график = Приложение.Данные.Данные_графика.Текущий_график;
            if (Текущий_график != null && selectedToggleButton.Content != null)
            {
                Текущий_график.Название = selectedToggleButton.Content.ToString();
            }
            else
            {
                Logger.Info("Снято выделение с кнопок графика");
            }

            Выделена_линия_графика(selectedToggleButton);
        }

        /// <summary>
        /// Values whose printed width decides an axis's label space: the line's minimum, maximum
        /// and current value when each is finite, then 0, so any non-null line yields at least one
        /// value even if all three are NaN. A null line yields nothing.
        /// </summary>
        private static IEnumerable<double> Значения_для_оценки_ширины_оси(
            Классы.График.Класс_линии_графика линия)
        {
            if (линия == null)
            {
                yield break;
            }

            if (!double.IsNaN(линия.Мин) && !double.IsInfinity(линия.Мин))
            {
                yield return линия.Мин;
            }

            if (!double.IsNaN(линия.Макс) && !double.IsInfinity(линия.Макс))
            {
                yield return линия.Макс;
            }

            if (!double.IsNaN(линия.Текущее) && !double.IsInfinity(линия.Текущее))
            {
                yield return линия.Текущее;
            }

            yield return 0;
        }

        /// <summary>
        /// Formats a value the way the axis labels do: with the axis StringFormat if one is set,
        /// otherwise G6 in the current culture (1234567.8 gives 1.23457E+06). A format string that
        /// .NET rejects falls back to G6 instead of throwing.
        /// </summary>
        private static string Форматированное_значение_оси(OxyPlot.Wpf.Axis ось, double значение)
        {
            if (ось == null)
            {
                return значение.ToString("G6", CultureInfo.CurrentCulture);
            }

            try
            {
                return string.IsNullOrWhiteSpace(ось.StringFormat)
                    ? значение.ToString("G6", CultureInfo.CurrentCulture)
                    : значение.ToString(ось.StringFormat, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return значение.ToString("G6", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Measures each candidate value as 12-unit Segoe UI text at the window's DPI and returns
        /// the widest width in device-independent units; the brush is required by FormattedText but
        /// does not change the width. A null line gives 0.
        /// </summary>
        private double Ширина_подписей_оси(OxyPlot.Wpf.Axis ось, Классы.График.Класс_линии_графика линия)
        {
            var pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var typeface = new Typeface("Segoe UI");
            double maxWidth = 0;
            foreach (var value in Значения_для_оценки_ширины_оси(линия))
            {
                var text = new FormattedText(
                    Форматированное_значение_оси(ось, value),
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    12,
                    Brushes.White,
                    pixelsPerDip);

                maxWidth = Math.Max(maxWidth, text.WidthIncludingTrailingWhitespace);
            }

            return maxWidth;
        }

        /// <summary>
        /// Horizontal space for one vertical axis: label width plus 24 for the label frame, clamped
        /// to 30..140. A label 50 wide gives a step of 74; a very short label gives 30, a very long
        /// one 140.
        /// </summary>
        private double Шаг_вертикальной_оси(OxyPlot.Wpf.Axis ось, Классы.График.Класс_линии_графика линия)
        {
            var ЗапасДляРамкиПодписейОси = Ширина_подписей_оси(ось, линия) + 24;

            return Math.Max(30, Math.Min(140, ЗапасДляРамкиПодписейОси));
        }

        /// <summary>
        /// Lays out the vertical axes under ChartLockObject. With one shared axis it just places
        /// the Y axis at distance 10. Otherwise it removes per-line axes whose lines are gone or
        /// marked removed, then places each remaining line's axis side by side from 10, each one
        /// shifted by the step of the axis before it, and stores the distance on the line. Example:
        /// steps 74 and 60 give distances 10, 84 and 144.
        /// </summary>
        public void Обновить_оси()
        {
            lock (ChartLockObject)
            {
                var lines = Приложение.Данные.Данные_графика?.Линии_графика;
                var colAxes = Чарт_график?.Axes;
                if (lines == null || colAxes == null)
                {
                    return;
                }

                if (Приложение.Данные.Данные_графика.Одна_ось)
                {
                    var yAxe = colAxes.FirstOrDefault(ось => ось?.Key == "Ось_Y") as LinearAxis;
                    if (yAxe != null)
                    {
                        yAxe.PositionAtZeroCrossing = false;
                        yAxe.AxisDistance = 10;
                    }

                    Чарт_график.InvalidatePlot(true);
                    return;
                }

                // Lines whose distance is 0 or less go last; ties are ordered by ID so the layout
                // stays stable from call to call.
                var orderedLines = lines
                    .Where(l => l is { Ось_удалена: false })
                    .OrderBy(l => l.Дистанция_оси <= 0 ? double.MaxValue : l.Дистанция_оси)
                    .ThenBy(l => l.ID)
                    .ToList();
                var активные_ключи_осей = new HashSet<string>(orderedLines.Select(l => "Ось_" + l.ID));

                // Only per-line axes are candidates: keys starting with Ось_ other than the fixed
                // Ось_X and Ось_Y. ToList is needed because the collection is changed inside the
                // loop.
                foreach (var ось in colAxes
                             .Where(ось => ось?.Key != null && ось.Key.StartsWith("Ось_") &&
                                           ось.Key != "Ось_X" && ось.Key != "Ось_Y" &&
                                           !активные_ключи_осей.Contains(ось.Key))
                             .ToList())
                {
                    colAxes.Remove(ось);
                }

                var дистанция_оси = 10d;
                foreach (var линия in orderedLines)
                {
                    var ось = colAxes.FirstOrDefault(ось => ось?.Key == "Ось_" + линия.ID) as LinearAxis;
                    if (ось != null)
                    {
                        ось.PositionAtZeroCrossing = false;
                        линия.Дистанция_оси = дистанция_оси;
                        // A binding on AxisDistance keeps control of the axis; only an unbound
                        // axis gets the value set directly.
                        if (BindingOperations.GetBindingExpression(ось, OxyPlot.Wpf.Axis.AxisDistanceProperty) ==
                            null)
                        {
                            ось.AxisDistance = линия.Дистанция_оси;
                        }

                        // The offset grows only for lines that actually have an axis, so lines
                        // without one leave no gap.
                        дистанция_оси += Шаг_вертикальной_оси(ось, линия);
                    }
                }

                // true makes OxyPlot update the data as well as redraw.
                Чарт_график.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Both image formats render at 1600×900; the background colour is the only difference,
        /// white for BMP and transparent for PNG.
        /// </summary>
        private OxyPlot.Wpf.PngExporter CreateNewPngExporter(OxyColor color) => new()
        {
            Width = 1600,
            Height = 900,
            Background = color
        };

        /// <summary>
        /// Bold 11 pt Arial for header cells; every call creates a new font in the workbook.
        /// </summary>
        private static IFont CreateColumnHeaderFont(HSSFWorkbook workBook)
        {
            var font = workBook?.CreateFont();
            if (font == null)
            {
                return null;
            }

            font.FontHeightInPoints = 11;
            font.FontName = "Arial";
            font.IsBold = true;
            return font;
        }

        /// <summary>
        /// Centres one header cell and gives it the bold header font; a new style is created for
        /// each header cell.
        /// </summary>
        private static void ChangeStyleOfColumnHeader(HSSFSheet sheet, HSSFWorkbook workBook, int i, int columnIndex, ICell cell)
        {
            var style = workBook?.CreateCellStyle();
            if (style == null || cell == null)
            {
                return;
            }

            style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            var font = CreateColumnHeaderFont(workBook);
            style.SetFont(font);
            cell.CellStyle = style;
        }

        /// <summary>
        /// Writes the two headers of a line's column pair in row 0, № or Время over X and the line
        /// name over Y, and freezes the first row so it stays visible while scrolling. Row 0 must
        /// already exist, which PackingPoints ensures by calling AddRowsInSheet first; otherwise
        /// nothing is written.
        /// </summary>
        private static void WriteColumnHeader(HSSFSheet sheet, HSSFWorkbook workBook, string columnName, int columnIndex, bool isOscilloscope)
        {
            var row = sheet.GetRow(0);
            if (row == null)
            {
                return;
            }

            row.CreateCell(columnIndex)?.SetCellValue(isOscilloscope ? "№" : "Время");
            row.CreateCell(columnIndex + 1)?.SetCellValue(columnName);
            // Called once per line, but every call sets the same one-row freeze.
            sheet.CreateFreezePane(0, 1, 0, 1);

            for (var i = 0; i < 2; i++)
            {
                ChangeStyleOfColumnHeader(sheet, workBook, i, columnIndex, row.GetCell(columnIndex + i));
            }
        }

        /// <summary>
        /// Creates the missing rows 0..countRows-1 and keeps existing ones, so lines share rows: a
        /// second, shorter line writes into rows the first line created.
        /// </summary>
        private static void AddRowsInSheet(HSSFSheet sheet, int countRows)
        {
            for (var i = 0; i < countRows; i++)
            {
                if (sheet.GetRow(i) == null)
                {
                    sheet.CreateRow(i);
                }
            }
        }

        /// <summary>
        /// Builds a cell style from an Excel number format, right-aligned unless centring is asked
        /// for; returns null if the workbook fails to create either part.
        /// </summary>
        private static ICellStyle CreateColumnStyle(HSSFWorkbook workBook, string displayedFormat, bool AlignCenter = false)
        {
            var style = workBook?.CreateCellStyle();
            if (style == null)
            {
                return null;
            }

            var dataFormat = workBook.CreateDataFormat();
            if (dataFormat == null)
            {
                return null;
            }

            style.DataFormat = dataFormat.GetFormat(displayedFormat);
            style.Alignment = AlignCenter ? NPOI.SS.UserModel.HorizontalAlignment.Center : NPOI.SS.UserModel.HorizontalAlignment.Right;
            return style;
        }

        /// <summary>
        /// Creates the cell at that column and applies the style; a null row gives null, which
        /// callers skip through ?.
        /// </summary>
        private static ICell CreateCell(IRow row, HSSFWorkbook workbook, int columnIndex, ICellStyle style)
        {
            var cell = row?.CreateCell(columnIndex);
            if (cell == null)
            {
                return null;
            }

            cell.CellStyle = style;
            return cell;
        }

        /// <summary>
        /// Writes one point as an X cell and a Y cell. Oscilloscope X values are written as sample
        /// numbers; monitor X values are OxyPlot date doubles turned back into DateTime and moved
        /// 2000 years forward. A time counted from DateTime(0), the value the start time is reset
        /// to, lies before the earliest date an Excel date cell can hold, and the shift brings it
        /// into range; the cell format shows only the time of day.
        /// </summary>
        private static void WritePointOnSheet(IRow row, HSSFWorkbook workbook, DataPoint point, int columnIndex, bool isOscilloscope)
        {
            if (isOscilloscope)
            {
                CreateCell(row, workbook, columnIndex, ColumnStyleWithNum)?.SetCellValue(point.X);
            }
            else
            {
                var time = OxyPlot.Axes.DateTimeAxis.ToDateTime(point.X).AddYears(2000);
                CreateCell(row, workbook, columnIndex, СolumnStyleWithTime)?.SetCellValue(time);
            }

            CreateCell(row, workbook, columnIndex + 1, СolumnStyleWithFloat)?.SetCellValue(point.Y);
        }

        /// <summary>
        /// Writes one line's points into its column pair of a sheet, data from row 1 under the
        /// header. Returns false for an empty list or a blank name, and PackingLinesInXLS then
        /// reports the whole save as failed even though other lines were written.
        /// </summary>
        private static bool PackingPoints(HSSFSheet sheet, HSSFWorkbook workBook, string ColumnName, int columnIndex, List<DataPoint> points, bool isOscilloscope)
        {
            if (points == null || points.Count == 0 || string.IsNullOrWhiteSpace(ColumnName))
            {
                return false;
            }

            // The extra row is the header.
            AddRowsInSheet(sheet, points.Count + 1);
            WriteColumnHeader(sheet, workBook, ColumnName, columnIndex, isOscilloscope);

            for (var i = 0; i < points.Count; i++)
            {
                WritePointOnSheet(sheet.GetRow(i + 1), workBook, points[i], columnIndex, isOscilloscope);
            }

            return true;
        }

        /// <summary>
        /// Returns the part of a line's points for one sheet: with 65534 per sheet, sheet 1 of a
        /// 70000-point line gets indexes 65534..69999, which is 4466 points. Returns null when the
        /// line has no points on that sheet, which makes the caller skip it rather than report
        /// failure.
        /// </summary>
        private static List<DataPoint> SavedPoints(List<DataPoint> linePoints, int sheetNumber, int maximumOfLinesPerSheet)
        {
            if (linePoints == null)
            {
                return null;
            }

            var firstIndex = sheetNumber * maximumOfLinesPerSheet;
            if (firstIndex < linePoints.Count)
            {
                return linePoints.GetRange(firstIndex, Math.Min(maximumOfLinesPerSheet, linePoints.Count - firstIndex));
            }

            return null;
        }

        /// <summary>
        /// Fills countOfSheets sheets named Лист 1, Лист 2 and so on. Line i always uses columns 2i
        /// and 2i+1, so a line that ends early leaves its columns empty on later sheets.
        /// chartIsSave starts true and only a rejected point list turns it false. Columns are
        /// auto-sized and widened by 512, which NPOI counts in 1/256 of a character, that is two
        /// characters.
        /// </summary>
        private static void PackingLinesInXLS(out bool chartIsSave, int countOfSheets, HSSFWorkbook workBook, List<Класс_линии_графика> linesWithDots, int maximumOfLinesPerSheet, bool isOscilloscope)
        {
            chartIsSave = true;
            if (workBook == null || linesWithDots == null)
            {
                return;
            }

            for (var sheetNumber = 0; sheetNumber < countOfSheets; sheetNumber++)
            {
                var sheet = (HSSFSheet)workBook.CreateSheet("Лист " + (sheetNumber + 1));

                for (var lineIndex = 0; lineIndex < linesWithDots.Count; lineIndex++)
                {
                    var points = SavedPoints(linesWithDots[lineIndex]?.Точки, sheetNumber, maximumOfLinesPerSheet);
                    if (points == null)
                    {
                        continue;
                    }

                    if (!PackingPoints(sheet, workBook, linesWithDots[lineIndex]?.Название, lineIndex * 2, points, isOscilloscope))
                    {
                        chartIsSave = false;
                    }
                }

                for (var column = 0; column < linesWithDots.Count * 2; column++)
                {
                    sheet.AutoSizeColumn(column);
                    sheet.SetColumnWidth(column, sheet.GetColumnWidth(column) + 512);
                }
            }
        }

        /// <summary>
        /// Ceiling division: 130000 values at 65534 per sheet give one full sheet plus a remainder,
        /// so 2 sheets; 0 values give 0 sheets.
        /// </summary>
        private static int GetCountSheetsWithValues(int countValues, int maximumOfLinesPerSheet)
        {
            var countSheets = countValues / maximumOfLinesPerSheet;
            if (countValues % maximumOfLinesPerSheet != 0)
            {
                countSheets++;
            }

            return countSheets;
        }

        /// <summary>
        /// Builds the whole workbook and writes it to the open stream. The list must be non-empty
        /// and sorted longest first, because the first line's point count decides how many sheets
        /// are made. The static styles are replaced with ones from this workbook before any point
        /// is written; the result stays false if the first line has no points.
        /// </summary>
        private static void SavingLinesInXLS(out bool chartIsSave, FileStream fileStream, List<Класс_линии_графика> linesWithDots, bool isOscilloscope)
        {
            chartIsSave = false;
            var longestPoints = linesWithDots[0]?.Точки;
            if (longestPoints == null)
            {
                return;
            }

            var workBook = new HSSFWorkbook();
            СolumnStyleWithTime = CreateColumnStyle(workBook, "HH:mm:ss.000");
            ColumnStyleWithNum = CreateColumnStyle(workBook, "#", true);
            СolumnStyleWithFloat = CreateColumnStyle(workBook, "0.00000", true);

            // 65534 data rows plus the header fill 65535 of the 65536 rows an XLS sheet can hold.
            var countOfSheets = GetCountSheetsWithValues(longestPoints.Count, 65534);
            PackingLinesInXLS(out chartIsSave, countOfSheets, workBook, linesWithDots, 65534, isOscilloscope);
            workBook.Write(fileStream);
        }

        /// <summary>
        /// Reports the export result in the log and in a message box; the failure box is owned by
        /// this window, the success box has no owner.
        /// </summary>
        private void Выводы_по_экспорту_графика_в_Excel(bool График_сохранён)
        {
            if (График_сохранён)
            {
                Logger.Info("График экспортирован в Excel");
                MessageBox.Show("График успешно сохранён", "График", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            Logger.Warn("Не удалось экспортировать график в Excel");
            MessageBox.Show(this, "Не удалось сохранить график", "График", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Iterates a list made by ToList, so changes to the caller's list during this pass do not
        /// affect it. Each non-null line becomes a new line object with only the name and the
        /// points returned by Снимок_точек; lines with no points are dropped. A null list gives
        /// null.
        /// </summary>
        private static List<Класс_линии_графика> Снимки_линий_для_экспорта(List<Класс_линии_графика> lines) => lines?.ToList()
            .Where(line => line != null)
            .Select(line => new Класс_линии_графика
            {
                Название = line.Название,
                Точки = line.Снимок_точек()
            })
            .Where(line => line.Точки.Count > 0)
            .ToList();

        /// <summary>
        /// Snapshots the lines, deletes an existing file, sorts the snapshots by point count
        /// descending, writes the workbook and reports the result. With nothing to export or no
        /// path it returns without any message.
        /// </summary>
        private void ExportingChartLinesToXLS(List<Класс_линии_графика> lines, string pathToFile, bool isOscilloscope = false)
        {
            Logger.Debug("Экспорт линий графика в Excel");

            if (lines == null || lines.Count <= 0 || string.IsNullOrWhiteSpace(pathToFile))
            {
                return;
            }

            var snapshotLines = Снимки_линий_для_экспорта(lines);
            if (snapshotLines == null || snapshotLines.Count == 0)
            {
                return;
            }

            // If another program holds the file, File.Delete throws; when called through SaveChart
            // the exception is caught and logged.
            if (File.Exists(pathToFile))
            {
                File.Delete(pathToFile);
            }

            // Longest first, because SavingLinesInXLS takes the sheet count from the first line.
            snapshotLines = snapshotLines.OrderByDescending(line => line?.Точки?.Count)
                    .ToList();

            using var fileStream = new FileStream(pathToFile, FileMode.Create, FileAccess.Write);

            SavingLinesInXLS(out var графикСохранен, fileStream, snapshotLines, isOscilloscope);

            // The using declaration would dispose the stream only when the method ends; closing it
            // here releases the file before the message box is shown.
            fileStream.Close();

            Выводы_по_экспорту_графика_в_Excel(графикСохранен);
        }

        /// <summary>
        /// Chooses the XLS source: the oscilloscope lines, or the monitor's Линии_графика exported
        /// with time X values.
        /// </summary>
        private void SaveGraphToXLS(string pathToFile, bool isOscilloscope)
        {
            if (string.IsNullOrWhiteSpace(pathToFile))
            {
                return;
            }

            if (isOscilloscope)
            {
                ExportingOscilloscopeLinesToXLSFormat(pathToFile);
                return;
            }

            ExportingChartLinesToXLS(Приложение.Данные.Данные_графика?.Линии_графика, pathToFile, false);
        }

        /// <summary>
        /// Renders the model at 1600×900 on white and encodes it as BMP. The file is created only
        /// after rendering returned a bitmap, so a null bitmap leaves no empty file.
        /// </summary>
        private void SaveGraphToBMP(PlotModel Модель_графика, string pathToFile)
        {
            if (string.IsNullOrWhiteSpace(pathToFile))
            {
                return;
            }

            var pngExporter = CreateNewPngExporter(OxyColors.White);
            if (pngExporter == null)
            {
                return;
            }

            var source = pngExporter.ExportToBitmap(Модель_графика);
            if (source == null)
            {
                return;
            }

            using var stream = new FileStream(pathToFile, FileMode.Create);
            var encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(stream);
            
            Logger.Info("График сохранён в bmp");
        }

        /// <summary>
        /// Writes a PNG with a transparent background straight to the chosen path.
        /// </summary>
        private void SaveGraphToPNG(PlotModel plotModel, string pathToFile)
        {
            var pngExporter = CreateNewPngExporter(OxyColors.Transparent);
            pngExporter.ExportToFile(plotModel, pathToFile);
            Logger.Info("График сохранён в png");
        }

        /// <summary>
        /// The filter order fixes FilterIndex: 1 is BMP, 2 is PNG, 3 is XLS, and
        /// ShowGraphSavingDialog switches on those numbers, so reordering the filter means changing
        /// that switch too.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog NewGraphSavingDialog() => new()
        {
            Title = "Сохранить график",
            Filter = "*.bmp|*.bmp;|*.png|*.png;|*.xls|*.xls",
            AddExtension = true,
            FileName = ""
        };

        /// <summary>
        /// Shows the Windows Forms save dialog and dispatches on the chosen filter; cancelling
        /// returns without saving.
        /// </summary>
        private void ShowGraphSavingDialog(Plot Выбранный_график, bool isOscilloscope)
        {
            using var saveGraphDialog = NewGraphSavingDialog();
            
            if (saveGraphDialog == null || saveGraphDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            
            switch (saveGraphDialog.FilterIndex)
            {
                case 1:
                    SaveGraphToBMP(Выбранный_график?.ActualModel, saveGraphDialog.FileName);
                    break;
                case 2:
                    SaveGraphToPNG(Выбранный_график?.ActualModel, saveGraphDialog.FileName);
                    break;
                case 3:
                    SaveGraphToXLS(saveGraphDialog.FileName, isOscilloscope);
                    break;
            }
        }

        /// <summary>
        /// Colours the text of the first axis, which this window treats as the X axis, and the
        /// legend. SaveChart paints them black so they show on the white or transparent image, and
        /// white again afterwards.
        /// </summary>
        private static void Заливка_оси_Х_и_легенды(Plot Выбранный_график, System.Windows.Media.Color цвет)
        {
            var colAxes = Выбранный_график?.Axes;
            if (colAxes == null)
            {
                return;
            }

            if (colAxes.Count > 0 && colAxes[0] != null)
            {
                colAxes[0].TextColor = цвет;
            }

            Выбранный_график.LegendTextColor = цвет;
        }

        /// <summary>
        /// Switches axis and legend text to black for the export and back to white afterwards.
        /// Exceptions while saving are caught and logged before the restore, so the white text is
        /// put back even when saving fails.
        /// </summary>
        public void SaveChart(ref Plot selectedChart, bool isOscilloscope)
        {
            if (selectedChart == null)
            {
                return;
            }

            Logger.Debug("Сохранить график");

            try
            {
                Заливка_оси_Х_и_легенды(selectedChart, Colors.Black);

                ShowGraphSavingDialog(selectedChart, isOscilloscope);
            }
            catch (Exception e)
            {
                Logger.Error($"Ошибка сохранения графика: {e}");
            }

            Заливка_оси_Х_и_легенды(selectedChart, Colors.White);
        }

        private void Кнопка_сохранить_Click(object sender, RoutedEventArgs e)
        {
            // Saves the monitor chart; false selects time-based X values for an XLS export.
            SaveChart(ref Чарт_график, false);
        }

        /// <summary>
        /// Double-clicking the title label toggles maximize; from Minimized it goes to Maximized.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Resets only the first axis of the rendered model, leaving the vertical axes' ranges as
        /// they are.
        /// </summary>
        private void Сбросить_ось_Х()
        {
            var colAxes = Чарт_график?.ActualModel?.Axes;
            if (colAxes is { Count: > 0 })
            {
                colAxes[0]?.Reset();
            }
        }

        /// <summary>
        /// Outside a clear-all every axis is reset. During Команда_очистить_всё, which sets
        /// Очистка_графиков, only the X axis is reset, so the vertical axes keep their current
        /// ranges. Missing chart data also leads to a full reset.
        /// </summary>
        private void Сбросить_оси()
        {
            if (Приложение.Данные.Данные_графика == null || !Приложение.Данные.Данные_графика.Очистка_графиков)
            {
                Чарт_график?.ResetAllAxes();
                return;
            }

            Сбросить_ось_Х();
        }

        /// <summary>
        /// Sets the start and pause times to DateTime(0), the same zero value used for the X axis
        /// minimum.
        /// </summary>
        private static void Сбросить_время_начала_и_время_паузы()
        {
            if (Приложение.Данные.Данные_графика == null)
            {
                return;
            }

            Приложение.Данные.Данные_графика.Время_начала = new DateTime(0);
            Приложение.Данные.Данные_графика.Время_паузы = new DateTime(0);
        }

        /// <summary>
        /// Resets the axes and then lays them out again; does nothing without chart data or a plot
        /// control.
        /// </summary>
        private void Обновить_масштаб()
        {
            if (Приложение.Данные.Данные_графика == null || Чарт_график == null)
            {
                return;
            }
            
            Logger.Debug("Обновить масштаб графика");
            
            Сбросить_оси();
            Обновить_график_не_во_время_обновления_осей();
        }
        
        /// <summary>
        /// Empties every line's points, zeroes its minimum, maximum and current value, and clears
        /// its pause flag. Only the flag changes here; the main window is not asked to resume the
        /// line, as Изменить_паузу_линии does.
        /// </summary>
        private static void Очистить_линии_графика()
        {
            var lines = Приложение.Данные.Данные_графика?.Линии_графика;
            if (lines == null)
            {
                return;
            }

            foreach (var line in lines.Where(линия => линия != null))
            {
                line.Очистить_точки();
                line.Мин = 0;
                line.Макс = 0;
                line.Текущее = 0;
                line.На_паузе = false;
            }
        }

        private void Кнопка_очистить_всё_Click(object sender, RoutedEventArgs e)
        {
            Команда_очистить_всё();
        }

        /// <summary>
        /// Applies the thickness to the major and minor grid lines of the first two axes; negative
        /// values are ignored and 0 hides the lines.
        /// </summary>
        private void Установить_толщину_линий_сетки(int толщина)
        {
            if (толщина < 0 || Чарт_график?.Axes == null)
            {
                return;
            }

            Logger.Debug($"Установить толщину линий сетки графика {толщина}");
            for (var i = 0; i < 2; i++)
            {
                if (i >= Чарт_график.Axes.Count)
                {
                    continue;
                }

                var ось = Чарт_график.Axes[i];
                if (ось == null)
                {
                    continue;
                }

                ось.MajorGridlineThickness = толщина;   
                ось.MinorGridlineThickness = толщина;
            }
        }

        /// <summary>
        /// The header text records the grid state, beginning with Отключить while on and Включить
        /// while off; Кнопка_сетка_Click and Обновить_сетку read it back.
        /// </summary>
        private void Включить_отключить_сетку(bool включить)
        {
            Установить_толщину_линий_сетки(включить ? 1 : 0);
            Кнопка_сетка.Header = (включить ? "Отключить" : "Включить") + " сетку графика";
            Logger.Info("Сетка графика " + (включить ? "включена" : "отключена"));
        }

        /// <summary>
        /// Turns the grid on when the header offers Включить, reapplying the grid colour first; any
        /// other header text turns it off.
        /// </summary>
        private void Кнопка_сетка_Click(object sender, RoutedEventArgs e)
        {
            if (Кнопка_сетка?.Header == null)
            {
                return;
            }
            
            if (Кнопка_сетка.Header.ToString().Contains("Включить"))
            {
                Приложение.Данные.Данные_графика?.Привязка_цвета_сетки();
                Включить_отключить_сетку(true);
                return;
            }
            
            Включить_отключить_сетку(false);
        }

        /// <summary>
        /// Sets the marker type on the selected button's line: Circle shows the points, None hides
        /// them.
        /// </summary>
        private void Включить_выключить_маркеры_линии(MarkerType Маркеры)
        {
            var button = Выделенная_кнопка();
            if (button == null)
            {
                return;
            }

            var линия = Линия_кнопки_графика(button);
            if (линия == null)
            {
                return;
            }

            линия.Маркеры = Маркеры;
            Logger.Info("Маркеры линии графика \"" + button.Content + "\" " + (Маркеры == MarkerType.Circle ? "включены" : "отключены"));
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Включить_выключить_маркеры_линии(MarkerType.Circle);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Включить_выключить_маркеры_линии(MarkerType.None);
        }

        /// <summary>
        /// A null axis is ignored.
        /// </summary>
        private static void ВКЛ_ВЫКЛ_масштабирование_оси(OxyPlot.Wpf.Axis ось, bool Включить)
        {
            if (ось != null)
            {
                ось.IsZoomEnabled = Включить;
            }
        }

        /// <summary>
        /// X zoom is set on the first axis only, then the axes are laid out again.
        /// </summary>
        private void ВКЛ_ВЫКЛ_Масштабирование_X(bool Включить)
        {
            var colAxes = Чарт_график?.Axes;
            if (colAxes == null || colAxes.Count == 0)
            {
                return;
            }

            ВКЛ_ВЫКЛ_масштабирование_оси(colAxes[0], Включить);
            Обновить_график_не_во_время_обновления_осей();
            Logger.Info("Масштабирование графика по оси X " + (Включить ? "включено" : "отключено"));
        }

        private void Масштабирование_X_Checked(object sender, RoutedEventArgs e)
        {
            ВКЛ_ВЫКЛ_Масштабирование_X(true);
        }

        private void Масштабирование_X_Unchecked(object sender, RoutedEventArgs e)
        {
            ВКЛ_ВЫКЛ_Масштабирование_X(false);
        }

        /// <summary>
        /// Y zoom covers every axis from index 1 on, so all per-line vertical axes change together.
        /// </summary>
        private void ВКЛ_ВЫКЛ_Масштабирование_Y(bool Включить)
        {
            var colAxes = Чарт_график?.Axes;
            if (colAxes == null || colAxes.Count <= 1)
            {
                return;
            }

            for (var i = 1; i < colAxes.Count; i++)
            {
                ВКЛ_ВЫКЛ_масштабирование_оси(colAxes[i], Включить);
            }

            Обновить_график_не_во_время_обновления_осей();
            Logger.Info("Масштабирование графика по оси Y " + (Включить ? "включено" : "отключено"));
        }

        private void Масштабирование_Y_Unchecked(object sender, RoutedEventArgs e)
        {
            ВКЛ_ВЫКЛ_Масштабирование_Y(false);
        }

        private void Масштабирование_Y_Checked(object sender, RoutedEventArgs e)
        {
            ВКЛ_ВЫКЛ_Масштабирование_Y(true);
        }

        /// <summary>
        /// True when any list item is a checked ToggleButton; non-button items are skipped.
        /// </summary>
        private bool Есть_активные_кнопки_графика()
        {
            if (Лист_кнопок_графика?.Items == null)
            {
                return false;
            }

            foreach (var item in Лист_кнопок_графика.Items)
            {
                if (item is not ToggleButton button)
                {
                    continue;
                }

                if (button.IsChecked == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A lazy query over the selection; it is evaluated when iterated, so it reflects the
        /// selection at that moment.
        /// </summary>
        private IEnumerable<ToggleButton> Выбранные_кнопки_графика()
        {
            var selectedItems = Лист_кнопок_графика?.SelectedItems;
            if (selectedItems == null)
            {
                return Enumerable.Empty<ToggleButton>();
            }

            return selectedItems.Cast<object>().OfType<ToggleButton>();
        }

        /// <summary>
        /// A lazy query over all list items, evaluated when iterated; non-button items are left
        /// out.
        /// </summary>
        private IEnumerable<ToggleButton> Все_кнопки_графика()
        {
            var items = Лист_кнопок_графика?.Items;
            if (items == null)
            {
                return Enumerable.Empty<ToggleButton>();
            }

            return items.Cast<object>().OfType<ToggleButton>();
        }

        /// <summary>
        /// Paused buttons are drawn at 60% opacity, active ones at full opacity.
        /// </summary>
        private static void Обновить_вид_паузы(ToggleButton button, bool наПаузе)
        {
            if (button == null)
            {
                return;
            }

            button.Opacity = наПаузе ? 0.6 : 1.0;
        }

        /// <summary>
        /// Pauses or resumes each checked button's line through the main window; unchecked buttons
        /// and buttons without a line are skipped. A line counts only when the main window reports
        /// success, and then its button look and pause checkbox are updated. The axes are laid out
        /// once at the end if at least one line changed, and the result tells the caller which
        /// message to log.
        /// </summary>
        private bool Изменить_паузу_линий(IEnumerable<ToggleButton> кнопки, bool поставитьНаПаузу)
        {
            if (кнопки == null || Приложение.Данные.Главное_окно == null)
            {
                return false;
            }

            var ИзмененоХоть_одно = false;
            foreach (var кнопка in кнопки.Where(кнопка => кнопка?.IsChecked == true))
            {
                var линия = Линия_кнопки_графика(кнопка);
                if (линия == null)
                {
                    continue;
                }

                var Успех = поставитьНаПаузу
                    ? Приложение.Данные.Главное_окно.Приостановить_линию_графика(линия)
                    : Приложение.Данные.Главное_окно.Возобновить_линию_графика(линия);

                if (Успех)
                {
                    Обновить_вид_паузы(кнопка, поставитьНаПаузу);
                    Обновить_переключатель_паузы(кнопка);
                    ИзмененоХоть_одно = true;
                }
            }

            if (ИзмененоХоть_одно)
            {
                Обновить_график_не_во_время_обновления_осей();
            }

            return ИзмененоХоть_одно;
        }

        /// <summary>
        /// Single-button variant for a line's own pause checkbox. Unlike the batch version it does
        /// not require the button to be checked and does not update the checkbox, which is already
        /// the source of the change.
        /// </summary>
        private bool Изменить_паузу_линии(ToggleButton кнопка, bool поставитьНаПаузу)
        {
            if (кнопка == null || Приложение.Данные.Главное_окно == null)
            {
                return false;
            }

            var линия = Линия_кнопки_графика(кнопка);
            if (линия == null)
            {
                return false;
            }

            var Успех = поставитьНаПаузу
                ? Приложение.Данные.Главное_окно.Приостановить_линию_графика(линия)
                : Приложение.Данные.Главное_окно.Возобновить_линию_графика(линия);

            if (!Успех)
            {
                return false;
            }

            Обновить_вид_паузы(кнопка, поставитьНаПаузу);
            Обновить_график_не_во_время_обновления_осей();
            return true;
        }

        /// <summary>
        /// Logs the success text when at least one line was paused and the failure text otherwise,
        /// including when no line was eligible.
        /// </summary>
        private void Команда_пауза_для_кнопок(
            IEnumerable<ToggleButton> кнопки,
            string сообщениеОбУспехе,
            string сообщениеОбОшибке)
        {
            if (Изменить_паузу_линий(кнопки, true))
            {
                Logger.Info(сообщениеОбУспехе);
            }
            else
            {
                Logger.Info(сообщениеОбОшибке);
            }
        }

        /// <summary>
        /// Same as Команда_пауза_для_кнопок, but resumes the lines.
        /// </summary>
        private void Команда_возобновить_для_кнопок(
            IEnumerable<ToggleButton> кнопки,
            string сообщениеОбУспехе,
            string сообщениеОбОшибке)
        {
            if (Изменить_паузу_линий(кнопки, false))
            {
                Logger.Info(сообщениеОбУспехе);
            }
            else
            {
                Logger.Info(сообщениеОбОшибке);
            }
        }

        /// <summary>
        /// Applies to every button in the list, though only checked ones are affected.
        /// </summary>
        private void Команда_Пауза_всех()
        {
            Команда_пауза_для_кнопок(Все_кнопки_графика(), "Пауза всех линий графика включена",
                "Не удалось поставить на паузу линии графика");
        }

        private void Команда_Возобновить_всех()
        {
            Команда_возобновить_для_кнопок(Все_кнопки_графика(), "Пауза всех линий графика снята",
                "Не удалось возобновить линии графика");
        }

        /// <summary>
        /// Applies to the selected buttons, again only those that are checked.
        /// </summary>
        private void Команда_Пауза_выбранных()
        {
            Команда_пауза_для_кнопок(Выбранные_кнопки_графика(), "Выбранные линии поставлены на паузу",
                "Не удалось поставить выбранные линии на паузу");
        }

        private void Команда_Возобновить_выбранных()
        {
            Команда_возобновить_для_кнопок(Выбранные_кнопки_графика(), "Выбранные линии возобновлены",
                "Не удалось возобновить выбранные линии");
        }

        /// <summary>
        /// Clears all lines while Очистка_графиков is true, which makes Сбросить_оси reset only the
        /// X axis. The flag is cleared after the try block, so an exception inside cannot leave it
        /// set. Order: empty the lines, sync the pause checkboxes, remove annotations, reset start
        /// and pause times, then reset the scale.
        /// </summary>
        private void Команда_очистить_всё()
        {
            if (Приложение.Данные.Данные_графика == null)
            {
                return;
            }

            Приложение.Данные.Данные_графика.Очистка_графиков = true;

            try
            {
                Logger.Debug("Кнопка Очистить всё на графике");

                Очистить_линии_графика();
                foreach (var кнопка in Все_кнопки_графика())
                {
                    Обновить_переключатель_паузы(кнопка);
                }

                // Annotation errors are logged on their own so the remaining clearing steps still
                // run.
                try
                {
                    MainWindow.ClearCollection(Чарт_график?.Annotations);
                }
                catch (Exception e)
                {
                    Logger.Error($"Не удалось очистить аннотации графика. Исключение: {e}");
                }
                
                Сбросить_время_начала_и_время_паузы();

                Обновить_масштаб();

                Logger.Info("График очищен");
            }
            catch (Exception e)
            {
                Logger.Error($"Не удалось выполнить команду Очистить всё. Исключение: {e}");
            }

            Приложение.Данные.Данные_графика.Очистка_графиков = false;
        }

        /// <summary>
        /// Window-wide keys handled before the focused control sees them: F1 help, F5 adds all
        /// lines and Alt+F5 removes them, F7 pauses all and Alt+F7 resumes all, F6 clears. Holding
        /// X disables Y zoom and holding Y disables X zoom until Window_PreviewKeyUp sees the key
        /// released. F5, F6 and F7 with other modifiers are left unhandled.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.F1:
                    MainWindow.HotKey.ShowChartHelp();
                    break;
                case Key.F5:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        Команда_добавить_все_линии();
                        e.Handled = true;
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Alt)
                    {
                        Команда_убрать_все_линии();
                        e.Handled = true;
                    }

                    break;
                case Key.F7:
                    if (Keyboard.Modifiers != ModifierKeys.None && Keyboard.Modifiers != ModifierKeys.Alt)
                    {
                        break;
                    }

                    if (Keyboard.Modifiers == ModifierKeys.Alt)
                    {
                        Команда_Возобновить_всех();
                    }
                    else
                    {
                        Команда_Пауза_всех();
                    }

                    e.Handled = true;
                    break;
                case Key.F6:
                    if (Keyboard.Modifiers != ModifierKeys.None)
                    {
                        break;
                    }

                    Команда_очистить_всё();

                    e.Handled = true;
                    break;
                // Not marked handled, so X still reaches the button list's KeyDown handler.
                case Key.X:
                    ВКЛ_ВЫКЛ_Масштабирование_Y(false);
                    break;
                case Key.Y:
                    ВКЛ_ВЫКЛ_Масштабирование_X(false);
                    break;
            }
        }

        /// <summary>
        /// Turns zoom back on when X or Y is released, whatever its state was before the key was
        /// pressed.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.X:
                    ВКЛ_ВЫКЛ_Масштабирование_Y(true);
                    break;
                case Key.Y:
                    ВКЛ_ВЫКЛ_Масштабирование_X(true);
                    break;
            }
        }

        private void Кнопка_сбросить_масштаб_Click(object sender, RoutedEventArgs e)
        {
            Обновить_масштаб();
        }

        private void Контекстное_меню_графика_Opened(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Контекстное меню графика открыто");
        }

        private void Кнопка_пауза_всё_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Кнопка Пауза всех на графике");
            Команда_Пауза_всех();
        }

        private void Кнопка_возобновить_всё_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Кнопка Возобновить все на графике");
            Команда_Возобновить_всех();
        }

        private void Кнопка_пауза_выбранные_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Кнопка Пауза выбранных на графике");
            Команда_Пауза_выбранных();
        }

        private void Кнопка_возобновить_выбранные_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Кнопка Возобновить выбранные на графике");
            Команда_Возобновить_выбранных();
        }

        private void Кнопка_добавить_все_линии_Click(object sender, RoutedEventArgs e)
        {
            Команда_добавить_все_линии();
        }

        /// <summary>
        /// Checks every ToggleButton in the list; items of other types are skipped by OfType.
        /// </summary>
        private void Команда_добавить_все_линии()
        {
            var buttons = Все_кнопки_графика();
            if (buttons == null)
            {
                return;
            }

            foreach (var button in buttons)
            {
                button.IsChecked = true;
            }
        }

        private void Кнопка_убрать_все_линии_Click(object sender, RoutedEventArgs e)
        {
            Команда_убрать_все_линии();
        }

        /// <summary>
        /// Unchecks every ToggleButton in the list.
        /// </summary>
        private void Команда_убрать_все_линии()
        {
            var buttons = Все_кнопки_графика();
            if (buttons == null)
            {
                return;
            }

            foreach (var button in buttons)
            {
                button.IsChecked = false;
            }
        }

        /// <summary>
        /// Each item's pause checkbox holds its list button in Tag. When the checkbox loads it
        /// takes the line's pause state, and the button's opacity is set to match.
        /// </summary>
        private void Пауза_линии_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox ||
                checkBox.Tag is not ToggleButton toggleButton)
            {
                return;
            }

            var линия = Линия_кнопки_графика(toggleButton);
            if (линия == null)
            {
                return;
            }

            checkBox.IsChecked = линия.На_паузе;
            Обновить_вид_паузы(toggleButton, линия.На_паузе);
        }

        /// <summary>
        /// The line is logged only if the main window actually paused it.
        /// </summary>
        private void Пауза_линии_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox ||
                checkBox.Tag is not ToggleButton toggleButton)
            {
                return;
            }

            if (Изменить_паузу_линии(toggleButton, true))
            {
                Logger.Info($"Линия \"{toggleButton.Content}\" поставлена на паузу");
            }
        }

        private void Пауза_линии_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox ||
                checkBox.Tag is not ToggleButton toggleButton)
            {
                return;
            }

            if (Изменить_паузу_линии(toggleButton, false))
            {
                Logger.Info($"Линия \"{toggleButton.Content}\" возобновлена");
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree returning the first T: each child is checked, then
        /// its descendants, before the next sibling. A null parent or no match gives null.
        /// </summary>
        private static T Найти_дочерний_элемент<T>(DependencyObject родитель) where T : DependencyObject
        {
            if (родитель == null)
            {
                return null;
            }

            var количество = VisualTreeHelper.GetChildrenCount(родитель);
            for (var i = 0; i < количество; i++)
            {
                var дочерний = VisualTreeHelper.GetChild(родитель, i);
                if (дочерний is T найденный)
                {
                    return найденный;
                }

                var вложенный = Найти_дочерний_элемент<T>(дочерний);
                if (вложенный != null)
                {
                    return вложенный;
                }
            }

            return null;
        }

        /// <summary>
        /// Syncs a button's pause checkbox with its line: checked while paused, enabled only while
        /// the button is checked. Returns quietly when the list has no generated container for the
        /// button, as with a virtualized item off screen, or the container holds no CheckBox.
        /// </summary>
        public void Обновить_переключатель_паузы(ToggleButton кнопка)
        {
            if (кнопка == null || Лист_кнопок_графика == null)
            {
                return;
            }

            var линия = Линия_кнопки_графика(кнопка);
            if (линия == null)
            {
                return;
            }

            if (Лист_кнопок_графика.ItemContainerGenerator.ContainerFromItem(кнопка) is not ListBoxItem item)
            {
                return;
            }

            if (Найти_дочерний_элемент<CheckBox>(item) is not { } pauseToggle)
            {
                return;
            }

            pauseToggle.IsChecked = линия.На_паузе;
            pauseToggle.IsEnabled = кнопка.IsChecked ?? false;

            Обновить_вид_паузы(кнопка, линия.На_паузе);
        }

        /// <summary>
        /// Acts only while the mouse is over the checkbox, so a change caused by the binding when
        /// another line is selected does not move the X-axis choice; a user click makes the
        /// selected line the X-axis line.
        /// </summary>
        private void Чек_на_оси_Checked(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Отмечена галочка графика На оси X");
            if (sender is not CheckBox { IsMouseOver: true })
            {
                return;
            }

            var кнопка = Выделенная_кнопка();
            if (кнопка == null)
            {
                return;
            }

            var линия = Линия_кнопки_графика(кнопка);
            if (линия == null)
            {
                return;
            }

            var линии = Приложение.Данные.Данные_графика?.Линии_графика;
            if (линии != null && линии.IndexOf(линия) != Приложение.Данные.Данные_графика!.Индекс_линии_на_оси_X)
            {
                Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X = линии.IndexOf(линия);
            }
        }

        /// <summary>
        /// Same mouse check: only an uncheck done by the user clears the X-axis line.
        /// </summary>
        private void Чек_на_оси_Unchecked(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Снята галочка графика На оси X");
            if (sender is CheckBox { IsMouseOver: true } && Приложение.Данные.Данные_графика is { Индекс_линии_на_оси_X: not -1 })
            {
                Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X = -1;
            }
        }

        /// <summary>
        /// Marks left clicks on the plot handled while any line button is checked, so the plot's
        /// own mouse handling gets them only when no button is checked.
        /// </summary>
        private void Чарт_график_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Приложение.Данные.Данные_графика?.Кнопки_графика == null ||
                e == null ||
                e.RoutedEvent == null)
            {
                return;
            }

            foreach (var кнопка in Приложение.Данные.Данные_графика?.Кнопки_графика)
            {
                if (кнопка is { IsChecked: not null } && кнопка.IsChecked.Value)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Cancels the real close and hides the window through Закрыть_Click instead, so the window
        /// object survives and can be shown again; null arguments are fine because Закрыть_Click
        /// does not read them.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            e.Cancel = true;
            Закрыть_Click(null, null);
        }
    }
}
