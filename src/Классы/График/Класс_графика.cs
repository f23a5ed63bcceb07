/*
 * Holds the state of one chart and switches the main window's OxyPlot view between its display
 * modes. Two settings drive the view. Одна_ось decides whether all lines share one Y axis and is
 * applied through a ReactiveUI subscription made in the constructor. Относительно_времени and
 * Индекс_линии_на_оси_X decide whether X is time or the values of one chosen line, and their
 * setters apply them. In line-vs-line mode each other line's points are paired with the chosen
 * line's points by nearest timestamp. In time mode the series show raw time-stamped points on a
 * date-time axis. Several paths do nothing while the main window, its chart or its constructor
 * worker is missing or busy, and Обновление_осей is raised while axes are rebuilt.
 */
using DynamicData;
using MViewer.Properties;
using MViewer.Классы.Приложение;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using static MViewer.График;
using static MViewer.Классы.Приложение.Данные;
using DataPoint = OxyPlot.DataPoint;

namespace MViewer.Классы.График
{
    /// <summary>
    /// Класс графика.
    /// </summary>
    [Serializable]
    public class Класс_графика : INotifyPropertyChanged
    {
        /// <summary>
        /// Время, когда надо возобновить построение графика.
        /// </summary>
        public DateTime Время_паузы;

        /// <summary>
        /// Время начала построения графика.
        /// </summary>
        private DateTime время_начала;

        /// <summary>
        /// Абсолютное время с прошлого опроса.
        /// </summary>
        public DateTime Предыдущее_время;

        /// <summary>
        /// На сколько секунд ограничивается график.
        /// </summary>
        private TimeSpan? ограничение_времени;

        /// <summary>
        /// Нужно ли переводить графики на одну ось.
        /// </summary>
        private bool одна_ось;

        /// <summary>
        /// Идёт ли обновление осей.
        /// </summary>
        public bool Обновление_осей;

        /// <summary>
        /// Выделенная линия
        /// </summary>
        public Класс_выделенная_линия Текущий_график;

        /// <summary>
        /// Нужно ли выполнить очистку графиков.
        /// </summary>
        public bool Очистка_графиков;

        /// <summary>
        /// Линии графика.
        /// </summary>
        public List<Класс_линии_графика> Линии_графика;

        /// <summary>
        /// Кнопки графика.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private ObservableCollection<ToggleButton> кнопки_графика;

        /// <summary>
        /// Требуется ли вернуть график к предыдущему состоянию масштаба.
        /// </summary>
        private bool возврат_масштаба;

        /// <summary>
        /// Требуется ли сделать обновление графика.
        /// </summary>
        public bool Обновление_графика;

        /// <summary>
        /// Нужно ли отображать линию относительно времени.
        /// </summary>
        private bool относительно_времени;

        /// <summary>
        /// Индекс линии на оси Х.
        /// </summary>
        private int индекс_линии_на_оси_X;

        /// <summary>
        /// Синхронизация линий, чтобы не добавлять линии к датагриду во время добавления других линий.
        /// </summary>
        [NonSerialized]
        private object синхронизация_линий;

        /// <summary>
        /// Синхронизация линий, чтобы не добавлять линии к датагриду во время добавления других линий.
        /// </summary>
        [XmlIgnore]
        public object Синхронизация_линий => LazyInitializer.EnsureInitialized(ref синхронизация_линий)!;

        /// <summary>
        /// Возвращает атомарный снимок списка линий.
        /// </summary>
        public List<Класс_линии_графика> Снимок_линий()
        {
            // Copying under the same lock used when lines are added lets callers enumerate the
            // result while other code changes Линии_графика. A null list gives an empty copy
            // rather than null.
            lock (Синхронизация_линий)
            {
                return Линии_графика == null ? new List<Класс_линии_графика>() : new List<Класс_линии_графика>(Линии_графика);
            }
        }

        /// <summary>
        /// Время начала построения графика.
        /// </summary>
        public DateTime Время_начала
        {
            get
            {
                return время_начала;
            }
            set
            {
                время_начала = value;

                // The marker is added only in time mode (index -1), the mode in which the X axis
                // is built as a date-time axis.
                if (индекс_линии_на_оси_X == -1)
                {
                    // Year > 1 skips the default start value, because new DateTime(0), set in the
                    // constructor, has year 1. The vertical red dashed marker goes at Время_паузы,
                    // not at the new start time. A failure to add it is logged and the setter
                    // still notifies.
                    if (время_начала.Year > 1 && Время_паузы > new DateTime(0))
                    {
                        var annotations = Данные.Главное_окно?.Окно_графика?.Чарт_график?.Annotations;
                        if (annotations != null)
                        {
                            try
                            {
                                annotations.Add(Новая_аннотация_начала());
                            }
                            catch(Exception exc)
                            {
                                LogService.Logger.Error($"Не удалось добавить аннотацию. Ошибка: {exc}");
                            }
                        }
                    }
                }

                NotifyPropertyChanged("Время_начала");
            }
        }

        /// <summary>
        /// На сколько секунд ограничивается график.
        /// </summary>
        public TimeSpan? Ограничение_времени
        {
            get
            {
                return ограничение_времени;
            }
            set
            {
                try
                {
                    // The value is stored and announced before saving, so a failure while saving
                    // leaves the new value in place. The catch logs it and notifies once more.
                    ограничение_времени = value;

                    NotifyPropertyChanged("Ограничение_времени");

                    Сохранить_ограничение_времени_в_приложение();
                }
                catch (Exception exc)
                {
                    LogService.Logger.Error($"Не удалось сохранить ограничение времени графика в приложение. Ошибка: {exc}");
                    NotifyPropertyChanged("Ограничение_времени");
                }
            }
        }

        /// <summary>
        /// Нужно ли переводить графики на одну ось.
        /// </summary>
        public bool Одна_ось
        {
            get
            {
                return одна_ось;
            }
            set
            {
                // Only the field and the notification change here. The axis switch itself runs in
                // Попытка_перевести_график_на_одну_на_несколько_осей through the subscription made
                // in the constructor.
                одна_ось = value;

                NotifyPropertyChanged("Одна_ось");
            }
        }

        /// <summary>
        /// Требуется ли вернуть график к предыдущему состоянию масштаба.
        /// </summary>
        public bool Возврат_масштаба
        {
            get
            {
                return возврат_масштаба;
            }
            set
            {
                возврат_масштаба = value;

                NotifyPropertyChanged("Возврат_масштаба");
            }
        }

        /// <summary>
        /// Нужно ли отображать линию относительно времени.
        /// </summary>
        public bool Относительно_времени
        {
            get
            {
                return относительно_времени;
            }
            set
            {
                относительно_времени = value;

                // Обновление_осей stays true while listeners react and the chart is rebuilt, and
                // the finally clears it even if the rebuild throws.
                Обновление_осей = true;

                try
                {
                    NotifyPropertyChanged("Относительно_времени");

                    Обновить_график_относительно_времени();
                }
                finally
                {
                    Обновление_осей = false;
                }
            }
        }

        /// <summary>
        /// Индекс линии на оси Х.
        /// </summary>
        public int Индекс_линии_на_оси_X
        {
            get
            {
                return индекс_линии_на_оси_X;
            }
            set
            {
                // The index is stored inside Установить_индекс_линии_на_оси_x, which may also
                // rebuild the chart, so the notification goes out after any rebuild.
                Установить_индекс_линии_на_оси_x(value);

                NotifyPropertyChanged("Индекс_линии_на_оси_X");
            }
        }

        /// <summary>
        /// Кнопки графика.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ToggleButton> Кнопки_графика 
        { 
            get 
            { 
                return кнопки_графика; 
            } 
            set 
            { 
                кнопки_графика = value;

                NotifyPropertyChanged("Кнопки_графика"); 
            } 
        }

        /// <summary>
        /// Создать новую аннотацию начала.
        /// </summary>
        private OxyPlot.Wpf.LineAnnotation Новая_аннотация_начала()
        {
            // Vertical red dashed line at Время_паузы, converted to the double value that an
            // OxyPlot DateTimeAxis uses for X.
            return new OxyPlot.Wpf.LineAnnotation()
            {
                Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
                X = OxyPlot.Axes.DateTimeAxis.ToDouble(Время_паузы),
                Color = System.Windows.Media.Colors.Red,
                LineStyle = OxyPlot.LineStyle.Dash
            };
        }

        /// <summary>
        /// Удалить все числовые оси.
        /// </summary>
        private void Удалить_все_числовые_оси(OxyPlot.Wpf.Plot график)
        {
            var axes = график?.Axes;

            if (axes == null)
                return;

            // With two or fewer axes the count is zero or negative and the loop does not run.
            int axesCount = axes.Count - 2;            

            for (int v = 0; v < axesCount; v++)
            {
                // Removing at Count - 2 each time keeps the first and the last axis. With 5 axes,
                // axesCount is 3 and indices 3, 2 and 1 are removed, leaving the axes that were at
                // 0 and 4.
                axes.RemoveAt(axes.Count - 2);
            }

            график.InvalidatePlot(true);
        }

        /// <summary>
        /// Перевести график на одну ось.
        /// </summary>
        private void Перевести_линии_на_одну_ось(OxyPlot.Wpf.Plot график)
        {
            LogService.Logger.Debug("Одна ось");

            // The main window supplies the shared axis (osX). If it gives nothing, the switch is
            // abandoned and the mode field is not changed.
            OxyPlot.Wpf.Axis? osX = Данные.Главное_окно?.Добавить_ось_Y_на_график();

            if (osX == null)
                return;

            var series = график?.Series;

            if (series == null)
                return;

            var axes = график.Axes;

            if (axes == null)
                return;

            // AxisDistance 0 places the shared axis right at the plot edge.
            osX.AxisDistance = 0;

            // Every LineSeries is pointed at the key "Ось_Y", and series of other types keep their
            // axis key.
            foreach (OxyPlot.Wpf.Series item in series)
            {
                if (item is OxyPlot.Wpf.LineSeries линия)
                    линия.YAxisKey = "Ось_Y";
            }

            // Per-line axes are removed only when there are more axes than the two that are kept.
            if (axes.Count > 2)
            {
                Удалить_все_числовые_оси(график!);
            }

            // The field is set instead of the property, so no PropertyChanged is raised and the
            // Одна_ось subscription does not fire again.
            одна_ось = true;
        }

        /// <summary>
        /// Привязки линии графика.
        /// </summary>
        private Binding Привязка_линии_графика(Класс_линии_графика линия, string свойство)
        {
            // One-way binding that follows the named property of the line whenever the line raises
            // PropertyChanged.
            return new Binding()
            {
                Source = линия,
                Path = new PropertyPath(свойство),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Привязать линию к оси.
        /// </summary>
        private void Привязать_ось_к_линии(ref int попытки, Класс_линии_графика линия, OxyPlot.Wpf.LineSeries серия, double тэг, ref int i)
        {
            // The axis for this line comes from the main window. If it or the series is missing,
            // the caller's loop index is decremented so the same series is tried again.
            OxyPlot.Wpf.Axis? addedOsY = Данные.Главное_окно?.Добавить_ось_на_график(линия);

            if ((addedOsY != null) && (серия != null))
            {
                // A success resets the shared counter, so retries are counted from the last
                // success. The counter is not reset after the third failure, so later failing
                // lines get no retry until one succeeds.
                попытки = 0;

                Binding привязка = Привязка_линии_графика(линия, nameof(Класс_линии_графика.Цвет));

                // The same colour binding drives the axis line and its label text, so both follow
                // the line's Цвет.
                BindingOperations.SetBinding(addedOsY, OxyPlot.Wpf.Axis.AxislineColorProperty, привязка);
                BindingOperations.SetBinding(addedOsY, OxyPlot.Wpf.Axis.TextColorProperty, привязка);

                // The key is built from the series tag, so a tag of 3 gives "Ось_3".
                серия.YAxisKey = "Ось_" + тэг.ToString();
            }
            else if (попытки < 3)
            {
                попытки++;
                i--; //повтор
            }

            // Called after every attempt, whether it succeeded or not.
            Данные.Главное_окно?.Окно_графика.Обновить_график_не_во_время_обновления_осей();
        }

        /// <summary>
        /// Удалить ось Y.
        /// </summary>
        private void Удалить_ось_Y(OxyPlot.Wpf.Plot график)
        {
            var axes = график?.Axes;
            // With one axis or none there is nothing to remove. Otherwise only the first axis
            // keyed "Ось_Y" is removed.
            if (axes == null || axes.Count <= 1)
                return;
            var интересующая_ось = axes.FirstOrDefault(ось => ось?.Key == "Ось_Y");
            if (интересующая_ось == null)
                return;
            axes.Remove(интересующая_ось);
            график.InvalidatePlot(true);
            // The field, not the property, is cleared, so the Одна_ось subscription is not
            // triggered again.
            одна_ось = false;
            Данные.Главное_окно?.Окно_графика.Обновить_график_не_во_время_обновления_осей();
        }

        /// <summary>
        /// Перевести график на несколько осей.
        /// </summary>
        private void Перевести_линии_графика_на_несколько_осей(OxyPlot.Wpf.Plot график)
        {
            // Shared by every iteration, so the retry limit counts failures since the last success
            // rather than per line.
            int попытки = 0;

            LogService.Logger.Debug("Несколько осей");

            var series = график?.Series;
            
            if (series == null || Линии_графика == null)
            {
                return;
            }

            //сквозной цикл для перевода каждой ломанной на новую ось
            for (int i = 0; i < series.Count; i++)
            {
                // Only series whose Tag is a non-NaN double are matched to a line by ID. Other
                // series keep their current axis.
                if (((series[i]?.Tag) is double тэг) && (!double.IsNaN(тэг)))
                {
                    var линия = Линии_графика?.FirstOrDefault(линия => (линия is not null) && (линия.ID == тэг));

                    if (линия != null)
                    {
                        // i is passed by ref so that a failed attempt can step the loop back and
                        // retry this series.
                        Привязать_ось_к_линии(ref попытки, линия, (OxyPlot.Wpf.LineSeries)график!.Series[i], тэг, ref i);
                    }
                }
            }

            // After every line has its own axis, the shared "Ось_Y" axis is removed.
            Удалить_ось_Y(график!);
        }

        /// <summary>
        /// Перевести график на одну ось.
        /// </summary>
        private void Попытка_перевести_график_на_одну_на_несколько_осей(bool value)
        {
            // Receives the new Одна_ось value from the subscription made in the constructor.
            if (Состояние_приложения == null)
                return;

            Обновление_осей = true;

            try
            {
                OxyPlot.Wpf.Plot? график = Данные.Главное_окно?.Окно_графика?.Чарт_график;

                // The chart is changed only when it, its axes, its series and the line list exist
                // and no project is being opened or saved.
                if ((график != null) && (график.Axes != null) && (график.Series != null) && (Линии_графика != null)
                    && (Состояние_приложения.Открытие_сохранение_проекта == false)) //нельзя менять графики, когда идёт открытие проекта.
                {
                    if (value)
                    {
                        Перевести_линии_на_одну_ось(график);
                    }
                    else
                    {
                        Перевести_линии_графика_на_несколько_осей(график);
                    }
                }
                else
                {
                    // While a project is opened or saved, only the field records the requested
                    // mode and nothing is drawn.
                    if (Состояние_приложения.Открытие_сохранение_проекта == true)
                    {
                        одна_ось = value;
                    }
                }
            }
            finally
            {
                Обновление_осей = false;
            }

            // The refresh runs after the finally, when Обновление_осей is already false again.
            Данные.Главное_окно?.Окно_графика.Обновить_график_не_во_время_обновления_осей();
        }

        /// <summary>
        /// Серия принадлежит линии.
        /// </summary>
        private static bool Серия_принадлежит_линии(OxyPlot.Wpf.Series серия, Класс_линии_графика линия)
        {
            // A series belongs to a line when it is a LineSeries whose Tag is a double equal to
            // the line's ID. Any other series, or a null line, gives false.
            if((серия is OxyPlot.Wpf.LineSeries linSer) 
                && linSer.Tag is double тэг)
            {
                if (линия != null)
                    return тэг.Equals(линия.ID);
            }

            return false;
        }

        /// <summary>
        /// Установить линии графика относительно другой линии.
        /// </summary>
        private void Установить_линии_графика_относительно_другой_линии(Класс_линии_графика линия_на_оси_x)
        {            
            if (линия_на_оси_x == null) 
                return;

            // The line is marked as the X source before the view is rebuilt.
            линия_на_оси_x.На_оси_X = true;

            LogService.Logger.Info("Линии графика относительно линии \"" + (линия_на_оси_x.ID.ToString() ?? "") + "\"");

            // Exactly one rebuild happens either way. Switching Относительно_времени off runs the
            // rebuild from its setter, and when time mode is already off the rebuild is called
            // directly.
            if (относительно_времени)
                Относительно_времени = false;
            else
                Обновить_график_относительно_времени();
        }
        
        /// <summary>
        /// Установить линии графика относительно времени либо другой линии.
        /// </summary>
        private void Установить_линии_графика_относительно_времени_либо_другой_линии()
        {
            if (Линии_графика == null)
                return;

            // Example with 3 lines: index -1 or an empty list gives time mode, and index 2 uses
            // the third line. Index 5 is out of range and also falls back to time mode, which
            // resets the index to -1.
            if ((индекс_линии_на_оси_X == -1) || (Линии_графика.Count == 0))
            {
                Установить_линии_графика_относительно_времени();
            }
            else if (Линии_графика.Count > индекс_линии_на_оси_X)
            {
                Установить_линии_графика_относительно_другой_линии(Линии_графика[индекс_линии_на_оси_X]);
            }
            else
            {
                Установить_линии_графика_относительно_времени();
            }
        }

        /// <summary>
        /// Установить индекс линии на оси Х.
        /// </summary>
        private void Установить_индекс_линии_на_оси_x(int value)
        {
            Обновление_осей = true;

            try
            {
                var поток = Данные.Главное_окно?.Поток_конструктора;
                // Without the constructor worker, while it is busy, or without a line list, only
                // the index is stored and the chart is left as it is.
                if (поток == null || поток.IsBusy || Линии_графика == null)
                {
                    индекс_линии_на_оси_X = value;
                    return;
                }

                // All lines are unmarked first, so at most one line carries На_оси_X after the
                // switch.
                foreach (var линия in Линии_графика.Where(линия => линия is not null))
                {
                    линия.На_оси_X = false;
                }

                индекс_линии_на_оси_X = value;

                Установить_линии_графика_относительно_времени_либо_другой_линии();
            }
            finally
            {
                Обновление_осей = false;
            }
        }

        /// <summary>
        /// Установить линии графика относительно времени.
        /// </summary>
        private void Установить_линии_графика_относительно_времени()
        {
            // Writing the field directly avoids the index setter, which would lead back here
            // through Установить_индекс_линии_на_оси_x and repeat without end.
            индекс_линии_на_оси_X = -1;

            // Turning time mode on runs the rebuild from the Относительно_времени setter. When
            // time mode is already on, no rebuild happens here.
            if (!относительно_времени)
                Относительно_времени = true;

            LogService.Logger.Info("Линии графика относительно времени");
        }
            
        /// <summary>
        /// Заготовки осей.
        /// </summary>

        private OxyPlot.Wpf.LinearAxis Заготовка_оси_чисел(string формат_оси)
        {
            // Numeric bottom axis named "Ось_X" with dashed black grid lines, used when X shows
            // another line's values.
            OxyPlot.Wpf.LinearAxis ось = new()
            {
                Name = "Ось_X",
                MajorGridlineColor = System.Windows.Media.Colors.Black,
                MinorGridlineColor = System.Windows.Media.Colors.Black,
                MajorGridlineStyle = OxyPlot.LineStyle.Dash,
                MinorGridlineStyle = OxyPlot.LineStyle.Dash,
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                TicklineColor = System.Windows.Media.Colors.DeepSkyBlue,
                TextColor = System.Windows.Media.Colors.White,
                StringFormat = формат_оси
            };

            return ось;
        }

        private OxyPlot.Wpf.DateTimeAxis Заготовка_оси_времени(string формат_оси)
        {
            // Same look as the numeric axis. AbsoluteMinimum at the converted value of DateTime
            // tick 0 keeps panning and zooming from going before that moment.
            OxyPlot.Wpf.DateTimeAxis ось = new()
            {
                Name = "Ось_X",
                MajorGridlineColor = System.Windows.Media.Colors.Black,
                MinorGridlineColor = System.Windows.Media.Colors.Black,
                MajorGridlineStyle = OxyPlot.LineStyle.Dash,
                MinorGridlineStyle = OxyPlot.LineStyle.Dash,
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                TicklineColor = System.Windows.Media.Colors.DeepSkyBlue,
                TextColor = System.Windows.Media.Colors.White,
                StringFormat = формат_оси, 
                AbsoluteMinimum = OxyPlot.Axes.DateTimeAxis.ToDouble(new DateTime(0))
            };

            return ось;
        }

        /// <summary>
        /// Ось с заданной толщиной сетки.
        /// </summary>
        private OxyPlot.Wpf.Axis Ось_с_заданной_толщиной_сетки(OxyPlot.Wpf.Axis Ось_X)
        {
            // Grid thickness is copied from the chart's current first axis, which the callers then
            // replace. Without a chart or axes the new axis is returned unchanged.
            var axes = Данные.Главное_окно?.Окно_графика?.Чарт_график?.Axes;
            if (Ось_X is null || axes is not { Count: > 0 })
                return Ось_X!;

            var осьСиня = axes[0];
            if (осьСиня is null) return Ось_X;

            Ось_X.MajorGridlineThickness = осьСиня.MajorGridlineThickness;
            Ось_X.MinorGridlineThickness = осьСиня.MinorGridlineThickness;

            return Ось_X;
        }

        public OxyPlot.Wpf.LinearAxis? Новая_ось_чисел(string формат_оси)
        {
            OxyPlot.Wpf.LinearAxis ось = Заготовка_оси_чисел(формат_оси);
            // The helper returns the same instance it was given, so the cast yields the axis built
            // above.
            return Ось_с_заданной_толщиной_сетки(ось) as OxyPlot.Wpf.LinearAxis;            
        }

        public OxyPlot.Wpf.DateTimeAxis? Новая_ось_времени(string формат_оси)
        {
            OxyPlot.Wpf.DateTimeAxis ось = Заготовка_оси_времени(формат_оси);
            return Ось_с_заданной_толщиной_сетки(ось) as OxyPlot.Wpf.DateTimeAxis;
        }

        /// <summary>
        /// Биндинг цвета сетки.
        /// </summary>
        private Binding Биндинг_цвета_сетки(ColorPicker цвет_сетки)
        {
            // Follows the picker's SelectedColor one way, updating on each change.
            return new Binding()
            {
                Source = цвет_сетки,
                Path = new PropertyPath("SelectedColor"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Установить привязку после удаления предыдущей если имеется.
        /// </summary>
        public static void Установить_привязку_после_удаления(DependencyObject цель, DependencyProperty свойство, Binding привязка)
        {
            if (цель == null || свойство == null || привязка == null) 
                return;
            
            // Any existing binding is cleared before the new one is set, and a null argument makes
            // the call do nothing.
            if (BindingOperations.GetBinding(цель, свойство) != null) 
                BindingOperations.ClearBinding(цель, свойство);

            BindingOperations.SetBinding(цель, свойство, привязка);
        }

        /// <summary>
        /// Биндинг цвета сетки.
        /// </summary>
        public void Привязка_цвета_сетки()
        {
            var axes = Данные.Главное_окно?.Окно_графика?.Чарт_график?.Axes;
            if (axes is not { Count: > 0 }) return;

            var picker = Данные.Главное_окно?.Окно_графика?.Цвет_сетки;
            if (picker == null) return;

            // One binding object is reused for the major and minor grid colour of every axis, so
            // all grids follow the picker together.
            var binding = Биндинг_цвета_сетки(picker);
            foreach (var axis in axes)
            {
                if (axis == null) continue;
                Установить_привязку_после_удаления(axis, OxyPlot.Wpf.Axis.MajorGridlineColorProperty, binding);
                Установить_привязку_после_удаления(axis, OxyPlot.Wpf.Axis.MinorGridlineColorProperty, binding);
            }
        }

        /// <summary>
        /// Добавить линии на график относительно времени.
        /// </summary>
        private void Добавить_линии_относительно_времени()
        {            
            if ((Линии_графика != null) && (Данные.Главное_окно?.Окно_графика?.Чарт_график is OxyPlot.Wpf.Plot график))
            {
                var axes = график.Axes;
                // The first axis is replaced by a fresh time axis. The grid colour is rebound
                // afterwards, because the new axis has no binding yet.
                if (axes != null && axes.Count > 0)
                    axes[0] = Новая_ось_времени("");

                Привязка_цвета_сетки();

                var серии = график.Series;
                // Series are then given the lines' raw time-stamped points.
                if (серии != null && серии.Count > 0)
                    Цикл_привязки_серий_к_линиям(серии);
            }
        }

        /// <summary>
        /// Заполнить точки функции.
        /// </summary>
        private void Заполнить_точки_функции(Класс_линии_графика линия, List<DataPoint>? точки)
        {
            // Each point of линия is paired with a point of the X line whose time differs by less
            // than 15 ms, giving a point of (X-line value, this line's value).
            if (точки == null || точки.Count == 0 || линия == null) return;
            if (Линии_графика == null || Индекс_линии_на_оси_X < 0 || Линии_графика.Count <= Индекс_линии_на_оси_X) return;
            var источник = Линии_графика[Индекс_линии_на_оси_X];
            if (источник == null) return;
            // The pairing is a single forward merge, so both snapshots are expected in ascending X
            // order, and the source index i never moves back.
            lock (ChartLock)
            {
                var источникиТочек = источник.Снимок_точек();
                var новые_точки = new List<DataPoint>(точки.Count);
                var i = 0;
                // OxyPlot date-time X values are measured in days, so the 15 ms threshold is
                // converted to days, about 1.74e-7.
                var порогСинхро = TimeSpan.FromMilliseconds(15).TotalDays;

                foreach (var совр in точки)
                {
                    // Only the X of this line's point is checked, so a NaN or infinite Y passes
                    // into the result.
                    if (double.IsNaN(совр.X) || double.IsInfinity(совр.X))
                        continue;

                    // Source points that are invalid or more than 15 ms before the current point
                    // are skipped for good. For a point at t with source points at t−20 ms and t+5
                    // ms, the first is skipped and the second is paired.
                    while (i < источникиТочек.Count
                        && (double.IsNaN(источникиТочек[i].X) || double.IsInfinity(источникиТочек[i].X)
                            || double.IsNaN(источникиТочек[i].Y) || double.IsInfinity(источникиТочек[i].Y)
                            || источникиТочек[i].X < совр.X - порогСинхро))
                    {
                        i++;
                    }

                    // A source point more than 15 ms later is not consumed and stays available for
                    // the next point of this line. Once the source runs out, the remaining points
                    // get no pair.
                    if (i < источникиТочек.Count)
                    {
                        var близкий = источникиТочек[i];
                        if (!double.IsNaN(близкий.X) && !double.IsInfinity(близкий.X)
                            && Math.Abs(близкий.X - совр.X) < порогСинхро
                            && !double.IsNaN(близкий.Y) && !double.IsInfinity(близкий.Y))
                        {
                            новые_точки.Add(new DataPoint(близкий.Y, совр.Y));
                        }
                    }
                }

                // The paired list replaces the line's function points in one call, while ChartLock
                // is still held.
                линия.Заменить_точки_функции(новые_точки);
            }
        }

        /// <summary>
        /// Вставить подходящие точки.
        /// </summary>
        private void Вставить_подходящие_точки(Класс_линии_графика линия)
        {
            // Nothing is built unless a line is given and a non-null X line exists at a valid
            // current index.
            if (Линии_графика == null || Индекс_линии_на_оси_X < 0 || Линии_графика.Count <= Индекс_линии_на_оси_X || Линии_графика[Индекс_линии_на_оси_X] == null || линия == null) 
                return;

            var точки = линия.Снимок_точек();

            if (точки == null)
                return;

            Заполнить_точки_функции(линия, точки);
        }

        /// <summary>
        /// Цикл привязки серий к линиям.
        /// </summary>
        private void Цикл_привязки_серий_к_линиям(Collection<OxyPlot.Wpf.Series> серии)
        {
            if ((Линии_графика == null) || (Линии_графика.Count == 0))
                return;

            if ((серии == null) || (серии.Count == 0))
                return;

            foreach (var линия in Линии_графика)
            {
                if (линия != null)
                {
                    // Each line finds its series by tag, and lines without a series are skipped.
                    var серия = серии.FirstOrDefault(серия => Серия_принадлежит_линии(серия, линия));

                    if (серия != null)
                    {
                        // In time mode a series shows the line's snapshot of raw points.
                        серия.ItemsSource = линия.Снимок_точек();

                        if (string.IsNullOrWhiteSpace(серия.Title))
                            серия.Title = "";

                        // In OxyPlot tracker text, {2} and {4} are the X and Y values. The tooltip
                        // therefore shows the time as minutes:seconds.milliseconds and the value
                        // under the series title.
                        серия.TrackerFormatString = "Time: {2:mm:ss.fff} " 
                            + Environment.NewLine + серия.Title + ": {4}";
                    }
                }
            }
        }

        /// <summary>
        /// Привязать серии к линиям.
        /// </summary>
        private void Привязать_серии_к_линиям(Collection<OxyPlot.Wpf.Series> серии, OxyPlot.Wpf.Series Серия_индекса)
        {
            if ((Линии_графика == null) || (Линии_графика.Count == 0))
                return;

            if ((серии == null) || (серии.Count == 0))
                return;

            if (Серия_индекса == null)
                return;

            foreach (var линия in Линии_графика)
            {
                if (линия != null)
                {
                    var серия = серии.FirstOrDefault(серия => Серия_принадлежит_линии(серия, линия));

                    if (серия != null)
                    {
                        // In line-vs-line mode a series shows its paired function points, and the
                        // tooltip labels X with the title of the X line's series.
                        серия.ItemsSource = линия.Снимок_точек_функции();
                        серия.TrackerFormatString = Серия_индекса.Title + ": {2}" + Environment.NewLine + серия.Title + ": {4}";
                    }
                }
            }
        }

        /// <summary>
        /// Установить оси относительно времени.
        /// </summary>
        private void Установить_оси_относительно_времени()
        {
            // Requires a valid index whose line has a double ID. Otherwise the axes are left
            // unchanged.
            if (Линии_графика == null || Индекс_линии_на_оси_X < 0 || Линии_графика.Count <= Индекс_линии_на_оси_X || Линии_графика[Индекс_линии_на_оси_X]?.ID is not double id)
                return;

            var график = Данные.Главное_окно?.Окно_графика?.Чарт_график;
            var axes = график?.Axes;
            var серии = график?.Series;

            if (axes == null || серии == null || axes.Count <= 0 || серии.Count <= 0)
                return;

            // The format "#####################0.###" shows at least one integer digit and up to
            // three decimals, so 1234.56789 becomes 1234.568 and 3 stays 3.
            axes[0] = Новая_ось_чисел("#####################0.###")!;

            Привязка_цвета_сетки();

            // The X line's own series supplies the title used in the other series' tooltips. If no
            // series carries its ID, the series are not rebound.
            var первая_серия = серии.FirstOrDefault(серия => серия is OxyPlot.Wpf.LineSeries linSer && linSer.Tag is double тэг && тэг.Equals(id));
            if (первая_серия != null)
                Привязать_серии_к_линиям(серии, первая_серия);
        }

        /// <summary>
        /// Обновить точки относительно времени.
        /// </summary>
        private void Обновить_точки_относительно_времени()
        {
            if (Линии_графика == null) return;
            for (int i = 0; i < Линии_графика.Count; i++)
            {
                // Очищаем точки функции для ВСЕХ линий.
                Линии_графика[i]?.Заменить_точки_функции(null);

                // The X line itself gets no pairs and stays cleared.
                if (Индекс_линии_на_оси_X != i)
                    Вставить_подходящие_точки(Линии_графика[i]);
            }
        }

        /// <summary>
        /// Найти правильный индекс оси Х в прочих линиях.
        /// </summary>
        private int Определить_индекс_линии_на_оси_x()
        {
            // Returns the index of the first line marked На_оси_X, or -1 when none is marked or
            // the list is null.
            if (Линии_графика == null) return -1;
            for (int i = 0; i < Линии_графика.Count; i++)
            {
                var линия = Линии_графика[i];
                if (линия != null && линия.На_оси_X)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Обновить график в зависимости от флага Относительно_времени.
        /// </summary>
        private void Обновить_график_относительно_времени()
        {
            var поток = Данные.Главное_окно?.Поток_конструктора;
            // Nothing is rebuilt while the constructor worker is missing or busy, or when there is
            // no line list.
            if (поток == null || поток.IsBusy || Линии_графика == null) return;

            lock (ChartLock)
            {
                if (относительно_времени)
                {
                    // Setting the property to -1 runs the index setter, which unmarks every line.
                    // Because time mode is already on, that setter only logs, and the time axis is
                    // then built below.
                    if (индекс_линии_на_оси_X != -1)
                        Индекс_линии_на_оси_X = -1;

                    Добавить_линии_относительно_времени();
                }
                else
                {
                    // In line-vs-line mode the pairs are rebuilt first, then the numeric axis and
                    // the series bindings that show them. With a negative index nothing changes.
                    if (индекс_линии_на_оси_X >= 0)
                    {
                        Обновить_точки_относительно_времени();
                        Установить_оси_относительно_времени();
                    }
                }
            }
        }

        /// <summary>
        /// Сохранить ограничение времени в приложение.
        /// </summary>
        private void Сохранить_ограничение_времени_в_приложение()
        {
            // Nothing is saved for a null limit, when the constructor worker is missing or busy,
            // or when the stored setting already holds this value. Otherwise the user setting is
            // written and saved.
            if (ограничение_времени is null) return;
            var поток = Данные.Главное_окно?.Поток_конструктора;
            if (поток == null || поток.IsBusy) return;
            var настройки = MViewer.Properties.Settings.Default;
            if (настройки == null) return;
            if (настройки.Ограничение_времени == ограничение_времени.Value) return;
            настройки.Ограничение_времени = ограничение_времени.Value;
            настройки.Save();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Класс графика.
        /// </summary>
        public Класс_графика()
        {
            // The collections are created first, so the property setters below find a non-null
            // line list.
            Кнопки_графика = new ObservableCollection<ToggleButton>();
            Линии_графика = new List<Класс_линии_графика>();

            Предыдущее_время = DateTime.Now;

            Текущий_график = new Класс_выделенная_линия() 
            { 
                Название = "" 
            };

            // Set through the property, but with the index field still 0 and the year equal to 1,
            // no annotation is added.
            Время_начала = new DateTime(0);
            Время_паузы = new DateTime(0);

            Возврат_масштаба = false;
            // Time mode is switched on before the index is set to -1. Each setter may rebuild the
            // chart when the main window and its constructor worker are available.
            Относительно_времени = true;

            Индекс_линии_на_оси_X = -1;

            // Skip(1) drops the value WhenAnyValue emits on subscribing, so only later changes of
            // Одна_ось switch the axes. The switch also waits until Состояние_приложения exists.
            this.WhenAnyValue(x => x.Одна_ось)
                .Skip(1).Where(_ => Данные.Состояние_приложения != null)
                .Subscribe(Попытка_перевести_график_на_одну_на_несколько_осей);
        }

        /// <summary>
        /// Оповещение графика о своих изменениях.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
