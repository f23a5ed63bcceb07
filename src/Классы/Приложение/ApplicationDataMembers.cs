/*
 * Holds application-wide state in one static class: open windows, view models, the current device,
 * control and cursor, device and parameter lists, and plain flags that other code reads and writes
 * directly without locking. The only synchronized state is a counter for device-map reading:
 * Приостановить_обмен_для_чтения_карты increments it and returns a disposable that decrements it,
 * and Обмен_приостановлен combines that counter with the device-information request flag. The
 * class also supplies fresh option lists for display bases and data formats, a WherePrevious
 * extension over sequences, and the shared update-info object.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;

namespace MViewer.Классы.Приложение
{
    /// <summary>
    ///  Исполняемые пользователем данные приложения
    /// </summary>
    public static class Данные
    {
        public static bool Идёт_запись;
        public static bool Идёт_чтение;
        public static Guid IdПриложения;
        public static bool Выбран_exe_пульта;
        public static MainWindow Главное_окно;
        public static object Окно_загрузчик;
        public static bool Нажата_клавиша_Enter;
        public static bool Обновление_параметров;
        public static Конфигуратор_лога Окно_лог;
        public static DeviceLogWindow DeviceLogWindow;
        public static MViewer.MrpJournal.Views.MrpJournalWindow MrpJournalWindow;
        public static Обновление Окно_обновление;
        public static MViewer.Классы.Сервер.Класс_клиента Данные_клиента;
        public static MViewer.Классы.Сохраняемые_данные.Класс_файла Данные_для_пульта;
        public static MViewer.Классы.Сохраняемые_данные.Сохранение Сохраняемые_данные;
        public static Позиция_курсора Текущий_курсор;
        public static MViewer.Классы.Пульт.Класс_контрола Текущий_контрол;
        public static MViewer.Классы.Журнал.Лог_MViewer.Класс_календаря Календарь_лога;
        public static int Индекс_обновляемого_устройства;
        public static MViewer.Классы.Устройство.Устройство Меню_проекта;
        public static bool Запрос_информации_об_устройстве;
        /// <summary>
        /// Count of outstanding device-map read suspensions. It is changed only through Interlocked
        /// and read with Thread.VolatileRead, so overlapping suspensions from several threads nest
        /// rather than overwrite each other.
        /// </summary>
        private static int _чтение_карты_устройства;
        public static List<int> Индексы_удаляемых_устройств;
        public static Карта_сети_ViewModel Модель_карты_сети;
        public static Обновление_ViewModel Модель_обновления;
        public static Конфигуратор_лога_ViewModel Модель_лога;
        public static MViewer.DeviceLogs.ViewModels.DeviceLogs_ViewModel DeviceLog_VM;
        public static MViewer.Классы.Устройство.Устройство Текущее_устройство;
        public static MViewer.Редактор_кода Окно_редактор_кода;
        public static object Окно_проект_загрузчика;
        public static Редактор_кода_ViewModel Модель_редактора_кода;
        public static Личный_кабинет_ViewModel Модель_личного_кабинета;
        public static MViewer.Классы.Пульт.Класс_выделенной_области Выделенная_область_пульта;
        public static List<MViewer.Классы.Сервер.Шаблон_устройства_для_сервера> Шаблоны_для_сервера;
        public static List<MViewer.Классы.Устройство.Читаемый_Записываемый_параметр> Считываемые_параметры;
        public static List<MViewer.Классы.Устройство.Читаемый_Записываемый_параметр> Записываемые_параметры;

        /// <summary>
        /// True while at least one suspension is still undisposed. For example, two overlapping
        /// calls raise the counter to 2, and it stays true until both disposables are disposed.
        /// </summary>
        public static bool Чтение_карты_устройства => Thread.VolatileRead(ref _чтение_карты_устройства) > 0;
        /// <summary>
        /// Exchange counts as paused if a device-information request is flagged or a map read is in
        /// progress.
        /// </summary>
        public static bool Обмен_приостановлен => Запрос_информации_об_устройстве ||
                                                  Чтение_карты_устройства;

        /// <summary>
        /// Callers should wrap the map read in a using block so the counter is restored even when
        /// the read throws. A handle that is never disposed leaves the exchange paused.
        /// </summary>
        public static IDisposable Приостановить_обмен_для_чтения_карты()
        {
            Interlocked.Increment(ref _чтение_карты_устройства);

            // Rx's Disposable.Create runs its action only once, so disposing the same handle twice
            // decrements only once.
            return Disposable.Create(() => Interlocked.Decrement(ref _чтение_карты_устройства));
        }

        /// <summary>
        /// There is no initializer, so this is null until assigned; Состояние checks for null
        /// before binding column widths to it.
        /// </summary>
        public static Размер Размеры_элементов { get; set; }
        public static MViewer.Классы.График.Класс_графика Данные_графика { get; set; }
        public static Состояние Состояние_приложения { get; set; }
        public static MViewer.Классы.Устройство.Личное_меню.Добавление_группы_в_личное_меню Группа_личного_меню { get; set; }
        /// <summary>
        /// Also null until assigned, unlike Устройства below, which starts as an empty collection.
        /// </summary>
        public static ObservableCollection<MViewer.Классы.Пульт.Класс_контрола> Контролы_пульта { get; set; }
        public static ObservableCollection<MViewer.Классы.Устройство.Устройство> Устройства { get; set; } = new ObservableCollection<MViewer.Классы.Устройство.Устройство>();
        public static MViewer.Классы.Устройство.Параметр.Класс_Комбо Пути_хэдера { get; set; } = new MViewer.Классы.Устройство.Параметр.Класс_Комбо();

        /// <summary>
        /// Each get builds a new collection, so two reads never return the same instance and
        /// changes to one do not reach the next.
        /// </summary>
        public static ObservableCollection<string> Список_видов
        {
            get
            {
                ObservableCollection<string> список = new ObservableCollection<string>();

                список.Add("DEC");
                список.Add("HEX");
                список.Add("BIN");
                return список;
            }
        }

        /// <summary>
        /// Also rebuilt on every get, with the same 48 entries in a fixed order.
        /// </summary>
        public static ObservableCollection<string> Форматы
        {
            get
            {
                ObservableCollection<string> список = new ObservableCollection<string>();

                список.Add("UINT16");
                список.Add("INT16");
                список.Add("UINT32");
                список.Add("INT32");
                список.Add("FLOAT");
                список.Add("IP");
                список.Add("MAC");
                список.Add("IQ1");
                список.Add("IQ2");
                список.Add("IQ3");
                список.Add("IQ4");
                список.Add("IQ5");
                список.Add("IQ6");
                список.Add("IQ7");
                список.Add("IQ8");
                список.Add("IQ9");
                список.Add("IQ10");
                список.Add("IQ11");
                список.Add("IQ12");
                список.Add("IQ13");
                список.Add("IQ14");
                список.Add("IQ15");
                список.Add("IQ16");
                список.Add("IQ17");
                список.Add("IQ18");
                список.Add("IQ19");
                список.Add("IQ20");
                список.Add("IQ21");
                список.Add("IQ22");
                список.Add("IQ23");
                список.Add("IQ24");
                список.Add("IQ25");
                список.Add("IQ26");
                список.Add("IQ27");
                список.Add("IQ28");
                список.Add("IQ29");
                список.Add("IQ30");
                список.Add("DATE");
                список.Add("TIME");
                список.Add("UNION");
                список.Add("STR");
                список.Add("STRING");
                список.Add("CHAR_ARRAY");
                список.Add("UINT16_ARRAY");
                список.Add("INT16_ARRAY");
                список.Add("FLOAT_ARRAY");
                список.Add("UINT32_ARRAY");
                список.Add("INT32_ARRAY");
                return список;
            }
        }

        
        /// <summary>
        /// Yields the first element unconditionally, then each later element for which
        /// predicate(previous source element, element) is true. The comparison is against the
        /// immediately preceding source element, not the last one yielded. Example with (prev,
        /// next) =&gt; next &gt; prev over [1, 3, 2, 5]: 1 is yielded, (1,3) passes so 3 is
        /// yielded, (3,2) fails, and (2,5) passes so 5 is yielded, giving [1, 3, 5]. The source is
        /// enumerated several times (Any, First, Zip, Skip), so it must produce the same sequence
        /// each time.
        /// </summary>
        public static IEnumerable<T> WherePrevious<T>(this IEnumerable<T> collection, Func<T, T, bool> predicate)
        {
            // Because this is an iterator, these argument checks run on the first MoveNext, not
            // when WherePrevious is called.
            if (collection == null) throw new ArgumentNullException("collection");
            if (predicate == null) throw new ArgumentNullException("predicate");
            // An empty source yields nothing, which also keeps First from throwing.
            if (!collection.Any())
                yield break;
            yield return collection.First();
            var selected = from zip in collection
                        .Zip(collection.Skip(1), (previous, item) => new { previous, item })
                        where predicate(zip.previous, zip.item)
                        select zip.item;
            foreach (var item in selected) yield return item;
        }
        
        /// <summary>
        /// Created once when the class is initialized, holding the current numeric version; the
        /// other update fields keep their default values here.
        /// </summary>
        public static Класс_обновления Обновление_программы = new Класс_обновления()
        {
            Текущая_версия = Core.Helpers.ProjectInformationHelper.CurrentNumericVersion
        };
    }
}
