/*
 * Builds the WPF data templates that the device log window keeps as resources, and drives the log
 * chart, an OxyPlot WPF Plot. Each log parameter gets a toggle button. Checking it can add a left
 * Y axis and a line series whose colour and axis offset are bound to the last entry of
 * Линии_graphs state in Линии_графика, so a line has to be appended there before its axis and
 * series are created. The first chart axis is always treated as the X axis: it is swapped between
 * a record-number axis and a date axis, zoomed with the C and D keys, reset after a series is
 * added, and recoloured black only while the chart is saved. Journal rows get their date and time
 * from the cells picked by combo-box events. Plotted dates are rebuilt so that a backward or
 * year-changing jump leaves a gap in the line and adds a red marker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MViewer.Base;
using MViewer.DeviceLogs.Models;
using MViewer.LogService;
using MViewer.Классы.График;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство.Параметр;
using OxyPlot;
using OxyPlot.Wpf;
using AxisPosition = OxyPlot.Axes.AxisPosition;
using TickStyle = OxyPlot.Axes.TickStyle;
using LineAnnotationType = OxyPlot.Annotations.LineAnnotationType;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace MViewer.DeviceLogs.ViewModels
{
    public partial class DeviceLogs_ViewModel : ViewModelBase
    {
        #region Загрузка шаблонов ресурсов по умолчанию 

            #region 1. Узлы визуального дерева для шаблонов ресурсов по умолчанию

    /// <summary>
    /// Builds a centred Label with a white foreground whose Content gets the binding returned by
    /// Привязка_шаблона(string.Empty, null).
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_Текст_отображение()
    {
    FrameworkElementFactory Узел = new FrameworkElementFactory(typeof(Label));
    Узел.SetBinding(ContentControl.ContentProperty, Привязка_шаблона(string.Empty, null));
    Узел.SetValue(Control.ForegroundProperty, new SolidColorBrush(Colors.White));
    Узел.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
    Узел.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

    return Узел;
    }

    /// <summary>
    /// Builds a Grid: its columns come from Массив_столбцов_Время_значение and its child nodes from
    /// Массив_узлов_время_значение, with null nodes skipped.
    /// </summary>
    private static FrameworkElementFactory Корневой_узел_Время_значение()
    {
    FrameworkElementFactory Корневое_дерево = new FrameworkElementFactory(typeof(Grid));
    Добавить_столбцы_в_таблицу(Корневое_дерево, Массив_столбцов_Время_значение());

    IEnumerable<FrameworkElementFactory> Узлы_деревьев = Массив_узлов_время_значение();
    // A null node list makes the whole root null, and Шаблон_из_узла then wraps that null as the
    // template's VisualTree.
    if (Узлы_деревьев == null)
    {
        return null;
    }

    foreach (FrameworkElementFactory Элемент in Узлы_деревьев)
    {
        if (Элемент == null)
        {
           continue;
        }

        Корневое_дерево.AppendChild(Элемент);
    }

    return Корневое_дерево;
    }

            #endregion

            #region 2. Шаблоны ресурсов

    /// <summary>
    /// The factory becomes the template's VisualTree, and no check is made. A null node therefore
    /// gives a template with no visual tree.
    /// </summary>
    private static DataTemplate Шаблон_из_узла(FrameworkElementFactory узел)
    {
    DataTemplate Шаблон_по_умолчанию = new DataTemplate(){ VisualTree = узел };
        
    return Шаблон_по_умолчанию;
    }

    /// <summary>
    /// Pairs each resource key with a newly built template. Every call builds all six factory trees
    /// again, even when Инициализация_шаблонов will keep none of them.
    /// </summary>
    private static IEnumerable<(string, DataTemplate)> Массив_шаблонов()
    {
    return new []
    {
        ("Ресурс_текст_отображение", Шаблон_из_узла(Корневой_узел_Текст_отображение())),
        ("Ресурс_Значение_время", Шаблон_из_узла(Корневой_узел_Время_значение())),
        ("Ресурс_Значение_Текст", Шаблон_из_узла(Корневой_узел_дабл_значение())),
        ("Ресурс_Значение_Комбо", Шаблон_из_узла(Корневой_узел_комбо_значение())),
        ("Ресурс_Значение_Чек", Шаблон_из_узла(Корневой_узел_Чек_значение())),
        ("Ресурс_Значение_Бин", Шаблон_из_узла(Корневой_узел_Бин_значение()))
    };
    }

    /// <summary>
    /// Adds the templates to the log window's resources under their keys. It does nothing when the
    /// window or its Resources is missing.
    /// </summary>
    public static void Инициализация_шаблонов()
    {
    if (Данные.DeviceLogWindow?.Resources == null)
    {
        return;
    }

    IEnumerable<(string, DataTemplate)> шаблоны = Массив_шаблонов();
    if (шаблоны == null)
    {
        return;
    }

    foreach ((string Имя, DataTemplate Объект) in шаблоны)
    {
        if (string.IsNullOrWhiteSpace(Имя))
        {
            continue;
        }

        // A key that is already present keeps its template, so repeated calls add nothing and
        // never overwrite.
        if (Данные.DeviceLogWindow.Resources.Contains(Имя))
        {
            continue;
        }

        Данные.DeviceLogWindow.Resources.Add(Имя, Объект);
    }
    }
    #endregion

        #endregion

        /// <summary>
        /// Maps a hint button's caption to one display flag and sets only that flag to true. The
        /// other flags are not cleared, and unknown or blank captions change nothing.
        /// </summary>
        private void Отобразить_подсказку(string Кнопка)
        {
            if (string.IsNullOrWhiteSpace(Кнопка))
            {
                return;
            }

            switch (Кнопка)
            {
                case "Арифметические операторы":
                {
                    Отображение_арифмет_операторов = true;
                    return;
                }

                case"Операторы сравнения":
                {
                    Отображение_операторов_сравнения = true;
                    return;
                }

                case "Логические операторы":
                {
                    Отображение_логич_операторов = true;
                    return;
                }

                case "Побитовые операторы":
                {
                    Отображение_побит_операторов = true;
                    return;
                }

                case "События":
                {
                    Отображение_событий = true;
                    return;
                }

                case "Значение":
                {
                    Отображение_значений = true;
                    return;
                }

                case "?":
                {
                    Отображение_синтаксиса = true;
                    return;
                }
                default:
                    return;
            }
        }

        /// <summary>
        /// Zoom for X is switched on the model's axis at index 0 alone. With no axes, or a null
        /// first axis, nothing changes.
        /// </summary>
        private void ВКЛ_ВЫКЛ_Масштабирование_X_модели(bool Включить)
        {
            ElementCollection<OxyPlot.Axes.Axis> Оси_графика = Модель_графика_лога?.Axes;

            if (Оси_графика == null || Оси_графика.Count <= 0 || Оси_графика[0] == null)
            {
                return;
            }

            Оси_графика[0].IsZoomEnabled = Включить;
        }

        /// <summary>
        /// Starts at index 1 so that every axis after the first one, meaning the per-parameter Y
        /// axes, gets the same zoom setting.
        /// </summary>
        private void ВКЛ_ВЫКЛ_Масштабирование_Y_модели(bool Включить)
        {
            ElementCollection<OxyPlot.Axes.Axis> Оси_графика = Модель_графика_лога?.Axes;

            if (Оси_графика == null)
            {
                return;
            }

            for (int i = 1; i < Оси_графика.Count; i++)
            {
                if (Оси_графика[i] == null)
                {
                    continue;
                }

                Оси_графика[i].IsZoomEnabled = Включить;
            }
        }

        /// <summary>
        /// Applies the settings to the model axes first and then stores them in the
        /// Масштабирование_X and Масштабирование_Y properties.
        /// </summary>
        private void ВКЛ_ВЫКЛ_ЗУМ_Х_У(bool x, bool y)
        {
            ВКЛ_ВЫКЛ_Масштабирование_X_модели(x);
            ВКЛ_ВЫКЛ_Масштабирование_Y_модели(y);

            Масштабирование_X = x;
            Масштабирование_Y = y;
        }

        /// <summary>
        /// Holding C zooms only along X, and holding D zooms only along Y. When both keys are down
        /// C wins because of the early return, and when neither is down the zoom is left as it was.
        /// </summary>
        private void Обработка_нажатия_кнопки_на_графике()
        {
            if (Keyboard.IsKeyDown(Key.C))
            {
                ВКЛ_ВЫКЛ_ЗУМ_Х_У(true, false);
                return;
            }

            if (Keyboard.IsKeyDown(Key.D))
            {
                ВКЛ_ВЫКЛ_ЗУМ_Х_У(false, true);
            }
        }

        /// <summary>
        /// Releasing a key always brings back zoom on both X and Y, whatever key was released.
        /// </summary>
        private void Обработка_отжатия_кнопки_на_графике()
        {
            ВКЛ_ВЫКЛ_ЗУМ_Х_У(true, true);
        }

        /// <summary>
        /// Requests cancellation of the log worker when there is one, then clears both the reading
        /// and saving flags in any case.
        /// </summary>
        private void Остановить()
        {
            Logger.Debug("Попытка остановить чтение журнала");

            Поток_журнала?.CancelAsync();

            Чтение_журнала = false;

            Сохранение_журнала = false;
        }

        /// <summary>
        /// Builds a bottom axis from the shared builder under the name "X", which gives it the key
        /// "Ось_X" and the record-number title, then adds blue ticks and white text.
        /// </summary>
        private static LinearAxis Новая_числовая_ось_X()
        {
            LinearAxis Новая_ось = Новая_числовая_ось(AxisPosition.Bottom, "X");
            if (Новая_ось == null)
            {
                return null;
            }

            Новая_ось.TicklineColor = Colors.DeepSkyBlue;
            Новая_ось.TextColor = Colors.White;

            return Новая_ось;
        }

        /// <summary>
        /// The axis Key is "Ось_" plus the name, and series find their axes through this key. For
        /// example, name "3" gives "Ось_3", which matches the YAxisKey of the series for event 3.
        /// Only the name "X" gets a title.
        /// </summary>
        private static LinearAxis Новая_числовая_ось(AxisPosition позиция, string Название_оси)
        {
            // Gridline thickness 0 hides the dashed gridlines, and the format prints up to three
            // decimal places.
            LinearAxis Новая_ось = new LinearAxis
            {
                MajorGridlineThickness = 0,
                MinorGridlineThickness = 0,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dash,
                AxislineStyle = LineStyle.Solid,
                TickStyle = TickStyle.Inside,
                StringFormat = "###########################0.###",
                StartPosition = 0,
                Key = "Ось_" + Название_оси,
                Title = Название_оси == "X" ? "Номер записи журнала" : string.Empty,
                TitleColor = Colors.White,
                Position = позиция
            };

            return Новая_ось;
        }

        /// <summary>
        /// Uses the same key "Ось_X" as the numeric X axis, so existing series stay attached when
        /// one axis replaces the other. AbsoluteMinimum at DateTime tick 0 stops panning before the
        /// earliest value a DateTime can hold.
        /// </summary>
        private static DateTimeAxis Новая_временнАя_ось()
        {
            DateTimeAxis Новая_ось = new DateTimeAxis
            {
                MajorGridlineThickness = 0,
                MinorGridlineThickness = 0,
                AbsoluteMinimum = OxyPlot.Axes.DateTimeAxis.ToDouble(new DateTime(0)),
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dash,
                AxislineStyle = LineStyle.Solid,
                TickStyle = TickStyle.Inside,
                StringFormat = "dd.MM.yy HH:mm:ss",
                StartPosition = 0,
                Key = "Ось_X",
                Title = "Номер записи журнала",
                TitleColor = Colors.White,
                TicklineColor = Colors.DeepSkyBlue,
                TextColor = Colors.White,
                Position = AxisPosition.Bottom
            };
                
            return Новая_ось;
        }

        /// <summary>
        /// Overwrites the Plot's first axis, which is assumed to be X, with either the date axis or
        /// the numeric axis, then redraws. An empty axis collection leaves the chart unchanged.
        /// </summary>
        private static void Задать_ось_Х(bool От_времени)
        {
            Collection<Axis> Оси_графика = Данные.DeviceLogWindow?.Чарт_график?.Axes;
            if (Оси_графика == null || Оси_графика.Count <= 0)
            {
                return;
            }

            Оси_графика[0] = От_времени ? Новая_временнАя_ось() : Новая_числовая_ось_X();

            Данные.DeviceLogWindow.Чарт_график.InvalidatePlot();
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture. When parsing fails, the row's
        /// Data field keeps its previous value.
        /// </summary>
        private static void Получить_дату_строки(JournalRow строка, string значение_даты)
        {
            if (строка == null)
            {
                return;
            }

            if (!DateTime.TryParse(значение_даты, out DateTime Дата))
            {
                return;
            }

            строка.Data = Дата;
        }

        /// <summary>
        /// When TimeSpan.TryParse fails, the row's Time field is left unchanged.
        /// </summary>
        private static void Получить_время_строки(JournalRow строка, string значение_времени)
        {
            if (строка == null)
            {
                return;
            }

            if (!TimeSpan.TryParse(значение_времени, out TimeSpan Время))
            {
                return;
            }

            строка.Time = Время;
        }

        /// <summary>
        /// Event indexes are 1-based compared with the cells, so event 4 reads Cells[3], and a row
        /// with 3 or fewer cells is skipped. The flag selects whether the value goes to Time or to
        /// Data.
        /// </summary>
        private static void Интерация_цикла_получения_времени_и_даты_строк(JournalRow строка, int индекс_события,
        bool Время)
        {
            Collection<JournalRowCell> ячейки_строки_журнала = строка?.Cells;
            if (ячейки_строки_журнала == null || ячейки_строки_журнала.Count <= индекс_события - 1)
            {
                return;
            }

            string значение_даты = ячейки_строки_журнала[индекс_события - 1].Value;
            if (значение_даты == null || string.IsNullOrWhiteSpace(значение_даты))
            {
                return;
            }

            if (Время)
            {
                Получить_время_строки(строка, значение_даты);
                return;
            }

            Получить_дату_строки(строка, значение_даты);
        }

        /// <summary>
        /// Callers pass 0 or -1 when no matching event was found, and the guard below 1 turns both
        /// cases into no change.
        /// </summary>
        private void Вставить_точки_даты(int индекс_события, bool Время)
        {
            if (journalRowCollection == null || индекс_события < 1)
            {
                return;
            }

            foreach (JournalRow строка in journalRowCollection)
            {
                Интерация_цикла_получения_времени_и_даты_строк(строка, индекс_события, Время);
            }
        }

        /// <summary>
        /// Returns the first event index whose parameter format is a Класс_Комбо with the current
        /// item equal to the given text. FirstOrDefault gives 0 when nothing matches, and -1 is
        /// returned when either list is null.
        /// </summary>
        private int Событие_даты_времени(List<int> События_времени_даты, string дата_время)
        {
            if (События_времени_даты == null || Список_событий == null)
            {
                return -1;
            }

            return События_времени_даты.FirstOrDefault(событие =>
            {
                if (событие >= 0 && Список_событий.Count > событие && Список_событий[событие]?.Параметр_события?.Значение_и_формат
                        ?.Формат is Класс_Комбо Комбо_значение)
                {
                    return Комбо_значение.Текущий_элемент == дата_время;
                }
                return false;
            });
        }

        /// <summary>
        /// Finds the "DATE" event and the "TIME" event, then fills the dates of all rows before
        /// their times.
        /// </summary>
        private void Вставить_точки_даты_времени(List<int> События_времени_даты)
        {
            if (События_времени_даты == null || События_времени_даты.Count <= 0
                                             || Список_событий == null)
            {
                return;
            }

            int Событие_даты = Событие_даты_времени(События_времени_даты, "DATE");
            int Событие_времени = Событие_даты_времени(События_времени_даты, "TIME");

            Вставить_точки_даты(Событие_даты, Время: false);
            Вставить_точки_даты(Событие_времени, Время: true);
        }

        /// <summary>
        /// Text on the first axis and the legend turns black before the save dialog gets the window
        /// chart's ActualModel. Any exception is logged and not rethrown, so Сохранить_график
        /// always reaches its colour restore.
        /// </summary>
        private void Попытка_сохранить_график_журнала(Plot график)
        {
            try
            {
                Logger.Debug("Попытка сохранить график журнала");

                Collection<Axis> Оси_графика = график?.Axes;
                if (Оси_графика == null)
                {
                    return;
                }

                if (Оси_графика.Count > 0 && Оси_графика[0] != null)
                {
                    Оси_графика[0].TextColor = Colors.Black;
                }

                график.LegendTextColor = Colors.Black;

                Диалоговое_окно_сохренения_графика(
                    Данные.DeviceLogWindow?.Чарт_график?.ActualModel, "журнал");
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось сохранить график журнала. Ошибка: {ex}");
            }
        }

        /// <summary>
        /// Restores the white text after the save attempt, whether the save worked or failed.
        /// </summary>
        private void Сохранить_график()
        {
            Plot Чарт_графика_журнала = Данные.DeviceLogWindow?.Чарт_график;
            if (Чарт_графика_журнала == null)
            {
                return;
            }

            Collection<Axis> Оси_графика = Чарт_графика_журнала.Axes;
            if (Оси_графика == null)
            {
                return;
            }

            Попытка_сохранить_график_журнала(Чарт_графика_журнала);

            if (Оси_графика.Count > 0 && Оси_графика[0] != null)
            {
                Оси_графика[0].TextColor = Colors.White;
            }

            Чарт_графика_журнала.LegendTextColor = Colors.White;
        }

        /// <summary>
        /// Returns null when the SpecToggleButton_2 style resource cannot be found. The button Name
        /// is "Линия_" plus the index, and Tag keeps that index for the Checked and Unchecked
        /// handlers.
        /// </summary>
        private static ToggleButton Заготовка_кнопки_графика(string название, int Индекс_события)
        {
            if (Application.Current?.TryFindResource("SpecToggleButton_2") == null)
            {
                return null;
            }

            ToggleButton Кнопка_графика = new ToggleButton
            {
                Content = название,
                Style = (Style)Application.Current.FindResource("SpecToggleButton_2"),
                Height = 27,
                Width = 250,
                Margin = new Thickness(0, 1, 1, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.White),
                Name = "Линия_"+Индекс_события,
                IsChecked = false,
                Tag = Индекс_события
            };

            return Кнопка_графика;
        }

        /// <summary>
        /// Indexes below 1 are rejected. IsChecked is set to false in the initializer before the
        /// handlers are attached, so building the button fires neither of them.
        /// </summary>
        private ToggleButton Новая_Кнопка_графика(Parameter Параметр_журнала, int Индекс_события)
        {
            if (Параметр_журнала == null)
            {
                return null;
            }

            if (Application.Current?.TryFindResource("SpecToggleButton_2") == null 
                || Индекс_события < 1)
            {
                return null;
            }

            ToggleButton Кнопка_графика = Заготовка_кнопки_графика(Параметр_журнала.Название, Индекс_события);
            if (Кнопка_графика == null)
            {
                return null;
            }

            // Checking the button can add a line for this event, and unchecking it can remove the
            // line, in both cases only after the name check passes.
            Кнопка_графика.Checked += Новая_кнопка_графика_Checked;
            Кнопка_графика.Unchecked += Новая_кнопка_графика_Unchecked;

            return Кнопка_графика;
        }

        /// <summary>
        /// Here the index is used directly as a list index, unlike the cell lookups that subtract
        /// 1. The button caption has to equal the parameter name currently at that position, so a
        /// list that changed after the button was built makes the handlers do nothing.
        /// </summary>
        private bool Параметр_по_индексу_и_названию_существует(int Индекс, string название)
        {
            if (Список_событий == null || Индекс < 1 || Список_событий.Count <= Индекс)
            {
                return false;
            }

            Parameter Параметр_журнала = Список_событий[Индекс]?.Параметр_события;
            if (Параметр_журнала == null)
            {
                return false;
            }

            return Параметр_журнала.Название == название;
        }

        /// <summary>
        /// Leaves early when Tag is not an int or Content is null, because the `is object` pattern
        /// fails on null.
        /// </summary>
        private void Новая_кнопка_графика_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!((sender as ToggleButton)?.Tag is int Индекс_события))
            {
                return;
            }

            if (!(((ToggleButton)sender).Content is object Название_кнопки))
            {
                return;
            }

            Logger.Debug($"Кнопка графика журнала \"{Название_кнопки}\" отжата");

            if (Параметр_по_индексу_и_названию_существует(Индекс_события, Название_кнопки.ToString()))
            {
                Удалить_линию(Индекс_события);
            }

        }

        /// <summary>
        /// Passes the same Tag and Content checks as the Unchecked handler before it adds a line.
        /// </summary>
        private void Новая_кнопка_графика_Checked(object sender, RoutedEventArgs e)
        {
            if (!((sender as ToggleButton)?.Tag is int Индекс_события))
            {
                return;
            }

            if (!(((ToggleButton)sender).Content is object Название_кнопки))
            {
                return;
            }

            Logger.Debug($"Кнопка графика журнала \"{Название_кнопки}\" нажата");

            if (Параметр_по_индексу_и_названию_существует(Индекс_события, Название_кнопки.ToString()))
            {
                Добавить_новую_линию(Индекс_события);
            }
        }

        /// <summary>
        /// Gives offset 1 when there are no lines or when any line is null. Otherwise it is the
        /// largest existing Дистанция_оси plus 30, so distances 1 and 31 give 61.
        /// </summary>
        private double Новая_дистанция_оси()
        {
            if (Линии_графика != null
                && Линии_графика.Count > 0)
            {
                if (Линии_графика.Any(линия => линия == null))
                {
                    return 1;
                }

                Класс_линии_графика Последняя = Линии_графика.OrderBy(линия => линия.Дистанция_оси).ToList().Last();

                if (Последняя == null)
                {
                    return 1;
                }

                return Последняя.Дистанция_оси + 30;
            }

            return 1;
        }

        /// <summary>
        /// Binds the new axis's AxisDistance one-way to the Дистанция_оси of the last line in
        /// Линии_графика, so that line must already be appended.
        /// </summary>
        private void Привязка_дистанции_оси(ref LinearAxis новая_ось)
        {
            if (Линии_графика != null
                && Линии_графика.Count > 0 && новая_ось != null)
            {
                BindingOperations.SetBinding(
                    новая_ось,
                    Axis.AxisDistanceProperty,
                    new Binding
                    {
                        Source = Линии_графика.Last(),
                        Path = new PropertyPath("Дистанция_оси"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });
            }
        }

        /// <summary>
        /// Creates a left axis keyed "Ось_" plus the event index and adds it after the distance
        /// binding is set. Index 0 passes the guard here.
        /// </summary>
        private void Добавить_ось_на_график(int Индекс_события)
        {
            Logger.Debug("Добавить ось на график журнала");

            Plot Чарт_графика = Данные.DeviceLogWindow?.Чарт_график;
            if (Чарт_графика?.Axes == null || Индекс_события < 0)
            {
                return;
            }

            //Тут создание оси
            LinearAxis новая_ось = Новая_числовая_ось(AxisPosition.Left, Индекс_события.ToString());

            Привязка_дистанции_оси(ref новая_ось);

            //Добавляем ось
            Чарт_графика.Axes.Add(новая_ось);

            Чарт_графика.InvalidatePlot();
        }

        /// <summary>
        /// In the tracker text, {2} is the X value and {4} is the Y value. The series reads its
        /// data from the Точки list of the last line, through the "X" and "Y" DataPoint properties.
        /// </summary>
        private void Установить_источник_данных_новой_серии(ref LineSeries Новая_серия, string Название, bool Дата_время)
        {
            List<DataPoint> Точки_графика = Линии_графика?.Last()?.Точки;
            if (Точки_графика == null || Новая_серия == null)
            {
                return;
            }

            Новая_серия.TrackerFormatString = Дата_время
                ? "Дата: {2} " + Environment.NewLine + Название + ": {4}"
                : "Номер записи: {2} " + Environment.NewLine + Название + ": {4}";

            Новая_серия.ItemsSource = Точки_графика;
        }

        /// <summary>
        /// XAxisKey ties the series to whichever X axis is in place, and YAxisKey ties it to the
        /// left axis built for the same event.
        /// </summary>
        private static LineSeries Новая_серия(string Название_параметра, int Индекс_события)
        {
            LineSeries Новая_серия = new LineSeries
            {
                DataFieldX = "X",
                DataFieldY = "Y",
                Title = Название_параметра,
                XAxisKey = "Ось_X",
                YAxisKey = $"Ось_{Индекс_события}"
            };

            return Новая_серия;
        }

        /// <summary>
        /// Resets only the first axis of the model, clearing the zoom and pan on X.
        /// </summary>
        private static void Сбросить_оси(ElementCollection<OxyPlot.Axes.Axis> оси)
        {
            if (оси != null && оси.Count > 0)
            {
                оси[0]?.Reset();
            }
        }

        /// <summary>
        /// Builds a binding to the line's Цвет property, with the mode chosen by the caller.
        /// </summary>
        private static Binding Привязка_цвета_графика(Класс_линии_графика линия, BindingMode режим)
        {
            Binding Привязка_цвета_линии_журнала = new Binding
            {
                Source = линия,
                Path = new PropertyPath("Цвет"),
                Mode = режим,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            return Привязка_цвета_линии_журнала;
        }

        /// <summary>
        /// Takes the last line and the last axis, so the matching axis must have been added just
        /// before. A single binding object drives the series colour, the axis line colour and the
        /// axis text colour.
        /// </summary>
        private void Привязка_цвета_линии_к_серии_и_оси(LineSeries новая_серия, Collection<Axis> оси_графика)
        {
            Класс_линии_графика Линия = Линии_графика?.Last();
            Axis Ось_графика = оси_графика?.Last();

            if (Линия == null || Ось_графика == null || новая_серия == null)
            {
                return;
            }

            Binding новая_привязка_цвета = Привязка_цвета_графика(Линия, BindingMode.OneWay);
            if (новая_привязка_цвета == null)
            {
                return;
            }

            BindingOperations.SetBinding(новая_серия, Series.ColorProperty, новая_привязка_цвета);
            BindingOperations.SetBinding(Ось_графика, Axis.AxislineColorProperty, новая_привязка_цвета);
            BindingOperations.SetBinding(Ось_графика, Axis.TextColorProperty, новая_привязка_цвета);
        }

        /// <summary>
        /// Does nothing unless there is at least one line and at least one axis. Colour is bound
        /// first, then the data source is set.
        /// </summary>
        private void Привязать_источник_данных_и_цвет_для_серии(Collection<Axis> оси_графика, ref LineSeries новая_серия,
            bool Дата_время, string название_параметра)
        {
            if (Линии_графика == null || Линии_графика.Count <= 0 || оси_графика == null 
                                      || оси_графика.Count <= 0)
            {
                return;
            }

            //Привязка цвета линии к оси графика
            Привязка_цвета_линии_к_серии_и_оси(новая_серия, оси_графика);

            //Установка источника данных для серии
            Установить_источник_данных_новой_серии(ref новая_серия, название_параметра, Дата_время);
        }

        /// <summary>
        /// The index selects the parameter in Список_событий, and Дата_время only chooses between
        /// the date wording and the record-number wording in the tracker. Once the series is added,
        /// the X axis is reset and the chart is redrawn.
        /// </summary>
        private void Добавить_новую_серию_на_график(int Индекс_события, bool Дата_время)
        {
            Plot Чарт_графика = Данные.DeviceLogWindow?.Чарт_график;

            if (Чарт_графика?.Series == null || Список_событий == null
                || Индекс_события < 0 || Список_событий.Count <= Индекс_события)
            {
                return;
            }

            Parameter Параметр_журнала = Список_событий[Индекс_события]?.Параметр_события;
            if (Параметр_журнала == null)
            {
                return;
            }

            Logger.Debug("Добавить новую серию на график журнала");

            LineSeries новая_серия = Новая_серия(Параметр_журнала.Название, Индекс_события);

            Привязать_источник_данных_и_цвет_для_серии(Чарт_графика.Axes,ref новая_серия, Дата_время, Параметр_журнала.Название);

            //Добавляем серию
            Чарт_графика.Series.Add(новая_серия);

            Сбросить_оси(Чарт_графика.ActualModel?.Axes);

            Чарт_графика.InvalidatePlot();
        }


        /// <summary>
        /// Adds a red dashed vertical line at this X only when no existing annotation has exactly
        /// the same X, so repeated calls at one point add only a single marker.
        /// </summary>
        private void Добавить_аннотацию(double Значение_на_оси_Х)
        {
            if (Аннотации_графика == null)
            {
                return;
            }

            if ((Аннотации_графика.Count == 0) || (Аннотации_графика.FirstOrDefault(аннотация =>
                    аннотация != null && аннотация.X == Значение_на_оси_Х) == null))
            {
                Аннотации_графика.Add(new LineAnnotation
                {
                    Type = LineAnnotationType.Vertical,
                    X = Значение_на_оси_Х,
                    Color = Colors.Red,
                    LineStyle = LineStyle.Dash
                });
            }
        }

        /// <summary>
        /// The X coordinate is the corrected date converted to OxyPlot's double form when dates are
        /// plotted, and the row number otherwise.
        /// </summary>
        private static double Точка_Х(bool Дата_время, DateTime Корректная_дата, ulong номер_строки)
        {
            return Дата_время
                ? OxyPlot.Axes.DateTimeAxis.ToDouble(Корректная_дата)
                : номер_строки;
        }

        /// <summary>
        /// Reads NumericValue from Cells[index - 1]. A missing cell, NaN or an infinity gives the Y
        /// of DataPoint.Undefined, which is NaN, and a value such as 12.5 passes through unchanged.
        /// </summary>
        private static double Точка_Y(ObservableCollection<JournalRowCell> значения_строки, int Индекс_события)
        {
            if (значения_строки == null || значения_строки.Count <= Индекс_события - 1)
            {
                return DataPoint.Undefined.Y;
            }

            double Значение = значения_строки[Индекс_события - 1].NumericValue;
            if (!double.IsNaN(Значение) && !double.IsInfinity(Значение))
            {
                return Значение;
            }

            return DataPoint.Undefined.Y;
        }

        /// <summary>
        /// Appends a point with NaN Y at the previous plotted date, which ends the current line
        /// segment. It then marks the break with an annotation 5 seconds later.
        /// </summary>
        private void Разорвать_линию(List<DataPoint> точки, DateTime Предыдущая_дата)
        {
            if (точки == null)
            {
                return;
            }

            точки.Add(new DataPoint(OxyPlot.Axes.DateTimeAxis.ToDouble(Предыдущая_дата),
                DataPoint.Undefined.Y));

            Добавить_аннотацию(OxyPlot.Axes.DateTimeAxis.ToDouble(Предыдущая_дата.AddSeconds(5)));
        }

        /// <summary>
        /// When the current row is earlier than the previous row, or falls in a later year, the
        /// line is broken and the corrected date becomes the previous corrected date plus 5
        /// seconds, the same X as the marker. Otherwise the real gap between the rows is added to
        /// the previous corrected date. For example, a previous corrected date of 10:00:00 and rows
        /// at 12:00:00 and 12:00:30 give 10:00:30.
        /// </summary>
        private void Определить_корректную_дату(out DateTime Корректная_дата, DateTime Предыдущая_дата,
        DateTime дата_текущей_строки,
        DateTime дата_предыдущей_строки, List<DataPoint> точки)
        {
            if (дата_текущей_строки < дата_предыдущей_строки ||
                дата_текущей_строки.Year - дата_предыдущей_строки.Year > 0)
            {
                Разорвать_линию(точки, Предыдущая_дата);

                Корректная_дата = Предыдущая_дата.AddSeconds(5);
                return;
            }

            Корректная_дата = Предыдущая_дата.AddTicks((дата_текущей_строки - дата_предыдущей_строки).Ticks);
        }
    }
}
