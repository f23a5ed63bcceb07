/*
 * Binds one device parameter to one panel control and keeps the control in step with the
 * parameter's value. Assigning Параметр_устройства subscribes to that parameter's PropertyChanged
 * event. Each "Байты_значения" change is then routed by control type: a chart gets a timestamped
 * point and loses points older than the control's time limit, and an animation maps the numeric
 * value to a frame position or to a playback frequency and direction. Assigning Текущий_контрол
 * creates and attaches a line series only when the control is a chart and the parameter is already
 * set, so the parameter must be assigned first for a series to appear. Line style values live in
 * fields and are pushed to the series whenever one exists, and Dispose detaches from the
 * parameter.
 */
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;
using NAudio.Wave;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using OxyPlot.Wpf;
using DateTimeAxis = OxyPlot.Axes.DateTimeAxis;
using LineSeries = OxyPlot.Series.LineSeries;
using MViewer.Классы.Пульт.Контролы.Excel;
using System.Linq;

namespace MViewer.Классы.Пульт
{
    /// <summary>
    /// Fields marked NonSerialized and XmlIgnore (control, previous value, series, points) exist
    /// only at run time; the remaining fields are what gets persisted.
    /// </summary>
    public class Класс_параметра_пульта : INotifyPropertyChanged, IDisposable
    {
        #region Переменные класса
        /// <summary>
        /// Both binary and XML serialization skip this field, so after loading it stays null until
        /// Текущий_контрол is assigned again.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private Класс_контрола текущий_контрол;
        private Parameter параметр_устройства;
        /// <summary>
        /// Last numeric value already applied to the animation. It starts at 0, so a first incoming
        /// value of exactly 0 does not move the animation.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private double прежнее_значение_параметра;
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private LineSeries серия;
        private Color цвет_линии;
        private ushort толщина_линии;
        private ushort размер_точек;
        /// <summary>
        /// This same list instance serves as the series' ItemsSource. Points are appended and
        /// trimmed in place, so the series sees the changes without being rebound.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private List<DataPoint> точки;
        private bool осуществлять_сброс;
        private bool осуществлять_сброс_2;
        private double записываемое_значение;
        private double записываемое_значение_2;
        private double значение_сброса;
        private double значение_сброса_2;
        private bool разрешено_чтение;
        private bool разрешена_запись;

        private bool бит;
        private int номер_бита;

        private double инкремент;

        public int Текущее_состояние_индикатора;
        private ObservableCollection<Состояние_индикатора> cостояния_индикатора;

        private Элемент_таблицы_Excel _ключExcel;
        #endregion

        #region Свойства класса
        /// <summary>
        /// Текущий контрол
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Класс_контрола Текущий_контрол
        {
            get => текущий_контрол;

            set
            {
                // The field is set before Добавить_серию_на_график runs, because that method reads
                // it. Each assignment of a chart control while a parameter is set adds another new
                // series to that control's plot.
                текущий_контрол = value;
                Добавить_серию_на_график();

                // Excel-key controls need a key element. An existing key, for example one that was
                // loaded, is kept rather than replaced.
                if (текущий_контрол?.Тип == Тип_контрола.Ключи_Excel && Ключ_Excel == null)
                {
                    Ключ_Excel = new Элемент_таблицы_Excel();
                }

                NotifyPropertyChanged("Текущий_контрол");
            }
        }

        /// <summary>
        /// Подключаемый параметр
        /// </summary>
        public Parameter Параметр_устройства
        {
            get => параметр_устройства;

            set
            {
                // Unsubscribe from the previous parameter so its value changes stop driving this
                // control; a failure here is logged and does not stop the new parameter from being
                // assigned.
                if (параметр_устройства != null)
                {
                    try
                    {
                        параметр_устройства.PropertyChanged -= Обновить_контрол;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Не удалось обновить название серии. Ошибка: " + ex, "Параметр_устройства");
                    }
                }

                параметр_устройства = value;
                // This only renames a series that already exists; it never creates one, even for a
                // chart control.
                Обновить_название_серии();

                if (параметр_устройства != null)
                {
                    // From here on every property change of the parameter reaches Обновить_контрол
                    // until the parameter is replaced or Dispose is called.
                    параметр_устройства.PropertyChanged += Обновить_контрол;
                }

                NotifyPropertyChanged("Параметр_устройства");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public LineSeries Серия
        {
            get => серия;
            set
            {
                серия = value;
                // Copies the stored title, color, thickness and marker size onto the new series;
                // assigning null skips this.
                Обновить_параметры_серии();
                NotifyPropertyChanged("Серия");
            }
        }

        /// <summary>
        /// Цвет линии
        /// </summary>
        public Color Цвет_линии
        {
            get => цвет_линии;

            set
            {
                // Both transparent white (Colors.Transparent) and transparent black (#00000000)
                // are ignored and the previous color is kept. A default-constructed Color, which
                // is transparent black, therefore cannot clear the line color.
                if (value == Colors.Transparent || value == (Color)ColorConverter.ConvertFromString("#00000000"))
                {
                    return;
                }

                цвет_линии = value;

                if (Серия != null)
                {
                    Серия.Color = цвет_линии.ToOxyColor();
                }

                NotifyPropertyChanged("Цвет_линии");
            }
        }

        /// <summary>
        /// Толщина линии
        /// </summary>
        public ushort Толщина_линии
        {
            get => толщина_линии;

            set
            {
                // Stored even when no series exists yet, so Обновить_параметры_серии can apply it
                // later.
                толщина_линии = value;

                if (Серия != null)
                {
                    Серия.StrokeThickness = толщина_линии;
                }

                NotifyPropertyChanged("Толщина_линии");
            }
        }

        /// <summary>
        /// Размер точек
        /// </summary>
        public ushort Размер_точек
        {
            get => размер_точек;

            set
            {
                размер_точек = value;

                if (Серия != null)
                {
                    Серия.MarkerSize = размер_точек;
                }

                NotifyPropertyChanged("Размер_точек");
            }
        }

        /// <summary>
        /// Точки графика
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<DataPoint> Точки
        {
            get => точки;

            set
            {
                точки = value;
                NotifyPropertyChanged("Точки");
            }
        }

        /// <summary>
        /// Осуществлять сброс
        /// </summary>
        public bool Осуществлять_сброс
        {
            get => осуществлять_сброс;

            set
            {
                осуществлять_сброс = value;
                NotifyPropertyChanged("Осуществлять_сброс");
            }
        }

        /// <summary>
        /// Осуществлять сброс 2
        /// </summary>
        public bool Осуществлять_сброс_2
        {
            get => осуществлять_сброс_2;

            set
            {
                осуществлять_сброс_2 = value;
                NotifyPropertyChanged("Осуществлять_сброс_2");
            }
        }

        /// <summary>
        /// Записываемое значение
        /// </summary>
        public double Записываемое_значение
        {
            get => записываемое_значение;

            set
            {
                записываемое_значение = value;
                NotifyPropertyChanged("Записываемое_значение");
            }
        }

        /// <summary>
        /// Записываемое значение 2
        /// </summary>
        public double Записываемое_значение_2
        {
            get => записываемое_значение_2;

            set
            {
                записываемое_значение_2 = value;
                NotifyPropertyChanged("Записываемое_значение_2");
            }
        }

        /// <summary>
        /// Значение сброса
        /// </summary>
        public double Значение_сброса
        {
            get => значение_сброса;
            set
            {
                значение_сброса = value;
                NotifyPropertyChanged("Значение_сброса");
            }
        }

        /// <summary>
        /// Значение сброса 2
        /// </summary>
        public double Значение_сброса_2
        {
            get => значение_сброса_2;
            set
            {
                значение_сброса_2 = value;
                NotifyPropertyChanged("Значение_сброса_2");
            }
        }

        /// <summary>
        /// Разрешено чтение
        /// </summary>
        public bool Разрешено_чтение
        {
            get => разрешено_чтение;

            set
            {
                разрешено_чтение = value;
                NotifyPropertyChanged("Разрешено_чтение");
            }
        }

        /// <summary>
        /// Разрешено запись
        /// </summary>
        public bool Разрешена_запись
        {
            get => разрешена_запись;

            set
            {
                разрешена_запись = value;
                NotifyPropertyChanged("Разрешена_запись");
            }
        }

        public bool Бит
        {
            get => бит;

            set
            {
                // Setting the flag to true relabels the indicator states at once; setting it to
                // false changes nothing in them.
                бит = value;
                Обновить_битовые_состояния_индикатора();
                NotifyPropertyChanged("Бит");
            }
        }

        public int Номер_бита
        {
            get => номер_бита;

            set
            {
                номер_бита = value;
                NotifyPropertyChanged("Номер_бита");
            }
        }

        /// <summary>
        /// Инкремент
        /// </summary>
        public double Инкремент
        {
            get => инкремент;

            set
            {
                инкремент = value;
                NotifyPropertyChanged("Инкремент");
            }
        }

        /// <summary>
        /// Состояния индикатора
        /// </summary>
        public ObservableCollection<Состояние_индикатора> Состояния_индикатора
        {
            get => cостояния_индикатора;

            set
            {
                cостояния_индикатора = value;
                NotifyPropertyChanged("Состояния_индикатора");
            }
        }

        /// <summary>
        /// Таблица Excel
        /// </summary>
        public Элемент_таблицы_Excel Ключ_Excel
        {
            get => _ключExcel;

            set
            {
                _ключExcel = value;
                NotifyPropertyChanged(nameof(Ключ_Excel));
            }
        }
        #endregion

        #region Приватные методы
        /// <summary>
        /// Новая серия
        /// </summary>
        /// <param name="название_параметра">Название параметра</param>
        /// <returns></returns>
        private LineSeries Новая_серия(string название_параметра)
        {
            // X and Y values come from DataPoint. The axis keys must match axes named "Ось_X" and
            // "Ось_Y" on the control's plot model. In the tracker text, {2} is the X value shown
            // as a time and {4} is the Y value. ItemsSource binds to whatever list Точки holds at
            // this moment.
            return new LineSeries
            {
                DataFieldX = "X",
                DataFieldY = "Y",
                YAxisKey = "Ось_Y",
                XAxisKey = "Ось_X",
                TrackerFormatString = "Время: {2:mm:ss.fff} " + Environment.NewLine + название_параметра + ": {4:0.###}",
                MarkerType = MarkerType.Circle,
                ItemsSource = Точки
            };
        }

        /// <summary>
        /// InvalidatePlot(true) makes OxyPlot re-read the series data before redrawing. Any
        /// exception is logged rather than passed to the caller.
        /// </summary>
        private static void Обновить_график(PlotModel модель_графика)
        {
            try
            {
                модель_графика?.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
                Logger.Error("Не удалось обновить график. Ошибка: " + ex);
            }
        }

        private void Добавить_серию_на_график()
        {
            // Only chart controls with a connected parameter get a series.
            if (текущий_контрол == null || текущий_контрол.Тип != Тип_контрола.График || параметр_устройства == null)
            {
                return;
            }

            // A fresh points list has to exist before Новая_серия, because the series binds to
            // Точки at creation.
            Точки = new List<DataPoint>();
            Серия = Новая_серия(параметр_устройства.Название);
            // Thickness 2 and marker size 0 are forced here through the setters, replacing any
            // stored values for this new series.
            Толщина_линии = 2;
            Размер_точек = 0;
            var модель_графика = текущий_контрол?.PlotModel;

            var серии = модель_графика?.Series;

            // When the control has no plot model, the series is still created and kept, but it is
            // not shown anywhere.
            if (серии == null)
            {
                return;
            }

            серии.Add(Серия);
            Обновить_график(модель_графика);
        }

        private void Обновить_название_серии()
        {
            if (текущий_контрол != null && текущий_контрол.Тип == Тип_контрола.График && Серия != null && параметр_устройства != null)
            {
                Серия.Title = параметр_устройства.Название;
            }
        }

        /// <summary>
        /// Converts each point's X back to a DateTime and drops points older than the control's
        /// time limit. Example: with a 30 s limit, a point added at 12:00:00 is removed on the
        /// first update after 12:00:30.
        /// </summary>
        private void Удалить_старые_точки()
        {
            if (Точки != null && Точки.Count > 0 && Текущий_контрол != null)
            {
                Точки.RemoveAll(точка => DateTime.Now - DateTimeAxis.ToDateTime(точка.X) > Текущий_контрол.Ограничение_времени_графика);
            }
        }

        private void Обновить_точки_графика()
        {
            // While the control forbids chart updates, incoming values are not recorded at all, so
            // that period leaves a gap on the chart.
            if (Точки == null || параметр_устройства == null || текущий_контрол == null
                || текущий_контрол.Обновление_графика_запрещено || Текущий_контрол == null)
            {
                return;
            }

            // X is the current time in OxyPlot's DateTimeAxis double form, and Y is the
            // parameter's numeric value.
            Точки.Add(new DataPoint(DateTimeAxis.ToDouble(DateTime.Now), параметр_устройства.Числовое_значение));
            Удалить_старые_точки();

            if (Серия != null)
            {
                Серия.ItemsSource = Точки;
            }

            Текущий_контрол?.Обновить_график();
        }

        /// <summary>
        /// Обновить частоту при прямом обратном направлении
        /// </summary>
        /// <param name="обратное">Обратное</param>
        /// <param name="данные">Данные</param>
        /// <param name="разница_1">Разница 1</param>
        /// <param name="разница_2">Разница 2</param>
        private static void Обновить_частоту_при_прямом_обратном_направлении(
            bool обратное, 
            Класс_анимированного_изображения данные,
            double разница_1,
            double разница_2)
        {
            if (данные == null)
            {
                return;
            }

            // Frequency scales linearly with the distance from neutral relative to the full range.
            // Example: max frequency 10, neutral 0, max forward 100, value 25 gives 10 * 25 / 100
            // = 2.5.
            double новая_частота = данные.Максимальная_частота * разница_1 / разница_2;
            данные.Обновить_частоту_анимации(новая_частота);
            данные.Обратное_направление = обратное;
        }

        /// <summary>
        /// Направление прямое
        /// </summary>
        /// <param name="данные">Данные</param>
        /// <returns></returns>
        private bool Направление_прямое(Класс_анимированного_изображения данные)
        {
            // Forward covers values in (neutral, max forward]. The method also returns true when
            // either object is null, whereas the reverse check returns false in that case.
            return параметр_устройства == null || данные == null
                || параметр_устройства.Числовое_значение <= данные.Макс_прямое_значение && параметр_устройства.Числовое_значение > данные.Нейтральное_значение;
        }

        /// <summary>
        /// Направление обратное
        /// </summary>
        /// <param name="данные">Данные</param>
        /// <returns></returns>
        private bool Направление_обратное(Класс_анимированного_изображения данные)
        {
            // Reverse covers values in [max reverse, neutral).
            return параметр_устройства != null && данные != null
                && параметр_устройства.Числовое_значение >= данные.Макс_обратное_значение && параметр_устройства.Числовое_значение < данные.Нейтральное_значение;
        }

        private void Обновить_анимацию_частоты_в_зависимости_от_направления(
            Класс_анимированного_изображения данные,
            double разница)
        {
            if (параметр_устройства == null || данные == null)
            {
                return;
            }

            // An exact match with the neutral value stops the animation and leaves the direction
            // flag as it was.
            if (параметр_устройства.Числовое_значение == данные.Нейтральное_значение)
            {
                данные.Обновить_частоту_анимации(0);

                return;
            }

            // The forward check runs first, so it decides any value that would also fit the
            // reverse range.
            if (Направление_прямое(данные))
            {
                Обновить_частоту_при_прямом_обратном_направлении(
                    false, 
                    данные, 
                    разница,
                    данные.Макс_прямое_значение - данные.Нейтральное_значение);

                return;
            }

            if (Направление_обратное(данные))
            {
                // The difference is negated so the ratio stays positive. Example: neutral 0, max
                // reverse -50, value -10 gives 10 / 50 = 0.2 of max frequency, played in reverse.
                Обновить_частоту_при_прямом_обратном_направлении(
                    true,
                    данные,
                    -разница,
                    данные.Нейтральное_значение - данные.Макс_обратное_значение);

                // A value outside both ranges leaves the frequency and direction unchanged.
                return;
            }
        }

        /// <summary>
        /// Checks the values shared by both modes. The max reverse value is checked only in
        /// frequency mode, because position mode does not use it.
        /// </summary>
        private bool Значения_характеристик_анимаций_определены(Класс_анимированного_изображения данные)
        {
            return параметр_устройства != null && данные != null 
                && !double.IsNaN(параметр_устройства.Числовое_значение) && !double.IsNaN(данные.Макс_прямое_значение)
                && !double.IsNaN(данные.Нейтральное_значение);
        }

        private void Обновить_анимацию_в_режиме_Частота(Класс_анимированного_изображения данные)
        {
            // Any NaN among the bounds or the max frequency skips the update entirely, so the
            // animation keeps its last frequency.
            if (данные == null || !Значения_характеристик_анимаций_определены(данные) || double.IsNaN(данные.Макс_обратное_значение)
                || double.IsNaN(данные.Максимальная_частота) || параметр_устройства == null)
            {
                return;
            }

            double разница = параметр_устройства.Числовое_значение - данные.Нейтральное_значение;

            Обновить_анимацию_частоты_в_зависимости_от_направления(данные, разница);
        }

        private void Обновить_анимацию_в_режиме_Позиция(Класс_анимированного_изображения данные)
        {
            if (!Значения_характеристик_анимаций_определены(данные))
            {
                return;
            }

            if (данные?.Байты_картинок != null && данные.Байты_картинок.Count > 0 && параметр_устройства != null
                && параметр_устройства.Числовое_значение <= данные.Макс_прямое_значение
                && параметр_устройства.Числовое_значение >= данные.Нейтральное_значение)
            {
                // Maps [neutral, max forward] onto frame indexes 0..Count-1. Example: 11 frames,
                // neutral 0, max 100, value 37 gives round(10 * 0.37) = 4. Math.Round uses
                // banker's rounding, so 2.5 becomes 2, and values outside the range keep the last
                // position.
                данные.Позиция = (int)Math.Round(
                    (данные.Байты_картинок.Count - 1)
                    * (параметр_устройства.Числовое_значение - данные.Нейтральное_значение)
                    / (данные.Макс_прямое_значение - данные.Нейтральное_значение));
            }
        }

        /// <summary>
        /// Обновить контрол
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Обновить_контрол(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of "Байты_значения" counts as a new value; other parameter property
            // changes are ignored.
            if (e?.PropertyName != "Байты_значения" || текущий_контрол == null)
            {
                return;
            }

            switch (текущий_контрол.Тип)
            {
                case Тип_контрола.График:

                    try
                    {
                        Обновить_точки_графика();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Не удалось обновить точки графика. Ошибка: " + ex);
                    }

                    break;

                case Тип_контрола.Анимация:
                    // Unlike the chart branch, this call has no try/catch, so its exceptions reach
                    // whoever raised the parameter's PropertyChanged.
                    Обновить_анимированное_изображение();

                    break;
            }
        }

        private void Обновить_анимированное_изображение()
        {
            // An unchanged value is skipped, so repeated identical readings do not touch the
            // animation.
            if (параметр_устройства == null || параметр_устройства.Числовое_значение == прежнее_значение_параметра)
            {
                return;
            }

            Класс_анимированного_изображения данные = текущий_контрол?.Данные_анимированного_изображения;

            if (данные == null)
            {
                return;
            }

            // The value is recorded before mode handling, so a value rejected by the range or NaN
            // checks is not retried until the value changes.
            прежнее_значение_параметра = параметр_устройства.Числовое_значение;

            switch (данные.Режим_анимации)
            {
                case Режим_анимированного_изображения.Позиция:
                    Обновить_анимацию_в_режиме_Позиция(данные);

                    break;

                case Режим_анимированного_изображения.Частота:
                    Обновить_анимацию_в_режиме_Частота(данные);

                    break;
            }
        }

        /// <summary>
        /// Обнвовить параметры серии
        /// </summary>
        private void Обновить_параметры_серии()
        {
            if (серия == null)
            {
                return;
            }

            if (параметр_устройства != null)
            {
                серия.Title = параметр_устройства.Название;
            }

            // Applies the same transparency rule as the Цвет_линии setter, so an unset color
            // leaves the series' own default.
            if (цвет_линии != Colors.Transparent && цвет_линии != (Color)ColorConverter.ConvertFromString("#00000000"))
            {
                серия.Color = цвет_линии.ToOxyColor();
            }

            серия.StrokeThickness = толщина_линии;
            серия.MarkerSize = размер_точек;
        }

        /// <summary>
        /// Обновить битовые состояния индикатора
        /// </summary>
        private void Обновить_битовые_состояния_индикатора()
        {
            // Needs at least five states. In bit mode the first two states are labelled "0" and
            // "1", states 2 to 4 are deactivated, and any later states are left untouched.
            if (cостояния_индикатора == null || !бит || cостояния_индикатора.Count <= 4)
            {
                return;
            }

            if (cостояния_индикатора[0] != null)
            {
                cостояния_индикатора[0].Текст = "0";
            }

            if (cостояния_индикатора[1] != null)
            {
                cостояния_индикатора[1].Текст = "1";
            }

            for (int i = 2; i < 5; i++)
            {
                if (cостояния_индикатора[i] != null)
                {
                    cостояния_индикатора[i].Активно = false;
                }
            }
        }
        #endregion

        #region Методы класса
        /// <summary>
        /// Создать копию параметра пульта
        /// </summary>
        /// <param name="контрол">Контрол</param>
        /// <returns></returns>
        public Класс_параметра_пульта Копия_параметра_пульта(Класс_контрола контрол)
        {
            // Initializer assignments run in the order written. Текущий_контрол is set while the
            // copy's parameter is still null, so no chart series is created here. The copy then
            // subscribes to the same shared device Parameter object. Бит is set before the states
            // exist, so the copied state texts are not relabelled.
            var параметр = new Класс_параметра_пульта
            {
                Текущий_контрол = контрол,
                Параметр_устройства = Параметр_устройства,
                прежнее_значение_параметра = прежнее_значение_параметра,
                Серия = null,
                Цвет_линии = Цвет_линии,
                Толщина_линии = Толщина_линии,
                Размер_точек = Размер_точек,
                Точки = new List<DataPoint>(),
                Осуществлять_сброс = Осуществлять_сброс,
                Осуществлять_сброс_2 = Осуществлять_сброс_2,
                Записываемое_значение = Записываемое_значение,
                Записываемое_значение_2 = Записываемое_значение_2,
                Значение_сброса = Значение_сброса,
                Значение_сброса_2 = Значение_сброса_2,
                Разрешено_чтение = Разрешено_чтение,
                Разрешена_запись = Разрешена_запись,
                Бит = Бит,
                Номер_бита = Номер_бита,
                Инкремент = Инкремент,
                Текущее_состояние_индикатора = Текущее_состояние_индикатора,
                Состояния_индикатора = Копия_состояний_индикатора()
            };

            // The key is copied only when this instance's own control is of the Excel-key type,
            // whatever the argument's type is. This assignment also replaces any empty key the
            // Текущий_контрол setter created on the copy.
            параметр.Ключ_Excel = Текущий_контрол?.Тип == Тип_контрола.Ключи_Excel 
                ? new Элемент_таблицы_Excel 
                {
                    Ключ = Ключ_Excel.Ключ,
                    Тип = Ключ_Excel.Тип
                } 
                : null;

            return параметр;
        }

        /// <summary>
        /// Копия состояний индикатора
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<Состояние_индикатора> Копия_состояний_индикатора()
        {
            // A null collection stays null. Each state is copied through Копия, and null entries
            // are kept as null so positions still line up.
            if (Состояния_индикатора == null)
            {
                return null;
            }

            var состояния = new ObservableCollection<Состояние_индикатора>();

            if (Состояния_индикатора.Count > 0)
            {
                foreach (Состояние_индикатора состояние in Состояния_индикатора)
                {
                    состояния.Add(состояние?.Копия());
                }
            }

            return состояния;
        }

        /// <summary>
        /// Остановить все звуки
        /// </summary>
        public void Остановить_все_звуки()
        {
            if (Состояния_индикатора == null || Состояния_индикатора.Count <= 0)
            {
                return;
            }

            // Each state stops its own player; null entries are skipped.
            foreach (Состояние_индикатора состояние in Состояния_индикатора)
            {
                состояние?.Остановить_проигрыватель();
            }
        }
        #endregion

        #region Интерфейсы
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        // Реализация интерфейса IDisposable
        public void Dispose()
        {
            // Only detaches from the parameter; a series already added to a chart stays on it.
            if (параметр_устройства == null)
            {
                return;
            }

            try
            {
                параметр_устройства.PropertyChanged -= Обновить_контрол;
            }
            catch (Exception ex)
            {
                Logger.Error("Не удалось удалить событие обновления контрола. Ошибка: " + ex);
            }
        }
        #endregion
    }
}
