/*
 * Reads device log rows through the connection's file-record read, decodes each row's bytes into
 * display text, numeric values and per-cell "export as number" flags, builds the WPF DataGrid
 * columns that bind to those rows, and writes the table to an Excel workbook with NPOI. Reading
 * runs from Получить_строку_журнала through Запрос_байт_строки into
 * Байты_строки_в_строки_параметров, which fills one cell per event column and then overlays the
 * device, parameter and value columns. Everywhere, entry 0 of Список_событий has no column, so
 * event i maps to cell and size index i - 1. Export picks a path, sets Сохранение_журнала and
 * starts Поток_журнала if it is idle.
 */
using MViewer.Base;
using MViewer.Классы.Приложение;
using MViewer.Классы.Журнал;
using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Collections.Generic;
using MViewer.Классы.Устройство;
using System.Windows.Controls;
using System.Windows.Data;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Журнал.Журнал_устройства;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using MViewer.LogService;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace MViewer.DeviceLogs.ViewModels
{
    public partial class DeviceLogs_ViewModel : ViewModelBase
    {
        private void Сохранить_таблицу_журнала()
        {
            // Nothing is written when there is no target path or no row collection to save.
            if (string.IsNullOrWhiteSpace(Путь_к_файлу) || journalRowCollection == null)
                return;

            using FileStream fs = new(Путь_к_файлу, FileMode.Create, FileAccess.Write);

            // The workbook format follows the file name: XSSF when
            // DeviceLogExcelManager.IsXlsxFile reports an .xlsx file, and the older HSSF format
            // for anything else.
            NPOI.SS.UserModel.IWorkbook wb = !Models.DeviceLogExcelManager.IsXlsxFile(Путь_к_файлу) ? new NPOI.HSSF.UserModel.HSSFWorkbook() : new NPOI.XSSF.UserModel.XSSFWorkbook();

            // The sheet count comes from the row count, and the rows are handed over as a list
            // snapshot, so rows added to the collection during the write are not included.
            int Количество_листов = NumberOfSheets(journalRowCollection.Count);
            Цикл_сохранения_листов_журнала(Количество_листов, journalRowCollection.ToList(), wb);
            // The configuration sheet is added after the data sheets and describes the same
            // Список_событий that produced the columns.
            Models.DeviceLogExcelManager.PackConfigurationInSheet(wb, Список_событий);
            // The workbook reaches disk only here, after every sheet is built; FileMode.Create has
            // already truncated any existing file.
            wb.Write(fs);

            Logger.Info("Журнал успешно сохранён", "Сохранить_таблицу_журнала");
        }

        private void Сохранить_журнал()
        {
            Models.JournalRowCollection data = Данные.DeviceLogWindow?.Таблица_журнала?.ItemsSource as Models.JournalRowCollection;
            // Saving requires a grid bound to a JournalRowCollection whose first row has at least
            // one cell, plus a non-blank path.
            if (data == null || data.Count <= 0 || data[0]?.Cells == null || data[0].Cells.Count <= 0 || string.IsNullOrWhiteSpace(Путь_к_файлу))
                return;

            Logger.Debug("Сохранить журнал", "Сохранить_журнал");
            try
            {
                if (File.Exists(Путь_к_файлу))
                    File.Delete(Путь_к_файлу);

                Сохранить_таблицу_журнала();
            }
            catch (Exception ex)
            {
                // On failure the saving flag is cleared so the UI no longer reports a save in
                // progress, and the exception is rethrown to the caller after logging.
                Сохранение_журнала = false;
                Logger.Error(ex.Message, "Сохранить_журнал");
                throw;
            }
        }

        static SaveFileDialog Новое_диалоговое_окно_сохранения_таблицы(string Заголовок) =>
            Models.DeviceLogExcelManager.GetExportDialog(Заголовок, "Файлы Excel (*.xls;*.xlsx)|*.xls;*.xlsx|Все файлы (*.*)|*.*");

        private void Экспорт_журнала()
        {
            Logger.Debug("Экспорт журнала", "Экспорт_журнала");
            // Any ongoing read is flagged to stop before the export dialog opens.
            Чтение_журнала = false;
            Models.JournalRowCollection data = Данные.DeviceLogWindow?.Таблица_журнала?.ItemsSource as Models.JournalRowCollection;
            if (data == null || data.Count <= 0)
                return;

            using SaveFileDialog saveFileDialog = Новое_диалоговое_окно_сохранения_таблицы("Сохранить журнал");
            // Cancelling the dialog returns before any state changes, so the path and flags keep
            // their previous values.
            if (saveFileDialog == null || saveFileDialog.ShowDialog() != DialogResult.OK)
                return;

            Сброс_времени_прогресса();

            Сохранение_журнала = true;
            Путь_к_файлу = saveFileDialog.FileName;

            // If the worker is already busy, the flag and path are still updated but no new run is
            // started.
            if (Поток_журнала != null && !Поток_журнала.IsBusy)
                Поток_журнала.RunWorkerAsync();
        }

        /// <summary>
        /// Each column is a template column whose cell is a TextBlock with one binding per
        /// (property, binding) pair; the header is also recorded in Заголовки_колонок, so the two
        /// lists grow together.
        /// </summary>
        private void Добавить_столбец_в_таблицу_журнала(string header, (DependencyProperty, BindingBase)[] bindings)
        {
            // Returns silently when the grid's Columns is not an ObservableCollection or the
            // header list is missing, so no header is recorded without its column.
            if (Заголовки_колонок == null || Данные.DeviceLogWindow?.Таблица_журнала?.Columns is not ObservableCollection<DataGridColumn> columns) return;

            Заголовки_колонок.Add(header);

            var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            foreach ((DependencyProperty property, BindingBase binding) in bindings)
                textBlockFactory.SetBinding(property, binding);

            columns.Add(new DataGridTemplateColumn
            {
                Header = header,
                CellTemplate = new DataTemplate { VisualTree = textBlockFactory }
            });
        }

        /// <summary>
        /// The path is resolved against the row object; OneWay means edits in the grid never write
        /// back into the row.
        /// </summary>
        private Binding BindingValue(string property) => new()
        {
            Path = new PropertyPath(property),
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };

        private void Добавить_в_журнал_столбцы_с_параметрами()
        {
            if (Список_событий == null) return;

            // The first column shows the row number; it is later frozen so it stays visible during
            // horizontal scrolling.
            Добавить_столбец_в_таблицу_журнала("№", [(TextBlock.TextProperty, BindingValue("RowNumber"))]);

            // Starting at 1 skips the event entry that has no column. With four events the grid
            // gets "№" plus columns bound to Cells[0], Cells[1] and Cells[2].
            for (int i = 1; i < Список_событий.Count; ++i)
            {
                Parameter параметр_события = Список_событий[i]?.Параметр_события;
                // Known parameter names are padded with a space on each side; a missing parameter
                // yields the "(неизвестный)" header.
                string header = параметр_события != null ? " " + параметр_события.Название + " " : "(неизвестный)";

                string valueBinding = $"Cells[{i - 1}].Value";
                string foregroundBinding = $"Cells[{i - 1}].Foreground";

                Добавить_столбец_в_таблицу_журнала(header,
                [
                    (TextBlock.TextProperty, BindingValue(valueBinding)),
                    (TextBlock.ForegroundProperty, BindingValue(foregroundBinding))
                ]);
            }
        }

        private bool Добавить_колонки_журнала()
        {
            // Returns false when the grid or the header list is not ready, leaving the existing
            // columns and ItemsSource untouched.
            if (Данные.DeviceLogWindow?.Таблица_журнала?.Columns is not ObservableCollection<DataGridColumn> || Заголовки_колонок == null) return false;

            Logger.Debug("Добавить колонки журнала", "Добавить_колонки_журнала");

            Очистка_таблицы();
            Добавить_в_журнал_столбцы_с_параметрами();

            Данные.DeviceLogWindow.Таблица_журнала.FrozenColumnCount = 1;
            Данные.DeviceLogWindow.Таблица_журнала.ItemsSource = journalRowCollection;

            return true;
        }

        /// <summary>
        /// Returns null when the connection is missing, unchecked or has no protocol, on any read
        /// failure and on exceptions; Код_исключения is set only when the failure maps to a Modbus
        /// exception code.
        /// </summary>
        private byte[] Запрос_байт_строки(byte id, uint Номер_записи, byte Количество_байт, out byte? Код_исключения)
        {
            Код_исключения = null;

            Устройство device = Текущее_устройство;
            Классы.Устройство.ConnectionViewModel connection = device?.Connection;
            if (connection == null || !connection.HasCheckedConnect || connection.Protocol == null)
                return null;

            try
            {
                var readResult = connection.Protocol.TryReadFileRecord(Номер_записи, Количество_байт);
                if (!readResult.IsSuccess)
                {
                    // A recognised Modbus exception is handed back through the out parameter so
                    // the caller can build an error row; other failures are only logged.
                    if (Protocols.Modbus.ModbusExceptionCodes.TryGet(readResult.Error.Exception, out byte exceptionCode))
                        Код_исключения = exceptionCode;
                    else
                        Logger.Warn($"Не удалось считать {Номер_записи} строку журнала: {readResult.Error.Exception.Message}", "Запрос_байт_строки");

                    return null;
                }

                byte[] bytes = readResult.Value;
                // An empty array is logged but still returned, and the caller then treats it as
                // having no data.
                if (bytes == null || bytes.Length == 0)
                    Logger.Warn($"Считан пустой массив байт {Номер_записи} строки журнала", "Запрос_байт_строки");

                return bytes;
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось выполнить запрос байт строки. Ошибка: {ex}", "Запрос_байт_строки");
            }

            return null;
        }

        /// <summary>
        /// An error row holds two cells: the label and the exception code as decimal text, for
        /// example "6" for code 6, which is the form Ошибка_чтения_строк_журнала switches on.
        /// </summary>
        private static ObservableCollection<string> Ошибка_модбаса(ObservableCollection<string> strings, byte Нулевой_байт)
        {
            if (strings == null) return null;

            strings.Add("Ошибка Modbus");
            strings.Add(Нулевой_байт.ToString());
            return strings;
        }

        /// <summary>
        /// Each result is a cell index (list index minus 1), or -1 when no event has that type;
        /// only the first matching event counts. A Val event at list index 3 gives cell index 2.
        /// </summary>
        private int[] Индексы_id_addr_val()
        {
            Класс_события событие_id = Список_событий?.FirstOrDefault(событие => событие != null && событие.Тип_события == Типы_событий.Id);
            Класс_события событие_addr = Список_событий?.FirstOrDefault(событие => событие != null && событие.Тип_события == Типы_событий.Addr);
            Класс_события событие_val = Список_событий?.FirstOrDefault(событие => событие != null && событие.Тип_события == Типы_событий.Val);

            return
            [
                событие_id == null ? -1 : Список_событий.IndexOf(событие_id) - 1,
                событие_addr == null ? -1 : Список_событий.IndexOf(событие_addr) - 1,
                событие_val == null ? -1 : Список_событий.IndexOf(событие_val) - 1
            ];
        }

        /// <summary>
        /// Only DEC-view parameters with a known integer, FLOAT or IQn format export as numbers.
        /// "IQ15" qualifies, while "IQ" or "IQx" do not, because the text after "IQ" must parse as
        /// a short.
        /// </summary>
        private static bool ShouldExportAsNumber(Parameter parameter, double numericValue)
        {
            if (parameter?.Вид?.Текущий_элемент != "DEC" || double.IsNaN(numericValue) || double.IsInfinity(numericValue))
                return false;

            string numberFormat = parameter.Значение_и_формат?.Формат?.Текущий_элемент;
            return numberFormat is "INT16" or "UINT16" or "INT32" or "UINT32" or "FLOAT" ||
                (numberFormat?.StartsWith("IQ", StringComparison.Ordinal) == true && short.TryParse(numberFormat.Substring(2), out _));
        }

        /// <summary>
        /// Copies Размер bytes from the shared cursor into a nullable-byte buffer, advances the
        /// cursor by ref, decodes the buffer and appends one entry to each of the three parallel
        /// collections. Without a main window, the fallback "нет данных" and NaN are used.
        /// </summary>
        private static void Добавить_строку_со_значением_параметра(ref int индекс_массива, ObservableCollection<string> strings, ObservableCollection<double> numericValues, byte[] Массив_байт, byte Размер, Parameter параметр_события, ObservableCollection<bool> numericExports)
        {
            if (Массив_байт == null || strings == null)
                return;

            byte?[] Массив_с_одним_параметром = new byte?[Размер];

            Array.Copy(Массив_байт.Select(a => (byte?)a).ToArray(), индекс_массива, Массив_с_одним_параметром, 0, Размер);
            индекс_массива += Размер;
            var (value_text, numericValue) = Данные.Главное_окно?.Получение_значения_из_массива(параметр_события, Массив_с_одним_параметром, true) ?? ("нет данных", double.NaN);
            strings.Add(value_text);
            numericValues.Add(numericValue);
            numericExports.Add(ShouldExportAsNumber(параметр_события, numericValue));
        }

        /// <summary>
        /// Keeps strings, numericValues and numericExports aligned with one entry per column. The
        /// Val column gets a placeholder, but its bytes are still skipped. With sizes [1, 2, 2] and
        /// Val at cell 1, cell 0 reads byte 0, bytes 1 and 2 are skipped, and cell 2 reads bytes 3
        /// and 4.
        /// </summary>
        private void Заполнить_строки_значениями_параметров_событий(int[] индексы_id_addr_val, ObservableCollection<string> strings, ObservableCollection<double> numericValues, byte[] Массив_байт, List<byte> Размеры, ObservableCollection<bool> numericExports)
        {
            if (Список_событий == null || индексы_id_addr_val == null || индексы_id_addr_val.Length < 3 || strings == null || Размеры == null)
                return;

            int индекс_массива = 0;

            for (int i = 1; i < Список_событий.Count; ++i)
            {
                if (i == индексы_id_addr_val[2] + 1)
                {
                    strings.Add("нет данных");
                    numericValues.Add(double.NaN);
                    numericExports.Add(false);
                    // Advancing the cursor past the Val bytes keeps every later column reading its
                    // own bytes.
                    индекс_массива += Размеры[i - 1];
                }
                else
                {
                    Добавить_строку_со_значением_параметра(ref индекс_массива, strings, numericValues, Массив_байт, Размеры[i - 1], Список_событий[i]?.Параметр_события, numericExports);

                    // The ID and address cells are never exported as numbers, and when they decode
                    // to a finite value their text is replaced with the invariant-culture number
                    // so they can be matched against UnitId and Адрес text later.
                    if (i == индексы_id_addr_val[0] + 1 || i == индексы_id_addr_val[1] + 1)
                    {
                        numericExports[i - 1] = false;
                        if (!double.IsNaN(numericValues[i - 1]) && !double.IsInfinity(numericValues[i - 1]))
                            strings[i - 1] = numericValues[i - 1].ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// With no ID column the current device is used; otherwise the first device with a Modbus
        /// configuration whose UnitId text equals the ID cell is chosen, or null if none matches.
        /// </summary>
        private Устройство Устройство_с_подходящим_ID(int индекс_id_addr_val, ObservableCollection<string> strings)
        {
            if (strings != null)
            {
                if (индекс_id_addr_val < 0)
                    return Текущее_устройство;
                else
                    return Данные.Устройства?.FirstOrDefault(устройство => устройство?.Connection != null && strings.Count > индекс_id_addr_val && устройство.Connection.Properties.ProtocolConfig.GetSelectedModel() is MViewer.Connection.Models.ModbusConfigModel modbusConfigModel && modbusConfigModel.UnitId.ToString() == strings[индекс_id_addr_val]);
            }

            return null;
        }

        /// <summary>
        /// Finds the device's first parameter whose Адрес string equals the address cell text; an
        /// out-of-range index or empty list gives null.
        /// </summary>
        private static Parameter Параметр_с_подходящим_адресом(Устройство устройство, int индекс_id_addr_val, ObservableCollection<string> strings)
        {
            ObservableCollection<Parameter> устройстов_параметры = устройство?.Параметры;

            if (устройстов_параметры == null || индекс_id_addr_val < 0 || устройстов_параметры.Count <= 0 || strings == null || strings.Count <= индекс_id_addr_val)
                return null;

            return устройстов_параметры.FirstOrDefault(параметр => параметр != null && параметр.Адрес == strings[индекс_id_addr_val]);
        }

        /// <summary>
        /// Sums the sizes of every column before the target to get its byte offset. With sizes [1,
        /// 2, 2] and target cell 2, the offset is 1 + 2 = 3.
        /// </summary>
        private int Индекс_параметра_в_массиве_байт(int индекс_id_addr_val, List<byte> Размеры)
        {
            if (Список_событий == null || Размеры == null)
                return -1;

            int Индекс_строки = 0;

            for (int i = 1; i < Список_событий.Count; i++)
            {
                if (i == индекс_id_addr_val + 1)
                    break;

                if (Размеры.Count > i - 1)
                    Индекс_строки += Размеры[i - 1];
            }

            return Индекс_строки;
        }

        /// <summary>
        /// Decodes the Val bytes with the parameter resolved from the device and address, not with
        /// the Val event's own parameter, so its format and scaling apply.
        /// </summary>
        private (string text, double numeric) Значение_параметра_журнала(int индекс_id_addr_val, List<byte> Размеры, byte[] Массив_байт, Parameter параметр)
        {
            if (Размеры == null || Массив_байт == null)
                return ("нет данных", double.NaN);

            int Индекс_строки = Индекс_параметра_в_массиве_байт(индекс_id_addr_val, Размеры);

            byte?[] Массив_с_одним_параметром = new byte?[Размеры[индекс_id_addr_val]];
            Array.Copy(Массив_байт.Select(a => (byte?)a).ToArray(), Индекс_строки, Массив_с_одним_параметром, 0, Размеры[индекс_id_addr_val]);

            return Данные.Главное_окно?.Получение_значения_из_массива(параметр, Массив_с_одним_параметром, true) ?? ("нет данных", double.NaN);
        }

        private ObservableCollection<string> Заполнить_столбцы_Устройство_параметр_значение(byte[] Массив_байт, List<byte> Размеры, ObservableCollection<string> strings, ObservableCollection<double> numericValues, int[] индексы_id_addr_val, ObservableCollection<bool> numericExports)
        {
            // Address and Val columns are required, but the ID column is optional; any missing
            // piece leaves the generic values from the first pass in place.
            if (strings == null || индексы_id_addr_val == null || индексы_id_addr_val.Length < 3 || индексы_id_addr_val[1] == -1 || индексы_id_addr_val[2] == -1 || Данные.Устройства == null || Данные.Устройства.Count <= 0) return strings;

            Устройство устройство = Устройство_с_подходящим_ID(индексы_id_addr_val[0], strings);
            if (устройство == null) return strings;

            Parameter параметр = Параметр_с_подходящим_адресом(устройство, индексы_id_addr_val[1], strings);
            if (параметр == null) return strings;

            // The device name replaces the ID text only when an ID column exists; the address cell
            // always becomes the parameter name.
            if (индексы_id_addr_val[0] >= 0)
                strings[индексы_id_addr_val[0]] = устройство.Название;
            strings[индексы_id_addr_val[1]] = параметр.Название;

            var (value_text, numericValue) = Значение_параметра_журнала(индексы_id_addr_val[2], Размеры, Массив_байт, параметр);
            strings[индексы_id_addr_val[2]] = value_text;
            numericValues[индексы_id_addr_val[2]] = numericValue;
            numericExports[индексы_id_addr_val[2]] = ShouldExportAsNumber(параметр, numericValue);

            return strings;
        }

        private (ObservableCollection<string> strings, ObservableCollection<double> numericValues, ObservableCollection<bool> numericExports) Байты_строки_в_строки_параметров(byte[] Массив_байт, List<byte> Размеры)
        {
            // Размеры must hold exactly one size per column, which is the event count minus one,
            // or no row is produced.
            if (Данные.Главное_окно == null || Список_событий == null || Список_событий.Count <= 1 || Размеры == null || Размеры.Count != Список_событий.Count - 1 || Массив_байт == null || Массив_байт.Length == 0)
                return (null, null, null);

            ObservableCollection<string> strings = [];
            ObservableCollection<double> numericValues = [];
            ObservableCollection<bool> numericExports = [];
            // A single-byte reply is treated as a Modbus error code, giving a two-cell error row
            // with empty numeric collections.
            if (Массив_байт.Length == 1)
                return (Ошибка_модбаса(strings, Массив_байт[0]), numericValues, numericExports);

            int[] Массив_инедксов_id_addr_val = Индексы_id_addr_val();
            Заполнить_строки_значениями_параметров_событий(Массив_инедксов_id_addr_val, strings, numericValues, Массив_байт, Размеры, numericExports);
            // Order matters: the overlay reads the ID and address text written by the first pass,
            // so swapping the calls would match devices against empty cells.
            return (Заполнить_столбцы_Устройство_параметр_значение(Массив_байт, Размеры, strings, numericValues, Массив_инедксов_id_addr_val, numericExports), numericValues, numericExports);
        }

        private (ObservableCollection<string> strings, ObservableCollection<double> numericValues, ObservableCollection<bool> numericExports) Получить_строку_журнала(uint Номер_записи, byte Количество_байт, List<byte> Размеры)
        {
            if (Текущее_устройство?.Connection == null) return (null, null, null);
            // Unit ID stays 0 unless the connection uses a Modbus configuration.
            byte id = 0;
            if (Текущее_устройство.Connection.Properties.ProtocolConfig.GetSelectedModel() is MViewer.Connection.Models.ModbusConfigModel modbusConfigModel)
                id = modbusConfigModel.UnitId;

            byte[] Массив_байт = Запрос_байт_строки(id, Номер_записи, Количество_байт, out byte? Код_модбаса);
            // A Modbus exception becomes the same two-cell error row as a single-byte reply, with
            // empty numeric collections.
            if (Код_модбаса != null)
                return (Ошибка_модбаса(new(), Код_модбаса.Value), new ObservableCollection<double>(), new ObservableCollection<bool>());

            return Байты_строки_в_строки_параметров(Массив_байт, Размеры);
        }

        /// <summary>
        /// Stops reading, logs a message for codes "5" and "6" or a generic one for other codes,
        /// and queues the message box on the UI dispatcher so this can be called from a worker
        /// thread.
        /// </summary>
        private void Ошибка_чтения_строк_журнала(string значение_модбас)
        {
            Чтение_журнала = false;
            string Сообщение;
            switch (значение_модбас)
            {
                case "5":
                    Сообщение = "Устройство приняло запрос чтения журнала, но ещё выполняет его (Modbus 05). Повторите чтение позже";
                    break;
                case "6":
                    Сообщение = "Устройство не может выполнить чтение журнала, т.к. занято другой операцией";
                    break;
                default:
                    Сообщение = "Устройство выдало ошибку Modbus " + значение_модбас;
                    break;
            }

            Logger.Warn(Сообщение, "Ошибка_чтения_строк_журнала");
            Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(Данные.DeviceLogWindow, Сообщение, "Журнал устройств", MessageBoxButton.OK, MessageBoxImage.Error)));
        }
    }
}
