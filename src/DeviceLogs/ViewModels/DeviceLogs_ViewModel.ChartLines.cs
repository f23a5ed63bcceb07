/*
 * Turns the events of a device journal into chart lines on the journal's plot, and turns the same
 * events into a byte configuration that is written back to the device. Chart building starts in
 * Добавить_параметры_журнала_на_график, which clears the shared collections (Линии_графика,
 * Цвета_графика, Кнопки_графика, Аннотации_графика). It then creates a button and a color picker
 * for every plottable event, and collects the DATE/TIME columns that decide whether the X axis
 * shows dates. Добавить_новую_линию and Удалить_линию later add or remove one line together with
 * its axis and series. Сформировать_конфигурацию_на_запись packs one 8-byte element per event for
 * writing to the device, and Отправить_команду_применить_конфигурацию writes the command that
 * applies it.
 */
using Newtonsoft.Json;
using NPOI.HPSF;
using OxyPlot;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using MViewer.Base;
using MViewer.Protocols;
using Microsoft.Win32;
using System.Text.Json.Serialization;
using NuGet.Packaging;
using System.CodeDom;
using System.Windows.Controls;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Журнал;
using MViewer.Классы.Приложение;
using MViewer.Классы.График;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Services;
using MViewer.Services.Protocols;
using MViewer.LogService;
using MViewer.DeviceLogs.Models;

namespace MViewer.DeviceLogs.ViewModels
{
    /// <summary>
    /// ViewModel для окна журнала устройства
    /// </summary>
    public partial class DeviceLogs_ViewModel : ViewModelBase
    {
        /// <summary>
        /// Трудоемкий цикл заполнения линии точками по заданию журнала устройства
        /// </summary>
        /// <param name="Дата_время"></param>
        /// <param name="Предыдущая_дата">Дата предыдущего события</param>
        /// <param name="точки"></param>
        /// <param name="Индекс_события"></param>
        private void Цикл_заполнения_линии_точками(bool Дата_время, DateTime Предыдущая_дата, List<DataPoint> точки, int Индекс_события)
        {
            // Without journal rows or a target point list there is nothing to plot, so the line
            // keeps only its placeholder point.
            if (journalRowCollection == null || точки == null) return;

            for (int i = 0; i < journalRowCollection.Count; i++)
            {
                // A null row stops the whole fill rather than skipping that row, so no row after
                // it gets a point.
                if (journalRowCollection[i] == null) return;

                // This raw row time is used as-is for the first row, and for every row when the X
                // axis is not date-time.
                DateTime тек_Дата = journalRowCollection[i].DateTime;

                // In date-time mode each row after the first gets its time from
                // Определить_корректную_дату, which is given the last plotted time, the previous
                // and current raw row times and the point list; its out value replaces the raw
                // time set just above.
                if (Дата_время && i > 0 && journalRowCollection[i - 1] != null)
                    Определить_корректную_дату(
                        out тек_Дата,
                        Предыдущая_дата,
                        journalRowCollection[i - 1].DateTime,
                        journalRowCollection[i].DateTime,
                        точки);

                // The adjusted time, not the raw one, is carried forward, so the next row's
                // correction compares against what was actually plotted.
                Предыдущая_дата = тек_Дата;

                // X comes from the time or the row number depending on the axis mode; Y is read
                // from the row's cells for this event index.
                точки.Add(new DataPoint(
                    Точка_Х(Дата_время, тек_Дата, journalRowCollection[i].RowNumber),
                    Точка_Y(journalRowCollection[i].Cells, Индекс_события)));
            }
        }

        /// <summary>
        /// Заполнить линию точками по заданию журнала устройства
        /// </summary>
        /// <param name="Линия_графика"></param>
        /// <param name="Индекс_события"></param>
        /// <param name="Дата_время"></param>
        private void Заполнить_линию_точками(
            Класс_линии_графика? Линия_графика,
            int Индекс_события,
            bool Дата_время)
        {
            // A null line gives a null point list, so the single check below covers both the line
            // and its points.
            List<DataPoint>? точки = Линия_графика?.Точки;

            if (точки == null) return;
            // Index 0 of Список_событий is never plotted, so only indices 1 through Count-1 are
            // accepted.
            if (Список_событий == null || Индекс_события <= 0 || Список_событий.Count <= Индекс_события) return;
            // The journal rows must have exactly one cell fewer than there are events (for example
            // 5 events need 4 cells per row); if this does not match, the line is left unfilled.
            if (journalRowCollection == null || journalRowCollection.Count <= 0 || journalRowCollection[0]?.Cells == null
                || journalRowCollection[0].Cells.Count != Список_событий.Count - 1) return;

            // The null-forgiving operator holds here because a non-null point list means the line
            // itself was not null.
            Logger.Debug($"Заполнить точками линию графика журнала \"{Линия_графика!.Название}\"");

            // The previous date starts at the default DateTime value, because no row has been
            // plotted yet.
            Цикл_заполнения_линии_точками(
                Дата_время,
                Предыдущая_дата: new DateTime(),
                точки,
                Индекс_события);
        }

        /// <summary>
        /// Привязать цвет к линии
        /// </summary>
        /// <param name="Индекс_события"></param>
        /// <param name="Линия_графика"></param>
        private void Привязка_цвета_к_линии(int Индекс_события, ref Класс_линии_графика? Линия_графика)
        {
            // Without any color pickers the line keeps the DarkSeaGreen color from its template.
            if (Цвета_графика != null && Цвета_графика.Count > 0 && Линия_графика != null)
            {
                // Pickers are matched by their Tag, which Новый_переключатель_цвета sets to the
                // event index.
                ColorPicker? color = Цвета_графика.FirstOrDefault(цвет => (int?)цвет?.Tag == Индекс_события);
                // If the picker has no selected color, the line keeps its default color and no
                // binding is made.
                if (color?.SelectedColor is null) return;

                // The color is copied first so the line is correct even before the binding takes
                // effect; the two-way binding then keeps the picker and the line in step in both
                // directions.
                Линия_графика!.Цвет = color.SelectedColor.Value;
                color.SetBinding(ColorPicker.SelectedColorProperty, Привязка_цвета_графика(Линия_графика, BindingMode.TwoWay)!);
            }
        }

        /// <summary>
        /// Добавить аннотации на график
        /// </summary>
        private void Добавить_аннотации_на_график()
        {
            // Nothing can be shown if the journal window or its chart does not exist yet.
            ObservableCollection<Annotation>? коллекция_аннотаций = Данные.DeviceLogWindow?.Чарт_график?.Annotations;
            if (коллекция_аннотаций == null) return;

            // The chart's annotations are cleared before the null check, so the chart loses its
            // old annotations even when there are none to add.
            MainWindow.ClearCollection(коллекция_аннотаций);
            if (Аннотации_графика == null) return;

            Logger.Debug("Добавить аннотации на график журнала");

            // The chart gets the ViewModel's current annotation list as a whole, so this method
            // resyncs the chart rather than adding one annotation.
            коллекция_аннотаций.AddRange(Аннотации_графика);
        }

        /// <summary>
        /// Заготовка новой линии графика
        /// </summary>
        /// <param name="Индекс_события"></param>
        /// <returns></returns>
        private Класс_линии_графика Заготовка_новой_линии_графика(int Индекс_события)
        {
            // A new line starts with one NaN point in each point list; OxyPlot treats NaN points
            // as invalid and does not draw them. Макс and Мин start at negative and positive
            // infinity, so any real value compared with them replaces them. ID stores the event
            // index, which Удалить_линию later uses to find the line.
            return new Класс_линии_графика
            {
                Коэффициент = 1,
                Точки = [new DataPoint(double.NaN, double.NaN)],
                Точки_функции = [new DataPoint(double.NaN, double.NaN)],
                Цвет = Colors.DarkSeaGreen,
                ID = Индекс_события,
                Маркеры = MarkerType.None,
                Дистанция_оси = Новая_дистанция_оси(),
                На_оси_X = false,
                Макс = double.NegativeInfinity,
                Мин = double.PositiveInfinity
            };
        }

        /// <summary>
        /// Добавить линию, ось, аннотацию и серию на график журнала устройства
        /// </summary>
        /// <param name="Линия_графика"></param>
        /// <param name="Индекс_события"></param>
        /// <param name="Дата_время"></param>
        private void Добавить_линию_ось_аннотацию_и_серию_на_график(Класс_линии_графика Линия_графика, int Индекс_события, bool Дата_время)
        {
            // The line is registered in Линии_графика before the annotations, axis and series are
            // added for it.
            if (Линии_графика == null) return;

            Линии_графика.Add(Линия_графика);

            Добавить_аннотации_на_график();
            Добавить_ось_на_график(Индекс_события);
            Добавить_новую_серию_на_график(Индекс_события, Дата_время);
        }

        /// <summary>
        /// Добавить новую линию
        /// </summary>
        /// <param name="Индекс_события"></param>
        private void Добавить_новую_линию(int Индекс_события)
        {
            // The same index rules apply as when filling points: index 0 and indices past the end
            // of Список_событий are ignored.
            if (Линии_графика == null || Список_событий == null || Индекс_события <= 0
                || Список_событий.Count <= Индекс_события) return;

            Logger.Debug($"Добавить новую линию на график журнала");

            Класс_линии_графика Линия_графика = Заготовка_новой_линии_графика(Индекс_события);

            bool Дата_время;

            Collection<Axis>? Axes_Oси = Данные.DeviceLogWindow?.Чарт_график?.Axes;
            // The X axis counts as date-time only when the first axis uses exactly this format
            // string; any other format makes points use row numbers for X.
            Дата_время = Axes_Oси != null && Axes_Oси.Count > 0 && Axes_Oси[0] != null
                        && Axes_Oси[0].StringFormat == "dd.MM.yy HH:mm:ss";

            // The color is bound before the points are filled and the line is added, so the series
            // is created with the chosen color.
            Привязка_цвета_к_линии(Индекс_события, ref Линия_графика);
            Заполнить_линию_точками(Линия_графика, Индекс_события, Дата_время);
            Добавить_линию_ось_аннотацию_и_серию_на_график(Линия_графика, Индекс_события, Дата_время);
        }

        /// <summary>
        /// Удалить серию с графика журнала
        /// </summary>
        /// <param name="Индекс_события"></param>
        private void Удалить_серию(int Индекс_события)
        {
            // Removes the first line series whose Y axis key, with "Ось_" stripped, equals the
            // event index; for example a key "Ось_3" matches index 3.
            Logger.Debug($"Удалить серию с графика журнала");

            Collection<Series>? коллекция_серий = Данные.DeviceLogWindow?.Чарт_график?.Series;

            if (коллекция_серий == null || коллекция_серий.Count <= 0) return;

            // Series that are not LineSeries, or that have no Y axis key, are never matched.
            var серия = коллекция_серий.FirstOrDefault(
                серия => серия is LineSeries &&
                !string.IsNullOrWhiteSpace(((LineSeries)серия).YAxisKey) &&
                ((LineSeries)серия).YAxisKey.Replace("Ось_", "") == Индекс_события.ToString());
            if (серия == null) return;

            коллекция_серий.Remove(серия);
            // InvalidatePlot(true) makes the chart redraw with the series list updated.
            Данные.DeviceLogWindow!.Чарт_график.InvalidatePlot(true);
        }

        /// <summary>
        /// Удалить ось с графика журнала
        /// </summary>
        /// <param name="Индекс_события"></param>
        private void Удалить_ось(int Индекс_события)
        {
            Logger.Debug($"Удалить ось с графика журнала");

            Collection<Axis>? коллекция_осей = Данные.DeviceLogWindow?.Чарт_график?.Axes;

            // When one axis or fewer remains, nothing is removed, so this never takes the chart
            // down to zero axes. Unlike the add path, index 0 is accepted here.
            if (коллекция_осей == null || коллекция_осей.Count <= 1 || Индекс_события < 0) return;

            // Axes are found by the same "Ось_" plus index key that the series use for their Y
            // axis.
            Axis? ось = коллекция_осей.FirstOrDefault(ось => ось != null && ось.Key == $"Ось_{Индекс_события}");
            if (ось != null) коллекция_осей.Remove(ось);
            // The chart is redrawn even when no matching axis was found.
            Данные.DeviceLogWindow!.Чарт_график.InvalidatePlot(true);
        }

        /// <summary>
        /// Удалить аннотации
        /// </summary>
        private void Удалить_аннотации()
        {
            Logger.Debug($"Удалить аннотации с графика журнала");
            // Only the ViewModel's annotation list is cleared; the chart shows this the next time
            // Добавить_аннотации_на_график resyncs it.
            MainWindow.ClearCollection(Аннотации_графика);
        }

        /// <summary>
        /// Удалить линию и скорректировать дистанции осей для линий с дистанцией больше удаляемой
        /// </summary>
        /// <param name="выбранная"></param>
        private void Удалить_линию_с_коррекцией_дистанции_осей(Класс_линии_графика? выбранная)
        {
            // The line must actually be in Линии_графика, so repeated removals of the same line do
            // nothing.
            if (выбранная == null || Линии_графика == null || Линии_графика.Count == 0 || !Линии_графика.Contains(выбранная)) return;

            // The lines to shift are collected before the removal, comparing against the removed
            // line's axis distance.
            List<Класс_линии_графика> остальные_линии = Линии_графика
                .Where(линия => линия != null && линия.Дистанция_оси > выбранная.Дистанция_оси).ToList();

            Линии_графика.Remove(выбранная);

            foreach (Класс_линии_графика остальная_линия in остальные_линии)
            {
                // Each later axis moves 30 closer to fill the gap; for example distances 0, 30 and
                // 60 with the 30 line removed become 0 and 30.
                if (остальная_линия != null) остальная_линия.Дистанция_оси -= 30;
            }
        }

        /// <summary>
        /// Удалить линию
        /// </summary>
        /// <param name="Индекс_события"></param>
        private void Удалить_линию(int Индекс_события)
        {
            Класс_линии_графика? выбранная;

            if (Линии_графика != null && Линии_графика.Count > 0)
            {
                // Lines are found by ID, which Заготовка_новой_линии_графика sets to the event
                // index.
                выбранная = Линии_графика.FirstOrDefault(линия => линия != null && линия.ID == Индекс_события);
                if (выбранная == null) return;
            }
            else return;

            Logger.Debug($"Удалить линию с графика журнала");

            Удалить_линию_с_коррекцией_дистанции_осей(выбранная);
            // Annotations are dropped only once the last line is gone.
            if (Линии_графика!.Count == 0) Удалить_аннотации();

            // The series and axis are removed after the line list has been updated; both are
            // matched by the "Ось_" plus index key.
            Удалить_серию(Индекс_события);
            Удалить_ось(Индекс_события);
        }

        /// <summary>
        /// Создать новый переключатель цвета
        /// </summary>
        /// <param name="цвет"></param>
        /// <param name="Индекс_события"></param>
        /// <returns></returns>
        private static ColorPicker? Новый_переключатель_цвета(string? цвет, int Индекс_события)
        {
            Color color;

            // Blank input returns no picker; otherwise WPF's ColorConverter parses the color name
            // or code string.
            if (!string.IsNullOrWhiteSpace(цвет) && ColorConverter.ConvertFromString(цвет) is Color result) color = result;
            else return null;

            // The Tag holds the event index so Привязка_цвета_к_линии can find this picker again.
            return new ColorPicker
            {
                Height = 22,
                Width = 20,
                Margin = new Thickness(0, 3, 0, 3),
                ShowDropDownButton = false,
                Tag = Индекс_события,
                SelectedColor = color
            };
        }

        /// <summary>
        /// Добавить параметр на график
        /// </summary>
        /// <param name="Параметр_журнала"></param>
        /// <param name="Индекс_события"></param>
        private void Добавить_параметр_на_график(Parameter? Параметр_журнала, int Индекс_события)
        {
            // Index 0 is never plotted, and both the button list and the color list must exist.
            if (Параметр_журнала == null || Индекс_события <= 0 || Кнопки_графика == null || Цвета_графика == null) return;

            ToggleButton? кнопка = Новая_Кнопка_графика(Параметр_журнала, Индекс_события);
            // Colors are taken in turn from the palette by (index - 1) modulo its size; for
            // example with 4 colors, index 6 gives 5 % 4 = 1, the second color.
            if (кнопка == null || цвета == null || цвета.Count <= 0
                || цвета.Count <= (Индекс_события - 1) % цвета.Count) return;

            Logger.Debug($"Добавить параметр журнала {Параметр_журнала.Название} на график");
            // A button and a color picker are added together, so the two lists grow in the same
            // order.
            Кнопки_графика.Add(кнопка);
            Цвета_графика.Add(Новый_переключатель_цвета(цвета[(Индекс_события - 1) % цвета.Count], Индекс_события)!);
        }

        /// <summary>
        /// Добавить параметр на график либо в события даты времени в зависимости от типа события 
        /// </summary>
        /// <param name="События_времени_даты"></param>
        /// <param name="текущий_формат"></param>
        /// <param name="i"></param>
        private void Добавить_параметр_на_график_либо_в_события_даты_времени(ICollection<int>? События_времени_даты, string? текущий_формат, int i)
        {
            // DATE and TIME columns are not plotted as Y values; their indices are collected
            // instead to drive the date-time X axis.
            if (текущий_формат != "DATE" && текущий_формат != "TIME")
            {
                if (Список_событий != null && i >= 0 && Список_событий.Count > i)
                        Добавить_параметр_на_график(Список_событий[i]?.Параметр_события, i);
            }
            else
            {
                if (События_времени_даты != null) События_времени_даты.Add(i);
            }
        }

        /// <summary>
        /// Добавить параметры на график
        /// </summary>
        private void Добавить_параметры_на_график(out List<int> События_времени_даты)
        {
            // The out list is created before any early return, so callers always get a list,
            // possibly empty.
            События_времени_даты = new List<int>();
            if (Список_событий == null) return;

            // The loop starts at 1 because index 0 is never a plotted event.
            for (int i = 1; i < Список_событий.Count; i++)
            {
                Класс_Комбо? комбо = Список_событий[i]?.Параметр_события?.Значение_и_формат?.Формат;
                // Events with no format, or with STRING format, are neither plotted nor counted as
                // date-time columns.
                if (комбо != null && комбо.Текущий_элемент != "STRING") 
                    Добавить_параметр_на_график_либо_в_события_даты_времени(События_времени_даты, комбо.Текущий_элемент, i);
            }
        }

        /// <summary>
        /// Очистить коллекции графика журнала
        /// </summary>
        private void Очистить_коллекции_графика_журнала()
        {
            MainWindow.ClearCollection(Линии_графика);
            MainWindow.ClearCollection(Цвета_графика);
            MainWindow.ClearCollection(Кнопки_графика);
            MainWindow.ClearCollection(Аннотации_графика);
        }

        /// <summary>
        /// Добавить параметры журнала на график
        /// </summary>
        private void Добавить_параметры_журнала_на_график()
        {
            // More than one event is needed because index 0 alone gives nothing to plot.
            if (Список_событий == null || Список_событий.Count <= 1 || Кнопки_графика == null ||
                Цвета_графика == null || Линии_графика == null || Аннотации_графика == null) return;

            Plot? OxyPlot = Данные.DeviceLogWindow?.Чарт_график;
            if (OxyPlot == null) return;

            Logger.Debug($"Добавить параметры журнала на график");

            // Collections are cleared and the chart redrawn before rebuilding, so lines from an
            // earlier journal do not remain.
            Очистить_коллекции_графика_журнала();
            OxyPlot.InvalidatePlot(true);

            Добавить_параметры_на_график(out List<int> События_времени_даты);

            // The X axis becomes date-time as soon as any DATE or TIME column exists, and only
            // then are the date-time points inserted.
            Задать_ось_Х(События_времени_даты.Count > 0);
            if (События_времени_даты.Count > 0) Вставить_точки_даты_времени(События_времени_даты);
        }

        /// <summary>
        /// Получить форматированный массив DEC
        /// </summary>
        /// <param name="текущий_параметр"></param>
        /// <param name="строка"></param>
        /// <param name="Настройки_устройства"></param>
        /// <returns></returns>
        private static byte[]? Форматированный_массив_DEC(Parameter? текущий_параметр, string? строка, MViewer.Классы.Устройство.ConnectionViewModel? Настройки_устройства)
        {
            // The decimal path needs the main window, which performs both the formatted conversion
            // and the byte reordering for the parameter.
            if (Данные.Главное_окно == null) return null;

            // The string is first turned into bytes by the parameter's format, and the result is
            // then reordered by the parameter's byte order.
            byte[]? форм_массив = Данные.Главное_окно.Форматированная_запись(текущий_параметр, Настройки_устройства, строка);

            return Данные.Главное_окно.Порядок_байт(текущий_параметр, форм_массив);
        }

        /// <summary>
        /// Получить форматированный массив HEX
        /// </summary>
        /// <param name="текущий_параметр"></param>
        /// <param name="строка"></param>
        /// <param name="Настройки_устройства"></param>
        /// <returns></returns>
        private static byte[]? Форматированный_массив_HEX(Parameter? текущий_параметр, string? строка, MViewer.Классы.Устройство.ConnectionViewModel? Настройки_устройства)
        {
            try
            {
                // The hex text is parsed in base 16 and turned back into decimal text, then sent
                // through the DEC path; for example "1F" becomes "31".
                string строка_DEC = Convert.ToInt64(строка, 16).ToString();

                return Форматированный_массив_DEC(текущий_параметр, строка_DEC, Настройки_устройства);
            }
            catch (Exception ex)
            {
                // Parse failures such as invalid hex digits or overflow are logged, and null is
                // returned.
                Logger.Error($"Не удалось получить массив HEX. Ошибка: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Получить форматированный массив BIN
        /// </summary>
        /// <param name="текущий_параметр"></param>
        /// <param name="строка"></param>
        /// <returns></returns>
        private static byte[]? Форматированный_массив_BIN(Parameter? текущий_параметр, string? строка)
        {
            // Spaces are removed and the text is parsed in base 2, so "0000 0101" gives 5; null or
            // "NONE" gives 0. Parse errors are not caught here but in Форматированный_массив.
            byte[] массив_значения = RegisterInt64.ToByteArray(
                строка != null && строка != "NONE" ?
                Convert.ToInt32(строка.Replace(" ", ""), 2) : 0);

            return Данные.Главное_окно?.Порядок_байт(текущий_параметр, массив_значения);
        }

        /// <summary>
        /// Получить форматированный массив для записи в устройство 
        /// </summary>
        /// <param name="текущий_параметр"></param>
        /// <param name="строка"></param>
        /// <param name="Настройки_устройства"></param>
        /// <returns></returns>
        private static byte[]? Форматированный_массив(Parameter? текущий_параметр, string? строка, MViewer.Классы.Устройство.ConnectionViewModel? Настройки_устройства)
        {
            if (текущий_параметр?.Вид == null || Данные.Главное_окно == null) return null;

            try
            {
                // The parameter's current view selects the parsing path; any view other than DEC,
                // HEX or BIN gives null.
                byte[]? Массив = текущий_параметр.Вид.Текущий_элемент switch
                {
                    "DEC" => Форматированный_массив_DEC(текущий_параметр, строка, Настройки_устройства),
                    "HEX" => Форматированный_массив_HEX(текущий_параметр, строка, Настройки_устройства),
                    "BIN" => Форматированный_массив_BIN(текущий_параметр, строка),
                    _ => null,
                };
                return Массив;
            }
            catch (Exception ex)
            {
                // Any exception from a conversion path, including BIN parse errors, ends here as a
                // logged null.
                Logger.Error($"Не удалось получить форматированный массив. Ошибка: {ex}");
            }
            return null;
        }

        /// <summary>
        /// ID устройства из бинарной строки ID события (первые 10 бит)
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        private static string ID_устройства_из_события(byte ID)
        {
            // The byte is written in binary and left-padded with zeros to 10 characters, so 5
            // becomes "0000000101"; a byte has at most 8 binary digits, so the first two
            // characters are always zeros.
            string ID_устройства = Convert.ToString(ID, 2);
            while (ID_устройства.Length < 10) ID_устройства = "0" + ID_устройства;
            return ID_устройства;
        }

        /// <summary>
        /// Законченный массив конфигурации по значению события
        /// </summary>
        /// <param name="Массив"></param>
        /// <param name="массив_значения"></param>
        /// <returns></returns>
        private static byte[]? Законченный_массив_конфигурации(byte[]? Массив, byte[]? массив_значения)
        {
            // The target must be a full 8-byte element, and the value needs at least two bytes.
            if (Массив == null || Массив.Length < 8 || массив_значения == null || массив_значения.Length < 2) return null;

            // Value bytes fill positions 4 and 5; positions 6 and 7 are zeroed for a 2-byte value
            // and otherwise take its third and fourth bytes.
            Массив[4] = массив_значения[0];
            Массив[5] = массив_значения[1];

            Массив[6] = массив_значения.Length == 2 ? (byte)0 : массив_значения[2];
            Массив[7] = массив_значения.Length == 2 ? (byte)0 : массив_значения[3];

            return Массив;
        }

        /// <summary>
        /// Заполнить элемент массива конфигурации по типу события Таймер (первое событие)
        /// </summary>
        /// <param name="Событие"></param>
        /// <param name="ID_устройства"></param>
        /// <param name="Массив"></param>
        /// <returns></returns>
        private static byte[]? Элемент_массива_конфигурации_события_Таймер(Класс_события? Событие, string? ID_устройства, byte[] Массив)
        {
            if (Событие == null) return null;
            // The period is the whole-millisecond part of Время plus the extra Миллисекунды; for
            // example 2 seconds and 500 give 2500.
            long период_в_мс = (long)Событие.Время.TotalMilliseconds + Событие.Миллисекунды;
            // The event bytes are written before the value bytes, and this is done even when the
            // value conversion below fails.
            Заполнить_байты_события(ref Массив, ID_устройства, (byte)Событие.Тип_события);
            byte[] массив_значения = RegisterInt64.ToByteArray(период_в_мс);
            // Fewer than four value bytes return null, and the caller then falls through to the
            // address-based path.
            if (массив_значения != null && массив_значения.Length > 3) 
                return Законченный_массив_конфигурации(Массив, массив_значения);
            return null;
        }

        /// <summary>
        /// Заполнить байты адреса массива конфигурации
        /// </summary>
        /// <param name="Массив"></param>
        /// <param name="значение_адреса"></param>
        private static void Заполнить_байты_адреса_массива_конфигурации(ref byte[] Массив, long значение_адреса)
        {
            // Bytes 2 and 3 of the converted address become element bytes 0 and 1.
            byte[] Адрес_0_1 = RegisterInt64.ToByteArray(значение_адреса);
            if (Массив == null || Массив.Length < 2 || Адрес_0_1 == null || Адрес_0_1.Length < 4) return;
            Массив[0] = Адрес_0_1[2];
            Массив[1] = Адрес_0_1[3];
        }

        /// <summary>
        /// Заполнить байты события в массив конфигурации
        /// </summary>
        /// <param name="Массив"></param>
        /// <param name="ID_устройства"></param>
        /// <param name="индекс_события"></param>
        private static void Заполнить_байты_события(ref byte[] Массив, string? ID_устройства, byte индекс_события)
        {
            // Element bytes 2 and 3 hold a 16-bit identifier, so the array needs at least 4 bytes.
            if (Массив == null || Массив.Length < 4) return;

            // The type is left-padded to 6 binary digits and joined after the 10-digit device ID
            // to make 16 bits. For example, ID "0000000101" with type 3 gives "0000000101000011",
            // so byte 2 is 1 and byte 3 is 67.
            string тип_события = Convert.ToString(индекс_события, 2);
            while (тип_события.Length < 6) тип_события = "0" + тип_события;

            string ID_события = ID_устройства + тип_события;

            Массив[2] = Convert.ToByte(ID_события[..8], 2);
            Массив[3] = Convert.ToByte(ID_события.Substring(8, 8), 2);
        }

        /// <summary>
        /// Заполнить байты события массива конфигурации
        /// </summary>
        /// <param name="Массив"></param>
        /// <param name="Событие"></param>
        /// <param name="ID_устройства"></param>
        /// <returns></returns>
        private static byte[]? Заполнить_байты_события_массива_конфигурации(ref byte[] Массив, Класс_события Событие, string? ID_устройства)
        {
            if (Событие == null) return null;

            // DATE and TIME events are encoded with type 0 and returned at once, so their value
            // bytes 4–7 keep the 0xFF template.
            Класс_Комбо? комбо = Событие.Параметр_события?.Значение_и_формат?.Формат;
            if (комбо != null)
                if (комбо.Текущий_элемент == "DATE" || комбо.Текущий_элемент == "TIME")
                {
                    Заполнить_байты_события(ref Массив, ID_устройства, 0);
                    return Массив;
                }

            // A joint event (Совместно) has its type code raised by 10; for example code 2 is
            // encoded as 12.
            byte тип_события_byte = (byte)(Событие.Совместно ? (Типы_событий)((byte)Событие.Тип_события + 10) : Событие.Тип_события);

            Заполнить_байты_события(ref Массив, ID_устройства, тип_события_byte);
            // The event bytes are already written into the array, but null tells the caller that
            // the value bytes still depend on the event type.
            return null;
        }

        /// <summary>
        /// Заполнить элемент массива конфигурации по типу события сравнения
        /// </summary>
        /// <param name="Событие"></param>
        /// <param name="Массив"></param>
        /// <returns></returns>
        private byte[]? Элемент_массива_конфигурации_событий_сравнения(Класс_события? Событие, byte[] Массив)
        {
            if (Текущее_устройство != null)
            {
                // The compared value is formatted by the parameter's view using the current device
                // connection; only a 2-byte or 4-byte result is accepted.
                byte[]? массив_значения = Форматированный_массив(Событие?.Параметр_события, Событие?.Значение?.Текущий_элемент, Текущее_устройство.Connection);

                if (массив_значения != null && (массив_значения.Length == 2 || массив_значения.Length == 4))
                    return Законченный_массив_конфигурации(Массив, массив_значения);
            }
            return null;
        }

        /// <summary>
        /// Заполнить элемент массива конфигурации по битовому событию
        /// </summary>
        /// <param name="Событие"></param>
        /// <param name="Массив"></param>
        /// <returns></returns>
        private static byte[]? Элемент_массива_конфигурации_битовых_событий(Класс_события? Событие, byte[] Массив)
        {
            // A bit event needs a value string, which is read as binary with spaces removed.
            if (String.IsNullOrWhiteSpace(Событие?.Значение?.Текущий_элемент)) return null;
            string бинарная_строка = Событие.Значение.Текущий_элемент.Replace(" ", "");

            try
            {
                // The value is parsed as a base-2 Int32; bad digits or overflow are logged and
                // give null.
                byte[] массив_значения = RegisterInt64.ToByteArray(Convert.ToInt32(бинарная_строка, 2));
                if (массив_значения != null && массив_значения.Length > 3)
                    return Законченный_массив_конфигурации(Массив, массив_значения);
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось получить элемент массива конфигурации битовых событий. Ошибка: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Заполнить элемент массива конфигурации по типу события Адрес, Значение или Битовые значения
        /// </summary>
        /// <param name="Событие"></param>
        /// <param name="Массив"></param>
        /// <returns></returns>
        private byte[]? Элемент_массива_конфигурации_от_типа_события(Класс_события? Событие, byte[] Массив)
        {
            if (Событие == null) return null;

            switch (Событие.Тип_события)
            {
                // Comparison and edge events carry a value, so their value bytes come from the
                // formatted event value.
                case Типы_событий.Равно:
                case Типы_событий.Не_равно:
                case Типы_событий.По_фронту:
                case Типы_событий.По_спаду:
                    return Элемент_массива_конфигурации_событий_сравнения(Событие, Массив);

                // These types carry no value, so the element is returned with its value bytes
                // still 0xFF.
                case Типы_событий.Отсутствует:
                case Типы_событий.Любое_изменение:
                case Типы_событий.Id:
                case Типы_событий.Addr:
                case Типы_событий.Val:
                    return Массив;

                // Bit events store their bit pattern as the value bytes.
                case Типы_событий.Любое_изменение_бита:
                case Типы_событий.Бит_1:
                case Типы_событий.Бит_0:
                    return Элемент_массива_конфигурации_битовых_событий(Событие, Массив);

                // Any other type, including a timer whose own path failed, produces no element,
                // and this shows up as an error row when the configuration is built.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Получить элемент массива конфигурации (массив 8 байт) согласно входному событию
        /// </summary>
        /// <param name="Событие"></param>
        /// <returns></returns>
        private byte[]? Элемент_массива_конфигурации(Класс_события? Событие)
        {
            // Every event needs a Значение object, even types that never use it.
            if (Событие?.Значение == null) return null;

            // The element template holds the address in bytes 0–1, the event identifier in bytes
            // 2–3 and the value in bytes 4–7; the 0xFF bytes stay unless they are overwritten.
            byte[] Массив = [0xFF, 0xFF, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF];

            // The event ID is narrowed to a byte before its 10-digit binary form is built.
            string ID_устройства = ID_устройства_из_события((byte)Событие.ID);

            // A timer element is returned without an address; if the timer path fails, the event
            // is handled like any other event by address.
            if (Событие.Тип_события == Типы_событий.Таймер)
            {
                byte[]? Массив_по_таймеру = Элемент_массива_конфигурации_события_Таймер(Событие, ID_устройства, Массив);
                if (Массив_по_таймеру != null) return Массив_по_таймеру;
            }

            // The parameter address must parse as a whole number, or the event gives no element.
            if (Событие.Параметр_события == null || !long.TryParse(Событие.Параметр_события.Адрес, out long значение_адреса)) 
                return null;

            Заполнить_байты_адреса_массива_конфигурации(ref Массив, значение_адреса);

            byte[]? Массив_по_not_null_типам_события = Заполнить_байты_события_массива_конфигурации(ref Массив, Событие, ID_устройства);

            // Only DATE/TIME events return a finished element from the step above; all others are
            // completed according to their type.
            if (Массив_по_not_null_типам_события == null) return Элемент_массива_конфигурации_от_типа_события(Событие, Массив);
            else return Массив_по_not_null_типам_события;
        }

        /// <summary>
        /// Сформировать конфигурацию событий для записи в устройство из текущих событий журнала.
        /// </summary>
        /// <returns>Результат формирования конфигурации событий</returns>
        private Результат_формирования_конфигурации Сформировать_конфигурацию_на_запись()
        {
            // An empty event list is reported as an error instead of an empty configuration.
            if (Список_событий == null || Список_событий.Count <= 0)
                return Результат_формирования_конфигурации.СоздатьОшибку("Конфигурация не содержит элементов");

            byte[] Байты = [];
            var ошибки = new List<string>();
            // Every event, including index 0, contributes its 8-byte element in list order.
            for (int i = 0; i < Список_событий.Count; i++)
            {
                byte[]? Массив_элемента = Элемент_массива_конфигурации(Список_событий[i]);
                // A failed element counts as an error only when the row's Первая_строка is not
                // visible; rows with a visible Первая_строка are skipped silently. Reported row
                // numbers are 1-based.
                if (Массив_элемента != null) Байты = Байты.Concat(Массив_элемента).ToArray();
                else if (Список_событий[i].Первая_строка != Visibility.Visible)
                    ошибки.Add($"Строка {i + 1}: некорректные данные события");
            }

            // All bad rows are reported together, one per line, and no bytes are returned.
            if (ошибки.Count > 0)
                return Результат_формирования_конфигурации.СоздатьОшибку(string.Join(Environment.NewLine, ошибки));

            // A usable configuration must be non-empty and a whole number of 8-byte elements.
            if (Байты.Length == 0 || Байты.Length % 8 != 0)
                return Результат_формирования_конфигурации.СоздатьОшибку("Не удалось сформировать конфигурацию");

            return Результат_формирования_конфигурации.Успех(Байты);
        }

        /// <summary>
        /// Отправить команду "Применить конфигурацию"
        /// </summary>
        /// <returns></returns>
        private bool Отправить_команду_применить_конфигурацию()
        {
            // The command is sent only over a connection whose HasCheckedConnect is set, and only
            // when a journal object is present.
            if (Текущее_устройство?.Connection != null && Текущее_устройство.Connection.HasCheckedConnect)
            {
                Класс_журнала? класс_журнала = Текущее_устройство.ЖурналСобытий;
                if (класс_журнала != null)
                {
                    Адрес_журнала? адрес = класс_журнала.Адреса?.Команда;
                    // The journal must report itself present and have a command address; the
                    // written array holds 1 followed by the journal version.
                    if (адрес != null && класс_журнала.Журнал_присутствует && 
                        Записать_массив_журнала(
                            Текущее_устройство.Connection, 
                            [1, класс_журнала.Версия_журнала],
                            адрес, 0))
                    {
                        Logger.Debug($"Отправлена команда применить конфигурацию журнала");
                        return true;
                    }
                }
            }

            // Any missing piece or a failed write ends here with a log entry and false.
            Logger.Debug($"Не удалось применить конфигурацию журнала");
            return false;
        }
    }
}
