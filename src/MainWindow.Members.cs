using System.Collections.ObjectModel;
using System.Windows.Media;
using MViewer.SignalGenerator.Services;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;

namespace MViewer
{
    /// <summary>
    /// State of the main window that its parts share: set in one part, read in others.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>The parameter table's name column: it can't be hidden, and it is what a row shows.</summary>
        private const string Нескрываемый_столбец = "Название";

        /// <summary>
        /// Read and write cycles pause this many milliseconds between passes, and a report lists at
        /// most this many failed parameters.
        /// </summary>
        private const int MaxReportedFailures = 10;

        /// <summary>Value text of a Modbus custom-function error (CommunicationErrorFormatter: "Mb").</summary>
        private const string typeErrorModBus = "Mb";

        /// <summary>Address of the MViewer server; the connect request goes to its "connect".</summary>
        private const string Путь_сервера_MViewer = "https://server.example/api/v1/viewer/";

        /// <summary>
        /// Graph updates wait while this worker is busy; it is the main window's and idle unless
        /// something is run on it.
        /// </summary>
        public BackgroundWorker Поток_конструктора { get; } = new BackgroundWorker();

        private SolidColorBrush Белый_цвет;

        /// <summary>Project to open once the window has loaded (command line or last project).</summary>
        private string Название_открываемого_проекта;

        private bool _идёт_открытие_проекта;

        private System.Timers.Timer Таймер_сохранение_проекта;
        private System.Timers.Timer Таймер_Клиент;

        /// <summary>Why the last single-parameter write failed; null after a successful one.</summary>
        private static string _parameterWriteError;

        /// <summary>Longest journal line of the last device asked (bytes), as text.</summary>
        internal static string maxDeviceConfigurationStringSize;

        private static XmlSerializer _сериализатор_проекта;

        internal Переименовать_группу Окно_переименовать;
        private Добавить_группу Новая_группа;

        private SignalGenerator.Views.SignalGeneratorWindow Окно_генератор_сигналов;
        private SignalScheduler _signalGeneratorScheduler;
        private SignalValidationService _signalGeneratorValidation;
        private ObservableCollection<Устройство> _signalGeneratorDevicesCollection;

        private static string DescribeWriteError(Exception ex) =>
            ex == null ? "Ошибка записи" : (ex.InnerException ?? ex).Message;

        /// <summary>
        /// Devices the device journal is refreshed for: the selected device, or every device when
        /// the project menu (or nothing) is selected.
        /// </summary>
        private bool Устройство_для_журнала(Устройство устройство) =>
            Выделенное_устройство == null || Выделенное_устройство == Данные.Меню_проекта ||
            ReferenceEquals(устройство, Выделенное_устройство);
    }
}
