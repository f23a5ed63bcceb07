/*
 * Restores a saved dashboard project into the shared application data and the static dashboard
 * window, and handles keyboard input for the combo boxes built into value cells.
 * Перенос_данных_пульта is the entry point. It prepares the control collection and the edit-mode
 * binding, clears the control area, and points Приложение.Данные.Данные_для_пульта at the saved
 * data. Перенос_сохранённых_данных_пульта then applies logging, password, connection, window, grid
 * and tab settings in turn, and re-adds every control while reporting progress. Other helpers
 * remove one device's parameters by index and merge a saved compiled project into the code editor.
 * The key handlers send PreviewKeyDown either to list navigation when a drop-down is open or to
 * selection or opening when it is closed.
 */
using MViewer.Design.Styles.Controls;
using MViewer.Классы;
using MViewer.Классы.Дерево;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Редактор_кода;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Приложение;
using Приложение = MViewer.Классы.Приложение;
using NuGet.Packaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using static MViewer.Классы.Пульт.Класс_контрола;

using MViewer.Design.CustomControls;


using System.Xml.Linq;

namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Single dashboard window shared by the static and instance helpers below; most of them
        /// reach it through null-conditional access.
        /// </summary>
        public static Пульт Окно_пульта;

        /// <summary>
        /// Removes device i's ordinary parameters and phase-portrait parameters from the control at
        /// index k. A negative k, a missing collection or a k past the end does nothing.
        /// </summary>
        private static void Удалить_события_параметров_контролов_пульта(int k, int i)
        {
            if (k >= 0)
            {
                указанное_значение_не_null_и_меньше_лимита();
                return;
            }

            void указанное_значение_не_null_и_меньше_лимита()
            {
                ObservableCollection<Класс_контрола> контролы = Приложение.Данные.Контролы_пульта;
                if (контролы is null)
                {
                    return;
                }

                int лимит = контролы.Count;
                // For example, with 3 controls and k = 3, the check is false and nothing is
                // removed.
                bool обработать = лимит > k;
                if (!обработать)
                {
                    return;
                }

                if (контролы[k] is Класс_контрола контрол)
                {
                    Удалить_параметры_контрола_по_номеру_устройства(контрол, i);
                    Удалить_параметры_фазового_портрета_по_номеру_устройства(контрол, i);
                }
            }
        }

        /// <summary>
        /// Visits every control from last to first with the same device number. Each call rechecks
        /// k against the current Count, so an index past a shrunken collection is skipped instead
        /// of failing.
        /// </summary>
        private void Удалить_данные_о_контролах_пульта(int i)
        {
            ObservableCollection<Класс_контрола> ?контролы = Приложение.Данные.Контролы_пульта;
            if (контролы is null || контролы.Count is not > 0)
            {
                return;
            }

            for (int k = контролы.Count - 1; k >= 0; k--)
            {
                Удалить_события_параметров_контролов_пульта(k, i);
            }
        }

        /// <summary>
        /// Removes the node at position i of the parameter tree. An i at or beyond Count leaves the
        /// tree unchanged. Both the dashboard tree and the log tree are then pointed at the same
        /// node collection again, so they show the same content.
        /// </summary>
        private static void Удалить_с_дерева_пульта_параметры_устройства(int i)
        {
            var нод_коллекция = Окно_пульта?.Дерево_параметров;
            if (нод_коллекция is null || нод_коллекция.Count <= i)
            {
                return;
            }

            нод_коллекция.RemoveAt(i);

            TreeView? панель_пульта = Окно_пульта.Панель_дерево_параметров;
            if (панель_пульта is not null)
            {
                панель_пульта.ItemsSource = нод_коллекция;
            }

            TreeView? панель_лога = Приложение.Данные.Окно_лог?.Панель_дерево_лога;
            if (панель_лога is not null)
            {
                панель_лога.ItemsSource = нод_коллекция;
            }
        }

        /// <summary>
        /// Clears one device from the parameter tree first, then from the read group, then from the
        /// write group, using the same index i throughout.
        /// </summary>
        private static void Удалить_параметры_устройства_с_пульта(int i)
        {
            Удалить_с_дерева_пульта_параметры_устройства(i);
            Удалить_параметры_из_группы_с_номером_устройства(i, Приложение.Данные.Считываемые_параметры);
            Удалить_параметры_из_группы_с_номером_устройства(i, Приложение.Данные.Записываемые_параметры);
        }

        /// <summary>
        /// Merges a saved compiled project into the code editor next to an existing matching
        /// source. The sibling collection is the file list of the source's parent. Nothing happens
        /// unless that list exists, the project path is non-blank and contains a backslash, and the
        /// code text differs from the source's text.
        /// </summary>
        private void Восстановить_редактор_кода_с_заменой(Файл_кода проект, Файл_кода ?исходник)
        {
            ObservableCollection<Файл_кода> ?ОбщаяСистема = исходник?.Предыдущий_элемент?.Файлы;
            bool обработать = ОбщаяСистема is not null && string.IsNullOrWhiteSpace(проект.Путь) is false && проект.Путь.Contains('\\') && проект.Текст_кода != исходник?.Текст_кода;
            if (обработать is false)
            {
                return;
            }

            // The prompt shows the path after its first backslash, with ".cs" appended unless the
            // project is a folder. For example, "Proj\Main" for a non-folder is shown as
            // "Main.cs".
            if (MessageBox.Show("Заменить \"" + проект.Путь.Remove(0, проект.Путь.IndexOf('\\') + 1) + (проект.Папка ? "" : ".cs") + "\" в редакторе кода?", "Редактор кода", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                Удалить_прежние_исходники(проект, ОбщаяСистема, исходник);
            }
            else
            {
                // On "No", the old source stays and the restored project is renamed with a suffix
                // of day, month, year, hour, minute and second joined by underscores, so both
                // entries can coexist.
                string dateForNewPath = DateTime.Now.ToString("_dd_MM_yyyy_HH_mm_ss");
                проект.Наименование += dateForNewPath;
            }

            // Runs after either answer, so the restored project is always added to the parent list
            // once the checks above pass.
            Добавить_проект_в_список_файлов(проект, ОбщаяСистема, исходник?.Предыдущий_элемент);
        }

        /// <summary>
        /// Copies the compile flag and start-class name from the saved dashboard data into the
        /// editor model. It then looks for a source matching the saved project in the editor's file
        /// tree. A match goes through the replace-or-rename prompt; otherwise the project is
        /// appended to the tree's root.
        /// </summary>
        private void Восстановить_данные_редактора_кода()
        {
            Класс_файла ?данные = Приложение.Данные.Сохраняемые_данные?.Данные_для_пульта;
            bool обработать = данные is not null && Приложение.Данные.Модель_редактора_кода is not null;
            if (обработать is false)
            {
                return;
            }

            Приложение.Данные.Модель_редактора_кода!.Сохранять_код_в_проект = данные!.Компилировать_код;
            Приложение.Данные.Модель_редактора_кода.Стартовый_класс = данные?.Название_стартового_класса;
            Файл_кода? список_файлов = Приложение.Данные.Модель_редактора_кода?.Список_файлов;
            if (список_файлов is not null)
            {
                Файл_кода? проект = данные?.Компилируемый_проект;
                if (проект is not null)
                {
                    Файл_кода? исходник = Найденный_исходник(проект, список_файлов);
                    if (исходник is not null)
                    {
                        Восстановить_редактор_кода_с_заменой(проект, исходник);
                    }
                    else
                    {
                        // Creates an empty child collection when the root has none, so the append
                        // below has a target.
                        список_файлов.Файлы ??= [];
                        Добавить_проект_в_список_файлов(проект, список_файлов.Файлы, список_файлов);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a two-way binding to Состояние.Редактирование_пульта on the application state. It
        /// pushes every change back to the source immediately rather than on focus loss.
        /// </summary>
        private static Binding Привязка_состояния_редактирования_пульта()
        {
            return new()
            {
                Source = Приложение.Данные.Состояние_приложения,
                Path = new PropertyPath(nameof(Состояние.Редактирование_пульта)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
        }

        /// <summary>
        /// Runs only when the application state, the editing column and the edit-mode toggle all
        /// exist. The toggle is bound on every call.
        /// </summary>
        private void Привязка_редактирования_пульта()
        {
            if (Приложение.Данные.Состояние_приложения is not null && Окно_пульта?.Колонка_редактирования is not null && Окно_пульта.Кнопка_режим_редактирования is not null)
            {
                BindingOperations.SetBinding(
                    Окно_пульта.Кнопка_режим_редактирования,
                    System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                    Привязка_состояния_редактирования_пульта());
                // The column width is bound only when size data exists and the column has no width
                // binding yet, so a repeated restore keeps the first binding.
                bool привязать = Приложение.Данные.Размеры_элементов is not null && BindingOperations.GetBinding(Окно_пульта.Колонка_редактирования, ColumnDefinition.WidthProperty) is null;
                if (привязать)
                {
                    BindingOperations.SetBinding(Окно_пульта.Колонка_редактирования, ColumnDefinition.WidthProperty, Привязка_ширины_колонки_редактирования());
                }
            }
        }

        /// <summary>
        /// Copies logging settings from the current dashboard data into the log model. A NaN
        /// interval keeps the model's existing interval. Every other value is overwritten.
        /// </summary>
        private static void Перенос_настроек_логирования_пульта()
        {
            bool обработать = Приложение.Данные.Модель_лога is not null && Приложение.Данные.Данные_для_пульта is Класс_файла данные;
            if (обработать is false)
            {
                return;
            }
            // The pattern check above guarantees this value is non-null.
            Класс_файла данные_пульта = Приложение.Данные.Данные_для_пульта!;

            if (double.IsNaN(данные_пульта.Интервал_лога) is false)
            {
                Приложение.Данные.Модель_лога!.Интервал_лога = TimeSpan.FromMilliseconds(данные_пульта.Интервал_лога);
            }
            // The filters are cleared before the saved ones are added, so filters from a
            // previously loaded project do not carry over. An empty or missing saved list leaves
            // the model with no filters.
            ClearCollection(Приложение.Данные.Модель_лога!.Список_фильтров);
            if (данные_пульта.Список_фильтров is not null && данные_пульта.Список_фильтров.Count > 0)
            {
                Приложение.Данные.Модель_лога.Список_фильтров.AddRange(данные_пульта.Список_фильтров);
            }

            Приложение.Данные.Модель_лога.Лог_по_времени = данные_пульта.Лог_по_таймеру;
            Приложение.Данные.Модель_лога.Лог_по_изменению_пользователем = данные_пульта.Лог_по_изменению;
            Приложение.Данные.Модель_лога.Лог_активен = данные_пульта.Лог_активен;
            Приложение.Данные.Модель_лога.Макс_размер_папки_лога = данные_пульта.Макс_размер_папки_лога;
            Приложение.Данные.Модель_лога.Остаток_места_лога = данные_пульта.Остаток_места_лога;
            Приложение.Данные.Модель_лога.Остаток_места_на_диске = данные_пульта.Остаток_места_на_диске;
            Приложение.Данные.Модель_лога.Отображать_изменённые_параметры = данные_пульта.Отображать_изменённые_параметры;

            // Re-assigns the log window's DataContext so the window shows the updated model.
            if (Приложение.Данные.Окно_лог is not null)
            {
                Приложение.Данные.Окно_лог.DataContext = Приложение.Данные.Модель_лога;
            }
        }

        /// <summary>
        /// Applies the saved dashboard window size only when both width and height are finite and
        /// positive. Otherwise the window keeps its current size.
        /// </summary>
        private void Перенос_ширины_и_высоты_окна_пульта()
        {
            Размер? размер = Приложение.Данные.Сохраняемые_данные?.Размеры_элементов;
            bool не_задать = размер is null ||
                Окно_пульта is null ||
                double.IsNaN(размер.Ширина_окна_пульта) ||
                double.IsNaN(размер.Высота_окна_пульта) ||
                double.IsInfinity(размер.Ширина_окна_пульта) ||
                double.IsInfinity(размер.Высота_окна_пульта) ||
                размер.Ширина_окна_пульта <= 0 ||
                размер.Высота_окна_пульта <= 0;
            if (не_задать)
            {
                return;
            }
            Окно_пульта!.Width = размер.Ширина_окна_пульта;
            Окно_пульта!.Height = размер.Высота_окна_пульта;
        }

        /// <summary>
        /// Copies the saved grid step into the window's width and height inputs. A missing value, a
        /// NaN or a zero on either axis leaves both inputs unchanged.
        /// </summary>
        private void Перенос_размеров_сетки()
        {
            var размеры_сетки = Приложение.Данные.Сохраняемые_данные?.Данные_для_пульта?.Размер_сетки;
            bool не_обработать =
                размеры_сетки is null ||
                double.IsNaN(размеры_сетки.Value.X) ||
                double.IsNaN(размеры_сетки.Value.Y) ||
                размеры_сетки.Value.X == 0 ||
                размеры_сетки.Value.Y == 0 ||
                Окно_пульта?.Ширина_сетки is null ||
                Окно_пульта?.Высота_сетки is null;
            if (не_обработать)
            {
                return;
            }
            Окно_пульта!.Ширина_сетки.Value = размеры_сетки!.Value.X;
            Окно_пульта!.Высота_сетки.Value = размеры_сетки!.Value.Y;
        }

        /// <summary>
        /// Stores the tab list in the current dashboard data, converts it with
        /// Класс_вкладки.ToTabClassList and hands it to the window's tab restoration loop.
        /// </summary>
        private void Перенос_коллекции_вкладок_пульта(List<Класс_вкладки> вкладки)
        {
            if (Приложение.Данные.Данные_для_пульта is null)
            {
                return;
            }

            Приложение.Данные.Данные_для_пульта.Коллекция_вкладок = вкладки;
            MViewer.LogService.Logger.Debug("Восстановить вкладки пульта");
            List<Класс_вкладки>? коллекция_вкладок = Приложение.Данные.Данные_для_пульта?.Коллекция_вкладок;
            if (коллекция_вкладок is not null)
            {
                Окно_пульта?.Цикл_восстановления_вкладок(Класс_вкладки.ToTabClassList(коллекция_вкладок));
            }
        }

        /// <summary>
        /// Clears the window's tab items and its own tab list, then rebuilds them. A non-empty
        /// saved tab collection comes first. The older list of tab names is the fallback and is
        /// converted by Вкладки_из_названий. With neither, a single empty tab is inserted.
        /// </summary>
        private void Перенос_вкладок_пульта()
        {
            if (Приложение.Данные.Данные_для_пульта is null)
            {
                return;
            }

            ClearCollection(Окно_пульта?.Вкладки_пульта?.Items);
            Окно_пульта!.ClearTab();

            List<Класс_вкладки>? коллекция_вкладок = Приложение.Данные.Сохраняемые_данные?.Данные_для_пульта?.Коллекция_вкладок;
            if (коллекция_вкладок is not null && коллекция_вкладок.Count > 0)
            {
                Перенос_коллекции_вкладок_пульта(коллекция_вкладок);
                return;
            }

            List<string>? список_вкладок = Приложение.Данные.Сохраняемые_данные?.Данные_для_пульта?.Лист_вкладок;
            if (список_вкладок is not null && список_вкладок.Count > 0)
            {
                Перенос_коллекции_вкладок_пульта(Вкладки_из_названий(список_вкладок));
                return;
            }

            Окно_пульта?.Вставить_пустую_вкладку();
        }

        /// <summary>
        /// Entry point of dashboard restoration. The edit-mode binding is set before the null
        /// check, so it is applied even when restoration stops there.
        /// </summary>
        private async Task Перенос_данных_пульта(ProjectLoadProgress ход)
        {
            Приложение.Данные.Контролы_пульта ??= [];
            Привязка_редактирования_пульта();

            if (Окно_пульта?.Область_пульта?.Children is null || Приложение.Данные.Контролы_пульта is null || Приложение.Данные.Сохраняемые_данные is null)
            {
                return;
            }

            // Keeps only the first child of the control area. For example, 5 children lead to
            // RemoveRange(1, 4).
            if (Окно_пульта.Область_пульта.Children.Count > 1)
            {
                Окно_пульта.Область_пульта.Children.RemoveRange(1, Окно_пульта.Область_пульта.Children.Count - 1);
            }

            // Must come before the awaited step, because every transfer it runs reads
            // Приложение.Данные.Данные_для_пульта.
            Приложение.Данные.Данные_для_пульта = Приложение.Данные.Сохраняемые_данные.Данные_для_пульта;
            await Перенос_сохранённых_данных_пульта(ход);
        }

        /// <summary>
        /// Clears the password box and its visible text first, so a project without an admin
        /// password does not inherit the previous one. A non-blank saved password is then written
        /// to both.
        /// </summary>
        private void Перенос_пароля_пульта()
        {
            if (Окно_пульта?.Поле_пароля is not null && Окно_пульта.Текст_отображение_пароля is not null)
            {
                Окно_пульта.Поле_пароля.Password = "";
                Окно_пульта.Текст_отображение_пароля.Text = "";

                if (Приложение.Данные.Данные_для_пульта is not null && string.IsNullOrWhiteSpace(Приложение.Данные.Данные_для_пульта.Аккаунт_админа?.Строка_пароля) is false)
                {
                    Окно_пульта.Поле_пароля.Password = Приложение.Данные.Данные_для_пульта.Аккаунт_админа?.Строка_пароля;
                    Окно_пульта.Текст_отображение_пароля.Text = Приложение.Данные.Данные_для_пульта.Аккаунт_админа?.Строка_пароля;
                }
            }
        }



        /// <summary>
        /// Resets the current control selection, drops unusable entries and adds the remaining
        /// controls to the window one by one, yielding for progress updates. The loop works on a
        /// snapshot of the collection, so later changes to the collection do not affect it.
        /// </summary>
        private async Task Перенос_контролов_пульта(ProjectLoadProgress ход)
        {
            Приложение.Данные.Текущий_контрол = null;
            if (Окно_пульта is not null)
            {
                Окно_пульта.Название_текущего_контрола = "";
            }

            if (Приложение.Данные.Контролы_пульта is null || Приложение.Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }

            // && binds tighter than ||, so this removes null entries, and label controls whose
            // caption is blank.
            Приложение.Данные.Контролы_пульта.RemoveAll(элемент => элемент is null || элемент.Тип == Тип_контрола.Подпись && string.IsNullOrWhiteSpace(элемент.Подпись));

            var контролы = Приложение.Данные.Контролы_пульта.ToList();
            var замер = new DashboardLoadTimings();
            int добавлено = 0;
            await ход.Этап("Контролы пульта", Процент_контролов(0, контролы.Count));
            var итерации = new Stopwatch();
            for (int i = 0; i < контролы.Count; i++)
            {
                итерации.Start();
                var контрол = контролы[i];
                // A control that still has only a tab number (not -1) and no tab Guid is given the
                // Guid of the first window tab with that number. If no tab has that number, the
                // Guid stays empty.
                if (контрол.Вкладка != -1 && контрол.TabGuid == Guid.Empty && Окно_пульта.Tabs.Exists(t => t.Number == контрол.Вкладка))
                {
                    контрол.TabGuid = Окно_пульта.Tabs.First(t => t.Number == контрол.Вкладка).Guid;
                }

                // Counts only the controls the window reports as added. The count appears in the
                // final log line against the total.
                if (Окно_пульта?.Перенос_контрола_пульта(контрол, false, замер) ?? false)
                {
                    добавлено++;
                }

                // Times the progress update separately, since awaiting it lets WPF refresh and lay
                // out the window. The time is recorded as its own step in the timings.
                var обновление = Stopwatch.StartNew();
                await ход.Шаг($"{i + 1} из {контролы.Count}", Процент_контролов(i + 1, контролы.Count));
                замер.Добавить_шаг("обновление окна и раскладка WPF", обновление.Elapsed);

                // This stopwatch is started and stopped around every iteration, so it accumulates
                // total loop time, progress updates included.
                итерации.Stop();
            }

            await ход.Этап("Активация контролов пульта", 98);
            Окно_пульта?.Активация_деактивация_контролов_пульта();
            MViewer.LogService.Logger.Info(
                $"Добавлено {добавлено} из {контролы.Count} контролов пульта за " +
                $"{ProjectLoadProgress.Секунды(итерации.Elapsed)}: {замер.Итог()}");
        }

        /// <summary>
        /// Maps control progress onto the 40–97 percent range. For example, 5 of 10 gives 40 + 57 *
        /// 5 / 10 = 68.5, and 0 of any count gives 40. A total of zero reports 97 directly, which
        /// avoids dividing by zero.
        /// </summary>
        private static double Процент_контролов(int готово, int всего)
        {
            return всего > 0 ? 40 + 57.0 * готово / всего : 97;
        }

        /// <summary>
        /// Applies window size, then grid color, then tabs. Tabs come last and end with a rebuilt
        /// tab set.
        /// </summary>
        private void Перенос_настроек_окна_пульта()
        {
            Перенос_размеров_окна_пульта();
            Перенос_цвета_сетки();
            Перенос_вкладок_пульта();
        }

        /// <summary>
        /// Reports the 36 percent stage, then applies the settings in order. Controls come last,
        /// and their step reads Окно_пульта.Tabs to resolve tab numbers. The properties panel is
        /// disabled because the control step clears the current control.
        /// </summary>
        private async Task Перенос_сохранённых_данных_пульта(ProjectLoadProgress ход)
        {
            await ход.Этап("Вкладки и настройки пульта", 36);
            Перенос_настроек_логирования_пульта();
            Перенос_пароля_пульта();
            Перенос_подключения_пульта();
            Перенос_настроек_окна_пульта();
            Окно_пульта?.Сброс_высоты_строк();

            if (Окно_пульта?.Поле_свойств_пульта is not null)
            {
                Окно_пульта.Поле_свойств_пульта.IsEnabled = false;
            }
            await Перенос_контролов_пульта(ход);
        }

        /// <summary>
        /// Sets the connect-at-start indicator to Green only when the saved flag is true. A false
        /// flag or missing data gives Default.
        /// </summary>
        private void Перенос_подключения_пульта()
        {
            if (Окно_пульта?.Чек_подключение_при_запуске?.State is not null)
            {
                Окно_пульта.Чек_подключение_при_запуске.State = Приложение.Данные.Данные_для_пульта?.Подключить_при_запуске == true
                    ? LedState.Green
                    : LedState.Default;
            }
        }

        /// <summary>
        /// A saved color of all-zero ARGB, which is transparent black, is treated as unset and
        /// keeps the picker's current color.
        /// </summary>
        private void Перенос_цвета_сетки()
        {
            if (Приложение.Данные.Сохраняемые_данные?.Данные_для_пульта?.Цвет_сетки_пульта is not null)
            {
                if (Приложение.Данные.Сохраняемые_данные.Данные_для_пульта.Цвет_сетки_пульта != Color.FromArgb(0, 0, 0, 0) && Окно_пульта?.Цвет_сетки is not null)
                {
                    Окно_пульта.Цвет_сетки.SelectedColor = Приложение.Данные.Сохраняемые_данные.Данные_для_пульта.Цвет_сетки_пульта;
                }
            }
        }

        /// <summary>
        /// Returns null when the saved data or its chart grid color is missing.
        /// </summary>
        private Color? Цвет_сетки_при_переносе()
        {
            return Приложение.Данные.Сохраняемые_данные?.Данные_для_пульта?.Цвет_сетки_графика;
        }

        /// <summary>
        /// Opens the dashboard window through the shared menu selection, passing its edit-mode
        /// toggle and the type name as the key.
        /// </summary>
        private void Кнопка_пульт_Click(object sender, RoutedEventArgs e)
        {
            Выбор_окна_в_меню(Окно_пульта, Окно_пульта?.Кнопка_режим_редактирования, nameof(Пульт));
        }

        /// <summary>
        /// Opens the drop-down and, when the inner list has items, moves keyboard focus to its
        /// first item. A null list box only opens the drop-down.
        /// </summary>
        private static void Раскрыть_комбобокс(ComboBox комбобокс, ListBox листбокс)
        {
            if (комбобокс is null)
            {
                return;
            }
            комбобокс.IsDropDownOpen = true;
            if (листбокс?.Items is not null && листбокс.Items.Count > 0)
            {
                листбокс.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }

        /// <summary>
        /// Handles keys on a closed combo box. Enter selects a value through the checked or bin
        /// path and marks the key handled only when that selection reports true. Down opens the
        /// list. For a ComboBox that is neither custom type, the list box is null and only the
        /// drop-down opens.
        /// </summary>
        private void Действие_с_закрытым_комбобоксом(object sender, KeyEventArgs e)
        {
            if (sender is not ComboBox комбобокс || e == null)
            {
                return;
            }
            bool чекКомбоБокс = sender is CheckedComboBox;
            switch (e.Key)
            {
                case Key.Enter:
                    e.Handled = чекКомбоБокс ? Выбор_значения_чек(sender) : Выбор_значения_бин(sender);
                    break;
                case Key.Down:
                    var листбокс = (sender as CheckedComboBox)?._listbox ?? (sender as BinComboBox)?._listbox;
                    Раскрыть_комбобокс(комбобокс, листбокс);
                    break;
            }
        }

        /// <summary>
        /// Toggles t in the list box's selected items: it is removed if present and added
        /// otherwise.
        /// </summary>
        private static void Снять_выделить_элемент_листбокса(ListBox? листбокс, object t)
        {
            var выделенные_значения = листбокс?.SelectedItems;
            if (выделенные_значения is null)
            {
                return;
            }
            if (выделенные_значения.Contains(t))
            {
                выделенные_значения.Remove(t);
                return;
            }
            выделенные_значения.Add(t);
        }

        /// <summary>
        /// Toggles the selection of the first item whose generated container has keyboard focus.
        /// Items without a generated container are skipped, and nothing changes when no container
        /// is focused.
        /// </summary>
        private static void Выделить_элемент_комбобокса(ref ListBox list)
        {
            if (list?.Items is null)
            {
                return;
            }

            foreach (object item in list.Items)
            {
                bool обработать = list.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem и_его_и_комбо && и_его_и_комбо.IsFocused;
                if (обработать == false)
                {
                    continue;
                }

                Снять_выделить_элемент_листбокса(list, item);
                return;
            }
        }

        /// <summary>
        /// After the toggle, a null combo box (the checked variant) moves focus down so several
        /// items can be toggled in a row. A normal combo box keeps its drop-down open.
        /// </summary>
        private static void Клавиша_Enter_на_комбобоксе(ListBox листбокс, ComboBox комбобокс)
        {
            Выделить_элемент_комбобокса(ref листбокс);
            if (комбобокс is null)
            {
                листбокс?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
            else
            {
                комбобокс.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Up and Down move focus between list items, and Enter toggles the focused one. Other keys
        /// are ignored.
        /// </summary>
        private static void Клавиша_на_элементе_листбокса(KeyEventArgs e, ListBox листбокс, ComboBox? комбобокс)
        {
            if (e is null || листбокс is null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Up:
                    листбокс.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    break;
                case Key.Enter:
                    Клавиша_Enter_на_комбобоксе(листбокс, комбобокс);
                    break;
                case Key.Down:
                    листбокс.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    break;
            }
        }

        /// <summary>
        /// PreviewKeyDown handler for checked and bin combo boxes. When closed, the key opens or
        /// selects. When open, it navigates the inner list, but only if the list has items.
        /// </summary>
        private void Открыть_Комбо_Бокс(object sender, KeyEventArgs e)
        {
            if (sender is not ComboBox комбобокс || e is null)
            {
                return;
            }

            bool чекКомбоБокс = sender is CheckedComboBox;
            if (комбобокс.IsDropDownOpen == false)
            {
                Действие_с_закрытым_комбобоксом(sender, e);
                return;
            }

            var листбокс = (sender as CheckedComboBox)?._listbox ?? (sender as BinComboBox)?._listbox;

            if (листбокс?.Items is not null && листбокс.Items.Count > 0)
            {
                // The checked variant passes null so that Enter advances focus instead of only
                // reopening the drop-down.
                Клавиша_на_элементе_листбокса(e, листбокс, чекКомбоБокс ? null : комбобокс);
            }
        }

        /// <summary>
        /// Moves the current item of the items view one step forward for Down or back for Up. A
        /// null collection or any other key does nothing.
        /// </summary>
        private static void Перемещние_фокуса_элемента_комбобокса(Key Клавиша, ItemCollection? элементы)
        {
            switch (Клавиша)
            {
                case Key.Down when элементы is not null:
                    элементы.MoveCurrentToNext();
                    break;
                case Key.Up when элементы is not null:
                    элементы.MoveCurrentToPrevious();
                    break;
            }
        }

        /// <summary>
        /// Handles a closed plain combo box. Enter commits the value only when запись_по_Enter is
        /// set, and sets Handled from the result. Up or Down opens the drop-down.
        /// </summary>
        private void Клавиша_на_комбобоксе(KeyEventArgs e, ComboBox комбобокс, bool запись_по_Enter)
        {
            if (комбобокс is null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Enter when запись_по_Enter:
                    e.Handled = Выбор_значения_комбо(комбобокс);
                    break;
                case Key.Down:
                case Key.Up:
                    комбобокс.IsDropDownOpen = true;
                    break;
            }
        }

        /// <summary>
        /// Shared key handler: an open drop-down moves the current item; a closed one opens it or
        /// commits the value.
        /// </summary>
        private void Клавиша_комбобокса(object sender, KeyEventArgs e, bool запись_по_Enter)
        {
            if (e is null || sender is not ComboBox комбобокс)
            {
                return;
            }

            if (комбобокс.IsDropDownOpen)
            {
                Перемещние_фокуса_элемента_комбобокса(e.Key, комбобокс.Items);
            }
            else
            {
                Клавиша_на_комбобоксе(e, комбобокс, запись_по_Enter);
            }
        }

        /// <summary>
        /// Variant in which Enter does not commit a value.
        /// </summary>
        private void Открыть_Комбо(object sender, KeyEventArgs e)
        {
            Клавиша_комбобокса(sender, e, запись_по_Enter: false);
        }

        /// <summary>
        /// Variant in which Enter commits the chosen value.
        /// </summary>
        private void Открыть_Комбо_значения(object sender, KeyEventArgs e)
        {
            Клавиша_комбобокса(sender, e, запись_по_Enter: true);
        }

        /// <summary>
        /// Builds the template factory for a plain combo box value cell. SelectedItem is bound
        /// two-way to Значение_и_формат.Значение.Текущий_элемент through
        /// Без_null_в_источник_Converter and updates the source on every change. Enter commits
        /// through Открыть_Комбо_значения.
        /// </summary>
        private FrameworkElementFactory Комбобокс_ячейки_значение()
        {
            var comboBox = new FrameworkElementFactory(typeof(ComboBox));

            Вставить_общее_свойство_источник_данных_ячейке_значение(comboBox);
            comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("Значение_и_формат.Значение.Текущий_элемент")
            {
                Mode = BindingMode.TwoWay,
                Converter = new Без_null_в_источник_Converter(),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });
            comboBox.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(Открыть_Комбо_значения));
            Вставить_общие_свойства_ячейке_значение(comboBox);
            Вставить_общее_свойство_отображение_ячейке_значение(comboBox);
            return comboBox;
        }



        /// <summary>
        /// Builds the factory for a multi-select value cell. The selected-items text is bound
        /// two-way to the same path as the plain combo. Keys go through Открыть_Комбо_Бокс, and
        /// this variant also applies the shared selected-row setting.
        /// </summary>
        private FrameworkElementFactory ЧекКомбобокс_ячейки_значение()
        {
            var comboBox = new FrameworkElementFactory(typeof(CheckedComboBox));

            comboBox.SetBinding(CheckedComboBox.SelectedItemsTextProperty, new Binding("Значение_и_формат.Значение.Текущий_элемент")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });

            comboBox.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(Открыть_Комбо_Бокс));

            Вставить_общее_свойство_выделенная_строчка_ячейке_значение(comboBox);
            Вставить_общее_свойство_источник_данных_ячейке_значение(comboBox);
            Вставить_общие_свойства_ячейке_значение(comboBox);
            Вставить_общее_свойство_отображение_ячейке_значение(comboBox);
            return comboBox;
        }
    }
}
