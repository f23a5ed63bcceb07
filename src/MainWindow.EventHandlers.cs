/*
 * Handles the main window's user events and a timer-driven exchange with a server for this partial
 * class. On each client timer tick, the timer is paused while one POST runs synchronously. If the
 * reply carries an error code of "0", it is parsed either into a write request or into a read
 * request that stores a device number and a parameter list in the shared client data and raises
 * the read-wait flag. A raised wait flag blocks further polls. The other handlers cover the
 * parameter tree, search, table menus and F5 refresh, window closing with project saving, a list
 * of up to five recent .mv project paths kept in application settings, program updates and
 * status-bar bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using MViewer.Bootloader.Views;
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Сервер;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Личное_меню;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Properties;
using MViewer.Settings.Views;
using MViewer.LogService;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Hands the reply to the preliminary parse, which outputs a device number and may rewrite
        /// the caller's string through the ref parameter. It then passes that number to the step
        /// that forms a write request for the matching device.
        /// </summary>
        private static void Сформировать_запрос_на_запись(ref string запрос_на_чтение, string ответ)
        {
            string номер_устройства;

            Предварительный_парсинг_запроса_на_запись(
                out номер_устройства,
                ref запрос_на_чтение,
                ответ);

            Запрос_на_запись_для_подходящего_устройства(номер_устройства);
        }

        /// <summary>
        /// Extracts a read request from a server reply. For example, with text containing
        /// "deviceId":"12" followed later by [3,5], the device number becomes 12 and the user
        /// request becomes "3,5", but only if a server template for device 12 exists. Any failed
        /// check returns without setting the request or the wait flag. The string is a by-value
        /// copy, so the trimming below does not affect the caller.
        /// </summary>
        private static void Сформировать_запрос_на_чтение(
            string запрос_на_чтение)
        {
            if (string.IsNullOrWhiteSpace(запрос_на_чтение)
                || !запрос_на_чтение.Contains("deviceId\":\""))
            {
                return;
            }

            // Drops everything up to and including the first deviceId marker, so the device number
            // is now at the start of the string.
            запрос_на_чтение = запрос_на_чтение.Remove(
                0,
                запрос_на_чтение.IndexOf("deviceId\":\"") + "deviceId\":\"".Length);

            // The device number is the text before the next quote, so a quote must follow and the
            // text before it must not be blank.
            if (!запрос_на_чтение.Contains("\"")
                || string.IsNullOrWhiteSpace(запрос_на_чтение.Remove(
                    запрос_на_чтение.IndexOf("\""))))
            {
                return;
            }

            if (!int.TryParse(
                запрос_на_чтение.Remove(запрос_на_чтение.IndexOf("\"")),
                out int номер_устройства))
            {
                return;
            }

            // The parameter list is searched for only after the deviceId value, so a '[' that
            // appears earlier in the reply does not count.
            if (!запрос_на_чтение.Contains("["))
            {
                return;
            }

            if (Данные.Данные_клиента == null)
            {
                return;
            }

            if (Данные.Шаблоны_для_сервера == null
                || Данные.Шаблоны_для_сервера.Count == 0)
            {
                return;
            }

            // Null entries in the template list are skipped, and the first template with a
            // matching device number wins.
            var шаблон_устройства_для_сервера =
                Данные.Шаблоны_для_сервера.FirstOrDefault(
                    (Шаблон_устройства_для_сервера элемент) =>
                        элемент != null && элемент.Номер_устройства == номер_устройства);

            if (шаблон_устройства_для_сервера == null)
            {
                return;
            }

            // This is assigned before the bracket checks, so it stays changed even if a later
            // check returns early.
            Данные.Данные_клиента.Номер_устройства =
                шаблон_устройства_для_сервера.Номер_устройства;

            // Keeps only the text after the first '[' that follows the device id.
            запрос_на_чтение = запрос_на_чтение.Remove(
                0,
                запрос_на_чтение.IndexOf("[") + 1);

            if (!запрос_на_чтение.Contains("]"))
            {
                return;
            }

            // Cuts from the first ']' to the end, which leaves just the comma-separated list
            // between the brackets.
            запрос_на_чтение = запрос_на_чтение.Remove(
                запрос_на_чтение.IndexOf("]"),
                запрос_на_чтение.Length - запрос_на_чтение.IndexOf("]"));

            if (string.IsNullOrWhiteSpace(запрос_на_чтение))
            {
                return;
            }

            Данные.Данные_клиента.Запрос_пользователя = запрос_на_чтение;
            // While this flag is set, Попытка_выполнить_запрос_на_сервер skips every server poll.
            Данные.Данные_клиента.Ждём_поток_чтения = true;
        }

        /// <summary>
        /// A write request needs all three markers: rewrite, rewriteId and deviceId. Without them,
        /// when client data exists, the write answer is set to "}".
        /// </summary>
        private static void Проверка_на_возможность_запроса_на_запись(ref string запрос)
        {
            if (!string.IsNullOrWhiteSpace(запрос)
                && запрос.Contains("\"rewrite\":")
                && запрос.Contains("rewriteId\":\"")
                && запрос.Contains("deviceId\":\""))
            {
                // The same string serves as both the ref request and the reply. Changes made by
                // the write parse are therefore seen by the caller's read check that follows.
                Сформировать_запрос_на_запись(ref запрос, запрос);
            }
            else if (Данные.Данные_клиента != null)
            {
                Данные.Данные_клиента.Ответ_записи = "}";
            }
        }

        /// <summary>
        /// Runs on error code "0" and only when server templates exist. The write check runs first,
        /// then the read parse runs on the string as the write path left it, so one reply can feed
        /// both.
        /// </summary>
        private static void Обработка_ответа_сервера_0_на_POST_запрос(
            string запрос_на_чтение)
        {
            if (Данные.Шаблоны_для_сервера == null)
            {
                return;
            }

            if (Данные.Шаблоны_для_сервера.Count <= 0)
            {
                return;
            }

            Проверка_на_возможность_запроса_на_запись(ref запрос_на_чтение);

            if (!string.IsNullOrWhiteSpace(запрос_на_чтение)
                && запрос_на_чтение.Contains("deviceId\":\""))
            {
                Сформировать_запрос_на_чтение(запрос_на_чтение);
            }
        }

        private static void Обработка_кодов_ответа_на_POST_запрос(
            string код_результата,
            string ответ)
        {
            // Codes other than "0" and "1" are ignored.
            switch (код_результата)
            {
                case "0":
                    {
                        Обработка_ответа_сервера_0_на_POST_запрос(ответ);
                    }
                    break;
                case "1":
                    {
                        // Code "1" clears any pending user request.
                        if (Данные.Данные_клиента != null)
                        {
                            Данные.Данные_клиента.Запрос_пользователя = "";
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Blocks the calling thread until one POST finishes. An empty POST is sent while no answer
        /// is ready; otherwise the prepared answer is sent.
        /// </summary>
        private static void Выполнить_запрос_на_сервер()
        {
            if (Данные.Данные_клиента == null)
            {
                return;
            }

            Task<string> task;

            if (!Данные.Данные_клиента.Ответ_готов)
            {
                task = Task.Run(async () => await Пустой_POST_Async());
            }
            else
            {
                task = Task.Run(async () => await Ответ_POST_Async());
            }

            // A failure inside the task surfaces here as an exception from Wait, before the client
            // answers are reset.
            task.Wait();

            // Client answers are reset after the POST completes and before its reply is inspected.
            Сбросить_ответы_клиента();

            var ответ = task.Result;
            if (ответ != null && ответ.Contains(
                "{\"error\":"))
            {
                // The code is the single character that follows the error marker. For example,
                // {"error":0,"deviceId":...} becomes 0,"deviceId":... and then "0". A two-digit
                // code such as 10 would yield only "1".
                Обработка_кодов_ответа_на_POST_запрос(
                    ответ.Replace("{\"error\":", "").Remove(1),
                    ответ);
            }
        }

        /// <summary>
        /// Polls only when client data exists, the client is connected, and neither the read nor
        /// the write wait flag is set.
        /// </summary>
        private static void Попытка_выполнить_запрос_на_сервер()
        {
            if (Данные.Данные_клиента == null)
            {
                return;
            }

            if (!Данные.Данные_клиента.Клиент_подключен)
            {
                return;
            }

            if (Данные.Данные_клиента.Ждём_поток_чтения)
            {
                return;
            }
            else if (Данные.Данные_клиента.Ждём_поток_записи)
            {
                return;
            }

            Выполнить_запрос_на_сервер();
        }

        private void Таймер_Клиент_Tick(
            object sender,
            EventArgs e)
        {
            if (Таймер_Клиент == null)
            {
                return;
            }

            // Disabling the timer during the blocking request stops further ticks from piling up.
            // It is re-enabled once the request returns.
            Таймер_Клиент.Enabled = false;

            Попытка_выполнить_запрос_на_сервер();

            Таймер_Клиент.Enabled = true;
        }

        private void Кнопка_загрузчик_Click(object sender, RoutedEventArgs e)
        {
            // Reuses an already open bootloader window if there is one, so repeated clicks do not
            // open duplicates.
            var bootloaderWindow = System.Windows.Application.Current.Windows
                .OfType<BootloaderWindow>()
                .FirstOrDefault() ?? new BootloaderWindow();

            // A minimized window is restored first, because Show and Focus alone would leave it
            // minimized.
            if (bootloaderWindow.WindowState == WindowState.Minimized)
            {
                bootloaderWindow.WindowState = WindowState.Normal;
            }

            bootloaderWindow.Show();
            bootloaderWindow.Focus();
        }

        private void Прекратить_запись_и_чтение_всех_устройств()
        {
            if (Данные.Устройства == null || Данные.Устройства.Count == 0)
            {
                return;
            }

            // For every device, its read and write threads are stopped and its read-write-all
            // parameter list is cleared. The shared writable-parameters collection is cleared on
            // each pass as well.
            foreach (Классы.Устройство.Устройство Устройство in Данные.Устройства)
            {
                Остановить_потоки_записи_и_чтения(Устройство);

                ClearCollection(Данные.Записываемые_параметры);
                ClearCollection(Устройство?.СчитатьЗаписатьВсё?.Параметры);
            }
        }

        private static void Завершить_работу_приложения()
        {
            try
            {
                // The code editor's program thread is aborted with "Exit" as its state. Any
                // exception is logged so that shutdown still goes ahead.
                Данные.Модель_редактора_кода?.Поток_программы?.Abort("Exit");
            }
            catch (Exception ex)
            {
                MViewer.LogService.Logger.Error(
                    $"Не удалось остановить поток редактора кода. Исключение: {ex}");
            }
            if (Application.Current == null)
            {
                return;
            }

            Logger.Info(
                "ЗАВЕРШЕНИЕ РАБОТЫ");

            Application.Current.Shutdown();
        }

        private void Дерево_параметров_главного_окна_SelectedItemChanged(
            object sender,
            RoutedPropertyChangedEventArgs<object> e)
        {
            // Nothing is shown unless the selected device has a connection and the tree's selected
            // item is a Node.
            if (Выделенное_устройство?.Connection == null)
            {
                return;
            }

            if (sender is not TreeView treeView ||
                treeView.SelectedItem is not Node node)
            {
                return;
            }

            bool continuousRefreshWasEnabled = false;

            // Continuous refresh is paused while the table is rebuilt for the new branch. It is
            // switched back on only if it was on before.
            if (Выделенное_устройство.Непрерывное_обновление)
            {
                continuousRefreshWasEnabled = true;
                Отключить_непрерывное_обновление(Выделенное_устройство);
            }

            Отобразить_ветку_в_таблице(node, Выделенное_устройство);

            if (continuousRefreshWasEnabled)
            {
                Включить_непрерывное_обновление(Выделенное_устройство);
            }
        }

        private void Кнопка_личное_меню_Click(object sender, RoutedEventArgs e)
        {
            Выделить_устройство(Данные.Меню_проекта);
        }

        private void Кнопка_названия_устройства_главного_окна_Click(object sender, RoutedEventArgs e)
        {
            if (Выделенное_устройство == null)
            {
                return;
            }

            var allParametersNode = Ветка_всех_параметров(Выделенное_устройство);
            if (allParametersNode == null)
            {
                return;
            }

            // The tree selection is cleared first, so the table shows all parameters rather than
            // the previously chosen branch. A selection-change handler run at that point finds no
            // Node and returns early.
            Node? selectedNode = Дерево_параметров_главного_окна?.SelectedItem as Node;
            if (selectedNode != null)
            {
                selectedNode.IsSelected = false;
            }

            // As in the tree handler, continuous refresh is paused around the table rebuild and
            // restored only if it was active.
            bool continuousRefreshWasEnabled = false;

            if (Выделенное_устройство.Непрерывное_обновление)
            {
                continuousRefreshWasEnabled = true;
                Отключить_непрерывное_обновление(Выделенное_устройство);
            }

            Отобразить_ветку_в_таблице(allParametersNode, Выделенное_устройство);

            if (continuousRefreshWasEnabled)
            {
                Включить_непрерывное_обновление(Выделенное_устройство);
            }
        }

        private void Кнопка_непрерывное_обновление_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not ToggleButton)
            {
                return;
            }

            Logger.Debug(
                "Кнопка непрерывное обновление нажата");
            
            // Oscilloscope buttons are released before continuous refresh starts.
            Отжать_кнопки_осциллографа();
            Включить_непрерывное_обновление(Выделенное_устройство);
        }

        private void Кнопка_непрерывное_обновление_Unchecked(object sender, RoutedEventArgs e)
        {
            Logger.Debug(
                "Кнопка непрерывное обновление отжата");
            
            Отключить_непрерывное_обновление(Выделенное_устройство);
        }

        private void Дерево_параметров_главного_окна_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Logger.Debug(
                "Открыто контекстное меню дерева параметров");

            if (Дерево_параметров_главного_окна == null || Выделенное_устройство == null)
            {
                return;
            }

            // Chart, console, add and paste items are disabled first. They are re-enabled below
            // only when a full parameter node is selected.
            На_график_на_пульт_добавить_вставить_активны(sender, false, Выделенное_устройство);

            if (Дерево_параметров_главного_окна.SelectedItem is Node node)
            {
                // Cut and copy follow whether any Node is selected.
                Вырезать_копировать_активны(true, Выделенное_устройство.ЛичноеМеню);

                if (node.Параметр != null &&
                    node.Параметр.Полный_параметр == Visibility.Visible)
                {
                    На_график_на_пульт_добавить_вставить_активны(sender, true, Выделенное_устройство);
                }
            }
            else
            {
                Вырезать_копировать_активны(false, Выделенное_устройство.ЛичноеМеню);
            }
        }

        /// <summary>
        /// Filters the tree by the search text. For the project menu device the search covers its
        /// menu items; for any other device it covers the device's branches and also clears the
        /// personal-menu selection flag. A new result collection is built on every change. Blank
        /// text makes the results the source branches themselves.
        /// </summary>
        private void Поиск_текст_TextChanged(object sender, TextChangedEventArgs e)
        {
            var 
                личное_меню = Выделенное_устройство?.ЛичноеМеню;
            if (
                личное_меню == null 
                || Дерево_параметров_главного_окна == null
                || Поиск_текст?.Text == null
                )
            {
                return;
            }
            var
                ветви_для_поиска = Выделенное_устройство.Ветви;
            if (Выделенное_устройство != Данные.Меню_проекта)
            {
                личное_меню.Выбрано_личное_меню = false;
            }
            else
            {
                ветви_для_поиска = личное_меню.Пункты;
            }
            личное_меню.Поисковые_пункты = new Нод_коллекция();
            if (string.IsNullOrWhiteSpace(Поиск_текст.Text))
            {
                личное_меню.Поисковые_пункты = ветви_для_поиска;
            }
            else
            {
                Подготовить_все_ветви_поискового_дерева(
                    ветви_для_поиска,
                    личное_меню.Поисковые_пункты,
                    Поиск_текст.Text);
            }

            // ItemsSource is reassigned only when it is not already the result collection, as
            // judged by Equals.
            if (Дерево_параметров_главного_окна != null &&
                (Дерево_параметров_главного_окна.ItemsSource == null ||
                !Дерево_параметров_главного_окна.ItemsSource.Equals(
                    личное_меню.Поисковые_пункты)))
            {
                Дерево_параметров_главного_окна.ItemsSource = личное_меню.Поисковые_пункты;
            }
        }

        private void Поиск_текст_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the placeholder text is cleared on focus, so a real query the user already
            // typed is kept.
            if (Поиск_текст == null || !Поиск_текст.Text.Contains("Введите строку..."))
            {
                return;
            }

            Поиск_текст.Clear();
            var личное_меню = Выделенное_устройство?.ЛичноеМеню;
            if (личное_меню != null && Выделенное_устройство != Данные.Меню_проекта)
            {
                личное_меню.Выбрано_личное_меню = false;
            }
        }
        
        /// <summary>
        /// When the search box is left blank, restores the placeholder and shows the unfiltered
        /// branches: the project menu's items for the project menu device, otherwise the device's
        /// branches. Text that is not blank is left as it is.
        /// </summary>
        private void Сбросить_строку_поиска()
        {
            if (Поиск_текст == null || !string.IsNullOrWhiteSpace(Поиск_текст.Text))
            {
                return;
            }
            
            Поиск_текст.Text = "Введите строку...";
            var личное_меню = Выделенное_устройство?.ЛичноеМеню;
            if (
                личное_меню == null 
                || Дерево_параметров_главного_окна == null
                )
            {
                return;
            }
            var 
                отображаемые_ветви = Выделенное_устройство.Ветви;
            if (Выделенное_устройство == Данные.Меню_проекта)
            {
                отображаемые_ветви = личное_меню.Пункты;
            }
            else
            {
                личное_меню.Выбрано_личное_меню = false;
            }
            Дерево_параметров_главного_окна.ItemsSource = отображаемые_ветви;
        }

        private void Поиск_текст_LostFocus(object sender, RoutedEventArgs e)
        {
            Сбросить_строку_поиска();
        }

        private void Таблица_устройства_главного_окна_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // A right-click on a column header shows the column menu instead. Handled stops the
            // table's own context menu from opening.
            if (Щелчок_по_заголовку_столбца(e.OriginalSource))
            {
                e.Handled = true;
                Показать_меню_столбцов_таблицы();
                return;
            }

            Logger.Debug(
                "Открыто контекстное меню таблицы");

            if (Выделенное_устройство == null ||
                Таблица_устройства_главного_окна == null)
            {
                return;
            }

            // The personal menu is created if missing, so the flags below can always be set.
            Выделенное_устройство.ЛичноеМеню ??= new Класс_личного_меню();

            Выделенное_устройство.ЛичноеМеню.На_пульт_активна = false;
            Выделенное_устройство.ЛичноеМеню.В_журнал_активна = false;

            // Copy needs at least one selected row. The console item also depends on the control
            // type, and the journal item needs a device event log that is present.
            if (Таблица_устройства_главного_окна.SelectedItems.Count > 0)
            {
                Выделенное_устройство.ЛичноеМеню.Копировать_активна = true;
                Выделенное_устройство.ЛичноеМеню.На_пульт_активна =
                    На_пульт_активна_от_типа_контрола(sender);
                Выделенное_устройство.ЛичноеМеню.В_журнал_активна =
                    Выделенное_устройство.ЖурналСобытий != null &&
                    Выделенное_устройство.ЖурналСобытий.Журнал_присутствует;
            }
            else
            {
                Выделенное_устройство.ЛичноеМеню.Копировать_активна = false;
            }
        }
        
        private void Таблица_устройства_главного_окна_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only a plain F5 refreshes; with either Ctrl key held, the key is left alone.
            if (e == null || e.Key != Key.F5 ||
                Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            Добавить_считываемые_параметры_из_таблицы(sender, Выделенное_устройство);
            Данные.Обновление_параметров = true;

            Logger.Debug(
                "Обновление параметров включено");

            // The read worker is started only if it exists and is not already busy.
            if (Поток_чтения != null && !Поток_чтения.IsBusy)
            {
                Поток_чтения.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Walks a tree branch to queue parameters for reading. A node whose full parameter is in
        /// the displayed list is queued at its index in that list, and the walk stops there without
        /// visiting its children. Other nodes pass the walk on to their children. A node without a
        /// Параметр ends the walk at that node.
        /// </summary>
        private void Добавить_параметры_в_считываемые(Node? ветка, ObservableCollection<Parameter>? отображаемые)
        {
            Parameter? param = ветка?.Параметр;
            if (param == null || отображаемые == null)
            {
                return;
            }

            if (param.Полный_параметр == Visibility.Visible &&
                отображаемые.Contains(param))
            {
                Добавить_считываемый_параметр_из_таблицы(
                    отображаемые.IndexOf(param),
                    false,
                    param);

                // The global update flag is set and logged only on its first change, but the read
                // worker is still started for every queued parameter if it is idle.
                if (!Данные.Обновление_параметров)
                {
                    Данные.Обновление_параметров = true;

                    Logger.Debug(
                        "Обновление параметров включено");
                }

                if (Поток_чтения != null && !Поток_чтения.IsBusy)
                {
                    Поток_чтения.RunWorkerAsync();
                }

                return;
            }

            // ветка is non-null here, because a null branch would have given a null parameter and
            // returned above.
            Нод_коллекция? дочерние_ветки = ветка.Nodes;
            if (дочерние_ветки != null && дочерние_ветки.Count > 0)
            {
                foreach (Node дочерняя_ветка in ветка.Nodes)
                {
                    Добавить_параметры_в_считываемые(дочерняя_ветка, отображаемые);
                }
            }
        }
        
        private void Дерево_параметров_главного_окна_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null ||
                Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            ObservableCollection<Parameter>? отображаемые_параметры =
                Выделенное_устройство?.ОтображаемыеПараметры;
            if (отображаемые_параметры == null)
            {
                return;
            }

            // Keys act only when a Node is selected and the device has a displayed-parameter list.
            if (Дерево_параметров_главного_окна?.SelectedItem is not Node выбранная_ветка ||
                выбранная_ветка == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Delete:
                    // Delete reuses the context-menu delete handler, passing null sender and
                    // arguments.
                    Контекст_удалить_Click(null, null);
                    break;
                case Key.F5:
                    // F5 queues every full parameter under the selected branch, recursively.
                    Добавить_параметры_в_считываемые(выбранная_ветка, отображаемые_параметры);
                    break;
            }
        }

        private void Дерево_параметров_главного_окна_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any left button press on the tree clears the current node selection.
            Node? selectedNode = Дерево_параметров_главного_окна?.SelectedItem as Node;
            if (selectedNode != null)
            {
                selectedNode.IsSelected = false;
            }
        }

        private void Кнопка_редактор_кода_Click(object sender, RoutedEventArgs e)
        {
            // The close action is read through a null-conditional, so it is null when the code
            // editor window does not exist.
            Выбор_окна_в_меню(
                Данные.Окно_редактор_кода,
                Данные.Окно_редактор_кода?.Закрыть,
                "Редактор кода");
        }

        /// <summary>
        /// Закрпытие главного окна программы
        /// </summary>
        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            Logger.Debug(
                "Попытка закрыть главное окно");

            // Closing is refused while a project is being opened.
            if (_идёт_открытие_проекта)
            {
                e.Cancel = true;
                return;
            }

            // The project path is stored in settings before anything else, so it is kept even if
            // saving later cancels the close.
            SetLastProjectPath(Данные.Состояние_приложения.Путь_к_файлу);

            if (Данные.Устройства != null)
            {
                Прекратить_запись_и_чтение_всех_устройств();

                // Saving runs only when devices exist and the autosave timer is not running. If
                // saving fails, the close is cancelled and connections stay open.
                if (Данные.Устройства.Count > 0 && Таймер_сохранение_проекта != null && !Таймер_сохранение_проекта.Enabled)
                {
                    if (!Сохранить_проект_и_завершить_работу())
                    {
                        if (e != null)
                        {
                            e.Cancel = true;
                        }

                        return;
                    }
                }
            }

            if (Данные.Устройства != null)
            {
                // The loop runs over an array copy, so releasing a connection does not enumerate
                // the live device collection.
                foreach (Классы.Устройство.Устройство device in Данные.Устройства.ToArray())
                {
                    Освободить_соединение(device);
                }
            }

            Завершить_работу_приложения();
        }

        private static void SetLastProjectPath(string path)
        {
            // A null path is stored as an empty string. The recent list is then updated and all
            // settings are saved together.
            Properties.Settings.Default.LastProjectPath = path ?? string.Empty;
            AddRecentProjectPath(path);

            Properties.Settings.Default.Save();
        }

        private static StringCollection RecentProjectPaths
        {
            get
            {
                // The recent-paths setting is created empty on first access, so callers never see
                // null.
                if (Properties.Settings.Default.RecentProjectPaths == null)
                {
                    Properties.Settings.Default.RecentProjectPaths = new StringCollection();
                }

                return Properties.Settings.Default.RecentProjectPaths;
            }
        }

        private static IEnumerable<string> ExistingRecentProjectPaths()
        {
            // Turns each stored entry into a full path, drops entries that are missing or are not
            // .mv files, removes case-insensitive duplicates, and keeps at most five. The list is
            // materialized so callers can change the settings collection safely.
            return RecentProjectPaths
                .Cast<string>()
                .Select(TryGetRecentProjectFullPath)
                .Where(path => path != null)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(5)
                .ToList();
        }

        private static string? TryGetRecentProjectFullPath(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return null;
                }

                // Any exception from path resolution or the file check makes the entry count as
                // missing.
                string fullPath = Path.GetFullPath(path);

                return File.Exists(fullPath)
                    && string.Equals(Path.GetExtension(fullPath), ".mv", StringComparison.OrdinalIgnoreCase)
                        ? fullPath
                        : null;
            }
            catch
            {
                return null;
            }
        }

        private static void SaveRecentProjectPaths(IEnumerable<string> paths)
        {
            // Replaces the setting's contents with up to five non-blank paths. It does not save;
            // callers call Settings.Save.
            RecentProjectPaths.Clear();

            foreach (string path in paths.Where(item => !string.IsNullOrWhiteSpace(item)).Take(5))
            {
                RecentProjectPaths.Add(path);
            }
        }

        private static void AddRecentProjectPath(string path)
        {
            // Only an existing file with the .mv extension, in any letter case, is recorded.
            if (string.IsNullOrWhiteSpace(path)
                || !string.Equals(Path.GetExtension(path), ".mv", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string fullPath = Path.GetFullPath(path);

            if (!File.Exists(fullPath))
            {
                return;
            }

            // Moves the path to the front. For example, [A,B,C,D,E] plus C gives [C,A,B,D,E].
            // [A,B,C,D,E] plus F gives six entries, and the save keeps [F,A,B,C,D].
            var recentPaths = ExistingRecentProjectPaths()
                .Where(item => !string.Equals(item, fullPath, StringComparison.OrdinalIgnoreCase))
                .Take(5)
                .ToList();

            recentPaths.Insert(0, fullPath);

            SaveRecentProjectPaths(recentPaths);
        }

        private static void RemoveRecentProjectPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            string fullPath = Path.GetFullPath(path);

            // Filters the normalized list case-insensitively and saves the settings right away.
            SaveRecentProjectPaths(ExistingRecentProjectPaths()
                .Where(item => !string.Equals(item, fullPath, StringComparison.OrdinalIgnoreCase)));

            Properties.Settings.Default.Save();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Delegates dragging, and restoring from maximized, to the shared behavior, with 40
            // passed as its parameter.
            WindowDragRestoreBehavior.HandleMouseLeftButtonDown(this, e, 40);
        }

        private void NewAppVersionButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is prepared unless the user confirms the detected version.
            if (MessageBox.Show(
                $"Доступна новая версия MViewer ( {Данные.Обновление_программы.Обнаруженная_версия} ). Установить?",
                "Обновление MViewer",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            Данные.Обновление_программы.Папка_на_рабочем_столе =
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop) +
                $"\\MViewer {Данные.Обновление_программы.Обнаруженная_версия}";

            // An existing desktop folder for this version is deleted with its contents and
            // recreated, so the update always starts from an empty folder.
            if (!Directory.Exists(Данные.Обновление_программы.Папка_на_рабочем_столе))
            {
                Directory.CreateDirectory(Данные.Обновление_программы.Папка_на_рабочем_столе);
            }
            else
            {
                Directory.Delete(Данные.Обновление_программы.Папка_на_рабочем_столе, true);
                Directory.CreateDirectory(Данные.Обновление_программы.Папка_на_рабочем_столе);
            }

            // The shutdown flag is set before the update window opens, which is given a fresh view
            // model.
            Данные.Обновление_программы.Завершение_работы = true;

            Данные.Модель_обновления = new Обновление_ViewModel();
            Данные.Окно_обновление = new Обновление
            {
                DataContext = Данные.Модель_обновления
            };
            Данные.Окно_обновление.Show();
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point mousePosition_inMainWindow = e.GetPosition(Данные.Главное_окно);

            // Only double-clicks within the top 40 units of the main window toggle between
            // maximized and normal.
            if (mousePosition_inMainWindow.Y >= 40)
            {
                return;
            }

            WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            settingsWindow.Show();
            // Setting Topmost on and then off brings the settings window to the front without
            // keeping it above other windows.
            settingsWindow.Topmost = true;
            settingsWindow.Topmost = false;
        }

        private void MenuHelp_Click(object sender, RoutedEventArgs e)
        {
            Button? button = sender as Button;
            ContextMenu contextMenu = button.ContextMenu;
            // Opens the button's own context menu above it on a normal click. Handled stops
            // further routing of the click.
            contextMenu.PlacementTarget = button;
            contextMenu.Placement = PlacementMode.Top;
            contextMenu.IsOpen = true;

            e.Handled = true;
        }

        private void Привязка_строки_состояния()
        {
            // Each status-bar control is bound to an application-state property through its
            // converter. Controls that are missing are skipped by the null-conditional calls.
            Текст_загрузка_ЦП?.SetBinding(
                ContentProperty,
                Привязка_состояния_приложения(
                    "CPLoadValue",
                    new CPUConverter()));

            Текст_время_пакета?.SetBinding(
                ContentProperty,
                Привязка_состояния_приложения(
                    "Среднее_время",
                    new TimeSpanConverter()));

            Текст_процент_пакетов?.SetBinding(
                ContentProperty,
                Привязка_состояния_приложения(
                    "Процент_удачных_посылок",
                    new ПроцентConverter()));

            // The same success percentage is bound a second time, this time driving the text
            // colour through a separate converter.
            Текст_процент_пакетов?.SetBinding(
                ForegroundProperty,
                Привязка_состояния_приложения(
                    "Процент_удачных_посылок",
                    new Цвет_процента_Converter()));

            Статус_переполнения_лога?.SetBinding(
                VisibilityProperty,
                Привязка_состояния_приложения(
                    "Лог_параметров_переполнен",
                    new Отображение_элемента_Converter()));
        }
    }
}
