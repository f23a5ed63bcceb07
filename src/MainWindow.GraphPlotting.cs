/*
 * Handles the chart's line toggle buttons and moves device parameter values onto the plot.
 * Checking a button named "Линия_N" adds an axis and a series for line N, marks the line active
 * and queues its parameter for continuous reading; unchecking removes them again. Each new value
 * is corrected, stamped with the time elapsed since the shared start time, and stored under the
 * line's own lock, which also sets a flag that makes the next refresh trim old points. Refreshes
 * are throttled and finished on the UI thread through the Dispatcher. Series and axis changes are
 * guarded by График.ChartLock, and all steps share the static chart data in Данные_графика.
 */
using MViewer.LogService;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using MViewer.Core.Classes;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using DateTimeAxis = OxyPlot.Axes.DateTimeAxis;

namespace MViewer
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Выключить кнопку графика
        /// </summary>
        private void Новая_кнопка_графика_Unchecked(object sender, RoutedEventArgs e)
        {
            // The plot index comes from the button name: "Линия_7" parses to 7, and the same
            // number is matched against the parameter's chart index and the line ID.
            if (sender is ToggleButton Кнопка &&
                !string.IsNullOrWhiteSpace(Кнопка.Name) &&
                Кнопка.Name.Contains("Линия_") &&
                double.TryParse(Кнопка.Name.Replace("Линия_", ""), out var Индекс_на_графике))
            {
                if (MViewer.Классы.Приложение.Данные.Данные_графика?.Линии_графика is { Count: > 0 } Линии &&
                    Устройство_по_индексу_на_графике(Индекс_на_графике) is { } сс &&
                    сс.Параметры is { } Параметры)
                {
                    // The parameter may be null here; it is only passed on to
                    // Кнопка_графика_отключена.
                    var выбранный_параметр = Параметры.FirstOrDefault(параметр => параметр != null && параметр.Индекс_на_графике == Индекс_на_графике);
                    var линия_графика = Линии.FirstOrDefault(линия => линия != null && линия.ID == Индекс_на_графике);

                    // The lookups run before this check, so a missing line, missing chart data or
                    // closed chart window ends the handler without logging the error below.
                    if (линия_графика == null || MViewer.Классы.Приложение.Данные.Данные_графика == null || Окно_графика?.Чарт_график == null)
                        return;

                    Окно_графика.DeleteSelectSeries(линия_графика.ID);
                    // Only multi-axis mode gives each line its own axis, keyed "Ось_" plus the
                    // line ID; in single-axis mode the shared axis stays for the other lines.
                    if (!MViewer.Классы.Приложение.Данные.Данные_графика.Одна_ось &&
                        Окно_графика.Чарт_график.Axes is { } Оси &&
                        Оси.FirstOrDefault(a => a?.Key == ("Ось_" + линия_графика.ID)) is { } ось_графика)
                    {
                        Оси.Remove(ось_графика);
                    }

                    // Flags the line so later code knows its series is gone;
                    // Добавить_серию_на_график sets it back to false.
                    линия_графика.Ось_удалена = true;

                    // Axis spacing is recomputed because one axis may just have been removed.
                    Обновить_дистанции_осей();

                    Окно_графика?.Обновить_график_не_во_время_обновления_осей();

                    // Opacity, the pause toggle and the info log are updated only when this check
                    // succeeds; otherwise control falls through to the error log, with the series
                    // already removed.
                    if (Кнопка_графика_отключена(линия_графика, выбранный_параметр, сс))
                    {
                        Кнопка.Opacity = 1;
                        Окно_графика?.Обновить_переключатель_паузы(Кнопка);
                        Logger.Info($"Отключена кнопка графика {Кнопка.Content}");
                        return;
                    }
                }
            }
            Logger.Error("Не удалось отключить кнопку графика");
        }

        /// <summary>
        /// Adds the prepared series to the chart under the chart lock and then redraws.
        /// </summary>
        private void Добавить_серию_на_график(LineSeries Серия, MViewer.Классы.График.Класс_линии_графика линия_графика)
        {
            lock (График.ChartLock)
            {
                // The Contains check keeps a second check event from adding the same series object
                // twice.
                if (Серия == null ||
                    Окно_графика?.Чарт_график?.Series is not { } Серии ||
                    Серии.Contains(Серия) ||
                    линия_графика == null)
                {
                    return;
                }

                Серии.Add(Серия);
            }

            // The redraw runs outside the lock, so the chart lock is not held while drawing.
            Окно_графика?.Обновить_график_не_во_время_обновления_осей();
            линия_графика.Ось_удалена = false;
        }
        /// <summary>
        /// Индекс_в_таблице is set to -1 for entries that belong to the chart and not to a table
        /// row.
        /// </summary>
        private static MViewer.Классы.Устройство.Читаемый_Записываемый_параметр Новый_читаемый_параметр_графика(MViewer.Классы.Устройство.Параметр.Parameter параметр, bool непрерывно)
        {
            return new MViewer.Классы.Устройство.Читаемый_Записываемый_параметр
            {
                Параметр = параметр,
                Индекс_в_таблице = -1,
                Непрерывно = непрерывно
            };
        }

        private static void Добавить_параметр_графика_в_считываемые(MViewer.Классы.Устройство.Параметр.Parameter выбранный_параметр)
        {
            if (выбранный_параметр == null || MViewer.Классы.Приложение.Данные.Считываемые_параметры == null)
                return;

            // Matching is by reference to the parameter object, so a parameter is queued once even
            // if its line is switched on several times.
            if (MViewer.Классы.Приложение.Данные.Считываемые_параметры.Count == 0 ||
                MViewer.Классы.Приложение.Данные.Считываемые_параметры.Count(параметр => параметр?.Параметр != null && параметр.Параметр == выбранный_параметр) == 0)
            {
                MViewer.Классы.Приложение.Данные.Считываемые_параметры.Add(Новый_читаемый_параметр_графика(выбранный_параметр, непрерывно: true));
                Logger.Debug($"Параметр графика {выбранный_параметр.Название} добавлен в считываемые.");
            }
        }

        /// <summary>
        /// In single-axis mode every series shares the Y axis from Добавить_ось_Y_на_график;
        /// otherwise the line gets its own axis, and the series is bound to whichever axis was
        /// chosen.
        /// </summary>
        private void Добавить_ось_и_серию_на_график(MViewer.Классы.График.Класс_линии_графика линия_графика,
                                                ToggleButton Кнопка)
        {
            if (MViewer.Классы.Приложение.Данные.Данные_графика == null)
                return;

            var выбранная_ось = MViewer.Классы.Приложение.Данные.Данные_графика.Одна_ось
                                    ? Добавить_ось_Y_на_график()
                                    : Добавить_ось_на_график(линия_графика);

            var Серия = Новая_Серия(линия_графика, Кнопка, выбранная_ось);

            Добавить_серию_на_график(Серия, линия_графика);
        }

        /// <summary>
        /// Returns without changes if the device has no parameter with this chart index or no line
        /// has this ID, so no axis or series is created for a half-matched index.
        /// </summary>
        private void Добавить_считываемые_параметры_для_графика(double Индекс_на_графике,
                                                            MViewer.Классы.Устройство.Устройство выбранное_устройство,
                                                            ToggleButton Кнопка)
        {
            if (MViewer.Классы.Приложение.Данные.Считываемые_параметры == null ||
                выбранное_устройство?.Параметры == null ||
                MViewer.Классы.Приложение.Данные.Данные_графика?.Линии_графика is not { Count: > 0 } Линии)
                return;

            var выбранный_параметр = выбранное_устройство.Параметры.FirstOrDefault(параметр => параметр != null && параметр.Индекс_на_графике == Индекс_на_графике);
            if (выбранный_параметр == null)
                return;
            
            var линия_графика = Линии.FirstOrDefault(найденная => найденная != null && найденная.ID == Индекс_на_графике);
            if (линия_графика == null)
                return;

            // The series is added before the line is marked active and unpaused, and only then is
            // the parameter queued for reading.
            Добавить_ось_и_серию_на_график(линия_графика, Кнопка);
            линия_графика.Активна = true;
            линия_графика.На_паузе = false;

            Добавить_параметр_графика_в_считываемые(выбранный_параметр);
        }

        /// <summary>
        /// Resets the start time only when no line is active, so switching on the first line shifts
        /// the time origin back by the stored pause time; with no chart data or no line list the
        /// default of true skips the reset.
        /// </summary>
        public void Обновить_время_начала_построения()
        {
            var Активна_одна_линия = MViewer.Классы.Приложение.Данные.Данные_графика?.Линии_графика?
                                                    .Any(линия => линия != null && линия.Активна) ?? true;
            if (Активна_одна_линия)
                return;

            // Example: with a pause time of 5 s the new start is now minus 5 s, so new points
            // start at about 5 s on the time axis.
            MViewer.Классы.Приложение.Данные.Данные_графика!.Время_начала = DateTime.Now - new TimeSpan(MViewer.Классы.Приложение.Данные.Данные_графика.Время_паузы.Ticks);
        }

        /// <summary>
        /// With Возврат_масштаба set every axis is reset, including user zoom; otherwise only the
        /// first axis of the model, the time axis, is reset.
        /// </summary>
        private void Сбросить_оси()
        {
            lock (График.ChartLock)
            {
                if (MViewer.Классы.Приложение.Данные.Данные_графика == null || Окно_графика?.Чарт_график == null)
                    return;

                if (MViewer.Классы.Приложение.Данные.Данные_графика.Возврат_масштаба)
                {
                    Окно_графика.Чарт_график.ResetAllAxes();
                }
                else if (Окно_графика.Чарт_график.ActualModel?.Axes is { Count: > 0 } && Окно_графика.Чарт_график.ActualModel.Axes[0] is { } Ось_X)
                {
                    Ось_X.Reset();
                }
            }
            Окно_графика?.Обновить_график_не_во_время_обновления_осей();
        }

        /// <summary>
        /// Setting Обновление_параметров first means a worker started here sees reading enabled;
        /// the IsBusy check keeps a running worker from being started again, which RunWorkerAsync
        /// does not allow.
        /// </summary>
        private void Включить_обновление_графика()
        {
            MViewer.Классы.Приложение.Данные.Обновление_параметров = true;
            if (Поток_чтения != null && !Поток_чтения.IsBusy)
            {
                Поток_чтения.RunWorkerAsync();
            }

            Сбросить_оси();
        }

        /// <summary>
        /// Включить кнопку графика
        /// </summary>
        private void Процесс_включения_кнопки_графика(double Индекс_на_графике,
                                                  Классы.Устройство.Устройство выбранное_устройство,
                                                  ToggleButton кнопка)
        {
            // Without a device connection nothing is set up, since no value could ever reach the
            // line.
            if (выбранное_устройство?.Connection == null)
                return;

            // The start time must be fixed before the line becomes active, because
            // Обновить_время_начала_построения does nothing once any line is active.
            Обновить_время_начала_построения();

            Добавить_считываемые_параметры_для_графика(Индекс_на_графике, выбранное_устройство, кнопка);

            Окно_графика?.Обновить_сетку();

            Включить_обновление_графика();
        }

        private void Новая_кнопка_графика_Checked(object sender, RoutedEventArgs e)
        {
            // Same name scheme as the unchecked handler: a name without "Линия_", one whose
            // remainder does not parse, or a device without a connection all end in the error log.
            if (sender is ToggleButton Кнопка && !string.IsNullOrWhiteSpace(Кнопка.Name) && Кнопка.Name.Contains("Линия_"))
            {
                if (double.TryParse(Кнопка.Name.Replace("Линия_", ""), out var Индекс_на_графике))
                {
                    var выбранное_устройство = Устройство_по_индексу_на_графике(Индекс_на_графике);
                    if (выбранное_устройство?.Connection != null)
                    {
                        Процесс_включения_кнопки_графика(Индекс_на_графике, выбранное_устройство, Кнопка);
                        Кнопка.Opacity = 1;
                        Окно_графика?.Обновить_переключатель_паузы(Кнопка);
                        Logger.Info($"Включена кнопка графика {Кнопка.Content}");

                        Окно_графика?.Обновить_график_не_во_время_обновления_осей();
                        return;
                    }
                }
            }

            Logger.Error("Не удалось обработать нажатие кнопки графика");
        }

        /// <summary>
        /// Обновить график
        /// </summary>
        private void Обновить_график()
        {
            if (MViewer.Классы.Приложение.Данные.Данные_графика?.Линии_графика == null ||
                !MViewer.Классы.Приложение.Данные.Данные_графика.Обновление_графика)
                return;

            try
            {
                Удалить_старые_точки_графика(out var Последняя_точка);
                Обновить_область_построения_графика(Последняя_точка);
            }
            catch (Exception Ошибка)
            {
                Logger.Error($"Не удалось обновить графики. Исключение: {Ошибка}");
            }
        }

        /// <summary>
        /// Runs on the UI thread: drops expired annotations, handles lines that have no points,
        /// rebinds series data and resets the time axis.
        /// </summary>
        private void Обновить_график_в_графическом_потоке(double Последняя_точка, IEnumerable<MViewer.Классы.График.Класс_линии_графика>? Линии_без_точек)
        {
            try
            {
                Удалить_старые_аннотации(Последняя_точка);

                // The list was built on the calling thread before dispatch, so it reflects the
                // lines as they were at that moment.
                var emptyLines = Линии_без_точек?.ToList();
                if (emptyLines != null && emptyLines.Any())
                {
                    Проверка_количества_точек(emptyLines);
                    Обновить_дистанции_осей();
                }

                // The rebind and reset are skipped while axes are being updated or when the model
                // has fewer than two axes.
                if (MViewer.Классы.Приложение.Данные.Данные_графика == null ||
                    MViewer.Классы.Приложение.Данные.Данные_графика.Обновление_осей ||
                    Окно_графика?.Чарт_график?.ActualModel?.Axes is not { Count: > 1 } Оси ||
                    Оси[0] == null)
                    return;

                Обновить_снимки_серий();
                Оси[0].Reset();
                Окно_графика?.Обновить_график_не_во_время_обновления_осей();
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка обновления области построения графика: " + ex);
            }
        }

        /// <summary>
        /// Each LineSeries is tied to its line through a double Tag equal to the line ID; series
        /// without such a tag or with no matching line are left as they are.
        /// </summary>
        public void Обновить_снимки_серий()
        {
            if (MViewer.Классы.Приложение.Данные.Данные_графика?.Линии_графика is not { } Линии ||
                Окно_графика?.Чарт_график?.Series is not { } Серии)
                return;

            foreach (var серия in Серии.OfType<LineSeries>())
            {
                if (серия.Tag is not double id)
                    continue;

                var линия = Линии.FirstOrDefault(линия => линия != null && линия.ID.Equals(id));
                if (линия == null)
                    continue;

                // The point buffer is kept per series object, so the same buffer is reused on
                // later refreshes.
                Установить_источник_данных_серии(серия, линия, Буферы_точек_серий.GetOrCreateValue(серия));
            }
        }

        private void Обновить_область_построения_графика(double lastPoint)
        {
            // Throttle interval: 500 ms while the CPU monitor is active and reports 90 or more,
            // otherwise 100 ms.
            var Задержка_обновления = CpuLoader.IsActive &&
                                      CpuLoader.Value >= 90
                ? TimeSpan.FromMilliseconds(500)
                : TimeSpan.FromMilliseconds(100);

            // Example: if the last refresh was 80 ms ago under normal load, 80 ≤ 100 and this call
            // returns without redrawing.
            if (MViewer.Классы.Приложение.Данные.Данные_графика == null ||
                Окно_графика?.Чарт_график == null ||
                    DateTime.Now - MViewer.Классы.Приложение.Данные.Данные_графика.Предыдущее_время <= Задержка_обновления)
                return;

            var emptyLines = Линии_графика_без_точек().ToList();

            // The timestamp is set before the dispatch, so calls arriving while the UI work is
            // queued are throttled as well.
            MViewer.Классы.Приложение.Данные.Данные_графика.Предыдущее_время = DateTime.Now;

            Dispatcher?.BeginInvoke(new Action(() =>
            {
                Обновить_график_в_графическом_потоке(lastPoint, emptyLines);
            }));
        }

        /// <summary>
        /// Records a function point pairing the latest value of the X-axis line with the new value;
        /// nothing is recorded in time-relative mode.
        /// </summary>
        private static void Добавить_точку_функции(ref MViewer.Классы.График.Класс_линии_графика Выбранная_линия,
                                               double Точка_на_графике)
        {
            if (MViewer.Классы.Приложение.Данные.Данные_графика?.Снимок_линий() is not { } Линии ||
                Выбранная_линия?.Точки_функции == null ||
                MViewer.Классы.Приложение.Данные.Данные_графика.Относительно_времени)
                return;

            double Текущая_точка;

            // Индекс_линии_на_оси_X is used as a position in the line snapshot, not as a line ID.
            if (!Выбранная_линия.На_оси_X &&
                MViewer.Классы.Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X >= 0 &&
                Линии.Count > MViewer.Классы.Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X)
            {
                // Example: if the X-axis line's last point has Y = 3.2 and the new value is 7, the
                // function point is (3.2, 7).
                var Линия_оси_X = Линии[MViewer.Классы.Приложение.Данные.Данные_графика.Индекс_линии_на_оси_X];

                Текущая_точка = Линия_оси_X != null && Линия_оси_X.Количество_точек() > 0 ? Линия_оси_X.Последняя_точка().Y : DataPoint.Undefined.X;
            }
            else
            {
                // A line that is itself on the X axis, or an unusable X-axis index, gives an
                // undefined X coordinate.
                Текущая_точка = DataPoint.Undefined.X;
            }

            Выбранная_линия.Добавить_точку_функции(new DataPoint(Текущая_точка, Точка_на_графике));
        }

        /// <summary>
        /// Удалить старые аннотации вне времени
        /// </summary>
        private void Удалить_старые_аннотации(double Последняя_точка)
        {
            // Removes line annotations whose X lies further back than Ограничение_времени from the
            // newest point; when the limit is null the lifted comparison is false and nothing is
            // removed.
            if (Окно_графика?.Чарт_график?.Annotations is not { Count: > 0 } Аннотации ||
                MViewer.Классы.Приложение.Данные.Данные_графика == null)
                return;

            var Временная_коллекция = Аннотации.ToList();

            Временная_коллекция.RemoveAll(аннотация => аннотация is LineAnnotation annotation &&
                DateTimeAxis.ToDateTime(Последняя_точка) -
                DateTimeAxis.ToDateTime(annotation.X) > MViewer.Классы.Приложение.Данные.Данные_графика.Ограничение_времени);

            // The collection is cleared and refilled only when something was actually removed, so
            // an unchanged set of annotations is not rebuilt.
            if (Временная_коллекция.Count == Аннотации.Count)
                return;

            Аннотации.Clear();

            if (Временная_коллекция.Count > 0)
            {
                foreach (var Аннотация in Временная_коллекция)
                {
                    Аннотации.Add(Аннотация);
                }
            }
        }

        /// <summary>
        /// Keeps no more function points than time points by dropping the oldest ones: with 120
        /// function points and 100 points, the first 20 are removed.
        /// </summary>
        private static void Удалить_старые_точки_функции_линии(MViewer.Классы.График.Класс_линии_графика линия)
        {
            if (линия?.Точки_функции is { } функции &&
                линия.Точки is { } ненулевые_точки &&
                функции.Count > ненулевые_точки.Count)
            {
                функции.RemoveRange(0, функции.Count - ненулевые_точки.Count);
            }
        }

        /// <summary>
        /// Removes points older than the newest point minus the time limit and reports whether the
        /// line's stored minimum or maximum may have come from a removed point.
        /// </summary>
        private static bool Удалить_старые_точки(List<DataPoint> точки,
                                             double Последняя_точка,
                                             MViewer.Классы.График.Класс_линии_графика линия)
        {
            if (точки == null ||
                MViewer.Классы.Приложение.Данные.Данные_графика?.Ограничение_времени is null ||
                точки.Count == 0 ||
                double.IsNaN(Последняя_точка) ||
                double.IsInfinity(Последняя_точка))
                return false;

            try
            {
                // Example: with a 10 s limit and the last point at T, the threshold is T − 10 s;
                // points at T − 12 s, T − 11 s and T − 5 s give index 2, so the first two are
                // removed.
                var Пороговое_время = DateTimeAxis.ToDouble(
                    DateTimeAxis.ToDateTime(Последняя_точка) - MViewer.Классы.Приложение.Данные.Данные_графика.Ограничение_времени.Value);

                var Индекс_первой_подходящей_точки = 0;

                // The scan stops at the first newer point, so points are assumed to be in
                // ascending X order.
                while (Индекс_первой_подходящей_точки < точки.Count &&
                       точки[Индекс_первой_подходящей_точки].X <= Пороговое_время)
                {
                    Индекс_первой_подходящей_точки++;
                }

                if (Индекс_первой_подходящей_точки == 0) return false;

                var Значение_точки_изменилось = false;

                // A removed Y at or beyond the stored min or max means those extremes may be
                // stale; the loop stops at the first such point.
                for (var Индекс = 0; Индекс < Индекс_первой_подходящей_точки && !Значение_точки_изменилось; Индекс++)
                {
                    if (линия == null ||
                        точки[Индекс].Y <= линия.Мин ||
                        точки[Индекс].Y >= линия.Макс)
                        Значение_точки_изменилось = true;
                }

                точки.RemoveRange(0, Индекс_первой_подходящей_точки);

                return Значение_точки_изменилось;
            }
            catch (Exception)
            {
                // Any exception, for example from converting an out-of-range time, leaves the
                // points unchanged and reports no change.
                return false;
            }
        }

        /// <summary>
        /// Returns the largest finite last-point X over all lines, or NaN when no line has one.
        /// </summary>
        private static double Выявить_последнюю_точку_линии(List<MViewer.Классы.График.Класс_линии_графика> lines)
        {
            var lastPoint = double.NaN;
            foreach (var Линии in lines)
            {
                if (Линии == null ||
                    double.IsNaN(Линии.Последняя_точка().X) ||
                    double.IsInfinity(Линии.Последняя_точка().X))
                    continue;

                if (Линии.Последняя_точка().X > lastPoint || double.IsNaN(lastPoint))
                    lastPoint = Линии.Последняя_точка().X;
            }

            return lastPoint;
        }

        /// <summary>
        /// Works on a snapshot of the lines, and for each line it trims time points and function
        /// points and recomputes min and max under that line's lock, the same lock that new points
        /// are added under.
        /// </summary>
        private void Удалить_старые_точки_графика(out double lastPoint)
        {
            lastPoint = double.NaN;
            var lines = MViewer.Классы.Приложение.Данные.Данные_графика?.Снимок_линий();
            // Without a time limit nothing is trimmed and lastPoint stays NaN, which
            // Удалить_старые_аннотации and Удалить_старые_точки then treat as "nothing to trim".
            if (lines == null || lines.Count <= 0 || !MViewer.Классы.Приложение.Данные.Данные_графика!.Ограничение_времени.HasValue)
                return;

            lastPoint = Выявить_последнюю_точку_линии(lines);

            // Values below this threshold are rounded to five decimals before being used as the
            // trim reference.
            if (lastPoint < -693592.99999)
                lastPoint = Math.Round(lastPoint, 5);

            foreach (var line in lines)
            {
                if (line?.Точки is not { } Точки)
                    continue;

                lock (line.Синхронизация_точек)
                {
                    var Значение_точки_изменилось = Удалить_старые_точки(Точки, lastPoint, line);

                    //Удаление старых точек функций при превышении размера ненулевых точек
                    Удалить_старые_точки_функции_линии(line);

                    if (Значение_точки_изменилось)
                        Обновить_мин_макс_точек_графика(Точки, line);
                }
            }
        }

        /// <summary>
        /// A full rescan that skips NaN and infinite values; an empty or all-invalid list leaves
        /// Max at −∞ and Min at +∞, which Обновить_мин_макс_новой_точкой treats as unset.
        /// </summary>
        public static void Обновить_мин_макс_точек_графика(List<DataPoint> ненулевые_точки,
                                                       MViewer.Классы.График.Класс_линии_графика выбранная_линия)
        {
            if (ненулевые_точки == null || выбранная_линия == null)
                return;

            var максимум = double.NegativeInfinity;
            var минимум = double.PositiveInfinity;

            foreach (var Точка in ненулевые_точки)
            {
                if (double.IsNaN(Точка.Y) || double.IsInfinity(Точка.Y))
                    continue;

                if (Точка.Y > максимум)
                    максимум = Точка.Y;

                if (Точка.Y < минимум)
                    минимум = Точка.Y;
            }

            выбранная_линия.Макс = максимум;
            выбранная_линия.Мин = минимум;
        }

        private static void Обновить_мин_макс_новой_точкой(double точка,
                                                       MViewer.Классы.График.Класс_линии_графика выбранная_линия)
        {
            if (выбранная_линия == null || double.IsNaN(точка) || double.IsInfinity(точка))
                return;

            // An unset (NaN or infinite) extreme is replaced by the new value; otherwise it is
            // widened. Example: Max 5, Min 1 and value 7 give Max 7, Min 1.
            выбранная_линия.Макс = double.IsNaN(выбранная_линия.Макс) || double.IsInfinity(выбранная_линия.Макс)
                ? точка
                : Math.Max(выбранная_линия.Макс, точка);

            выбранная_линия.Мин = double.IsNaN(выбранная_линия.Мин) || double.IsInfinity(выбранная_линия.Мин)
                ? точка
                : Math.Min(выбранная_линия.Мин, точка);
        }

        private static void Определить_макс_мин_графика(ref MViewer.Классы.График.Класс_линии_графика Выбранная_линия,
                                                    double Точка_на_графике)
        {
            if (Выбранная_линия?.Точки == null)
                return;

            Обновить_мин_макс_новой_точкой(Точка_на_графике, Выбранная_линия);

            Выбранная_линия.Текущее = Точка_на_графике;
        }

        /// <summary>
        /// Takes the absolute value first and then applies the coefficient, so −3 with Модуль_числа
        /// and a coefficient of 2 becomes 6; a NaN or infinite coefficient is ignored.
        /// </summary>
        public static void Поправка_точки_на_модуль_и_коэффициент(ref double Точка,
                                                       MViewer.Классы.График.Класс_линии_графика Выбранная_линия)
        {
            if (Выбранная_линия == null)
                return;

            if (Выбранная_линия.Модуль_числа)
                Точка = Math.Abs(Точка);

            if (!double.IsNaN(Выбранная_линия.Коэффициент) &&
                !double.IsInfinity(Выбранная_линия.Коэффициент))
                Точка *= Выбранная_линия.Коэффициент;
        }

        private static double Точка_на_графике(MViewer.Классы.Устройство.Параметр.Parameter? Текущий_параметр)
        {
            return Текущий_параметр?.Числовое_значение ?? double.NaN;
        }

        private static void Добавить_точку_на_график(ref MViewer.Классы.График.Класс_линии_графика Выбранная_линия,
                                             double Точка_на_графике)
        {
            if (Выбранная_линия == null || MViewer.Классы.Приложение.Данные.Данные_графика == null)
                return;

            Выбранная_линия.Добавить_точку(new DataPoint(DateTimeAxis.ToDouble(new DateTime(
                                  DateTime.Now.Ticks - MViewer.Классы.Приложение.Данные.Данные_графика.Время_начала.Ticks)), Точка_на_графике));
        }

        /// <summary>
        /// Entry point for a new value: correction, validation, then the time point, function point
        /// and min/max updates inside one lock, so trimming never sees them half done.
        /// </summary>
        public static void Добавление_на_график_точки(double точка,
                                        ref MViewer.Классы.График.Класс_линии_графика Выбранная_линия)
        {
            Поправка_точки_на_модуль_и_коэффициент(ref точка, Выбранная_линия);

            // The check runs after correction, so a value that becomes NaN or infinite after
            // scaling is dropped as well.
            if (double.IsNaN(точка) ||
                double.IsInfinity(точка) ||
                Выбранная_линия == null)
                return;

            lock (Выбранная_линия.Синхронизация_точек)
            {
                Добавить_точку_на_график(ref Выбранная_линия, точка);

                Добавить_точку_функции(ref Выбранная_линия, точка);

                Определить_макс_мин_графика(ref Выбранная_линия, точка);
            }
        }

        /// <summary>
        /// Исправление времени начала построения при обнулении
        /// </summary>
        public static void Поправить_время_начала_построения_графика()
        {
            // A start time in year 1 is the default DateTime value, which means no start was set;
            // it is replaced with a time 100 days before now.
            if (MViewer.Классы.Приложение.Данные.Данные_графика != null && MViewer.Классы.Приложение.Данные.Данные_графика.Время_начала.Year == 1)
                MViewer.Классы.Приложение.Данные.Данные_графика.Время_начала = DateTime.Now - new TimeSpan(100, 0, 0, 0);
        }

        private void Отложить_значение_параметра_на_графике(MViewer.Классы.Устройство.Параметр.Parameter? Текущий_параметр)
        {
            // Skips values with no valid number or chart index, chart data with no lines or being
            // cleared, values whose line is missing or has no point list, and paused lines.
            if (Текущий_параметр is not { Числовое_значение: not double.NaN, Индекс_на_графике: not double.NaN } ||
                    MViewer.Классы.Приложение.Данные.Данные_графика?.Снимок_линий() is not { Count: > 0 } Линии ||
                        MViewer.Классы.Приложение.Данные.Данные_графика.Очистка_графиков ||
                        Линии.FirstOrDefault(линия => линия != null && линия.ID == Текущий_параметр.Индекс_на_графике) is not { Точки: { } } выбранная_линия ||
                        выбранная_линия.На_паузе)
                return;

            Поправить_время_начала_построения_графика();

            Добавление_на_график_точки(Точка_на_графике(Текущий_параметр)!, ref выбранная_линия);

            // Setting this flag is what allows the next Обновить_график call to trim and redraw.
            MViewer.Классы.Приложение.Данные.Данные_графика.Обновление_графика = true;
        }
    }
}
