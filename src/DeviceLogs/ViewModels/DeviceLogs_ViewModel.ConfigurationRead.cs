/*
 * Reads the device's event-log configuration element by element into Список_событий, either
 * synchronously or on a BackgroundWorker. It also writes a new configuration and checks it by
 * re-reading the element count, clears the device log and the local table, and exports journal
 * rows to Excel sheets through NPOI. Before a read or write, parameter polling is stopped via
 * Остановить_обновление_параметров_для_журнала; the read paths and the apply path later set
 * Данные.Обновление_параметров back to true and restart continuous refresh if its toggle is
 * checked. Reads copy the current list first and put it back if the read throws or, on the worker,
 * is cancelled because the connection was lost. Per-element problems are collected as text and
 * shown as one warning after the read instead of stopping it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MViewer.Base;
using MViewer.DeviceLogs.Models;
using MViewer.LogService;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using NPOI.SS.UserModel;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;

namespace MViewer.DeviceLogs.ViewModels
{
    public partial class DeviceLogs_ViewModel : ViewModelBase
    {
        /// <summary>
        /// Журнал прочитан
        /// </summary>
        /// <param name="Количество_элементов_конфигурации"></param>
        /// <param name="журнал">
        /// <para>true - конфигурация считывается для чтения журнала</para>
        /// <para>false - конфигурация считывается для применения конфигурации</para>
        /// </param>
        /// <returns>true - журнал прочитан</returns>
        private bool Конфигурация_журнала_считана(short Количество_элементов_конфигурации, bool журнал)
        {
            // Runs before the count is examined, so polling is resumed and continuous refresh
            // restarted (when its toggle is checked) on every outcome below, including empty and
            // failed reads.
            if (Данные.Главное_окно?.Кнопка_непрерывное_обновление.IsChecked ?? false)
            {
                Данные.Главное_окно?.Включить_непрерывное_обновление(Данные.Главное_окно?.Выделенное_устройство);
            }

            Данные.Обновление_параметров = true;
            Logger.Debug("Обновление параметров включено");

            // The count doubles as a status code: 0 means an empty configuration, -2 a corrupted
            // one whose count is over the limit, and any other negative value a failed read. Only
            // a positive count reaches the element read.
            if (Количество_элементов_конфигурации == 0)
            {
                Logger.Debug("Конфигурация пуста");
                MessageBox.Show(Данные.DeviceLogWindow, "Конфигурация пуста", "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            if (Количество_элементов_конфигурации == -2)
            {
                Logger.Warn("Конфигурация журнала повреждена: количество элементов превышает допустимое значение");
                MessageBox.Show(
                    Данные.DeviceLogWindow,
                    "Конфигурация журнала повреждена. Количество элементов превышает допустимый максимум (120).",
                    "Повреждённая конфигурация",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            // Reached for negative values other than -2, for example -1; the journal version is
            // also set to 255 when a journal object exists.
            if (Количество_элементов_конфигурации < 0)
            {
                Logger.Warn("Не удалось считать конфигурацию");
                MessageBox.Show(Данные.DeviceLogWindow, "Не удалось считать конфигурацию", "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Error);
                if (текущее_устройство.ЖурналСобытий != null)
                {
                    текущее_устройство.ЖурналСобытий.Версия_журнала = 255;
                }
                return false;
            }

            // When reading for the log (журнал true), success is silent; when reading to apply a
            // configuration, the user gets a confirmation dialog.
            if (Конфигурация_считана(Количество_элементов_конфигурации, журнал))
            {
                if (!журнал)
                {
                    Logger.Debug("Конфигурация журнала считана");
                    MessageBox.Show(Данные.DeviceLogWindow, "Конфигурация журнала считана", "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Считать конфигурацию
        /// </summary>
        /// <param name="журнал">
        /// <para>true - конфигурация считывается для чтения журнала</para>
        /// <para>false - конфигурация считывается для применения конфигурации</para>
        /// </param>
        /// <returns>true - конфигурация считана</returns>
        private bool Считать_конфигурацию(bool журнал)
        {
            Logger.Debug("Считать конфигурацию");

            if (!Проверить_подключение_выбранного_устройства())
                return false;

            var window = Данные.Главное_окно;

            // Polling is stopped here and resumed inside Конфигурация_журнала_считана whatever its
            // result. If the connection check above fails, polling is left as it was.
            Остановить_обновление_параметров_для_журнала();
            window?.Запрос_информации_устройства(Текущее_устройство);
            return Конфигурация_журнала_считана(Считать_количество_элементов_конфигурации(Текущее_устройство), журнал);
        }
        /// <summary>
        /// Resets the list to a single fresh item from Новое_событие_время whose type is then set
        /// to Отсутствует. If that method returns null, the list stays empty.
        /// </summary>
        private void Обновить_список_событий()
        {
            if (Список_событий == null)
                return;
            MainWindow.ClearCollection(Список_событий);
            var item = Новое_событие_время();
            if (item == null)
                return;
            Список_событий.Add(item);
            item.Тип_события = Типы_событий.Отсутствует;
        }

        /// <summary>
        /// Replaces the list contents with the given items. Because the list is cleared first,
        /// callers must pass a copy taken before Обновить_список_событий emptied the same
        /// collection.
        /// </summary>
        private void Восстановить_список_событий(IEnumerable<Класс_события> события)
        {
            if (Список_событий == null || события == null)
                return;

            MainWindow.ClearCollection(Список_событий);
            foreach (Класс_события item in события)
            {
                Список_событий.Add(item);
            }
        }

        /// <summary>
        /// Добавить элементы конфигурации в список событий - сама конфигурация
        /// </summary>
        /// <param name="Количество_элементов_конфигурации"></param>
        /// <param name="для_чтения_журнала">
        /// <code>true</code> - конфигурация считывается для чтения журнала
        /// <code>false</code> - конфигурация считывается для применения конфигурации
        /// </param>
        /// <returns><code>true</code> - конфигурация считана</returns>
        private bool Конфигурация_считана(int Количество_элементов_конфигурации, bool для_чтения_журнала)
        {
            // All of these must hold: a positive count, a connection that passed its check, a
            // journal with configuration-element addresses, and an existing event list. Otherwise
            // only a warning is logged and false is returned, with the list untouched.
            if (
                Количество_элементов_конфигурации > 0
                && Текущее_устройство?.Connection != null
                && Текущее_устройство.Connection.HasCheckedConnect
                && Текущее_устройство.ЖурналСобытий?.Адреса?.Элементы_конфигурации is {} адреса_журнала
                && Текущее_устройство.ЖурналСобытий.Журнал_присутствует
                && Список_событий != null
            )
            {
                // ToList copies the current items, so they survive the reset on the next line and
                // can be put back if the read throws.
                var событияДоЧтения = Список_событий.ToList();
                Обновить_список_событий();
                StartConfigurationReadProgress(Количество_элементов_конфигурации);
                var Ошибки = string.Empty;
                try
                {
                    // Elements are read one at a time in index order, and each call returns error
                    // text (empty when fine) that is joined onto Ошибки. No pause follows the last
                    // element: with 3 elements, reads 0, 1 and 2 run with pauses after 0 and 1
                    // only.
                    for (var i = 0; i < Количество_элементов_конфигурации; i++)
                    {
                        Ошибки += Считать_элемент_конфигурации(i, Текущее_устройство.Connection, адреса_журнала);
                        UpdateConfigurationReadProgress(i + 1, Количество_элементов_конфигурации);

                        if (i + 1 < Количество_элементов_конфигурации)
                            ApplyJournalRequestPause(Текущее_устройство.Connection);
                    }
                }
                catch (Exception ex)
                {
                    // An exception on any element discards the partly read items and restores the
                    // snapshot, so the user keeps the previous configuration.
                    Восстановить_список_событий(событияДоЧтения);
                    Logger.Error($"Не удалось полностью считать конфигурацию. Предыдущая конфигурация восстановлена. Ошибка: {ex}");
                    MessageBox.Show(Данные.DeviceLogWindow, ex.Message + "\nПредыдущая конфигурация сохранена.", "Ошибка чтения конфигурации", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    // Runs on success and on failure, clearing the flag set by
                    // StartConfigurationReadProgress.
                    Конфигурация_читается = false;
                }

                // Element errors do not fail the read. The configuration is still treated as read
                // and true is returned, with a warning that the log may display incorrectly.
                if (Ошибки != string.Empty)
                {
                    MessageBox.Show($"Журнал устройства будет отображен не корректно:\n{Ошибки}", "Ошибочное отображение журнала событий", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Logger.Debug("Конфигурация журнала считана. При чтении конфигурации произошли следующие события:\n" + Ошибки);
                }
                else
                {
                    Logger.Debug("Конфигурация журнала считана");
                }

                return true;
            }

            Logger.Warn("Не удалось считать конфигурацию");
            return false;
        }

        /// <summary>
        /// Sets the reading flag, zeroes progress, shows "0 / N" and calls Сброс_времени_прогресса.
        /// This must run before the first UpdateConfigurationReadProgress.
        /// </summary>
        private void StartConfigurationReadProgress(int количество_элементов)
        {
            Конфигурация_читается = true;
            Прогресс = 0;
            DownloadProgressSignature = $"Считано элементов конфигурации: 0 / {количество_элементов}";
            Сброс_времени_прогресса();
        }

        /// <summary>
        /// Turns a count into a percentage: 3 of 12 elements gives 25.0. Secundomer's elapsed time
        /// is formatted as hours:minutes:seconds.milliseconds. A non-positive total returns early,
        /// so there is no division by zero.
        /// </summary>
        private void UpdateConfigurationReadProgress(int считано_элементов, int количество_элементов)
        {
            if (количество_элементов <= 0)
                return;

            Прогресс = считано_элементов * 100.0 / количество_элементов;
            DownloadProgressSignature = $"Считано элементов конфигурации: {считано_элементов} / {количество_элементов}";
            Пройденное_время = Секундомер.Elapsed.ToString("hh\\:mm\\:ss\\.fff");
        }

        /// <summary>
        /// Background counterpart of Считать_конфигурацию. The count is read on the calling thread,
        /// element bytes are fetched on configurationReadWorker, and elements are added to the list
        /// in ConfigurationReadWorker_ProgressChanged.
        /// </summary>
        private void StartConfigurationRead()
        {
            if (!Проверить_подключение_выбранного_устройства())
                return;
            // Returns quietly if the worker is absent or already running, so two reads never
            // overlap on this worker.
            if (configurationReadWorker == null || configurationReadWorker.IsBusy)
                return;

            var настройки = Текущее_устройство?.Connection;
            var адреса_журнала = Текущее_устройство?.ЖурналСобытий?.Адреса?.Элементы_конфигурации;
            // These checks return before polling is stopped, so a missing connection, address
            // table or journal leaves polling untouched.
            if (настройки == null || адреса_журнала == null || Текущее_устройство?.ЖурналСобытий?.Журнал_присутствует != true)
                return;

            Остановить_обновление_параметров_для_журнала();
            Данные.Главное_окно?.Запрос_информации_устройства(Текущее_устройство);

            var количество_элементов = Считать_количество_элементов_конфигурации(Текущее_устройство);
            // For 0 or a negative count no worker is started. Конфигурация_журнала_считана with
            // false shows the matching message and turns polling back on.
            if (количество_элементов <= 0)
            {
                Конфигурация_журнала_считана(количество_элементов, false);
                return;
            }

            // The snapshot list is created once and reused. It is cleared and refilled from the
            // current items before the list is reset; a null list gives an empty snapshot.
            configurationBeforeRead ??= new List<Класс_события>();
            configurationBeforeRead.Clear();
            configurationBeforeRead.AddRange(Список_событий ?? new ObservableCollection<Класс_события>());
            Обновить_список_событий();
            configurationReadErrors = string.Empty;
            StartConfigurationReadProgress(количество_элементов);
            // From here polling stays off until ConfigurationReadWorker_RunWorkerCompleted. The
            // request bundles the connection, the addresses and the count for DoWork.
            configurationReadWorker.RunWorkerAsync(
                new Запрос_чтения_конфигурации(настройки, адреса_журнала, количество_элементов));
        }

        /// <summary>
        /// Runs on the worker thread and only fetches raw bytes; Список_событий is changed from the
        /// progress reports instead. An unexpected argument or sender ends the work at once.
        /// </summary>
        private void ConfigurationReadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is not Запрос_чтения_конфигурации запрос
                || sender is not BackgroundWorker workerInstance)
                return;

            for (var i = 0; i < запрос.Количество_элементов; i++)
            {
                // The connection is checked before every element. When it is lost, setting
                // e.Cancel makes RunWorkerCompleted see Cancelled and restore the snapshot.
                if (!запрос.Настройки.HasCheckedConnect)
                {
                    e.Cancel = true;
                    return;
                }

                var (первая_часть, вторая_часть) = ReadConfigurationItemBytes(i, запрос.Настройки, запрос.Адрес);
                // Reports an integer percentage, so element 1 of 3 reports 33. The result carries
                // both byte parts plus the read and total counts. An exception from the byte read
                // ends the loop and reaches RunWorkerCompleted as e.Error.
                workerInstance.ReportProgress(
                    (i + 1) * 100 / запрос.Количество_элементов,
                    new Результат_чтения_конфигурации(
                        i + 1,
                        запрос.Количество_элементов,
                        первая_часть,
                        вторая_часть));

                // Same pause rule as the synchronous loop: there is no pause after the last
                // element.
                if (i + 1 < запрос.Количество_элементов)
                    ApplyJournalRequestPause(запрос.Настройки);
            }
        }

        /// <summary>
        /// BackgroundWorker raises this through the synchronization context captured at
        /// RunWorkerAsync, so elements are added to the list there, in the order reported. The
        /// returned error text is appended to configurationReadErrors.
        /// </summary>
        private void ConfigurationReadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is not Результат_чтения_конфигурации результат)
                return;

            configurationReadErrors += Добавить_элемент_конфигурации_в_Список_событий(
                результат.Первая_часть,
                результат.Вторая_часть);
            UpdateConfigurationReadProgress(результат.Считано_элементов, результат.Количество_элементов);
        }

        /// <summary>
        /// Always clears the reading flag and resumes polling first. It then handles three
        /// outcomes: cancelled because the device disconnected, failed with an exception in DoWork,
        /// or completed.
        /// </summary>
        private void ConfigurationReadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Конфигурация_читается = false;
            Данные.Обновление_параметров = true;
            if (Данные.Главное_окно?.Кнопка_непрерывное_обновление.IsChecked == true)
                Данные.Главное_окно.Включить_непрерывное_обновление(Данные.Главное_окно.Выделенное_устройство);

            // Cancelled and failed reads both put configurationBeforeRead back into the list and
            // leave the snapshot filled; only a completed read clears it.
            if (e.Cancelled)
            {
                Восстановить_список_событий(configurationBeforeRead);
                Logger.Warn("Чтение конфигурации остановлено: устройство отключено");
                MessageBox.Show(
                    Данные.DeviceLogWindow,
                    "Чтение конфигурации остановлено: устройство отключено",
                    "Журнал устройств",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            if (e.Error != null)
            {
                Восстановить_список_событий(configurationBeforeRead);
                Logger.Error(
                    $"Не удалось полностью считать конфигурацию. Предыдущая конфигурация восстановлена. Ошибка: {e.Error}");
                MessageBox.Show(
                    Данные.DeviceLogWindow,
                    e.Error.Message + "\nПредыдущая конфигурация сохранена.",
                    "Ошибка чтения конфигурации",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            configurationBeforeRead?.Clear();
            // When there are element errors, the warning replaces the success message, so the user
            // sees one dialog or the other.
            if (!string.IsNullOrEmpty(configurationReadErrors))
            {
                MessageBox.Show(
                    $"Журнал устройства будет отображен не корректно:\n{configurationReadErrors}",
                    "Ошибочное отображение журнала событий",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            Logger.Debug("Конфигурация журнала считана");
            MessageBox.Show(
                Данные.DeviceLogWindow,
                "Конфигурация журнала считана",
                "Журнал устройств",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Checks a write: waits one journal pause, re-reads the element count, and accepts only an
        /// exact match. An error code such as -1, or any other count, fails.
        /// </summary>
        private bool Проверить_примененную_конфигурацию(int ожидаемое_количество)
        {
            ApplyJournalRequestPause(Текущее_устройство?.Connection);

            var фактическое_количество = Считать_количество_элементов_конфигурации(Текущее_устройство);
            return фактическое_количество >= 0 && фактическое_количество == ожидаемое_количество;
        }

        /// <summary>
        /// The finally block resumes polling and continuous refresh even when the write or the
        /// check throws. The exception is not caught here, so it still reaches the caller.
        /// </summary>
        private void Применение_конфигурации(byte[] Массив_байт_конфигурации)
        {
            try
            {
                // The expected count is the byte length divided by 8 using integer division: 24
                // bytes give 3 elements and 20 bytes give 2. The check runs only if the write
                // reported success.
                var ожидаемое_количество = Массив_байт_конфигурации.Length / 8;
                if (Успешная_запись_конфигурации(Массив_байт_конфигурации)
                    && Проверить_примененную_конфигурацию(ожидаемое_количество))
                {
                    Logger.Info("Конфигурация журнала применена");
                    MessageBox.Show(Данные.DeviceLogWindow, "Конфигурация журнала применена", "Журнал устройств", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                Logger.Warn("Не удалось применить конфигурацию журнала");
                MessageBox.Show(
                    Данные.DeviceLogWindow,
                    "Не удалось применить или проверить конфигурацию журнала. Успешное применение устройством не подтверждено.",
                    "Журнал устройств",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                Данные.Обновление_параметров = true;
                if (Данные.Главное_окно?.Кнопка_непрерывное_обновление.IsChecked == true)
                    Данные.Главное_окно.Включить_непрерывное_обновление(Данные.Главное_окно.Выделенное_устройство);
            }
        }

        /// <summary>
        /// Применить конфигурацию нажатием кнопки «Применить конфигурацию»
        /// </summary>
        private void Применить_конфигурацию()
        {
            if (Данные.DeviceLogWindow == null)
                return;
            // Refuses to apply when every item has device number -1 or type Отсутствует. All is
            // also true for an empty list, so an empty list gets the same warning.
            if (Список_событий.All(событие =>
                    событие.Номер_устройства == -1 || событие.Тип_события == Типы_событий.Отсутствует))
            {
                MessageBox.Show(Данные.DeviceLogWindow,
                    "Ни один из элементов конфигурации не содержит события",
                    "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Build errors are shown and nothing is sent. The device is written only after the
            // build succeeds and the user confirms.
            var результат_формирования = Сформировать_конфигурацию_на_запись();
            if (!результат_формирования.Успешно)
            {
                Logger.Warn("Конфигурация журнала содержит ошибки: " + результат_формирования.Ошибка);
                MessageBox.Show(
                    Данные.DeviceLogWindow,
                    "Конфигурация содержит ошибки. Данные на устройство не отправлялись.\n\n" + результат_формирования.Ошибка,
                    "Некорректная конфигурация",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // Only a No answer cancels; the dialog warns that applying erases all log records.
            if (MessageBox.Show(Данные.DeviceLogWindow,
                    "ВНИМАНИЕ!\n" +
                    "Все записи журнала событий будут удалены!\n" +
                    "Применить новую конфигурацию журнала событий?",
                    "Применение конфигурации", MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                MessageBoxResult.No)
                return;
            Logger.Info("Попытка применить конфигурацию журнала");
            // Polling stops and the local table is cleared before the write, so the table ends up
            // empty whether or not the write and check succeed. Polling is resumed in
            // Применение_конфигурации.
            Остановить_обновление_параметров_для_журнала();
            Очистка_таблицы();
            Применение_конфигурации(результат_формирования.Данные);
        }

        /// <summary>
        /// Очистка журнала без окна
        /// </summary>
        private bool Очистка_журнала()
        {
            Logger.Info("Попытка очистить журнал");
            // The local table is cleared only after the device command reports success. On failure
            // the table keeps its rows and false is returned.
            if (!Отправить_команду_применить_конфигурацию())
                return false;
            Очистка_таблицы();
            return true;
        }

        /// <summary>
        /// Очистка таблицы
        /// </summary>
        private void Очистка_таблицы()
        {
            // Calls Удалить_линию for every index from 1 to Count-1, skipping index 0. With zero
            // or one item nothing is called.
            if (Список_событий != null && Список_событий.Count > 1)
            {
                for (var i = 1; i < Список_событий.Count; i++)
                {
                    Удалить_линию(i);
                }
            }

            // Next it clears the chart collections and redraws the plot, then empties the grid
            // rows, the column header list and the grid columns. The redraw is skipped when the
            // window or chart is absent.
            Очистить_коллекции_графика_журнала();
            Данные.DeviceLogWindow?.Чарт_график?.InvalidatePlot(true);
            MainWindow.ClearCollection(Данные.DeviceLogWindow?.Таблица_журнала?.ItemsSource as JournalRowCollection);
            MainWindow.ClearCollection(Заголовки_колонок);
            MainWindow.ClearCollection(Данные.DeviceLogWindow?.Таблица_журнала?.Columns);
            Logger.Info("Очищена таблица журнала");
        }

        /// <summary>
        /// Очистить журнал
        /// </summary>
        private void Очистить_журнал()
        {
            // Needs the log window and a Yes answer. A failed device command gives an error
            // dialog; success gives a confirmation.
            if (Данные.DeviceLogWindow == null)
                return;
            if (MessageBox.Show(Данные.DeviceLogWindow, "Удалить все строки журнала событий из памяти устройства?", "Журнал устройств",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;
            if (!Очистка_журнала())
            {
                Logger.Warn("Не удалось очистить журнал");
                MessageBox.Show(Данные.DeviceLogWindow, "Не удалось очистить журнал", "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Logger.Debug("Журнал очищен");
            MessageBox.Show(Данные.DeviceLogWindow, "Журнал очищен", "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Записать заголовки журнала событий
        /// </summary>
        /// <param name="Лист"></param>
        /// <param name="книга"></param>
        private void Записать_заголовки_журнала_событий(ISheet Лист, IWorkbook книга)
        {
            // Writes the headers as they are in Заголовки_колонок at call time; Очистка_таблицы
            // empties that collection.
            Записать_заголовки(Лист, книга, Заголовки_колонок, "журнала событий");
        }

        /// <summary>
        /// Writes one journal row from column 1 onward, because column 0 holds the row number. A
        /// cell is dark red when its text differs from the same column of the next row, or the next
        /// row is shorter; otherwise it is black. Example: values A, A, B in one column give black,
        /// dark red, then black for the final row, which is compared with itself.
        /// </summary>
        private static void Заполнить_строку_значениями(
            JournalRow journalRow,
            JournalRow nextJournalRow,
            IRow row)
        {
            if (journalRow?.Cells == null || nextJournalRow?.Cells == null || row == null)
                return;
            for (var j = 0; j < journalRow.Cells.Count; j++)
            {
                var value = journalRow.Cells[j]?.Value ?? string.Empty;
                var numericValue = journalRow.Cells[j]?.NumericValue ?? double.NaN;
                // A cell is exported as a number only when it asks for it and the number is
                // finite. NaN from a missing cell, or infinity, falls back to writing the text
                // value.
                var isNumeric = journalRow.Cells[j] is
                {
                    IsNumericForExport: true
                } && !double.IsNaN(numericValue) && !double.IsInfinity(numericValue);
                var cell = row.CreateCell(j + 1);
                var isLastInGroup = j >= nextJournalRow.Cells.Count || value != nextJournalRow.Cells[j]?.Value;
                if (isNumeric)
                {
                    cell.SetCellValue(numericValue);
                    cell.CellStyle = isLastInGroup ? _darkRedNumStyle : _blackNumStyle;
                }
                else
                {
                    cell.SetCellValue(value);
                    cell.CellStyle = isLastInGroup ? _darkRedStringStyle : _blackStringStyle;
                }

                // These settings change the shared style object assigned just above, so they
                // affect every cell that uses that style, not just this one.
                cell.CellStyle.VerticalAlignment = VerticalAlignment.Center;
                cell.CellStyle.WrapText = true;
            }
        }

        /// <summary>
        /// Puts the journal row number into column 0 with the numbered-column style. Nothing is
        /// written when the row is missing or its new cell has no style.
        /// </summary>
        private static void Сохранить_номер_строки_журанала(JournalRow строка_журнала, IRow Строка)
        {
            var cell = Строка?.CreateCell(0);
            if (cell?.CellStyle == null || строка_журнала == null)
                return;
            cell.CellStyle = _numberedColumnStyle;
            cell.SetCellValue(строка_журнала.RowNumber);
        }

        /// <summary>
        /// Прогресс сохранения строки журнала на рабочий лист Excel
        /// </summary>
        /// <param name="i">Номер еще не сохраненной строки журнала</param>
        /// <param name="countOfLogLines">Общее количество строк журнала</param>
        /// <param name="sheetsCount">Всего листов</param>
        private void Инкремент_прогресса_сохранения_строки_журнала(double i, double countOfLogLines, double sheetsCount)
        {
            // Percent scaled by the sheet multiplier: row 50 of 200 with multiplier 1 gives 25.
            // The caller passes i + 1.
            Прогресс = i * sheetsCount / countOfLogLines * 100;
        }

        private void Итерация_цикла_сохранения_строки_журнала(
            ISheet sheet,
            List<JournalRow> journalRows,
            int i,
            double countOfLogLines,
            double sheetsCount)
        {
            // Uses sheet row i + 1 because row 0 holds the headers written by
            // Сохранить_часть_журнала.
            var row = sheet?.CreateRow(i + 1);
            if (row == null || journalRows == null || i < 0 || journalRows.Count <= i)
                return;
            Сохранить_номер_строки_журанала(journalRows[i], row);
            // The next row is passed for the group colouring. The last row is passed as its own
            // neighbour, so there is always a row to compare against.
            Заполнить_строку_значениями(
                journalRows[i],
                journalRows[i + 1 < journalRows.Count ? i + 1 : i], row);
            Инкремент_прогресса_сохранения_строки_журнала(i + 1, countOfLogLines, sheetsCount);
            // ReportProgress gets the same fraction times 1000, that is, tenths of a percent: row
            // 50 of 200 with multiplier 1 gives 0.25 and reports 250. The user state holds i + 1
            // twice and the total line count as unsigned integers, wrapped in an object array.
            double progress = (i + 1) * sheetsCount / countOfLogLines;
            const int percent = 100;
            const int updateTimesPerPersent = 10;
            uint[] userState = { (uint)(i + 1), (uint)(i + 1), (uint)countOfLogLines };
            object[] obj = { userState };
            Поток_журнала.ReportProgress((int)(progress * percent * updateTimesPerPersent), obj);
        }

        /// <summary>
        /// Сохранить часть журнала событий на рабочий лист Excel
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="journalRows">Список строк журнала событий для данного листа</param>
        /// <param name="workBook">Рабочая книга</param>
        /// <param name="countOfLogLines">Количество строк журнала</param>
        /// <param name="sheetsCount">Всего листов</param>
        private void Сохранить_часть_журнала(ISheet sheet, List<JournalRow> journalRows, IWorkbook workBook, double countOfLogLines, double sheetsCount)
        {
            // Writes the headers, then rows until all are done or Сохранение_журнала turns false,
            // which stops the loop between rows.
            if (workBook == null || sheet == null || journalRows == null)
                return;
            Logger.Debug("Сохранить часть журнала");
            Записать_заголовки_журнала_событий(sheet, workBook);

            for (var i = 0; i < journalRows.Count; i++)
            {
                if (!Сохранение_журнала)
                    break;
                Итерация_цикла_сохранения_строки_журнала(sheet, journalRows, i, countOfLogLines, sheetsCount);
            }

            // Autosizes each header column, then widens it by 512 units. POI widths are in 1/256
            // of a character, so this adds about two characters.
            for (var i = 0; i < Заголовки_колонок.Count; i++)
            {
                sheet.AutoSizeColumn(i);
                sheet.SetColumnWidth(i, sheet.GetColumnWidth(i) + 512);
            }
        }

        /// <summary>
        /// Creates the styles once per workbook and keeps them in static fields that the static row
        /// writers read, so every cell reuses these five styles instead of creating new ones. This
        /// happens before any sheet is written.
        /// </summary>
        private void Цикл_сохранения_листов_журнала(
            int countSheet,
            List<JournalRow> sheetsJournal,
            IWorkbook workbook)
        {
            if (journalRowCollection == null || sheetsJournal == null)
                return;
            _darkRedNumStyle = DeviceLogExcelManager.GetNumericStyle(workbook, true);
            _blackNumStyle = DeviceLogExcelManager.GetNumericStyle(workbook, false);
            _darkRedStringStyle = DeviceLogExcelManager.GetStringCellStyle(workbook, true);
            _blackStringStyle = DeviceLogExcelManager.GetStringCellStyle(workbook, false);
            _numberedColumnStyle = DeviceLogExcelManager.GetNumberedCellStyle(workbook);
            for (int i = 0; i < countSheet; i++)
            {
                if (!Сохранение_журнала)
                    break;
                // Sheet i takes the slice starting at i * _maxCountRowsInSheet, and the last slice
                // is shorter. With a limit of 1000 and 2500 rows, sheet index 2 takes min(1000,
                // 500) = 500 rows starting at row 2000.
                var sheetCount = Math.Min(_maxCountRowsInSheet, sheetsJournal.Count - i * _maxCountRowsInSheet);
                var sheetJournal = sheetsJournal.GetRange(i * _maxCountRowsInSheet, sheetCount);
                var sheet = workbook.CreateSheet("Лист журнала " + (i + 1));
                // Progress uses the whole collection's count, with the 1-based sheet number i + 1
                // as the multiplier. The loop ends early once Сохранение_журнала is false.
                Сохранить_часть_журнала(sheet, sheetJournal, workbook, journalRowCollection.Count, i + 1);
            }
        }
    }
}
