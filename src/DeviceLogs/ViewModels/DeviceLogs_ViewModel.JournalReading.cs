/*
 * Reads a device's event journal row by row over the device connection, lets the user edit the
 * list of journal events, and saves plots and spreadsheet headers. Заполнить_таблицу_журнала
 * either stops a running read or checks the connection and the requested range, then starts the
 * background worker. Rows are read through Заполнить_строки_журнала, Цикл_чтения_строк_журнала,
 * Цикл_чтения_строки and Попытки_считать_строку_журнала, and each row goes to the worker's
 * ReportProgress. The Чтение_журнала flag is shared by all of these steps: it is set just before
 * the worker starts, and the loops stop as soon as it becomes false. Event editing works on
 * Список_событий, where index 0 is left out of every move, delete and size count.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using ReactiveUI;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using MViewer.Base;
using MViewer.Protocols;
using MViewer.DeviceLogs.Models;
using MViewer.Классы;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Устройство;
using MViewer.Классы.Приложение;
using NPOI.SS.UserModel;
using DateTimeAxis = OxyPlot.Axes.DateTimeAxis;
using LineStyle = OxyPlot.LineStyle;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace MViewer.DeviceLogs.ViewModels
{
    /// <summary>
    /// Класс представления журнала устройств
    /// </summary>
    public partial class DeviceLogs_ViewModel : ViewModelBase
    {
        /// <summary>
        /// The setter runs Инициализация_модели_графика before raising the change notification, so
        /// anything bound to this property is handed a model that is already set up.
        /// </summary>
        [XmlIgnore]
        public PlotModel Модель_графика_лога
        {
            get { return _модель_графика_лога; }
            set
            {
                _модель_графика_лога = value;
                Инициализация_модели_графика();
                this.RaisePropertyChanged("Модель_графика_лога");
            }
        }

        /// <summary>
        /// Builds the bottom time axis with the key "Ось_X", so other code can refer to this axis
        /// by its key. Labels are shown as HH:mm:ss, and AbsoluteMinimum is the default DateTime
        /// value converted to an axis double, so the axis cannot be panned below that value.
        /// </summary>
        private static DateTimeAxis Новая_временнАя_ось_модели()
        {
            return new DateTimeAxis
            {
                Key = "Ось_X",
                MajorGridlineColor = OxyColors.Black,
                MinorGridlineColor = OxyColors.Black,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dash,
                Position = AxisPosition.Bottom,
                TicklineColor = OxyColors.DeepSkyBlue,
                TextColor = OxyColors.White,
                StringFormat = "HH:mm:ss",
                AbsoluteMinimum = DateTimeAxis.ToDouble(new DateTime())
            };
        }

        /// <summary>
        /// Sets the legend to sit outside the plot at the bottom left, with white text and a height
        /// limit of 100. It does nothing while no model has been assigned.
        /// </summary>
        private void Установить_настройки_легенды_модели_графика()
        {
            if (_модель_графика_лога == null)
            {
                return;
            }
            _модель_графика_лога.IsLegendVisible = true;
            _модель_графика_лога.LegendPosition = LegendPosition.BottomLeft;
            _модель_графика_лога.LegendPlacement = LegendPlacement.Outside;
            _модель_графика_лога.LegendTextColor = OxyColors.White;
            _модель_графика_лога.LegendMaxHeight = 100;
        }

        /// <summary>
        /// Проверка данных строки журнала
        /// </summary>
        /// <param name="Значения">Коллекция строк, полученных из журнала</param>
        /// <returns>Значение, указывающее, нужно ли повторить обработку строки журнала</returns>
        private bool Анализ_значения_строки_журнала(ObservableCollection<string> Значения)
        {
            // Returns false for a missing row and for a Modbus error reply. Only a true result
            // lets the caller accept the row.
            if (Значения == null)
            {
                return false;
            }
            // A Modbus error arrives as exactly two strings, the marker text followed by the error
            // detail. The detail is passed on to Ошибка_чтения_строк_журнала.
            if (Значения.Count == 2 && Значения[0] == "Ошибка Modbus")
            {
                Ошибка_чтения_строк_журнала(Значения[1]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Попытки считать строки журнала
        /// </summary>
        /// <param name="i">Счётчик текущей строки</param>
        /// <returns></returns>
        private (ObservableCollection<string> Значения, ObservableCollection<double>, ObservableCollection<bool>) Попытки_считать_строку_журнала(uint i, byte Количество_байт_строки, List<byte> Размеры)
        {
            // Makes at most three attempts, and stops early if Чтение_журнала is cleared, for
            // example by a stop request.
            for (int j = 0; j < 3 && Чтение_журнала; j++)
            {
                var Значения = Получить_строку_журнала(i, Количество_байт_строки, Размеры);
                // A non-null first element means the device answered. The answer is returned only
                // if it is not a Modbus error. A Modbus error ends the retries at once, without
                // the final failure message.
                if (Значения.Item1 != null)
                {
                    if (!Анализ_значения_строки_журнала(Значения.Item1))
                    {
                        break;
                    }
                    return Значения;
                }
                // Если все попытки не увенчались успехом
                if (j == 2)
                {
                    // Clearing Чтение_журнала here also stops Цикл_чтения_строк_журнала at its
                    // next check. The message box is queued on the UI dispatcher because this code
                    // runs on the worker thread.
                    Чтение_журнала = false;
                    MViewer.LogService.Logger.Warn("Не удалось считать журнал. Записи отсутствуют или нет ответа от устройства");
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(Данные.DeviceLogWindow, "Не удалось считать журнал.\nЗаписи отсутствуют или нет ответа от устройства",
                            "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                    break;
                }
                // Иначе пробуем ещё раз
                continue;
            }
            // Reached after a Modbus error, after the third failed attempt, or when reading was
            // stopped. The caller gets three null collections.
            return (null, null, null);
        }

        /// <summary>
        /// Цикл чтения строки журнала
        /// </summary>
        /// <param name="i">Счётчик текущей строки</param>
        private void Цикл_чтения_строки(uint i, byte Количество_байт_строки, uint начало, uint конец, List<byte> Размеры)
        {
            // Nothing is read or reported when no row collection exists.
            if (journalRowCollection == null)
            {
                return;
            }
            (ObservableCollection<string> Значения, ObservableCollection<double> Значение_осей, ObservableCollection<bool> Состояние) = Попытки_считать_строку_журнала(i, Количество_байт_строки, Размеры);
            // If the attempts cleared the flag, no progress is reported. If the flag is still set,
            // the report is sent even when the collections are null.
            if (!Чтение_журнала)
            {
                return;
            }
            // Progress is a fraction of the range, scaled to per mille. For example, with начало =
            // 1, конец = 11 and i = 5, the result is 5 / 10 = 0.5, which is reported as 500.
            double percent = (double)(i - начало + 1) / (double)(конец - начало);
            // The user state holds an array with the row number, the rows done so far and the
            // total, followed by the row's values, axis values and states, in that order.
            Поток_журнала.ReportProgress((int)(percent * 1000), new object[] { new uint[] { i, i - начало + 1, конец - начало }, Значения, Значение_осей, Состояние });
        }

        /// <summary>
        /// Все события имеют параметр
        /// </summary>
        private bool Все_события_имеют_параметр(out byte Количество_байт_строки, out List<byte> Размеры)
        {
            // The out values are set first, so the caller always gets a zero total and an empty
            // list when the method returns false.
            Количество_байт_строки = 0;
            Размеры = new List<byte>();
            // At least two entries are needed, because the entry at index 0 is not a journal event
            // and is skipped by the loop.
            if (Список_событий == null || Список_событий.Count < 2)
            {
                return false;
            }
            for (int i = 1; i < Список_событий.Count; i++)
            {
                // Each event's parameter size must parse as a byte. Sizes are added to Размеры in
                // list order, so Размеры[k] belongs to event k + 1. The total is a byte, so it
                // stays in the range 0 to 255.
                var Класс = Список_событий[i]?.Параметр_события?.Размер;
                if (Класс != null && byte.TryParse(Класс.Текущий_элемент, out byte Количество_байт))
                {
                    Размеры.Add(Количество_байт);
                    Количество_байт_строки += Количество_байт;
                }
                else
                {
                    // A single event without a parsable size fails the whole check. Sizes
                    // collected before that point are discarded by the caller.
                    MViewer.LogService.Logger.Warn("Не все события журнала имеют параметр");
                    return false;
                }
            }
            MViewer.LogService.Logger.Debug("Все события журнала имеют параметр");
            return true;
        }

        /// <summary>
        /// Заполняет строки журнала значениями из устройства
        /// </summary>
        private void Заполнить_строки_журнала()
        {
            // At least one real event is needed beyond index 0, along with a device that has a
            // journal.
            if (journalRowCollection == null || Список_событий == null || Список_событий.Count <= 1 || Текущее_устройство?.ЖурналСобытий == null)
            {
                return;
            }
            MViewer.LogService.Logger.Debug("Заполнить строки журнала");
            MainWindow.ClearCollection(journalRowCollection);
            // Range bounds are 1-based, and the upper bound is exclusive. Reading the whole
            // journal covers rows 1 through the record count. A partial read uses the smaller
            // bound, Номер_второй_записи (Заполнить_таблицу_журнала swaps the bounds to make it
            // the smaller one), up to and including Номер_первой_записи. For example, a choice of
            // 3 and 10 reads rows 3 to 10, with конец = 11.
            uint Номер_первой_строки = Чтение_всего_журнала ? 1 : Номер_второй_записи;
            uint Номер_последней_строки = Чтение_всего_журнала ? Текущее_устройство.ЖурналСобытий.Количество_записей_журнала + 1 : Номер_первой_записи + 1;
            // The row byte total and the list of sizes come from this check, and both are needed
            // to decode every row. An inverted range, a zero total, a missing main window or
            // having no devices all skip the read silently.
            if (Номер_последней_строки < Номер_первой_строки || !Все_события_имеют_параметр(out byte Количество_байт_строки, out List<byte> Размеры) || Количество_байт_строки <= 0 || Данные.Главное_окно == null || Данные.Устройства == null || Данные.Устройства.Count <= 0)
            {
                return;
            }
            Цикл_чтения_строк_журнала(Количество_байт_строки, Размеры, Номер_первой_строки, Номер_последней_строки);
            MViewer.LogService.Logger.Info("Строки журнала считаны");
        }

        /// <summary>
        /// Заполняет строки журнала значениями из устройства
        /// </summary>
        private void Цикл_чтения_строк_журнала(byte Количество_байт_строки, List<byte> Размеры, uint начало, uint конец)
        {
            // Rows are read one at a time, in ascending order. The loop checks both the reading
            // flag and a pending worker cancellation before each row, so a stop takes effect
            // between rows.
            for (uint i = начало; i < конец; i++)
            {
                if (!Чтение_журнала)
                {
                    break;
                }
                if (Поток_журнала?.CancellationPending ?? false)
                {
                    break;
                }
                Цикл_чтения_строки(i, Количество_байт_строки, начало, конец, Размеры);
                // A pause is made only between requests, not after the last row, and it uses the
                // current device's connection.
                if (i + 1u < конец)
                {
                    ApplyJournalRequestPause(Текущее_устройство?.Connection);
                }
            }
        }

        /// <summary>
        /// Счёт записей журнала
        /// </summary>
        private uint Количество_записей_в_журнале_из_массивов(Класс_журнала Журнал, Адрес_журнала адрес_журнала, Адрес_журнала адрес_журнала_2)
        {
            // Returns 0 if the main window, the connection or the journal is missing. Callers
            // treat 0 as "count unknown".
            if (Данные.Главное_окно is null || текущее_устройство?.Connection is null || Журнал is null)
            {
                return 0;
            }
            // Both journal count parameters are read over the connection as 64-bit values.
            ulong u1 = Данные.Главное_окно.Значение_параметра_журнала(адрес_журнала, текущее_устройство?.Connection);
            ulong u2 = Данные.Главное_окно.Значение_параметра_журнала(адрес_журнала_2, текущее_устройство?.Connection);
            // The bytes come out in the machine's byte order.
            var bits = BitConverter.GetBytes(u1); // 8 bytes (u1)
            var bits2 = BitConverter.GetBytes(u2); // 8 bytes (u2)
            var concated = bits.Concat(bits2).ToArray(); // 16 bytes
            // The count is the first four bytes of the joined array, which all come from u1. On a
            // little-endian machine this is the low 32 bits of u1, so u1 = 300 gives 300. The
            // result is also stored on the journal object, where Заполнить_строки_журнала reads it
            // to get the upper bound when the whole journal is read.
            Журнал.Количество_записей_журнала = BitConverter.ToUInt32(concated, 0);
            return Журнал.Количество_записей_журнала;
        }

        /// <summary>
        /// Считывает количество записей в журнале
        /// </summary>
        /// <returns></returns>
        private uint Считать_количество_записей_в_журнале(Устройство _текущее_устройство)
        {
            MViewer.LogService.Logger.Debug("Считать количество записей в журнале");
            Класс_журнала Журнал = _текущее_устройство?.ЖурналСобытий;
            Адреса_журнала Адреса = Журнал?.Адреса;
            Адрес_журнала адрес_журнала = Адреса?.Текущее_количество_записей_в_журнале;
            Адрес_журнала адрес_журнала_2 = Адреса?.Текущее_количество_записей_в_журнале_2;
            // Both count addresses must be configured and the journal must be marked present.
            // Otherwise 0 is returned without touching the connection.
            bool Количество_записей_доступно = Журнал != null && Журнал.Журнал_присутствует && адрес_журнала != null && адрес_журнала_2 != null && Данные.Главное_окно != null;
            if (!Количество_записей_доступно)
            {
                return 0;
            }
            return Количество_записей_в_журнале_из_массивов(Журнал, адрес_журнала, адрес_журнала_2);
        }

        /// <summary>
        /// Запускает рабочий поток чтения журнала
        /// </summary>
        private void Запуск_потока_чтения_журнала(bool Весь_лог)
        {
            // Checks run in order: connection, journal table columns, configuration, event list
            // and row collection. Each failed check returns without starting anything.
            if (!Проверить_подключение_выбранного_устройства())
            {
                return;
            }
            if (Данные.DeviceLogWindow?.Таблица_журнала?.Columns == null)
            {
                return;
            }
            if (!Считать_конфигурацию(true))
            {
                return;
            }
            if (Список_событий == null || journalRowCollection == null)
            {
                return;
            }
            MViewer.LogService.Logger.Info("Попытка чтения журнала");
            // Заполнить_строки_журнала reads this flag to choose between the whole journal and the
            // selected range, so it is set before the worker starts.
            Чтение_всего_журнала = Весь_лог;
            // Очищаем коллекцию строк журнала
            MainWindow.ClearCollection(journalRowCollection);
            // The row collection is cleared before the worker checks. A missing or busy worker
            // therefore leaves an empty table and no read.
            System.Threading.Thread.Sleep(20);

            // Запускаем рабочий поток
            if (Поток_журнала is null)
            {
                return;
            }
            if (Поток_журнала.IsBusy)
            {
                return;
            }
            // Columns must be added before reading so that each row's values have a column to land
            // in.
            if (!Добавить_колонки_журнала())
            {
                return;
            }
            Остановить_обновление_параметров_для_журнала();
            Сброс_времени_прогресса();
            DownloadProgressSignature = "Считано строк: 0 / 0";
            // The flag is set just before RunWorkerAsync, because every reading loop stops when it
            // becomes false.
            Чтение_журнала = true;
            Поток_журнала.RunWorkerAsync();
        }

        /// <summary>
        /// Ошибки при заполнении таблицы журнала
        /// </summary>
        /// <param name="Обработать_весь_журнал">Таблица журнала полностью</param>
        /// <returns>Значение, указывающее наличие ошибок</returns>
        private bool Неверно_выбран_диапазон_строк_журнала(bool Обработать_весь_журнал)
        {
            // A partial read needs both bounds set. Record numbers start at 1, so 0 means a bound
            // was not chosen.
            return !Обработать_весь_журнал && (Номер_первой_записи is 0 || Номер_второй_записи is 0);
        }

        private bool Некорректный_диапазон_количества_записей(bool Обработать_весь_журнал, ulong Количество_записей)
        {
            // Runs after the swap in Заполнить_таблицу_журнала, so Номер_первой_записи is the
            // larger bound. For example, with 50 records and bounds 80 and 20, the range is
            // flagged, and the clamping below changes it to 50 and 20.
            return !Обработать_весь_журнал &&
                (Количество_записей < Номер_первой_записи || Номер_второй_записи > Количество_записей);
        }

        /// <summary>
        /// Returns true when reading must not start. Each failure logs a message and shows it to
        /// the user before returning.
        /// </summary>
        private bool Ошибки_заполнения_таблицы_журнала(bool Обработать_весь_журнал)
        {
            if (!Проверить_подключение_выбранного_устройства())
            {
                return true;
            }
            // An empty device name is taken to mean that no project or device is loaded.
            if (Текущее_устройство.Название == string.Empty)
            {
                MViewer.LogService.Logger.Warn("Попытка получить журнал без проекта/устройства");
                MessageBox.Show(Данные.DeviceLogWindow, "Загрузите проект или устройство на главном окне приложения",
                    "Проект отсутствует", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            if (Неверно_выбран_диапазон_строк_журнала(Обработать_весь_журнал))
            {
                MViewer.LogService.Logger.Warn("Пользователь неверно выбрал диапазон строк журнала");
                MessageBox.Show(Данные.DeviceLogWindow, "Неверно выбран диапазон строк журнала",
                    "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            // The count is read from the device before the range is checked, so the check below
            // compares against the live record count.
            uint Количество_записей = Считать_количество_записей_в_журнале(Текущее_устройство);
            if (Количество_записей is 0)
            {
                MViewer.LogService.Logger.Warn("Не удалось определить количество записей в журнале");
                MessageBox.Show(Данные.DeviceLogWindow, "Не удалось определить количество записей в журнале",
                    "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }

            if (Некорректный_диапазон_количества_записей(Обработать_весь_журнал, Количество_записей))
            {
                MViewer.LogService.Logger.Debug("В настоящий момент в журнале хранится " + Количество_записей + " записей. Выберите корректный диапазон.");
                MessageBox.Show(Данные.DeviceLogWindow, "В настоящий момент в журнале хранится " +
                    Количество_записей + " записей. Диапазон будет исправлен для корректного считывания строк.",
                    "Журнал устройств", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                // Clamps each bound that exceeds the record count to that count, keeping the range
                // in the journal. The return is still false, so reading goes ahead with the
                // corrected range.
                Номер_первой_записи = Math.Min(Номер_первой_записи, Количество_записей);
                Номер_второй_записи = Math.Min(Номер_второй_записи, Количество_записей);
                // This path shows a warning but still returns false, so reading goes ahead.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Основная функция для заполнения таблицы программно
        /// </summary>
        /// <param name="readInFull">Заполнить всю таблицу</param>
        private void Заполнить_таблицу_журнала(bool readInFull)
        {
            // В зависимости от того, активен ли поток считывания журнала, запускаем или останавливаем поток
            if (!Чтение_журнала)
            {
                // Starting a read clears the save flag. Continuous parameter updates on the main
                // window are turned off first, when its toggle is checked.
                Сохранение_журнала = false;
                // Если включен режим непрерывного обновления, выключим его
                if (Данные.Главное_окно?.Кнопка_непрерывное_обновление.IsChecked ?? false)
                {
                    Данные.Главное_окно?.Отключить_непрерывное_обновление(Данные.Текущее_устройство);
                }
                // For a partial read, the bounds are swapped so that Номер_первой_записи holds the
                // larger one. Both the range check and Заполнить_строки_журнала depend on that
                // order.
                if (!readInFull && Номер_второй_записи > Номер_первой_записи)
                {
                    uint temp = Номер_первой_записи;
                    Номер_первой_записи = Номер_второй_записи;
                    Номер_второй_записи = temp;
                }
                if (!Ошибки_заполнения_таблицы_журнала(readInFull))
                {
                    Запуск_потока_чтения_журнала(readInFull);
                }
            }
            else
            {
                // When a read is already running, the same action stops it instead.
                Остановить();
            }
        }
        #region Редактирование уровня

        /// <summary>
        /// Включает режим редактирования события
        /// </summary>
        /// <param name="Событие">Событие</param>
        private void Включить_режим_редактирования_клик(Класс_события Событие)
        {
            if (Событие == null)
            {
                return;
            }
            // Editing is started only from the column shown at position 6.
            if (Ячейка_переменной.Column == null)
            {
                return;
            }
            if (Ячейка_переменной.Column.DisplayIndex != 6)
            {
                return;
            }
            // Level editing applies only to event types that have a level. The types Отсутствует,
            // Любое_изменение, Id, Addr and Val do not.
            if (Событие.Тип_события != Типы_событий.Отсутствует &&
                Событие.Тип_события != Типы_событий.Любое_изменение &&
                Событие.Тип_события != Типы_событий.Id &&
                Событие.Тип_события != Типы_событий.Addr &&
                Событие.Тип_события != Типы_событий.Val)
            {
                Событие.Редактирование_уровня = true;
                // The event is remembered so that Выбор_вида_ячейки_переменной can end its editing
                // when another cell is selected. The grid's own edit is cancelled so that it does
                // not compete with level editing.
                Предыдущее_событие = Событие;
                Данные.DeviceLogWindow?.Табличка?.CancelEdit();
            }
        }

        #endregion

        #region Корректировка событий журнала

        /// <summary>
        /// Cодержит ли список событий заданное событие
        /// </summary>
        /// <param name="Событие">Событие</param>
        /// <returns>Значение, указывающее на наличие события в журнале</returns>
        private bool Список_событий_содержит_событие(Класс_события Событие)
        {
            // An event at index 0 never counts as contained, so it cannot be moved or deleted.
            return Событие != null && Список_событий != null && Список_событий.Count > 1 &&
                Список_событий.Contains(Событие) && Список_событий.IndexOf(Событие) > 0;
        }

        /// <summary>
        /// Перемещает событие вверх
        /// </summary>
        /// <param name="Событие">Событие</param>
        private void Переместить_событие_вверх(Класс_события Событие)
        {
            // Moves are blocked while the event's level is being edited.
            if (Список_событий_содержит_событие(Событие))
                if (Событие != null && !Событие.Редактирование_уровня && Список_событий != null)
                {
                    int Индекс = Список_событий.IndexOf(Событие);
                    // Index 1 is the top movable position, because nothing may move into index 0.
                    if (Индекс > 1)
                    {
                        // The two events swap their Номер_строки strings before the collection
                        // move, so the row numbers stay in display order. For example, events
                        // numbered 2 and 3 trade numbers and positions. The moved event's
                        // Совместно flag is cleared.
                        Событие.Совместно = false;
                        Класс_события событие = Список_событий[Индекс];
                        Класс_события верхнее_событие = Список_событий[Индекс - 1];
                        string номер_верхнего_события = Список_событий[Индекс - 1].Номер_строки;
                        string номер_события = Список_событий[Индекс].Номер_строки;
                        событие.Номер_строки = номер_верхнего_события;
                        верхнее_событие.Номер_строки = номер_события;
                        Список_событий.Move(Индекс, Индекс - 1);
                        MViewer.LogService.Logger.Debug("Событие \"" + Событие.Тип_события + "\" перемещено вверх");
                        Данные.DeviceLogWindow?.Табличка?.Focus();
                        // Focus returns to the grid and the moved event is scrolled into view, so
                        // it stays visible after the move.
                        Данные.DeviceLogWindow?.Табличка.ScrollIntoView(Событие);
                    }
                }
        }

        /// <summary>
        /// Перемещает событие вниз
        /// </summary>
        /// <param name="Событие">Событие</param>
        private void Переместить_событие_вниз(Класс_события Событие)
        {
            if (Список_событий_содержит_событие(Событие))
                if (Событие != null && !Событие.Редактирование_уровня && Список_событий != null)
                {
                    int Индекс_события = Список_событий.IndexOf(Событие);
                    // The last event cannot move down.
                    if (Индекс_события < Список_событий.Count - 1)
                    {
                        // Follows the same number swap as moving up, done with the event below.
                        Событие.Совместно = false;
                        Класс_события локально_Событие = Список_событий[Индекс_события];
                        Класс_события Событие_нижнее = Список_событий[Индекс_события + 1];
                        string Номер_строки = Список_событий[Индекс_события + 1].Номер_строки;
                        string Номер_превого_события = Список_событий[Индекс_события].Номер_строки;
                        локально_Событие.Номер_строки = Номер_строки;
                        Событие_нижнее.Номер_строки = Номер_превого_события;
                        Список_событий.Move(Индекс_события, Индекс_события + 1);
                        MViewer.LogService.Logger.Debug("Событие \"" + Событие.Тип_события + "\" перемещено вниз");
                        Данные.DeviceLogWindow?.Табличка?.Focus();
                        Данные.DeviceLogWindow?.Табличка.ScrollIntoView(Событие);
                    }
                }
        }

        /// <summary>
        /// Удаляет событие
        /// </summary>
        /// <param name="Событие">Событие</param>
        private void Удалить_событие(Класс_события Событие)
        {
            // Uses the same membership rule, so the entry at index 0 is never removed.
            if (Событие != null && Список_событий_содержит_событие(Событие) && Список_событий != null)
            {
                MViewer.LogService.Logger.Debug("Событие \"" + Событие.Тип_события + "\" удалено");
                Список_событий.Remove(Событие);
                // After removal, every event whose Номер_устройства is not -1 is renumbered to its
                // new index as a string. For example, deleting index 2 of 5 turns the old index 3
                // into "2". Events with -1 keep their number.
                Список_событий.Where(событие => событие.Номер_устройства != -1).
                    ToList().ForEach(событие => событие.Номер_строки = (Список_событий.IndexOf(событие) + "").ToString());
                Данные.DeviceLogWindow?.Табличка?.Focus();
            }
        }

        /// <summary>
        /// Сбросить формат ячейки
        /// </summary>
        private static void Сбросить_формат_ячейки()
        {
            // Gives the column held in Селектор a new LogDataTemplateSelector. Nothing happens if
            // the window or the column is missing.
            var _Селектор = Данные.DeviceLogWindow?.Селектор;
            if (_Селектор == null)
            {
                return;
            }
            _Селектор.CellTemplateSelector = new LogDataTemplateSelector();
        }

        /// <summary>
        /// Выбор вида ячейки переменной
        /// </summary>
        private void Выбор_вида_ячейки_переменной()
        {
            // Если идёт редактирование переменной
            // И выбрана другая ячейка
            if (Предыдущее_событие != null && Предыдущее_событие.Редактирование_уровня)
            {
                // Editing continues while the selected cell belongs to the same event and is
                // either column-less or in the column shown at position 5.
                var события = ячейка_переменной.Item as Класс_события;
                if (события != null && ReferenceEquals(события, Предыдущее_событие) &&
                    (ячейка_переменной.Column == null || ячейка_переменной.Column.DisplayIndex == 5))
                {
                    return;
                }
                // The current value is captured before editing is switched off and the template is
                // reset, then written back afterwards.
                string Значение = Предыдущее_событие.Значение?.Текущий_элемент;
                Предыдущее_событие.Редактирование_уровня = false;

                // Сбросить шаблон
                Сбросить_формат_ячейки();
                if (Предыдущее_событие.Значение != null)
                {
                    Предыдущее_событие.Значение.Текущий_элемент = Значение;
                }
            }
        }
        #endregion
        /// <summary>
        /// Hides every operator group except the one given. It never turns that group on. For
        /// example, passing Логические hides the other five groups and leaves the logical group as
        /// it was.
        /// </summary>
        private void Сбросить_отображение_опреаторов_кроме(Операторы операторы)
        {
            if (операторы != Операторы.Арифметические)
            {
                Отображение_арифмет_операторов = false;
            }
            if (операторы != Операторы.Логические)
            {
                Отображение_логич_операторов = false;
            }
            if (операторы != Операторы.Сравнения)
            {
                Отображение_операторов_сравнения = false;
            }
            if (операторы != Операторы.Побитовые)
            {
                Отображение_побит_операторов = false;
            }
            if (операторы != Операторы.События)
            {
                Отображение_событий = false;
            }
            if (операторы != Операторы.Синтаксис)
            {
                Отображение_синтаксиса = false;
            }
        }

        /// <summary>
        /// Renders at a fixed 1600 by 900 pixels, with the given background colour.
        /// </summary>
        private OxyPlot.Wpf.PngExporter Новый_PngExporter(OxyColor цвет)
        {
            return new PngExporter
            {
                Width = 1600,
                Height = 900,
                Background = цвет
            };
        }

        /// <summary>
        /// The plot is rendered with the PNG exporter onto a white background, and the bitmap is
        /// then encoded as BMP. FileMode.Create replaces any existing file. An empty or whitespace
        /// file name does nothing.
        /// </summary>
        private void SaveInBMP(string fileName, PlotModel graphModel, string objectName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            var PngExporter = Новый_PngExporter(OxyColors.White);
            if (PngExporter == null)
            {
                return;
            }
            var bitSource = PngExporter.ExportToBitmap(graphModel);
            if (bitSource == null)
            {
                return;
            }
            using (var fileStream = new FileStream(fileName, FileMode.Create))
            {
                BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
                bmpBitmapEncoder.Frames.Add(BitmapFrame.Create(bitSource));
                bmpBitmapEncoder.Save(fileStream);
                MViewer.LogService.Logger.Debug("График " + objectName + "а сохранён в формате BMP");
            }
        }

        /// <summary>
        /// A PNG file is written with a transparent background, unlike the white background used
        /// for BMP.
        /// </summary>
        private void SaveInPNG(string fileName, PlotModel graphModel, string objectName)
        {
            var PngExporter = Новый_PngExporter(OxyColors.Transparent);
            PngExporter.ExportToFile(graphModel, fileName);
            MViewer.LogService.Logger.Debug("График " + objectName + "а сохранён в формате PNG");
        }

        /// <summary>
        /// The filter order decides FilterIndex: index 1 means BMP and index 2 means PNG. Its
        /// default folder is the user's Documents folder.
        /// </summary>
        private static SaveFileDialog Новое_диалоговое_окно_сохренения_графика()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = "Сохранить график",
                Filter = "*.bmp|*.bmp;|*.png|*.png",
                AddExtension = true,
                FileName = "",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
            return saveFileDialog;
        }

        private void Диалоговое_окно_сохренения_графика(PlotModel graphModel, string objectName)
        {
            using (SaveFileDialog saveFileDialog = Новое_диалоговое_окно_сохренения_графика())
            {
                if (saveFileDialog == null || saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // FilterIndex starts at 1. Any other index saves nothing.
                switch (saveFileDialog.FilterIndex)
                {
                    case 1:
                        SaveInBMP(saveFileDialog.FileName, graphModel, objectName);
                        break;
                    case 2:
                        SaveInPNG(saveFileDialog.FileName, graphModel, objectName);
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the static _headerStyle that Записать_заголовки creates for the workbook, so it
        /// must be called only after that style is set. A null header leaves the cell empty.
        /// </summary>
        private static void Заполнить_ячейку_заголовка(string header, ICell cellHeader)
        {
            if (header == null || cellHeader == null)
            {
                return;
            }
            cellHeader.SetCellValue(header);
            // Используем общий стиль заголовка, созданный один раз на книгу
            cellHeader.CellStyle = _headerStyle;
        }

        private static void Записать_заголовки(ISheet sheet, IWorkbook workbook, List<string> headersList, string typeSource)
        {
            if (sheet == null || workbook == null || headersList == null)
            {
                return;
            }
            // Headers go in row 0, one cell per entry, in list order.
            IRow row = sheet.CreateRow(0);
            if (row == null)
            {
                return;
            }
            MViewer.LogService.Logger.Debug("Записать заголовки " + typeSource);
            // Форматирование ячеек
            _headerStyle = DeviceLogExcelManager.GetHeaderCellStyle(workbook);
            for (int i = 0; i < headersList.Count; i++)
            {
                Заполнить_ячейку_заголовка(headersList[i], row.CreateCell(i));
            }
            // Freezes the first row, so headers stay visible while scrolling.
            sheet.CreateFreezePane(0, 1, 0, 1);
        }

        private int NumberOfSheets(int countRows)
        {
            // This is ceiling division. For example, if _maxCountRowsInSheet were 1000, then 2500
            // rows would need (2500 + 999) / 1000 = 3 sheets. Zero rows give zero sheets.
            return (countRows + _maxCountRowsInSheet - 1) / _maxCountRowsInSheet;
        }

        /// <summary>
        /// Resets the parse progress to 0 once the log-saving worker finishes, whether it finished
        /// normally or not.
        /// </summary>
        private void Поток_сохранения_лога_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Процент_парсинга = 0;
        }
    }
}
