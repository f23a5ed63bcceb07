/*
 * Part of the device-log view model that holds the device list, the log table rows and the chart
 * setup. It also keeps the log folder within size limits. The constructor creates the plot model
 * and filter suggestions, then runs Инициализация and wires a command that asks the main window
 * for device info on a background task. Проверить_максимальный_размер uses GetDirectorySize and
 * Свободное_место_на_диске and deletes files one at a time until both limits are met. Small
 * immutable nested types carry configuration read requests and their results.
 */
using MViewer.Base;
using MViewer.Core.Helpers;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using MViewer.Классы.Устройство;
using MViewer.DeviceLogs.Models;
using OxyPlot.Axes;
using MViewer.Классы.Приложение;
using System.Windows;
using System.Diagnostics.Contracts;
using OxyPlot;

namespace MViewer.DeviceLogs.ViewModels
{
    public partial class DeviceLogs_ViewModel : ViewModelBase
    {
        /// <summary>
        /// Getter-only, so bindings always see this same collection instance.
        /// </summary>
        public ObservableCollection<Классы.Устройство.Устройство> Devices { get; } = new ObservableCollection<Классы.Устройство.Устройство>();        
        
        private string configurationReadErrors = string.Empty;

        [NonSerialized]
        List<Классы.Журнал.Журнал_устройства.Класс_события> configurationBeforeRead = new List<Классы.Журнал.Журнал_устройства.Класс_события>();
        /// <summary>
        /// Fixed palette of fifteen hex colour strings.
        /// </summary>
        private List<string> цвета = new List<string>
        {
            "#1196be", // lightblue
            "#84bd00", // lightgreen
            "#ffd616", // yellow
            "#9f1f5c", //purple
            "#ef9020", //orange
            "#96cbb3", // 1
            "#efdf00", // 2
            "#00437d", // 3
            "#a51890", // 4
            "#e5352b", // 5
            "#0077c8", // 6
            "#009f4d", // 7
            "#e990ab", // 8
            "#949483", // 9
            "#f47b7b", // 10
        };

#nullable enable
        public Random рандом = new Random();
        /// <summary>
        /// Created non-null so callers can add to it without a null check.
        /// </summary>
        public List<Классы.Устройство.Читаемый_Записываемый_параметр> Считываемые_параметры_лога = new List<Классы.Устройство.Читаемый_Записываемый_параметр>();
#nullable disable

#nullable enable
        private bool showDeviceNameColumn = true;

        /// <summary>
        /// The axis is built before the null check, so when the plot model or its axes are null it
        /// is thrown away and no legend settings are applied.
        /// </summary>
        private void Инициализация_модели_графика()
        {
            DateTimeAxis временная_ось = Новая_временнАя_ось_модели();

            var axes = this._модель_графика_лога?.Axes;
            if (axes is null) return;

            // Legend settings are applied before the time axis is added.
            Установить_настройки_легенды_модели_графика();

            axes.Add(временная_ось);
        }
#nullable disable

        private Stopwatch Секундомер = new Stopwatch();
        private List<string> Заголовки_колонок_лога = new List<string>
        {
            "Дата",
            "Время",
            "Параметр",
            "Значение",
            "Событие"
        };

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even for an unchanged value.
        /// </summary>
        public int  Процент_парсинга
        {
            get => процент_парсинга;
            set
            {
                процент_парсинга = value;
                this.RaisePropertyChanged(nameof(Процент_парсинга));
            }
        }
        public DeviceLogs_ViewModel()
        {
            // The plot model and filter suggestions are assigned before Инициализация runs.
            Модель_графика_лога = new PlotModel();
            Подходящие_слова_фильтра = new ObservableCollection<string>();
            Инициализация();

            // The command gets a device and runs the request on a thread-pool task. The
            // null-conditional call does nothing when Главное_окно is null.
            RefreshDeviceVersion = ReactiveCommand.Create<Классы.Устройство.Устройство>(x =>
            {
                Task.Run(() => { Данные.Главное_окно?.Запрос_информации_устройства(x); });
            });
        }

        public ObservableCollection<Models.DeviceLog> Строки_таблицы
        {
            get
            {
                // Created lazily on first read; after the setter stores null, the next read makes
                // a fresh empty collection.
                if (_строки_таблицы == null)
                {
                    _строки_таблицы = new ObservableCollection<Models.DeviceLog>();
                }

                return _строки_таблицы;
            }
            set
            {
                _строки_таблицы = value;
            }
        }

        /// <summary>
        /// Static, so every instance shares this one list.
        /// </summary>
        public static List<string> Названия_параметров = new List<string>();


        /// <summary>
        /// Получаем размер папки с логами в байтах и путь к самому старому файлу
        /// </summary>
        private (long, string) GetDirectorySize()
        {
            // A missing or blank log directory gives (0, "").
            if (string.IsNullOrWhiteSpace(ProjectInformationHelper.MyLogsDirectory) || !Directory.Exists(ProjectInformationHelper.MyLogsDirectory))
                return (0, "");
            // Files are sorted by the text after the last backslash. The first one is returned as
            // the oldest, so age is judged by file name, not by timestamps.
            string[] files = Directory.GetFiles(ProjectInformationHelper.MyLogsDirectory, "*.*", SearchOption.AllDirectories).OrderBy(f => f?.Substring(f.LastIndexOf('\\') + 1)).ToArray();
            string oldest_file = "";
            long size = 0;
            if (files.Length > 0)
            {
                oldest_file = files[0];

                foreach (string name in files)
                {
                    // Files removed between listing and this check are skipped rather than
                    // throwing.
                    if (!string.IsNullOrWhiteSpace(name) && File.Exists(name))
                    {
                        FileInfo info = new FileInfo(name);
                        size += info.Length;
                    }
                }
            }
            return (size, oldest_file);
        }

        /// <summary>
        /// Получить кол-во свободного места на диске, где находится папка с логами
        /// </summary>
        private long Свободное_место_на_диске()
        {
            if (string.IsNullOrWhiteSpace(ProjectInformationHelper.MyLogsDirectory))
                return 0;

            // Remove(1) keeps only the first character, so "D:\Logs" becomes "D", which DriveInfo
            // takes as a drive letter.
            DriveInfo drive = new DriveInfo(ProjectInformationHelper.MyLogsDirectory.Remove(1));

            return drive.AvailableFreeSpace;
        }
        /// <summary>
        /// Удаляем старые логи при привышении максимально допустимого размера папки
        /// </summary>
        private void Проверить_максимальный_размер()
        {
            var размер_папки_и_самый_старый_файл = GetDirectorySize();

            // An empty oldest-file path means the folder has no files, which ends the recursion.
            if (!string.IsNullOrWhiteSpace(размер_папки_и_самый_старый_файл.Item2))
            {
                // Deleting stops only when the folder is under the maximum size and the free space
                // is also above the reserve.
                if (размер_папки_и_самый_старый_файл.Item1 < Макс_размер_папки_в_байтах && Свободное_место_на_диске() > Остаток_места_на_диске_в_байтах)
                    return;

                if (File.Exists(размер_папки_и_самый_старый_файл.Item2))
                    File.Delete(размер_папки_и_самый_старый_файл.Item2);

                // Each call recomputes the size after one deletion. Three files over the limit
                // lead to up to three deletions and three nested calls.
                Проверить_максимальный_размер();
            }
        }

        /// <summary>
        /// Удаление пустых папок и подпапок
        /// </summary>
        /// <param name="path"> Путь к папке</param>
        private void Удалить_пустые_папки(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                return;

            DirectoryInfo directory = new DirectoryInfo(path);

            // Counts are taken before recursing, so child folders deleted below do not change
            // them.
            int кол_во_папок = directory.GetDirectories().Length;
            int кол_во_файлов = directory.GetFiles().Length;

            if (кол_во_папок > 0)
            {
                // Children are handled first, so folders emptied at lower levels are gone before
                // this folder is checked.
                foreach (DirectoryInfo info in directory.GetDirectories())
                {
                    Удалить_пустые_папки(info?.FullName);
                }
            }
            // Any file directly inside keeps the folder.
            if (кол_во_файлов > 0)
                return;

            // Subfolders are counted again because recursion may have deleted them. For example, a
            // folder holding only an empty subfolder counts 1 at first and 0 here, so it is
            // deleted.
            if (directory.GetDirectories().Length + кол_во_файлов == 0)
                directory.Delete();
        }
        /// <summary>
        /// Обновления версий устройств
        /// </summary>
        public ICommand RefreshDeviceVersion { get; }

        private void bwr(Классы.Журнал.Журнал_устройства.Класс_события событие)
        {
            // Stores the event's index in Список_событий as text. IndexOf finds the first equal
            // item, and an event not in the list gets "-1".
            событие.Номер_строки = Список_событий.IndexOf(событие).ToString();
        }
        /// <summary>
        /// Instances come only from Успех or СоздатьОшибку. Success has an empty error string, and
        /// failure has an empty byte array instead of null.
        /// </summary>
        private sealed class Результат_формирования_конфигурации
        {
            private Результат_формирования_конфигурации(bool успешно, byte[] данные, string ошибка)
            {
                Успешно = успешно;
                Данные = данные;
                Ошибка = ошибка;
            }

            public bool Успешно { get; }

            public byte[] Данные { get; }

            public string Ошибка { get; }

            public static Результат_формирования_конфигурации Успех(byte[] данные)
            {
                return new Результат_формирования_конфигурации(true, данные, string.Empty);
            }

            public static Результат_формирования_конфигурации СоздатьОшибку(string ошибка)
            {
                return new Результат_формирования_конфигурации(false, Array.Empty<byte>(), ошибка);
            }
        }

        /// <summary>
        /// Immutable bundle of connection settings, journal address and element count for one read.
        /// </summary>
        private sealed class Запрос_чтения_конфигурации
        {
            public Запрос_чтения_конфигурации(ConnectionViewModel настройки, Адрес_журнала адрес, int количество_элементов)
            {
                Настройки = настройки;
                Адрес = адрес;
                Количество_элементов = количество_элементов;
            }

            public ConnectionViewModel Настройки { get; }

            public Адрес_журнала Адрес { get; }

            public int Количество_элементов { get; }
        }

        /// <summary>
        /// Immutable result with the number of elements read, the expected count and two byte
        /// arrays.
        /// </summary>
        private sealed class Результат_чтения_конфигурации
        {
            public Результат_чтения_конфигурации(int считано_элементов, int количество_элементов, byte[] первая_часть, byte[] вторая_часть)
            {
                Считано_элементов = считано_элементов;
                Количество_элементов = количество_элементов;
                Первая_часть = первая_часть;
                Вторая_часть = вторая_часть;
            }

            public int Считано_элементов { get; }

            public int Количество_элементов { get; }

            public byte[] Первая_часть { get; }

            public byte[] Вторая_часть { get; }
        }
    }
}
