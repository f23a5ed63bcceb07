/*
 * Graph bookkeeping for the main window: each parameter put on the graph gets a numeric index that
 * no line, toggle button or device parameter already uses, and a toggle button is then created for
 * it. The same index ties the parts together: a button is named "Линия_" plus the index, and its
 * line has that index as its ID. Saving walks every button, finds its line by that ID and copies
 * the line's points into the saved settings. The time limit and the graph data object are stored
 * separately. Removal walks the buttons from the end and deletes those whose parameter belongs to
 * a given device, then redraws the plot once. Axis distances are renumbered, image streams are
 * written by file extension, and a visual tree can be searched for an element of a given type.
 */
using MViewer.Классы.График;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Приложение;
using MViewer.LogService;
using OxyPlot;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using static MViewer.Классы.Приложение.Данные;
namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Проверить, занят ли индекс на графике
        /// </summary>
        /// <param name="индекс">Проверяемый на занятость индекс </param>
        private static bool Индекс_на_графике_занят(double индекс)
        {
            // An index counts as taken if any of three things uses it: a line whose ID is within
            // 0.0001 of it, a button whose name is "Линия_" plus the index as text, or a device
            // parameter with the same graph index. If a collection is null, that check counts as
            // false.
            return Данные_графика?.Линии_графика?.Any(линия => Math.Abs(линия.ID - индекс) < 0.0001) == true ||
                Данные_графика?.Кнопки_графика?.Any(кнопка => кнопка.Name == "Линия_" + индекс) == true ||
            Данные.Устройства?.Any(устройство => устройство?.Параметры?.Any(параметр => параметр?.Индекс_на_графике == индекс) == true) == true;
        }

        /// <summary>
        /// Получить уникальный индекс на графике
        /// </summary>
        /// <param name="индекс">Индекс параметра на графике</param>
        private static double Уникальный_индекс_на_графике(double индекс)
        {
            // Counts upward one step at a time until the index is free. For example, if 1005 and
            // 1006 are taken, 1005 yields 1007.
            while (Индекс_на_графике_занят(индекс))
                индекс++;
            return индекс;
        }
        /// <summary>
        /// Привязать нажатия кнопки графика
        /// </summary>
        /// <param name="Индекс_на_графике">Индекс кнопки_графика на графике</param>
        /// <param name="Новая_кнопка_графика">Привязываемая кнопка графика</param>
        /// <param name="Индекс_параметра">Индекс параметра на графике</param>
        private void Привязка_нажатий_кнопки_графика(string Индекс_на_графике, ref System.Windows.Controls.Primitives.ToggleButton Новая_кнопка_графика, double Индекс_параметра)
        {
            // Wires the shared checked and unchecked handlers to the button; false is passed as
            // the second argument.
            Привязка_кнопки_графика(ref Новая_кнопка_графика, false, Новая_кнопка_графика_Checked, Новая_кнопка_графика_Unchecked, Индекс_параметра);
        }
        /// <summary>
        /// Добавить параметр на график
        /// </summary>
        private void Добавить_параметр_на_график(Parameter? параметр_на_графике)
        {
            // Only a non-null parameter whose Полный_параметр is Visible can be plotted; anything
            // else is logged as an error and ignored.
            if (параметр_на_графике is not { Полный_параметр: System.Windows.Visibility.Visible })
            {
                Logger.Error("Не удалось добавить параметр на график");
                return;
            }

            Logger.Debug($"Попытка добавить параметр \"{параметр_на_графике.Название}\" на график");

            // The starting index is the current time-of-day ticks plus the parameter's position
            // among all parameters, then bumped until free. For example, 1000 ticks plus position
            // 5 gives 1005, or 1006 if 1005 is taken.
            var индекс = Уникальный_индекс_на_графике(DateTime.Now.TimeOfDay.Ticks + параметр_на_графике.Индекс_среди_всех_параметров);
            Добавить_новую_кнопку_графика(параметр_на_графике, индекс);
        }
        /// <summary>
        /// Выбор параметра для добавления на график
        /// </summary>
        /// <param name="sender">Элемент формы вызова</param>
        /// <param name="e">Событие вызова</param>
        private void Контекст_таблица_график_Click(object sender, RoutedEventArgs e)
        {
            var selected = Таблица_устройства_главного_окна?.SelectedItems;
            if (selected == null || selected.Count == 0)
                return;

            // Each selected row is tried on its own; rows that are not a Parameter become null and
            // are rejected with a logged error.
            foreach (var item in selected)
                Добавить_параметр_на_график(item as Parameter);
        }

        private static void Сохранить_кнопки_графика()
        {
            if (Данные_графика?.Кнопки_графика == null || Сохраняемые_данные == null)
                return;

            if (Сохраняемые_данные.Кнопки_графика == null)
                Сохраняемые_данные.Кнопки_графика = new List<Сохраняемые_кнопки_графика>();

            foreach (var кнопка in Данные_графика.Кнопки_графика)
            {
                // Buttons are skipped when they have no content, when their Tag does not parse as
                // an int, or when their name is blank. The Tag holds the parameter address.
                if (кнопка?.Content == null || кнопка.Tag == null ||
                    !int.TryParse(кнопка.Tag.ToString(), out var адрес) ||
                    string.IsNullOrWhiteSpace(кнопка.Name))
                    continue;

                // The graph index is the button name with "Линия_" removed. Both point lists start
                // empty, so a button with no matching line is still saved with no points.
                var новая_кнопка = new Сохраняемые_кнопки_графика
                {
                    Адрес_параметра = адрес,
                    Название = кнопка.Content!.ToString(),
                    Индекс_на_графике = кнопка.Name.Replace("Линия_", ""),
                    Точки_функции = new List<Сохраняемая_точка_линии>(),
                    Точки = new List<Сохраняемая_точка_линии>()
                };

                var линии = Данные_графика?.Линии_графика;
                if (линии != null && линии.Count > 0)
                {
                    // A line is matched when the text of its ID equals the index text, so
                    // "Линия_1005" matches a line whose ID prints as "1005". The first match wins.
                    var линия = линии.FirstOrDefault(линия => линия != null && линия.ID.ToString() == новая_кнопка.Индекс_на_графике);
                    if (линия != null)
                    {
                        // Points are read from snapshots taken by the line, and an empty snapshot
                        // leaves the empty list set above.
                        var точки = линия.Снимок_точек();
                        if (точки.Count > 0)
                        {
                            новая_кнопка.Точки = точки.Select(точка => new Сохраняемая_точка_линии
                            {
                                X = точка.X,
                                Y = точка.Y
                            }).ToList();
                        }

                        var точки_функции = линия.Снимок_точек_функции();
                        if (точки_функции.Count > 0)
                        {
                            новая_кнопка.Точки_функции = точки_функции.Select(точка => new Сохраняемая_точка_линии
                            {
                                X = точка.X,
                                Y = точка.Y
                            }).ToList();
                        }
                    }
                }

                // Entries are appended to the existing list, which is created above only when it
                // was null.
                Данные.Сохраняемые_данные!.Кнопки_графика!.Add(новая_кнопка);
            }
        }

        internal static void Сохранить_данные_графика()
        {
            if (Данные.Сохраняемые_данные == null)
            {
                return;
            }

            if (Данные_графика?.Ограничение_времени.HasValue == true)
            {
                // The limit is stored as ticks only when one is set; otherwise the saved value is
                // left as it was.
                Данные.Сохраняемые_данные.Ограничение_по_времени = Данные_графика.Ограничение_времени.Value.Ticks;
            }

            Данные.Сохраняемые_данные.Данные_графика = Данные_графика;
        }


        /// <summary>
        /// i is a device's position in Данные.Устройства and z is a button's position in the graph
        /// button list. The button at z is removed only when its name parses to a graph index, that
        /// index resolves to a device, and that device sits at position i; any failed step simply
        /// returns.
        /// </summary>
        private void Удалить_кнопку_серию_и_линию_графика_по_индексу(int i, int z)
        {
            var graphWindow = Окно_графика;
            if (graphWindow == null)
                return;

            var graph = Данные_графика?.Кнопки_графика;
            if (graph == null || graph.Count <= z)
                return;

            var toggle = graph[z];
            if (toggle == null || string.IsNullOrWhiteSpace(toggle.Name))
                return;

            if (!double.TryParse(toggle.Name.Replace("Линия_", ""), out var idPar))
                return;

            var device = Данные.Главное_окно?.Устройство_по_индексу_на_графике(idPar);
            if (device == null || (Данные.Устройства?.Count ?? 0) == 0)
                return;

            var deviceIndex = Данные.Устройства.IndexOf(device);
            if (deviceIndex < 0 || deviceIndex.ToString() != i.ToString())
                return;

            graphWindow.Удалить_кнопку_и_линию(z);
        }

        private void Удалить_данные_с_графика(int i)
        {
            var graph = Данные_графика?.Кнопки_графика;
            if (graph == null || graph.Count == 0)
                return;

            // Goes from the last button to the first, because removing a button at z shifts every
            // later button down one place.
            for (var z = graph.Count - 1; z >= 0; z--)
            {
                Удалить_кнопку_серию_и_линию_графика_по_индексу(i, z);
            }

            var plot = Данные.Главное_окно?.Окно_графика?.Чарт_график;
            // The plot is redrawn once after all removals, and not at all while an axis update is
            // in progress.
            if (plot != null && Данные_графика != null && !Данные_графика.Обновление_осей)
            {
                plot.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Обработка нажатия кнопки графика
        /// </summary>
        /// <param name="sender"> Отправитель сообщения </param>
        /// <param name="e"> Данные о событии нажатия </param> 
        private void Кнопка_график_Click(object sender, RoutedEventArgs e)
        {
            Выбор_окна_в_меню(Окно_графика, Окно_графика?.Лист_кнопок_графика, "График");
        }

        private static void Обновить_дистанции_осей()
        {
            var линии = Данные_графика?.Линии_графика;
            if (линии == null || линии.Count <= 0)
                return;

            // Lines with a distance of zero or less sort last; ties are broken by ID. Lines that
            // are null or have a removed axis are left out and keep their distance.
            var отсортированные_линии = линии
                .Where(линия => линия != null && !линия.Ось_удалена)
                .OrderBy(линия => линия.Дистанция_оси <= 0 ? double.MaxValue : линия.Дистанция_оси)
                .ThenBy(линия => линия.ID)
                .ToList();
            for (var i = 0; i < отсортированные_линии.Count; i++)
            {
                if (отсортированные_линии[i] != null)
                {
                    // Distances are reassigned as 10, 40, 70 and so on in sorted order. For
                    // example, old distances 10, 40 and 0 become 10, 40 and 70.
                    отсортированные_линии[i].Дистанция_оси = (i * 30) + 10;
                }
            }
        }

        /// <summary>
        /// Returns null when there is nothing to check: no lines, parameter updating off, or an
        /// axis update in progress. Otherwise it lazily filters a snapshot of the lines down to
        /// those with no points, not active and with an axis still present.
        /// </summary>
        private static IEnumerable<Класс_линии_графика>? Линии_графика_без_точек()
        {
            if (Данные_графика?.Линии_графика == null ||
                !Данные.Обновление_параметров ||
                Данные_графика.Обновление_осей ||
                Данные_графика.Линии_графика.Count <= 0)
            {
                return null;
            }

            return Данные_графика
                .Снимок_линий()
                .Where(линия => линия != null && линия.Количество_точек() == 0 && !линия.Активна && !линия.Ось_удалена);
        }

        public static void Применить_картинку_в_формате(System.Drawing.Image картинка, string формат, MemoryStream ms)
        {
            if (картинка == null || ms == null)
                return;

            // The match is exact and case-sensitive, so ".JPG" or ".jpe" writes nothing to the
            // stream.
            switch (формат)
            {
                case ".jpeg":
                case ".jpg":
                    картинка.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    break;
                case ".gif":
                    картинка.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
                    break;
                case ".bmp":
                    картинка.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    break;
                case ".tiff":
                    картинка.Save(ms, System.Drawing.Imaging.ImageFormat.Tiff);
                    break;
                case ".png":
                    картинка.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    break;
            }
        }

        /// <summary>
        /// Проверка и поиск объекта, подходящего по типу флажка графика
        /// </summary>
        /// <param name="элемент">Исходный объект</param>
        public static FrameworkElement? Объект_подходящего_типа<T>(FrameworkElement? элемент)
            where T : class
        {
            // Searches depth-first and returns the first match in child order. Only Panel children
            // are searched, so content inside non-panel elements is never reached.
            if (элемент == null)
                return null;

            if (элемент is T)
                return элемент;

            if (элемент is System.Windows.Controls.Panel панель && панель.Children.Count > 0)
            {
                foreach (var child in панель.Children)
                {
                    var найденный_элемент = Объект_подходящего_типа<T>(child as FrameworkElement);

                    if (найденный_элемент != null)
                        return найденный_элемент;
                }
            }

            return null;
        }
    }
}
