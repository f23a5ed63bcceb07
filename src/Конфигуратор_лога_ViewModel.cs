/*
 * Backs the log window as a WPF view model. It records logged device parameters while recording is
 * on, loads daily log databases (plain .db or zipped) for a chosen date range into a table, and
 * drives the chart, calendar marks, text search and export to .xls or .db. Filter text using
 * #Параметр#, #Число#, #Строка# and #Событие# placeholders is rewritten into a C# lambda, compiled
 * with Roslyn scripting, and applied to the rows of each file. One BackgroundWorker scans the
 * chosen folder's files to mark calendar dates; its completion loads the selected date's files
 * into Новые_строки_таблицы, copies them into Строки_таблицы and rebuilds chart buttons and
 * annotations from them. A second worker exports the table, and Работа_с_файлами zips older files,
 * sets the overflow flag and deletes archives while the size limits are exceeded.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using EFCore.BulkExtensions;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using MViewer.Core.Helpers;
using MViewer.LogService;
using MViewer.Properties;
using MViewer.Классы.График;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NuGet.Packaging;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using Annotation = OxyPlot.Annotations.Annotation;
using Axis = OxyPlot.Axes.Axis;
using DateTimeAxis = OxyPlot.Axes.DateTimeAxis;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using LineAnnotation = OxyPlot.Annotations.LineAnnotation;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;
using LineStyle = OxyPlot.LineStyle;
using Timer = System.Timers.Timer;

#endregion

namespace MViewer;

[Serializable]
public partial class Конфигуратор_лога_ViewModel : INotifyPropertyChanged
{
    #region Переменные

    #region Свойства
    
    /// <summary>
    /// Labels offered in the export-type list. Only the second one changes behaviour: it selects
    /// the layout with one column per parameter in Цикл_экспорта_листов_лога.
    /// </summary>
    private const string _tableExportType_1 = "Стандартный вывод";
    private const string _tableExportType_2 = "Параметры по времени";

    /// <summary>
    /// Backing list exposed read-only through TableExportTypes. It holds the two labels in display
    /// order.
    /// </summary>
    readonly ObservableCollection<string> _tableExportType = new()
    {
        _tableExportType_1,
        _tableExportType_2
    };

    /// <summary>
    /// Compared with _tableExportType_2 at export time. Any other value, null included, gives the
    /// standard five-column layout.
    /// </summary>
    private string _currentTableExportType;

    /// <summary>
    /// Debounce timer for highlighting. Each edit of Документ_фильтра restarts it, and its single
    /// tick recolours parameter names in the filter editor.
    /// </summary>
    System.Windows.Threading.DispatcherTimer Таймер_фильтра;
    List<string> цвета;
    /// <summary>
    /// Lambda source that Roslyn compiles. Дополнить_фильтр_для_лямбды builds it from
    /// Текст_фильтра, and Лямбда_фильтра evaluates it.
    /// </summary>
    string _cкрытый_текст_фильтра;
    Класс_Комбо список_устройств;
    /// <summary>
    /// Start moment of the current recording. Both the 5 ms dispatcher timer and the stop branch of
    /// Лог_активен subtract it from DateTime.Now to get the duration text.
    /// </summary>
    DateTime _startDateTime;
    System.Windows.Threading.DispatcherTimer _timer;
    /// <summary>
    /// Compiled filter predicate applied to the rows read from each log database. Null means no
    /// filter, so every row of an in-range file is taken.
    /// </summary>
    Func<Строка_лога, bool> Лямбда;
    List<Класс_линии_графика> Линии_графика;
    ObservableCollection<OxyPlot.Wpf.LineAnnotation> Аннотации_графика;
    /// <summary>
    /// Paths of the .db and .zip files found by Обзор_логов. The calendar date scan and the
    /// per-date loading both read this array.
    /// </summary>
    string[] имена_файлов;
    /// <summary>
    /// Worker that scans every file in имена_файлов to mark calendar dates. Its completion handler
    /// then loads the selected date into the table.
    /// </summary>
    BackgroundWorker Поток_парсера;
    /// <summary>
    /// Worker that writes Строки_таблицы to Путь_к_файлу in the format held by Формат_лога.
    /// </summary>
    BackgroundWorker Поток_сохранения_лога;
    /// <summary>
    /// Export target chosen in the save dialog. It is set on the UI thread before the save worker
    /// starts, and that worker reads it.
    /// </summary>
    string Путь_к_файлу;
    string _открытая_папка_логов;
    List<string> Заголовки_колонок_лога;
    /// <summary>
    /// System.Timers.Timer, so Elapsed runs on a thread-pool thread rather than on the dispatcher.
    /// Each interval it requests a read of the logged parameters.
    /// </summary>
    Timer Таймер_лога;
    public Random рандом;
    /// <summary>
    /// List handed to the reading code. Each timer tick reassigns it to a freshly built
    /// _считываемые_параметры_лога.
    /// </summary>
    public List<Читаемый_Записываемый_параметр> Считываемые_параметры_лога;
    List<Читаемый_Записываемый_параметр> _считываемые_параметры_лога;
    /// <summary>
    /// Byte equivalents of the gigabyte settings below. Their setters keep them in sync, and the
    /// size checks compare them with directory and disk sizes.
    /// </summary>
    double Макс_размер_папки_в_байтах;
    double Остаток_места_на_диске_в_байтах;
    double Остаток_места_лога_в_байтах;
    ObservableCollection<Строка_лога> _строки_таблицы;

    [XmlIgnore]
    public string CurrentTableExportType
    {
        get => _currentTableExportType;
        set
        {
            _currentTableExportType = value;
            NotifyPropertyChanged(nameof(CurrentTableExportType));
        }
    }

    [XmlIgnore]
    public ObservableCollection<string> TableExportTypes =>
        _tableExportType;

    /// <summary>
    /// Saved filters shown in the list. Сохранить_фильтр appends to it and the Delete-key command
    /// removes the selected entry. It stays null if the instance is built while a project is
    /// opening or saving.
    /// </summary>
    public ObservableCollection<Класс_фильтра_лога> Список_фильтров { get; set; }
    
    /// <summary>
    /// Лист с новыми строками таблицы
    /// </summary>
    public List<Строка_лога> Новые_строки_таблицы { get; set; }

    /// <summary>
    /// Коллекция строк таблицы фильтра
    /// </summary>
    public ObservableCollection<Строка_лога> Строки_таблицы
    {
        get
        {
            // Created on first read, so callers get a collection even before any load has run.
            _строки_таблицы ??= new ObservableCollection<Строка_лога>();
            return _строки_таблицы;
        }
        set => _строки_таблицы = value;
    }

    /// <summary>
    /// Коллекция кнопок графика
    /// </summary>
    public ObservableCollection<Класс_элемента_лога> Кнопки_графика_лога { get; set; }

    bool лог_по_изменению_пользователем;
    /// <summary>
    /// Логировать по изменению параметра пользователем
    /// </summary>
    public bool Лог_по_изменению_пользователем
    {
        get => лог_по_изменению_пользователем;
        set
        {
            лог_по_изменению_пользователем = value;
            // Logging on user change takes effect only while recording is on. Лог_активен
            // recomputes the same conjunction when recording toggles.
            Логирование_изменений = лог_по_изменению_пользователем && лог_активен;
            NotifyPropertyChanged(nameof(Лог_по_изменению_пользователем));
        }
    }

    bool лог_по_времени;
    /// <summary>
    /// Логировать по таймеру
    /// </summary>
    public bool Лог_по_времени
    {
        get => лог_по_времени;
        set
        {
            лог_по_времени = value;
            // Assigning Логирование_по_таймеру starts or stops Таймер_лога, so the timer runs only
            // when both this flag and лог_активен are true.
            Логирование_по_таймеру = лог_по_времени && лог_активен;
            NotifyPropertyChanged(nameof(Лог_по_времени));
        }
    }

    int процент_парсинга;
    /// <summary>
    /// Выполенный процент парсинга текущего файла лога
    /// </summary>
    public int Процент_парсинга
    {
        get => процент_парсинга;
        set
        {
            // Written from the parser and save workers as well as from the UI thread. The bound
            // progress display follows it through PropertyChanged.
            процент_парсинга = value;
            NotifyPropertyChanged(nameof(Процент_парсинга));
        }
    }

    Класс_события предыдущее_событие;
    /// <summary>
    /// Предыдущее событие устройства для подстановки в заголовок строки лога
    /// </summary>
    public Класс_события Предыдущее_событие
    {
        get => предыдущее_событие;
        set
        {
            предыдущее_событие = value;
            NotifyPropertyChanged(nameof(Предыдущее_событие));
        }
    }

    string документ_фильтра;
    /// <summary>
    /// Текст фильтра
    /// </summary>
    public string Документ_фильтра
    {
        get => документ_фильтра;
        set
        {
            // Null is ignored: the stored text stays and the highlight timer is not restarted.
            if (value == null)
                return;
            документ_фильтра = value;
            NotifyPropertyChanged(nameof(Документ_фильтра));
            // Each edit restarts the 200 ms debounce, so recolouring happens once typing pauses
            // rather than on every keystroke.
            Перезапуск_таймера_фильтра();
        }
    }

    /// <summary>
    /// Excluded from both serializers because a TextPointer belongs to a live FlowDocument.
    /// </summary>
    [NonSerialized]
    [XmlIgnore]
    TextPointer позиция_каретки_фильтра;
    /// <summary>
    /// Позиция каретки текста фильтра
    /// </summary>
    [XmlIgnore]
    public TextPointer Позиция_каретки_фильтра
    {
        get => позиция_каретки_фильтра;
        set
        {
            позиция_каретки_фильтра = value;
            // Popup offsets are recomputed from the new caret before the change is announced, so
            // bindings read offsets that match the caret.
            Задать_местоположение_подсказки_фильтра();
            NotifyPropertyChanged(nameof(Позиция_каретки_фильтра));
        }
    }

    string _readAllStringButtonTitle;
    public string ReadAllStringButtonTitle
    {
        get => _readAllStringButtonTitle;
        set
        {
            _readAllStringButtonTitle = value;
            NotifyPropertyChanged(nameof(ReadAllStringButtonTitle));
        }
    }

    string _logTimerString;
    [XmlIgnore]
    public string LogTimerString
    {
        // The getter builds the label from the recording state. While recording it reads, for
        // example, "Запись идет: 00:01:05"; after a stop it shows the length of the last
        // recording.
        get => (лог_активен == true ? "Запись идет: " : "Длительность последней записи: ")+_logTimerString;
        set
        {
            _logTimerString = value;
            NotifyPropertyChanged(nameof(LogTimerString));           
        }
    }

    double смещение_подсказки_по_горизонтали;
    /// <summary>
    /// Смещение подсказки по горизонтали по отношению к каретке
    /// </summary>
    public double Смещение_подсказки_по_горизонтали
    {
        get => смещение_подсказки_по_горизонтали;
        set
        {
            смещение_подсказки_по_горизонтали = value;
            NotifyPropertyChanged(nameof(Смещение_подсказки_по_горизонтали));
        }
    }

    double смещение_подсказки_по_вертикали;
    /// <summary>
    /// Смещение подсказки по вертикали по отношению к каретке
    /// </summary>
    public double Смещение_подсказки_по_вертикали
    {
        get => смещение_подсказки_по_вертикали;
        set
        {
            смещение_подсказки_по_вертикали = value;
            NotifyPropertyChanged(nameof(Смещение_подсказки_по_вертикали));
        }
    }

    string текст_фильтра_до_каретки;
    /// <summary>
    /// Текст фильтра с начала до места нахождения каретки
    /// </summary>
    public string Текст_фильтра_до_каретки
    {
        get => текст_фильтра_до_каретки;
        set
        {
            if (value == null)
                return;

            // Line breaks are removed with MainWindow.Строка_без_переносов before the suggestions
            // are recomputed from this text.
            текст_фильтра_до_каретки = MainWindow.Строка_без_переносов(value);
            Обработать_текст_фильтра();
            NotifyPropertyChanged(nameof(Текст_фильтра_до_каретки));
        }
    }

    Строка_лога текущая_строка_таблицы_фильтра;
    /// <summary>
    /// Выбранная (текущая) строка таблицы фильтра
    /// </summary>
    public Строка_лога Текущая_строка_таблицы_фильтра
    {
        get => текущая_строка_таблицы_фильтра;
        set
        {
            // Assigning the same row returns early, so repeated assignments do not scroll the grid
            // again.
            if (текущая_строка_таблицы_фильтра == value)
                return;

            текущая_строка_таблицы_фильтра = value;
            NotifyPropertyChanged(nameof(Текущая_строка_таблицы_фильтра));

            if (текущая_строка_таблицы_фильтра == null)
                return;

            // The window or its grid may be absent, in which case only the property changes.
            // Scroll failures are logged, not rethrown.
            DataGrid Таблица_фильтра = Данные.Окно_лог?.Таблица_фильтра;
            if (Таблица_фильтра == null)
                return;

            try
            {
                Таблица_фильтра.ScrollIntoView(текущая_строка_таблицы_фильтра);
            }
            catch (Exception e)
            {
                Logger.Error($"Не удалось переместить скролл в таблице фильтра. Ошибка: {e}");
            }
        }
    }

    /// <summary>
    /// True only while the Текущий_фильтр_списка setter rewrites the editor. During that window,
    /// Текст_фильтра copies each value it receives into the selected filter's Содержание.
    /// </summary>
    bool _выбор_текущего_фильтра;
    Класс_фильтра_лога текущий_фильтр_списка;
    /// <summary>
    /// Фильтр, выбранный в списке
    /// </summary>
    public Класс_фильтра_лога Текущий_фильтр_списка
    {
        get => текущий_фильтр_списка;
        set
        {
            // The flag is raised before the editor is cleared and refilled and lowered afterwards.
            // As a result, only Текст_фильтра assignments made during this refill write back into
            // the selected filter.
            _выбор_текущего_фильтра = true;
            текущий_фильтр_списка = value;
            Xceed.Wpf.Toolkit.RichTextBox фильтр = Данные.Окно_лог?.Текст_фильтра;
            if (фильтр != null)
            {
                фильтр.Clear();
                фильтр.AppendText(текущий_фильтр_списка?.Содержание);
            }
            _выбор_текущего_фильтра = false;
            NotifyPropertyChanged(nameof(Текущий_фильтр_списка));
        }
    }

    string текст_фильтра;
    /// <summary>
    /// Текст фильтра
    /// </summary>
    public string Текст_фильтра
    {
        get => текст_фильтра;
        set
        {
            if (value == null)
                return;

            текст_фильтра = MainWindow.Строка_без_переносов(value);

            // Write-back into the saved filter happens only during a list selection, so ordinary
            // typing does not change the saved entry.
            if (_выбор_текущего_фильтра == true && Текущий_фильтр_списка != null)
                Текущий_фильтр_списка.Содержание = текст_фильтра;

            NotifyPropertyChanged(nameof(Текст_фильтра));
        }
    }

    uint номер_первой_записи;
    /// <summary>
    /// Номер первой записи
    /// </summary>
    public uint Номер_первой_записи
    {
        get => номер_первой_записи;
        set
        {
            номер_первой_записи = value;
            NotifyPropertyChanged(nameof(Номер_первой_записи));
        }
    }

    uint номер_второй_записи;
    /// <summary>
    /// Номер второй записи
    /// </summary>
    public uint Номер_второй_записи
    {
        get => номер_второй_записи;
        set
        {
            номер_второй_записи = value;
            NotifyPropertyChanged(nameof(Номер_второй_записи));
        }
    }

    bool отображение_арифмет_операторов;
    /// <summary>
    /// Отображать арифметические операторы в подсказке фильтра
    /// </summary>
    public bool Отображение_арифмет_операторов
    {
        get => отображение_арифмет_операторов;
        set
        {
            отображение_арифмет_операторов = value;

            // Opening one hint panel closes the others through
            // Сбросить_отображение_опреаторов_кроме. Setting false touches nothing else, so that
            // reset does not call back into itself. The six setters below follow the same rule.
            if (value == true)
                Сбросить_отображение_опреаторов_кроме(Операторы.Арифметические);

            NotifyPropertyChanged(nameof(Отображение_арифмет_операторов));
        }
    }

    bool отображение_подсказок_фильтра;
    /// <summary>
    /// Отображение подсказок фильтра
    /// </summary>
    public bool Отображение_подсказок_фильтра
    {
        get => отображение_подсказок_фильтра;
        set
        {
            отображение_подсказок_фильтра = value;
            NotifyPropertyChanged(nameof(Отображение_подсказок_фильтра));
        }
    }

    bool отображение_операторов_сравнения;
    /// <summary>
    /// Отображать операторы сравнения в подсказке фильтра
    /// </summary>
    public bool Отображение_операторов_сравнения
    {
        get => отображение_операторов_сравнения;
        set
        {
            отображение_операторов_сравнения = value;

            if (value == true)
                Сбросить_отображение_опреаторов_кроме(Операторы.Сравнения);

            NotifyPropertyChanged(nameof(Отображение_операторов_сравнения));
        }
    }

    bool отображение_логич_операторов;
    /// <summary>
    /// Отображать логические операторы в подсказке фильтра
    /// </summary>
    public bool Отображение_логич_операторов
    {
        get => отображение_логич_операторов;
        set
        {
            отображение_логич_операторов = value;

            if (value == true)
                Сбросить_отображение_опреаторов_кроме(Операторы.Логические);

            NotifyPropertyChanged(nameof(Отображение_логич_операторов));
        }
    }

    bool отображение_побит_операторов;
    /// <summary>
    /// Отображать битовые операторы в подсказке фильтра
    /// </summary>
    public bool Отображение_побит_операторов
    {
        get => отображение_побит_операторов;
        set
        {
            отображение_побит_операторов = value;

            if (value == true)
                Сбросить_отображение_опреаторов_кроме(Операторы.Побитовые);

            NotifyPropertyChanged(nameof(Отображение_побит_операторов));
        }
    }

    bool отображение_событий;
    /// <summary>
    /// Отображать события в подсказке фильтра
    /// </summary>
    public bool Отображение_событий
    {
        get => отображение_событий;
        set
        {
            отображение_событий = value;

            if (value == true)
                Сбросить_отображение_опреаторов_кроме(Операторы.События);

            NotifyPropertyChanged(nameof(Отображение_событий));
        }
    }

    bool отображение_значений;
    /// <summary>
    /// Отображать значения в подсказке фильтра
    /// </summary>
    public bool Отображение_значений
    {
        get => отображение_значений;
        set
        {
            отображение_значений = value;

            if (value == true)
                Сбросить_отображение_опреаторов_кроме(Операторы.Значения);

            NotifyPropertyChanged(nameof(Отображение_значений));
        }
    }

    bool отображение_синтаксиса;
    /// <summary>
    /// Отображать синтаксис в подсказке фильтра
    /// </summary>
    public bool Отображение_синтаксиса
    {
        get => отображение_синтаксиса;
        set
        {
            отображение_синтаксиса = value;

            if (value == true)
                Сбросить_отображение_опреаторов_кроме(Операторы.Синтаксис);

            NotifyPropertyChanged(nameof(Отображение_синтаксиса));
        }
    }

    string текст_поиска_таблицы;
    /// <summary>
    /// Текст, введённый в поиск в таблице
    /// </summary>
    public string Текст_поиска_таблицы
    {
        get => текст_поиска_таблицы;
        set
        {
            текст_поиска_таблицы = value;
            Определить_подходящую_строку_и_столбец_по_тексту_поиска_таблицы();
            NotifyPropertyChanged(nameof(Текст_поиска_таблицы));
        }
    }

    /// <summary>
    /// Текст-пояснение, как работает синтаксис
    /// </summary>
    public string Текст_пояснения_синтаксиса =>
        @"
  Синтаксис фильтра - лямбда-выражение без употребления  
  лямбда-оператора (им всегда выступает строка журнала).  

  Вместо лямбда-опрератора употребляются напрямую его свойства (свойства строки):  
    * Параметр (название параметра);
    * Значение (числовое или текстовое);
    * Событие.

  Примеры:

  1. Выбрать строки, в которых значение параметра ""Скорость"" равно 10:  
     #Параметр# == ""Скорость"" && #Число# == 10

  2. Выбрать строки, в которых значение параметра ""Статус"" содержит слово ""успешно"":  
     #Параметр# == ""Статус"" && #Строка#.Contains(""успешно"")  

  3. Выбрать строки, в которых произошло событие ""Редактирование""  
     (т.е. параметр был изменён пользователем):
     #Событие# == ""Редактирование""

  4. Выбрать строки, в которых значение параметра ""Ток"" больше 2,  
     или в которых значение параметра ""Напряжение"" меньше 50:
     (#Параметр# == ""Ток"" && #Число# > 2) || (#Параметр# == ""Напряжение"" && #Число# < 50)  

  5. Выбрать строки, в которых значение параметра ""Статус"" содержит слово ""авария"":  
     или в которых произошло событие ""Авария""
     (#Параметр# == ""Статус"" && #Строка#.Contains(""авария"")) || (#Событие# == ""Авария"")  

  6. Выбрать строки, в которых значение параметра ""Скорость"" было изменено пользователем:  
     #Параметр# == ""Скорость"" && #Событие# == ""Редактирование""  

";

    ObservableCollection<Класс_события> список_событий;
    /// <summary>
    /// Состояние устройства в момент времени
    /// </summary>
    [XmlIgnore]
    public ObservableCollection<Класс_события> Список_событий
    {
        get => список_событий;
        set
        {
            список_событий = value;
            NotifyPropertyChanged(nameof(Список_событий));
        }
    }

    bool прогресс_активен;
    /// <summary>
    /// Активность прогресса
    /// </summary>
    public bool Прогресс_активен
    {
        get => прогресс_активен;
        set
        {
            // Activating progress first resets the value to 0, which also resets Процент to "0%".
            if (value == true)
                Прогресс = 0;
            
            прогресс_активен = value;
            NotifyPropertyChanged(nameof(Прогресс_активен));
        }
    }

    double прогресс;
    /// <summary>
    /// Прогресс процессов
    /// </summary>
    public double Прогресс
    {
        get => прогресс;
        set
        {
            прогресс = value;
            // The percent text follows the number formatted for the current culture; for example,
            // 42.5 becomes "42.5%" or "42,5%".
            Процент = прогресс.ToString() + "%";
            NotifyPropertyChanged(nameof(Прогресс));
        }
    }

    string процент;
    /// <summary>
    /// Процент выполнения
    /// </summary>
    public string Процент
    {
        get => процент;
        set
        {
            процент = value;
            NotifyPropertyChanged(nameof(Процент));
        }
    }

    string пройденное_время;
    /// <summary>
    /// Пройденное время
    /// </summary>
    public string Пройденное_время
    {
        // An empty value displays nothing. Any other value is shown after the "Затраченное время:
        // " prefix.
        get => пройденное_время == "" ? "" : "Затраченное время: " + пройденное_время;
        set
        {
            пройденное_время = value;
            NotifyPropertyChanged(nameof(Пройденное_время));
        }
    }

    string _downloadProgressSignature;
    public string DownloadProgressSignature
    {
        get => _downloadProgressSignature;
        set
        {
            _downloadProgressSignature = value;
            NotifyPropertyChanged(nameof(DownloadProgressSignature));
        }
    }

    [NonSerialized]
    [XmlIgnore]
    ObservableCollection<ToggleButton> кнопки_графика;

    [XmlIgnore]
    public ObservableCollection<ToggleButton> Кнопки_графика
    {
        get => кнопки_графика;
        set
        {
            кнопки_графика = value;
            NotifyPropertyChanged(nameof(Кнопки_графика));
        }
    }

    DateTime Начальное_время;

    /// <summary>
    /// Секундомер - отсчитывает процесс парсинга файлов и сохранения таблицы лога
    /// </summary>
    Stopwatch Секундомер = new();

    ObservableCollection<string> подходящие_слова_фильтра;
    /// <summary>
    /// Список слов, подходящих по названию к слову, набранному в тексте фильтра
    /// </summary>
    public ObservableCollection<string> Подходящие_слова_фильтра
    {
        get => подходящие_слова_фильтра;
        set
        {
            подходящие_слова_фильтра = value;
            // The suggestion popup is shown only when the new list holds at least one name; a null
            // list counts as empty.
            Отображение_подсказок_фильтра = подходящие_слова_фильтра != null && подходящие_слова_фильтра.Count > 0;
            NotifyPropertyChanged(nameof(Подходящие_слова_фильтра));
        }
    }

    DateTime выбранная_дата;
    /// <summary>
    /// Выбранная в календаре дата
    /// </summary>
    public DateTime Выбранная_дата
    {
        get => выбранная_дата;
        set
        {
            выбранная_дата = value;
            // Choosing a day sets the range to that whole day, from midnight through 23:59:59.999,
            // and reloads it at once on the calling thread.
            Начальная_дата_таблицы_фильтра = value;
            Конечная_дата_таблицы_фильтра = выбранная_дата.AddDays(1).AddMilliseconds(-1);
            Парсинг_выбранной_даты();
            NotifyPropertyChanged(nameof(Выбранная_дата));
        }
    }

    DateTime начальная_дата_таблицы_фильтра;
    /// <summary>
    /// Начальная дата выборки логов для таблицы фильтра лога
    /// </summary>
    public DateTime Начальная_дата_таблицы_фильтра
    {
        get => начальная_дата_таблицы_фильтра;
        set
        {
            начальная_дата_таблицы_фильтра = value;
            NotifyPropertyChanged(nameof(Начальная_дата_таблицы_фильтра));
        }
    }

    DateTime конечная_дата_таблицы_фильтра;
    /// <summary>
    /// Конечная дата выборки логов для таблицы фильтра лога
    /// </summary>
    public DateTime Конечная_дата_таблицы_фильтра
    {
        get => конечная_дата_таблицы_фильтра;
        set
        {
            конечная_дата_таблицы_фильтра = value;
            NotifyPropertyChanged(nameof(Конечная_дата_таблицы_фильтра));
        }
    }

    bool отображать_изменённые_параметры;
    /// <summary>
    /// Отображать параметры, изменённые пользователем, на графике лога
    /// </summary>
    public bool Отображать_изменённые_параметры
    {
        get => отображать_изменённые_параметры;
        set
        {
            отображать_изменённые_параметры = value;
            // Toggling adds or removes the gold edit annotations immediately, without reloading
            // any file.
            ВКЛ_ВЫКЛ_аннотации_изменений();
            NotifyPropertyChanged(nameof(Отображать_изменённые_параметры));
        }
    }

    bool логирование_по_таймеру;
    /// <summary>
    /// Логирование по таймеру
    /// </summary>
    public bool Логирование_по_таймеру
    {
        get => логирование_по_таймеру;
        set
        {
            логирование_по_таймеру = value;
            Старт_Стоп_таймера_лога();
            NotifyPropertyChanged(nameof(Логирование_по_таймеру));
        }
    }

    /// <summary>
    /// Plain field with no change notification. Both the Лог_по_изменению_пользователем setter and
    /// the Лог_активен setter recompute it.
    /// </summary>
    public bool Логирование_изменений;

    TimeSpan интервал_лога;
    /// <summary>
    /// Интервал логирования
    /// </summary>
    public TimeSpan Интервал_лога
    {
        get => интервал_лога;
        set
        {
            интервал_лога = value;
            // The interval is pushed to Таймер_лога in milliseconds. Zero or negative spans leave
            // the timer's interval unchanged.
            Установить_интервал_таймера_лога();
            NotifyPropertyChanged(nameof(Интервал_лога));
        }
    }

    CalendarMode состояние_календаря;
    /// <summary>
    /// Состояние календаря фильтра лога
    /// </summary>
    public CalendarMode Состояние_календаря
    {
        get => состояние_календаря;
        set
        {
            состояние_календаря = value;
            NotifyPropertyChanged(nameof(Состояние_календаря));
        }
    }

    double макс_размер_папки_лога;
    /// <summary>
    /// Максимальный размер папки логов
    /// </summary>
    public double Макс_размер_папки_лога
    {
        get => макс_размер_папки_лога;
        set
        {
            макс_размер_папки_лога = value;
            // Converts gigabytes to bytes: the default 50 gives 50 × 1024³ = 53,687,091,200 bytes.
            Макс_размер_папки_в_байтах = (double)(value * 1024 * 1024) * 1024;
            NotifyPropertyChanged(nameof(Макс_размер_папки_лога));
        }
    }

    [NonSerialized]
    [XmlIgnore]
    ObservableCollection<Xceed.Wpf.Toolkit.ColorPicker> цвета_графика;

    [XmlIgnore] 
    public ObservableCollection<Xceed.Wpf.Toolkit.ColorPicker> Цвета_графика
    {
        get => цвета_графика;
        set
        {
            цвета_графика = value;
            NotifyPropertyChanged(nameof(Цвета_графика));
        }
    }

    double остаток_места_на_диске;
    ///<summary>
    /// Остаток свободного места на диске для возможности работы с логом
    /// </summary>
    public double Остаток_места_на_диске
    {
        get => остаток_места_на_диске;
        set
        {
            остаток_места_на_диске = value;
            // Disk space that must stay free, in bytes; the default 10 becomes 10,737,418,240.
            Остаток_места_на_диске_в_байтах = (value * 1024 * 1024) * 1024;
            NotifyPropertyChanged(nameof(Остаток_места_на_диске));
        }
    }

    double остаток_места_лога;
    /// <summary>
    /// Остаток места лога в гигабайтах
    /// </summary>
    public double Остаток_места_лога
    {
        get => остаток_места_лога;
        set
        {
            остаток_места_лога = value;
            // Safety margin used by the overflow check; the default 2 becomes 2,147,483,648 bytes.
            Остаток_места_лога_в_байтах = (value * 1024 * 1024) * 1024;
            NotifyPropertyChanged(nameof(Остаток_места_лога));
        }
    }

    [NonSerialized]
    [XmlIgnore]
    PlotModel _модель_графика_лога;

    [XmlIgnore]
    public PlotModel Модель_графика_лога
    {
        get => _модель_графика_лога;
        set
        {
            // Assigning a model adds a time axis and legend settings to it. As a result, axis 0 of
            // a fresh model set here is the time axis that the zoom methods rely on.
            _модель_графика_лога = value;
            Инициализация_модели_графика();
            NotifyPropertyChanged(nameof(Модель_графика_лога));
        }
    }

    #endregion
    
    #region Настройки

    bool фильтр_применён;
    /// <summary>
    /// Применить фильтр
    /// </summary>
    public bool Фильтр_применён
    {
        get => фильтр_применён;
        set
        {
            фильтр_применён = value;
            // Every assignment, true or false, reruns the filter and requests a rescan.
            Применить_фильтр();
            NotifyPropertyChanged(nameof(Фильтр_применён));
        }
    }

    bool лог_активен;
    /// <summary>
    /// Запись в лог активна
    /// </summary>
    public bool Лог_активен
    {
        get => лог_активен;
        set
        {
            // Assigning the current value returns early. Together with the saved previous state,
            // this writes the end-of-logging row only on a real transition from active to
            // inactive.
            if (value == лог_активен)
                return;

            // The previous state decides whether this change ends a recording and so needs the
            // end-of-logging row.
            bool log = лог_активен;
            лог_активен = value;
            Логирование_по_таймеру = лог_по_времени && лог_активен;
            Логирование_изменений = лог_по_изменению_пользователем && лог_активен;

            if (лог_активен == true)
            {
                // The button text is set through Данные.Окно_лог without a null check, so this
                // setter expects the log window to exist.
                Данные.Окно_лог.ActiveLogToggleButton.Content = "Остановить запись журнала";
                _startDateTime = DateTime.Now;
                if (_timer == null || !_timer.IsEnabled)
                {
                    // Dispatcher timer at Background priority that ticks every 5 ms and refreshes
                    // LogTimerString as hh:mm:ss. A new one is created only when none is running.
                    _timer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 0, 0, 5), System.Windows.Threading.DispatcherPriority.Background,
                       delegate
                       {
                           LogTimerString = (DateTime.Now - _startDateTime).ToString(@"hh\:mm\:ss");
                       }, System.Windows.Application.Current.Dispatcher);
                    _timer.Start();
                }
            }
            else
            {
                Данные.Окно_лог.ActiveLogToggleButton.Content = "Начать запись журнала";
                if(_timer !=null && _timer.IsEnabled)
                {
                    // The final duration is stored before stopping, so the label can show the
                    // length of the finished recording.
                    LogTimerString = (DateTime.Now - _startDateTime).ToString(@"hh\:mm\:ss");
                    _timer.Stop();
                }
                if (log)
                {
                    // Marker row written to the log once, when an active recording stops.
                    Запись_лога.Записать(Строка_лога.Новая_строка_завершения_логирования(DateTime.Now), "завершение логирования");
                }

            }

            NotifyPropertyChanged(nameof(Лог_активен));
        }
    }

    /// <summary>
    /// Кнопка-подсказка
    /// </summary>
    [XmlIgnore]
    public RelayCommand Кнопка_подсказка => кнопка_подсказка ??= new RelayCommand(obj =>
    {
        // Commands are created on first access and cached in the non-serialized fields below. This
        // one receives the hint button's caption; a non-string parameter becomes null and is
        // ignored.
        Отобразить_подсказку(obj as string);
    });

    /// <summary>
    /// Кнопка сохранения фильтра
    /// </summary>
    [XmlIgnore]
    public RelayCommand Кнопка_сохранить_фильтр => кнопка_сохранить_фильтр ??= new RelayCommand(obj =>
    {
        Сохранить_фильтр();
    });

    /// <summary>
    /// Удаление выбранного фильтра из списка клавишей Delete
    /// </summary>
    [XmlIgnore]
    public RelayCommand Клавиша_удалить_фильтр_из_списка => клавиша_удалить_фильтр_из_списка ??= new RelayCommand(obj =>
    {
        Удалить_фильтр_из_списка();
    });

    /// <summary>
    /// Кнопка, стоящая над графиком
    /// </summary>
    [XmlIgnore]
    public RelayCommand Кнопка_на_графике_нажата => кнопка_на_графике_нажата ??= new RelayCommand(obj =>
    {
        // Pressing a chart button limits zoom according to the X or Y key held at that moment.
        Обработка_нажатия_кнопки_на_графике();
    });

    /// <summary>
    /// Кнопка, стоящая над графиком
    /// </summary>
    [XmlIgnore]
    public RelayCommand Кнопка_на_графике_отжата => кнопка_на_графике_отжата ??= new RelayCommand(obj =>
    {
        Обработка_отжатия_кнопки_на_графике();
    });

    /// <summary>
    /// Кнопка обзор
    /// </summary>
    [XmlIgnore]
    public RelayCommand Кнопка_обзор => кнопка_обзор ??= new RelayCommand(o =>
    {
        Обзор_логов();
    });

    /// <summary>
    /// Сохранить таблицу лога
    /// </summary>
    [XmlIgnore]
    public RelayCommand Сохранить_таблицу_лога => сохранить_таблицу_лога ??= new RelayCommand(obj =>
    {
        Экспорт_лога();
    }); 

    /// <summary>
    /// Сохранить график лога как bitmap
    /// </summary>
    [XmlIgnore]
    public RelayCommand Кнопка_сохранить_лог_MV => кнопка_сохранить_лог_MV ??= new RelayCommand(o => Сохранить_график_лога());

    /// <summary>
    /// Клавиша Enter-а при вводе в поиск
    /// </summary>
    [XmlIgnore]
    public RelayCommand Клавиша_Enter_на_поиске => клавиша_Enter_на_поиске ??= new RelayCommand(obj => Найти_ячейку_далее());

    /// <summary>
    /// Кнопка для обновления таблицы (перепарсинга файлов логов)
    /// </summary>
    [XmlIgnore]
    public RelayCommand Кнопка_обновить_таблицу => кнопка_обновить_таблицу ??= new RelayCommand(obj =>
    {
        // Reloads the files of the current date range without rescanning the folder.
        Парсинг_выбранной_даты();
    });

    /// <summary>
    /// Кнопка для применения фильтра
    /// </summary>
    [XmlIgnore]
    public RelayCommand Кнопка_применить_фильтр => кнопка_применить_фильтр ??= new RelayCommand(obj =>
    {
        Применить_фильтр();
    });

    /// <summary>
    /// Кнопка замены слова в фильтре
    /// </summary>
    [XmlIgnore]
    public RelayCommand Заменить_слово_в_фильтре => заменить_слово_в_фильтре ??= new RelayCommand(obj =>
    {
        // Null means no suggestion was chosen.
        if (obj == null)
            return;

        if (Данные.Окно_лог?.Текст_фильтра is not Xceed.Wpf.Toolkit.RichTextBox Поле_фильтра) return;
        // The replacement needs both texts, and the text before the caret must occur inside the
        // full text, because its position is used to cut the remainder.
        if (string.IsNullOrWhiteSpace(Текст_фильтра) || string.IsNullOrWhiteSpace(Текст_фильтра_до_каретки) || Текст_фильтра.IndexOf(Текст_фильтра_до_каретки) < 0) return;

        // The word being replaced is the last space-separated token before the caret.
        string слово = Текст_фильтра_до_каретки.Split(' ').LastOrDefault();
        if (слово == null || string.IsNullOrWhiteSpace(слово))
            return;

        // Example: with text before the caret `#Параметр# == Ско`, full text `#Параметр# == Ско &&
        // #Число# > 2` and choice Скорость, the editor becomes `#Параметр# == "Скорость" &&
        // #Число# > 2`.
        Поле_фильтра.Clear();
        Поле_фильтра.AppendText(
            Текст_фильтра_до_каретки.Remove(Текст_фильтра_до_каретки.LastIndexOf(слово)) +
            "\"" + (string)obj + "\"" +
            Текст_фильтра.Remove(Текст_фильтра.IndexOf(Текст_фильтра_до_каретки), Текст_фильтра_до_каретки.Length));
    });

    /// <summary>
    /// Кнопка подстановки символа в текст фильтра
    /// </summary>
    [XmlIgnore]
    public RelayCommand Вставить_символ_в_фильтр => вставить_символ_в_фильтр ??= new RelayCommand(obj =>
    {
        if (obj == null)
            return;

        if (Данные.Окно_лог?.Текст_фильтра is not Xceed.Wpf.Toolkit.RichTextBox Поле_фильтра) return;
        // The symbol is appended at the end of the filter, not at the caret.
        Поле_фильтра.AppendText((string)obj);
    });

    [NonSerialized]
    [XmlIgnore]
    RelayCommand кнопка_подсказка;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand кнопка_сохранить_фильтр;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand клавиша_удалить_фильтр_из_списка;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand кнопка_на_графике_нажата;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand кнопка_на_графике_отжата;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand кнопка_обзор;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand сохранить_таблицу_лога;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand кнопка_сохранить_лог_MV;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand клавиша_Enter_на_поиске;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand кнопка_обновить_таблицу;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand кнопка_применить_фильтр;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand заменить_слово_в_фильтре;
    [NonSerialized]
    [XmlIgnore]
    RelayCommand вставить_символ_в_фильтр;

    #endregion

    #endregion

    /// <summary>
    /// Static, so shared by every instance. Holds the names of all device parameters and is rebuilt
    /// before each highlight pass.
    /// </summary>
    public static List<String> Названия_параметров = new();
    /// <summary>
    /// Names found in the current filter text. It is filled as a side effect of enumerating
    /// Подсвечиваемые_фразы_фильтра.
    /// </summary>
    public static List<string> Названия_фильтрованных_параметров = new();

    #region Методы

    /// <summary>
    /// A fresh list on each timer tick, so parameters from an earlier tick are not carried over.
    /// </summary>
    private void Инициализация_считываемых_и_логируемых_параметров() =>
        _считываемые_параметры_лога = new List<Читаемый_Записываемый_параметр>();

    /// <summary>
    /// Blank parameter with an empty display value, used by the placeholder timer event.
    /// </summary>
    private static Parameter Новый_параметр() => new() { Название = "", Значение_и_формат = new Отображаемое_значение() };

    /// <summary>
    /// Добавить логируемые параметры в считываемые параметры необходимостью логирования после каждого чтения
    /// </summary>
    private void Добавить_логируемые_параметры_в_считываемые()
    {
        // Without devices nothing is queued for reading.
        if (Данные.Устройства == null || Данные.Устройства.Count == 0)
            return;

        // Flattens the parameters of each device and keeps those flagged Логируемый. Each kept
        // parameter is wrapped by MainWindow.Новый_читаемый_параметр before it is added.
        foreach (Parameter item in Данные.Устройства
                                         .Where(устройство => устройство?.Параметры != null && устройство.Параметры.Count > 0)
                                         .SelectMany(устройство => устройство.Параметры.Where(элемент => элемент is { Логируемый: true })))
        {
            _считываемые_параметры_лога?.Add(MainWindow.Новый_читаемый_параметр(item));
        }
    }

    /// <summary>
    /// Placeholder timer event with zero time and device number -1. It is the only entry of
    /// Список_событий after construction.
    /// </summary>
    private static Класс_события Новое_событие_время() => new()
    {
        Совместно = false,
        Первая_строка = Visibility.Visible,
        Параметр_события = Новый_параметр(),
        Значение = new Класс_Комбо(),
        Тип_события = Типы_событий.Таймер,
        Миллисекунды = Convert.ToUInt32(0),
        Время = new TimeSpan(0),
        Редактирование_уровня = false,
        ID_устройства = string.Empty,
        Название_устройства = string.Empty,
        Номер_устройства = -1

    };

    /// <summary>
    /// Pairs each worker with its handlers; both share the progress handler. It reads the worker
    /// fields, so Объявить_потоки must run first, or the null entries are skipped.
    /// </summary>
    private (BackgroundWorker worker, DoWorkEventHandler work_event, ProgressChangedEventHandler progress_event, RunWorkerCompletedEventHandler run_worker_event)[] Массив_потоков() =>
    new (BackgroundWorker, DoWorkEventHandler, ProgressChangedEventHandler, RunWorkerCompletedEventHandler)[]
    {
        (Поток_парсера, Поток_парсера_DoWork, Поток_прогресса_Changed, Поток_парсера_RunWorkerCompleted),
        (Поток_сохранения_лога, Поток_сохранения_лога_DoWork, Поток_прогресса_Changed, Поток_сохранения_лога_RunWorkerCompleted)
    };

    private void Поток_прогресса_Changed(object sender, ProgressChangedEventArgs e)
    {
        // Progress reports only refresh the elapsed-time text from the stopwatch, for example
        // "00:00:03.250".
        Пройденное_время = Секундомер.Elapsed.ToString(@"hh\:mm\:ss\.fff");
    }

    private void Объявить_потоки()
    {
        // Both workers accept cancellation requests, which their DoWork handlers check through
        // CancellationPending.
        Поток_парсера = new BackgroundWorker { WorkerSupportsCancellation = true };
        Поток_сохранения_лога = new BackgroundWorker { WorkerSupportsCancellation = true };
    }

    private void ThreadInitialization()
    {
        Объявить_потоки();
        Добавить_события_потокам(Массив_потоков());
    }

    public static void Добавить_события_потокам((BackgroundWorker, DoWorkEventHandler, ProgressChangedEventHandler, RunWorkerCompletedEventHandler)[] массив_потоков)
    {
        if (массив_потоков == null)
            return;

        for (int i = 0; i < массив_потоков.Length; i++)
        {
            // Unset workers are skipped. Each other worker gets progress reporting and its three
            // handlers attached.
            if (массив_потоков[i].Item1 == null)
                continue;

            массив_потоков[i].Item1.WorkerReportsProgress = true;
            массив_потоков[i].Item1.DoWork += массив_потоков[i].Item2;
            массив_потоков[i].Item1.ProgressChanged += массив_потоков[i].Item3;
            массив_потоков[i].Item1.RunWorkerCompleted += массив_потоков[i].Item4;
        }
    }

    private void PlotSettingsInitialization()
    {
        Кнопки_графика = new ObservableCollection<ToggleButton>();
        Цвета_графика = new ObservableCollection<Xceed.Wpf.Toolkit.ColorPicker>();
        Линии_графика = new List<Класс_линии_графика>();
        Аннотации_графика = new ObservableCollection<OxyPlot.Wpf.LineAnnotation>();
        Кнопки_графика_лога = new ObservableCollection<Класс_элемента_лога>();
        рандом = new Random();
        // Set through the property, so the new model immediately gets its time axis and legend.
        Модель_графика_лога = new PlotModel();
    }

    private void Сброс_времени_прогресса()
    {
        Пройденное_время = "00:00:00.000";
        Начальное_время = DateTime.Now;
        // Restart zeroes and starts the stopwatch that Поток_прогресса_Changed reads.
        Секундомер.Restart();
    }

    private void ProgressInitialization()
    {
        Процент = "";
        Прогресс = 0;
        Сброс_времени_прогресса();
        Прогресс_активен = false;
    }

    private void TableInitialization()
    {
        // The second number is set on the field without notification; the first goes through the
        // property.
        номер_второй_записи = 1;
        Номер_первой_записи = 1;
        Новые_строки_таблицы = new List<Строка_лога>();
        // Headers of the standard five-column export, in column order.
        Заголовки_колонок_лога = new List<string> { "Дата", "Время", "Параметр", "Значение", "Событие" };
    }

    private void DeviceAndEventsInitialization()
    {
        Список_событий = new ObservableCollection<Класс_события> { Новое_событие_время() };
    }

    private void Initialization()
    {
        // The log directory is ensured before anything reads it. Settings and the filter list are
        // skipped while a project is opening or saving, and the workers are created before any
        // load can start.
        CheckLogDirectoryExistence();
        LogSettingsInitialization();
        PlotSettingsInitialization();
        DeviceAndEventsInitialization();
        ThreadInitialization();
        TableInitialization();
        ProgressInitialization();
        FilterInitialization();
    }

    private void CheckLogDirectoryExistence()
    {
        if (!Directory.Exists(ProjectInformationHelper.MyLogsDirectory))
        {
            Directory.CreateDirectory(ProjectInformationHelper.MyLogsDirectory);
        }
    }
    public Конфигуратор_лога_ViewModel(string _model = null)
    {
        Initialization();
    }

    /// <summary>
    /// Отобразить подсказку фильтра
    /// </summary>
    private void Отобразить_подсказку(string Кнопка)
    {
        // Each caption maps to one hint panel; an unknown caption changes nothing.
        if (string.IsNullOrWhiteSpace(Кнопка)) return;

        switch (Кнопка)
        {
            case "Арифметические операторы":
                Отображение_арифмет_операторов = true;
                break;

            case "Операторы сравнения":
                Отображение_операторов_сравнения = true;
                break;

            case "Логические операторы":
                Отображение_логич_операторов = true;
                break;

            case "Побитовые операторы":
                Отображение_побит_операторов = true;
                break;

            case "События":
                Отображение_событий = true;
                break;

            case "Значение":
                Отображение_значений = true;
                break;

            case "?":
                Отображение_синтаксиса = true;
                break;
        }
    }

    /// <summary>
    /// Сохранить фильтр
    /// </summary>
    private void Сохранить_фильтр()
    {
        // The current text is appended as a new entry, so identical filters may be saved more than
        // once.
        Список_фильтров?.Add(new Класс_фильтра_лога(Текст_фильтра));
    }

    /// <summary>
    /// Удалить фильтр из списка
    /// </summary>
    private void Удалить_фильтр_из_списка()
    {
        if (Текущий_фильтр_списка != null && Список_фильтров != null && Список_фильтров.Contains(Текущий_фильтр_списка))
            Список_фильтров.Remove(Текущий_фильтр_списка);
    }

    /// <summary>
    /// Включение и выключение масштабирования модели по X
    /// </summary>
    /// <param name="Включить"></param>
    private void ВКЛ_ВЫКЛ_Масштабирование_X_модели(bool Включить)
    {
        // Axis 0 is the time axis added by Инициализация_модели_графика, and only that axis is
        // toggled here.
        ElementCollection<Axis> Оси_модели = Модель_графика_лога?.Axes;
        if (Оси_модели is { Count: > 0 } && Оси_модели[0] != null)
        {
            Оси_модели[0].IsZoomEnabled = Включить;
        }
    }

    /// <summary>
    /// Включение и выключение масштабирования модели по Y
    /// </summary>
    /// <param name="Включить"></param>
    private void ВКЛ_ВЫКЛ_Масштабирование_Y_модели(bool Включить)
    {
        ElementCollection<Axis> Оси_модели = Модель_графика_лога?.Axes;
        if (Оси_модели == null) return;

        // Each axis after the first is a value axis, so Y zoom covers all of them.
        for (int i = 1; i < Оси_модели.Count; i++)
        {
            if (Оси_модели[i] != null)
            {
                Оси_модели[i].IsZoomEnabled = Включить;
            }
        }
    }

    /// <summary>
    /// Включение и выключение масштабирования модели
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    private void ВКЛ_ВЫКЛ_ЗУМ_Х_У(bool x, bool y)
    {
        ВКЛ_ВЫКЛ_Масштабирование_X_модели(x);
        ВКЛ_ВЫКЛ_Масштабирование_Y_модели(y);
    }

    /// <summary>
    /// Обработка нажатия кнопки над графиком
    /// </summary>
    private void Обработка_нажатия_кнопки_на_графике()
    {
        // Holding X limits zoom to the time axis, and holding Y limits it to the value axes. With
        // neither key held, zoom settings stay as they are.
        if (Keyboard.IsKeyDown(Key.X))
            ВКЛ_ВЫКЛ_ЗУМ_Х_У(x: true, y: false);
        else if (Keyboard.IsKeyDown(Key.Y))
            ВКЛ_ВЫКЛ_ЗУМ_Х_У(x: false, y: true);
    }

    /// <summary>
    /// Обработка отжатия кнопки над графиком
    /// </summary>
    private void Обработка_отжатия_кнопки_на_графике()
    {
        // Releasing the button restores zoom in both directions.
        ВКЛ_ВЫКЛ_ЗУМ_Х_У(true, true);
    }

    private static int Индекс_фразы(string фраза, TextPointer pointer)
    {
        if (pointer == null || фраза == null)
            return -1;

        // The search covers only the text run that starts at the pointer, so a name split across
        // formatting runs is not found. Returns the character offset, or -1.
        return pointer.GetTextInRun(LogicalDirection.Forward).IndexOf(фраза);
    }

    /// <summary>
    /// Получить фразы, которые необходимо подсветить
    /// </summary>
    /// <param name="document"></param>
    /// <param name="Текст"></param>
    /// <returns></returns>
    private static IEnumerable<TextRange> Подсвечиваемые_фразы_фильтра(FlowDocument document, string Текст)
    {
        // Lazy iterator: names are collected into Названия_фильтрованных_параметров only as the
        // caller enumerates the ranges.
        if (Названия_параметров == null || Названия_фильтрованных_параметров == null)
            yield break;

        if (Текст == null || string.IsNullOrWhiteSpace(Текст))
            yield break;

        if (document == null)
            yield break;

        // Only names that occur in the plain text are looked up in the document, which skips the
        // document walk for absent names.
        foreach (string название in Названия_параметров.Where(название => !string.IsNullOrWhiteSpace(название) && Текст.Contains(название)))
        {
            TextPointer pointer = document.ContentStart;

            while (pointer != null)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int индекс = Индекс_фразы(название, pointer);

                    // Only the first occurrence within each run is yielded, and the range spans
                    // exactly the name's length.
                    if (индекс >= 0 && pointer.GetPositionAtOffset(индекс) is TextPointer фразаНачало)
                    {
                        TextPointer фразаКонец = фразаНачало.GetPositionAtOffset(название.Length);
                        Названия_фильтрованных_параметров.Add(название);

                        yield return new TextRange(фразаНачало, фразаКонец);
                    }
                }

                // Steps through every context position, so runs inside nested elements are also
                // visited.
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }

        // Deduplication runs only once the enumeration reaches its end.
        Названия_фильтрованных_параметров = Названия_фильтрованных_параметров.Distinct().ToList();
    }

    private void Инициализация_таймера_фильтра()
    {
        // 200 ms one-shot debounce: the tick handler disables the timer after one run.
        Таймер_фильтра = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        Таймер_фильтра.Stop();
        Таймер_фильтра.Tick += Таймер_фильтра_Tick;
    }

    private void Инициализация_таймеров()
    {
        Инициализация_таймера_лога();
        Инициализация_таймера_фильтра();
    }

    /// <summary>
    /// Выделить слово
    /// </summary>
    /// <param name="wordRanges"></param>
    private static void Подсветить_названия_параметров_в_фильтре(IEnumerable<TextRange> wordRanges)
    {
        if (wordRanges == null)
            return;

        foreach (TextRange item in wordRanges)
        {
            // Matched names are painted DeepSkyBlue over the white base.
            item?.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.DeepSkyBlue);
        }
    }

    private void Окрасить_текст_фильтра_в_белый_цвет(FlowDocument Содержимое_фильтра)
    {
        if (Содержимое_фильтра == null || Данные.Окно_лог?.Текст_фильтра == null)
            return;

        // Reading the full text and the text before the caret feeds Текст_фильтра and
        // Текст_фильтра_до_каретки; the second setter refreshes the suggestions.
        TextRange содержимоеФильтра = new TextRange(Содержимое_фильтра.ContentStart, Содержимое_фильтра.ContentEnd);
        Текст_фильтра = содержимоеФильтра.Text;

        TextRange содержимоеФильтраДоКаретки = new TextRange(Содержимое_фильтра.ContentStart, Данные.Окно_лог.Текст_фильтра.CaretPosition);
        Текст_фильтра_до_каретки = содержимоеФильтраДоКаретки.Text;

        // The whole document is painted white first, so highlights from earlier passes are cleared
        // before new ones apply.
        содержимоеФильтра.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.White);
    }

    private static void Заполнить_коллекцию_названий_параметров()
    {
        // Rebuilt from the current devices on each pass, skipping blank names; the same name from
        // two devices appears twice.
        MainWindow.ClearCollection(Названия_параметров);

        if (Данные.Устройства is not { Count: > 0 }) return;

        foreach (Устройство item in Данные.Устройства)
        {
            if (item?.Параметры is not { Count: > 0 }) continue;
            foreach (Parameter parameter in item.Параметры)
            {
                if (!string.IsNullOrWhiteSpace(parameter?.Название))
                    Названия_параметров?.Add(parameter.Название);
            }
        }
    }

    /// <summary>
    /// Выделить названия параметров
    /// </summary>
    private void Выделить_названия_параметров()
    {
        // Requires the editor with a document and a caret; otherwise nothing is recoloured.
        if (Данные.Окно_лог?.Текст_фильтра is not Xceed.Wpf.Toolkit.RichTextBox Текст_фильтра_RichText || Текст_фильтра_RichText.Document == null || Текст_фильтра_RichText.CaretPosition == null)
            return;

        Заполнить_коллекцию_названий_параметров();

        MainWindow.ClearCollection(Названия_фильтрованных_параметров);

        // The caret position is saved before recolouring and put back afterwards. Setting it
        // through the property also moves the suggestion popup.
        Позиция_каретки_фильтра = Текст_фильтра_RichText.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);

        Окрасить_текст_фильтра_в_белый_цвет(Текст_фильтра_RichText.Document);
        // Highlights are searched in the text just read by Окрасить_текст_фильтра_в_белый_цвет.
        Подсветить_названия_параметров_в_фильтре(Подсвечиваемые_фразы_фильтра(Текст_фильтра_RichText.Document, Текст_фильтра));

        Текст_фильтра_RichText.CaretPosition = Позиция_каретки_фильтра;
    }

    /// <summary>
    /// Таймер фильтра - для выделения названий параметров
    /// </summary>
    private void Таймер_фильтра_Tick(object sender, EventArgs e)
    {
        try
        {
            // Highlight errors are logged instead of propagating out of the tick handler.
            Выделить_названия_параметров();
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось выделить названия параметров. Ошибка: {ex}");
        }

        // Disabled after one run; only a new edit through Перезапуск_таймера_фильтра starts it
        // again.
        if (Таймер_фильтра != null)
            Таймер_фильтра.IsEnabled = false;
    }

    /// <summary>
    /// Перезапуск таймера фильтра
    /// </summary>
    private void Перезапуск_таймера_фильтра()
    {
        if (Таймер_фильтра == null)
            return;

        // Stopping and starting again resets the countdown, so edits 100 ms apart keep postponing
        // the highlight.
        if (Таймер_фильтра.IsEnabled)
            Таймер_фильтра.Stop();

        Таймер_фильтра.Start();
    }

    /// <summary>
    /// Задать местоположение подсказки фильтра
    /// </summary>
    private void Задать_местоположение_подсказки_фильтра()
    {
        if (позиция_каретки_фильтра == null)
            return;

        // The popup sits 5 px to the right of and 20 px below the caret's character rectangle.
        Rect prt = позиция_каретки_фильтра.GetCharacterRect(LogicalDirection.Forward);
        Смещение_подсказки_по_горизонтали = prt.X + 5;
        Смещение_подсказки_по_вертикали = prt.Y + 20;
    }

    /// <summary>
    /// Заполнить лист подходящих к слову в фильтре называний параметров
    /// </summary>
    /// <param name="Лист_подходящих_названий"></param>
    private void Заполнить_лист_подходящих_названий_параметров_для_фильтра(ObservableCollection<string> Лист_подходящих_названий)
    {
        if (string.IsNullOrWhiteSpace(текст_фильтра_до_каретки) || (Названия_параметров == null || Названия_параметров.Count == 0) || Лист_подходящих_названий == null)
            return;

        // Quotes are removed before splitting, so a partly typed quoted name still matches.
        string слово = текст_фильтра_до_каретки.Replace("\"", "").Split(' ').LastOrDefault();

        if (string.IsNullOrWhiteSpace(слово))
            return;

        Названия_параметров.ForEach(название =>
        {
            // Case-insensitive prefix match that skips exact matches: "ско" offers "Скорость",
            // while the complete "скорость" offers nothing for that name.
            if (!string.IsNullOrWhiteSpace(название) && название.ToLower().IndexOf(слово.ToLower()) == 0 && !название.ToLower().Equals(слово.ToLower()))
                Лист_подходящих_названий.Add(название);
        });
    }

    /// <summary>
    /// Обработка текста фильтра
    /// </summary>
    private void Обработать_текст_фильтра()
    {
        ObservableCollection<string> Лист_подходящих_названий = new();

        // The list is filled only when the previous suggestion list exists. It is assigned on
        // every call, so after the first call the property holds a list.
        if (Подходящие_слова_фильтра != null)
            if (!string.IsNullOrWhiteSpace(текст_фильтра_до_каретки))
                Заполнить_лист_подходящих_названий_параметров_для_фильтра(Лист_подходящих_названий);

        Подходящие_слова_фильтра = Лист_подходящих_названий;
    }

    /// <summary>
    /// Сбросить отображение конкретных операторов в подсказке фильтра
    /// </summary>
    private void Сбросить_отображение_опреаторов_кроме(Операторы операторы)
    {
        // Clears every hint flag except the chosen one; setting a flag to false does not call back
        // into this method.
        if (операторы != Операторы.Арифметические)
            Отображение_арифмет_операторов = false;
        if (операторы != Операторы.Логические)
            Отображение_логич_операторов = false;
        if (операторы != Операторы.Сравнения)
            Отображение_операторов_сравнения = false;
        if (операторы != Операторы.Побитовые)
            Отображение_побит_операторов = false;
        if (операторы != Операторы.События)
            Отображение_событий = false;
        if (операторы != Операторы.Значения)
            Отображение_значений = false;
        if (операторы != Операторы.Синтаксис)
            Отображение_синтаксиса = false;
    }

    /// <summary>
    /// Применить фильтр к таблице лога
    /// </summary>
    private void Применить_фильтр()
    {
        // No filtering while the application state is missing or a project is opening or saving.
        if (Данные.Состояние_приложения == null || Данные.Состояние_приложения.Открытие_сохранение_проекта == true)
            return;

        // Cleared first, so blank filter text leaves no predicate and the rescan takes every row.
        Лямбда = null;

        if (!string.IsNullOrWhiteSpace(Текст_фильтра))
        {
            Дополнить_фильтр_для_лямбды();
            Лямбда = Лямбда_фильтра();
        }
        else
        {
            // Whitespace-only text is normalised to an empty string.
            Текст_фильтра = "";
        }

        // The rescan runs on the parser worker; if that worker is already busy, this request is
        // dropped.
        Запустить_поток_парсера();
    }

    private void Запустить_поток_чтения_при_необходимости()
    {
        if (Считываемые_параметры_лога != null && Считываемые_параметры_лога.Count > 0)
        {
            // The update flag is set before the read worker is checked, even when that worker
            // turns out to be busy and this read is skipped.
            Данные.Обновление_параметров = true;
            BackgroundWorker чтение = MainWindow.Поток_чтения;

            // A missing or busy read worker skips this tick; the next tick tries again.
            if (чтение is not { IsBusy: false })
                return;

            чтение.RunWorkerAsync();
        }
    }

    private void Отправить_логируемые_параметры_на_чтение()
    {
        if (Данные.Считываемые_параметры == null || Данные.Устройства == null || Данные.Устройства.Count <= 0)
            return;

        // The list is rebuilt and published before the read is requested, so the reader sees this
        // tick's logged parameters.
        Инициализация_считываемых_и_логируемых_параметров();
        Добавить_логируемые_параметры_в_считываемые();
        Считываемые_параметры_лога = _считываемые_параметры_лога;
        Запустить_поток_чтения_при_необходимости();
    }

    /// <summary>
    /// Таймер лога - использует для каждого устройства MainWindow.Поток_чтения
    /// для записи в лог по времени логируемых параметров
    /// </summary>
    private void Таймер_лога_Elapsed(object sender, ElapsedEventArgs e)
    {
        if (Таймер_лога == null)
            return;

        // Disabled during the work so a slow read does not overlap the next Elapsed, then enabled
        // again when done.
        Таймер_лога.Enabled = false;
        Отправить_логируемые_параметры_на_чтение();

        if (Таймер_лога.Enabled == false)
            Таймер_лога.Enabled = true;
    }

    /// <summary>
    /// Инициализация таймера лога
    /// </summary>
    private void Инициализация_таймера_лога()
    {
        Таймер_лога = new Timer();
        // The default 2 s interval is applied through the property, which sets the timer's
        // Interval. The timer starts disabled.
        Интервал_лога = TimeSpan.FromSeconds(2);
        Таймер_лога.Enabled = false;
        Таймер_лога.Elapsed += Таймер_лога_Elapsed;
    }

    /// <summary>
    /// Начальная инициализация настроек фильтра лога
    /// </summary>
    private void FilterInitialization()
    {
        if (Данные.Состояние_приложения != null && Данные.Состояние_приложения.Открытие_сохранение_проекта == true)
            return;

        Список_фильтров = new ObservableCollection<Класс_фильтра_лога>();
    }

    /// <summary>
    /// Начальная инициализация настроек лога
    /// </summary>
    private void LogSettingsInitialization()
    {
        if (Данные.Состояние_приложения != null && Данные.Состояние_приложения.Открытие_сохранение_проекта == true)
            return;

        // Defaults in gigabytes: 50 for the folder, 10 kept free on disk, and 2 as the margin.
        // They are not set while a project is opening or saving.
        Макс_размер_папки_лога = 50;
        Остаток_места_на_диске = 10;
        Остаток_места_лога = 2;
    }

    /// <summary>
    /// Создать новый PngExporter
    /// </summary>
    /// <param name="цвет"></param>
    /// <returns></returns>
    private PngExporter Новый_PngExporter(OxyColor цвет)
    {
        // Exports render at 1600×900 pixels on the given background.
        PngExporter pngExporter = new()
        {
            Width = 1600,
            Height = 900,
            Background = цвет
        };

        return pngExporter;
    }

    /// <summary>
    /// Сохранение графика в BMP
    /// </summary>
    /// <param name="имя_файла"></param>
    private void Сохранить_в_BMP(string имя_файла, PlotModel модель_графика, string сохраняемый_объект)
    {
        if (string.IsNullOrWhiteSpace(имя_файла))
            return;

        PngExporter pngExporter = Новый_PngExporter(OxyColors.White);
        if (pngExporter == null)
            return;

        // The model is rendered to a bitmap and encoded as BMP, overwriting any file at that path.
        BitmapSource objBitmapSource = pngExporter.ExportToBitmap(модель_графика);
        if (objBitmapSource == null)
            return;

        using (FileStream fs = new(имя_файла, FileMode.Create))
        {
            BmpBitmapEncoder encoder = new();
            encoder.Frames.Add(BitmapFrame.Create(objBitmapSource));
            encoder.Save(fs);
            Logger.Debug("График " + сохраняемый_объект + "а сохранён как bmp");
        }
    }

    /// <summary>
    /// Сохранение графика в PNG
    /// </summary>
    /// <param name="имя_файла"></param>
    private void Сохранить_в_PNG(string имя_файла, PlotModel модель_графика, string сохраняемый_объект)
    {
        // PNG keeps a transparent background, unlike the white BMP.
        Новый_PngExporter(OxyColors.Transparent).ExportToFile(модель_графика, имя_файла);
        Logger.Debug("График " + сохраняемый_объект + "а сохранён как png");
    }

    /// <summary>
    /// Создать новое диалоговое окно сохранения графика лога
    /// </summary>
    private static System.Windows.Forms.SaveFileDialog Новое_диалоговое_окно_сохренения_графика()
    {
        // Filter index 1 is BMP and 2 is PNG; Диалоговое_окно_сохренения_графика chooses the
        // writer by that index.
        System.Windows.Forms.SaveFileDialog savedialog = new()
        {
            Title = "Сохранить график",
            Filter = "*.bmp|*.bmp;|*.png|*.png",
            AddExtension = true,
            FileName = ""
        };

        return savedialog;
    }

    /// <summary>
    /// Диалоговое окно сохренения графика лога
    /// </summary>
    /// <param name="модель_графика"></param>
    private void Диалоговое_окно_сохренения_графика(PlotModel модель_графика, string сохраняемый_объект)
    {
        using System.Windows.Forms.SaveFileDialog savedialog = Новое_диалоговое_окно_сохренения_графика();
        // Cancelling the dialog returns without saving.
        if (savedialog == null || savedialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;

        switch (savedialog.FilterIndex)
        {
            case 1:
                Сохранить_в_BMP(savedialog.FileName, модель_графика, сохраняемый_объект);
                break;

            case 2:
                Сохранить_в_PNG(savedialog.FileName, модель_графика, сохраняемый_объект);
                break;
        }
    }

    /// <summary>
    /// Перекрасить цвет текста аннотаций
    /// </summary>
    private void Перекрасить_цвет_текста_аннотация(OxyColor цвет)
    {
        ElementCollection<Annotation> аннотации = Модель_графика_лога?.Annotations;
        if (аннотации == null || аннотации.Count <= 0)
            return;

        // Null entries are skipped.
        foreach (Annotation аннотация in аннотации.Where(x => x != null))
        {
            аннотация.TextColor = цвет;
        }
    }

    /// <summary>
    /// Перекрасить цвет текста осей графика
    /// </summary>
    private void Перекрасить_текст_графика(ElementCollection<Axis> оси, OxyColor цвет)
    {
        if (оси != null && оси.Count > 0)
        {
            Axis ось = оси[0];
            if (ось != null)
            {
                ось.TextColor = цвет;
            }
        }

        // When the requested colour is white, annotations get gold instead. Restoring white after
        // an export therefore gives back the gold colour of the edit annotations.
        Перекрасить_цвет_текста_аннотация(цвет == OxyColors.White ? OxyColors.Gold : цвет);

        if (Модель_графика_лога != null)
        {
            Модель_графика_лога.LegendTextColor = цвет;
        }
    }

    private void Сохранить_график_лога()
    {
        ElementCollection<Axis> Оси_модели = Модель_графика_лога?.Axes;
        if (Оси_модели == null)
            return;

        try
        {
            Logger.Debug("Попытка сохранить график лога");
            // Text turns black for export on a white or transparent background. It is set back to
            // white after the dialog, whether saving succeeded or failed.
            Перекрасить_текст_графика(Оси_модели, OxyColors.Black);
            Диалоговое_окно_сохренения_графика(Модель_графика_лога, "лог");
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось сохранить график лога. Ошибка: {ex}");
        }

        Перекрасить_текст_графика(Оси_модели, OxyColors.White);
    }

    public void Декремент_дистанций_осей(double дистанция)
    {
        if (Кнопки_графика_лога == null || Кнопки_графика_лога.Count <= 0)
            return;

        // Elements whose axis distance exceeds the given one move 30 closer. With distances 0, 30
        // and 60 and argument 30, only 60 changes, to 30.
        foreach (Класс_элемента_лога element in Кнопки_графика_лога)
        {
            if (element == null)
                continue;

            if (element.Дистанция_оси > дистанция)
            {
                element.Дистанция_оси -= 30;
            }
        }
    }

    private void Инициализация_лога_перед_парсингом()
    {
        // Clears the row buffer and the three calendar date sets, so the scan starts from nothing.
        MainWindow.ClearCollection(Новые_строки_таблицы);

        HashSet<DateTime> даты_фильтра = Данные.Календарь_лога?.Даты_фильтра;
        if (даты_фильтра is { Count: > 0 })
            даты_фильтра.Clear();

        HashSet<DateTime> даты_изменений = Данные.Календарь_лога?.Даты_изменений;
        if (даты_изменений is { Count: > 0 })
            даты_изменений.Clear();

        HashSet<DateTime> даты = Данные.Календарь_лога?.Даты;
        if (даты is { Count: > 0 })
            даты.Clear();
    }

    private void Заполнить_даты_доступных_логов()
    {
        if (имена_файлов == null || имена_файлов.Length == 0)
            return;

        HashSet<DateTime> даты = Данные.Календарь_лога?.Даты;
        if (даты == null)
            return;

        // The date comes from the file name without its folder and extension, parsed with
        // DateTime.TryParse in the current culture. Names that fail to parse are skipped.
        foreach (string имя_даты in имена_файлов
            .Select(имя => имя?.Substring(имя.LastIndexOf('\\') + 1))
            .Select(остаток => остаток?.Remove(остаток.LastIndexOf(".")))
            .ToList())
        {
            if (!string.IsNullOrWhiteSpace(имя_даты) && DateTime.TryParse(имя_даты, out DateTime Дата) && !даты.Contains(Дата))
                даты.Add(Дата);
        }
    }

    private void Заполнить_даты_с_редактированием()
    {
        if (имена_файлов == null || имена_файлов.Length == 0)
            return;

        // Each file is analysed and the percentage updated. With 4 files the values are 0, 25, 50
        // and 75, and the completion handler resets it to 0.
        for (int Итератор = 0; Итератор < имена_файлов.Length; Итератор++)
        {
            Анализ_файла(имена_файлов[Итератор]);
            Процент_парсинга = (int)Math.Round((double)Итератор / имена_файлов.Length * 100);
        }
    }

    /// <summary>
    /// Анализ логов выбранных файлов
    /// </summary>
    private void Анализ_логов_выбранных_файлов()
    {
        try
        {
            // Order matters: the sets are cleared, every file date is listed, and then per-file
            // analysis moves dates into the edited and filter sets.
            Инициализация_лога_перед_парсингом();
            Заполнить_даты_доступных_логов();
            Заполнить_даты_с_редактированием();
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось выполнить анализ выбранных логов. Ошибка: {ex}");
        }
    }

    private void Поток_парсера_DoWork(object sender, DoWorkEventArgs e)
    {
        // Progress is reset before the scan starts.
        Процент_парсинга = 0;

        if (e == null)
            return;

        if (Поток_парсера == null || Поток_парсера.CancellationPending)
        {
            e.Cancel = true;
        }

        Анализ_логов_выбранных_файлов();
    }

    private void Запустить_поток_парсера()
    {
        // A missing or busy worker drops the request.
        if (Поток_парсера == null || Поток_парсера.IsBusy)
            return;

        // The elapsed-time display and the stopwatch are reset before the worker starts.
        Сброс_времени_прогресса();
        Поток_парсера.RunWorkerAsync();
    }

    /// <summary>
    /// Обзор файлов логов
    /// </summary>
    private void Обзор_логов()
    {
        using var dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = "Выберите папку с логами",
            ShowNewFolderButton = false,
            SelectedPath = Directory.Exists(ProjectInformationHelper.MyLogsDirectory) ? ProjectInformationHelper.MyLogsDirectory : string.Empty
        };

        // A cancelled dialog leaves the previous file list in place.
        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || string.IsNullOrWhiteSpace(dialog.SelectedPath))
            return;

        // Collects .db and .zip files from the chosen folder and its subfolders, ignoring
        // extension case.
        имена_файлов = Directory.GetFiles(dialog.SelectedPath, "*.*", SearchOption.AllDirectories)
            .Where(имя => !string.IsNullOrWhiteSpace(имя) && (имя.EndsWith(".db", StringComparison.OrdinalIgnoreCase) || имя.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)))
            .ToArray();

        Запустить_поток_парсера();
    }

    /// <summary>
    /// Создать новый жирный шрифт
    /// </summary>
    private static IFont Жирный_шрифт(HSSFWorkbook книга)
    {
        // Arial 11 pt bold, used for header cells.
        IFont шрифт = книга?.CreateFont();
        if (шрифт == null) return null;
        шрифт.FontHeightInPoints = 11;
        шрифт.FontName = "Arial";
        шрифт.Boldweight = (short)FontBoldWeight.Bold;

        return шрифт;
    }

    /// <summary>
    /// Создать новый стиль ячейки лога
    /// </summary>
    private static ICellStyle Стиль_ячейки_заголовка(HSSFWorkbook книга)
    {
        // A new style and a new font are created on each call.
        ICellStyle стиль_заголовка = книга?.CreateCellStyle();
        if (стиль_заголовка == null) return null;
        стиль_заголовка.Alignment = HorizontalAlignment.Center;
        стиль_заголовка.SetFont(Жирный_шрифт(книга));

        return стиль_заголовка;
    }

    /// <summary>
    /// Заполнить ячейку заголовка лога
    /// </summary>
    private static void Заполнить_ячейку_заголовка(string Заголовок, ICell Ячейка_заголовка, HSSFWorkbook книга)
    {
        if (Заголовок == null || Ячейка_заголовка == null)
            return;

        Ячейка_заголовка.SetCellValue(Заголовок);
        Ячейка_заголовка.CellStyle = Стиль_ячейки_заголовка(книга);
    }

    /// <summary>
    /// Записать заголовки колонок
    /// </summary>
    private static void Записать_заголовки(HSSFSheet Лист, HSSFWorkbook книга, List<string> _заголовки_колонок, string часть_сообщения)
    {
        // Row 0 holds the headers. Each column is autosized after its header is written, and the
        // top row is frozen.
        if (Лист == null || книга == null || _заголовки_колонок == null)
            return;

        IRow Строка_заголовка_лога = Лист.CreateRow(0);
        if (Строка_заголовка_лога == null)
            return;

        Logger.Debug("Записать заголовки " + часть_сообщения);

        for (int i = 0; i < _заголовки_колонок.Count; i++)
        {
            Заполнить_ячейку_заголовка(_заголовки_колонок[i], Строка_заголовка_лога.CreateCell(i), книга);
            Лист.AutoSizeColumn(i);
        }

        Лист.CreateFreezePane(0, 1, 0, 1);
    }

    private void Записать_заголовки_лога(HSSFSheet Лист, HSSFWorkbook книга)
    {
        Записать_заголовки(Лист, книга, Заголовки_колонок_лога, "лога");
    }

    private static void Сохранить_ячейки_лога(IRow Строка, Строка_лога запись)
    {
        if (запись == null || Строка == null)
            return;

        // Writes Дата, Время, Параметр, Значение and Событие into columns 0 to 4.
        Строка.CreateCell(0)?.SetCellValue(запись.Дата);
        Строка.CreateCell(1)?.SetCellValue(запись.Время);
        Строка.CreateCell(2)?.SetCellValue(запись.Параметр);
        // Values that parse as double in the current culture are stored as numbers, so
        // spreadsheets can compute with them; other values stay text.
        if (double.TryParse(запись.Значение, out double number))
            Строка.CreateCell(3)?.SetCellValue(number);
        else
            Строка.CreateCell(3)?.SetCellValue(запись.Значение);
        Строка.GetCell(2).CellStyle.WrapText = true;
        Строка.CreateCell(4)?.SetCellValue(запись.Событие);
    }

    /// <summary>
    /// Итерация цикла сохранения части лога
    /// </summary>
    private void Итерация_цикла_сохранения_части_лога(IRow Строка, Строка_лога запись, double i, double Общее_количество_строк, double Количество_листов)
    {
        if (запись == null || Строка == null)
            return;

        Сохранить_ячейки_лога(Строка, запись);
        // Percentage from the row index: row 500 on sheet 1 of 1,000 total rows gives 50.
        Процент_парсинга = (int)Math.Round(i * Количество_листов / Общее_количество_строк * 100);
    }

    /// <summary>
    /// Цикл сохранения части лога
    /// </summary>
    private void Цикл_сохранения_части_лога(HSSFSheet Лист, List<Строка_лога> строки_лога, int Общее_количество_строк, double Количество_листов)
    {
        if (строки_лога == null || Лист == null)
            return;

        // Data rows start at index 1 because row 0 holds the headers.
        for (int i = 0; i < строки_лога.Count; i++)
        {
            Итерация_цикла_сохранения_части_лога(Лист.CreateRow(i + 1), строки_лога[i], i, Общее_количество_строк, Количество_листов);
        }
    }

    private void Сохранение_заголовков_и_строк_лога(HSSFSheet Лист, List<Строка_лога> строки_лога, HSSFWorkbook Книга, int Общее_количество_строк, double Количество_листов)
    {
        Записать_заголовки_лога(Лист, Книга);
        Лист.CreateFreezePane(0, 1, 0, 1);
        Цикл_сохранения_части_лога(Лист, строки_лога, Общее_количество_строк, Количество_листов);
    }

    /// <summary>
    /// Сохранить часть лога
    /// </summary>
    private void Сохранить_часть_лога(HSSFSheet Лист, List<Строка_лога> строки_лога, HSSFWorkbook Книга, int Общее_количество_строк, double Количество_листов)
    {
        if (Книга == null || Лист == null || строки_лога == null)
            return;

        Logger.Debug("Сохранить часть лога");
        Сохранение_заголовков_и_строк_лога(Лист, строки_лога, Книга, Общее_количество_строк, Количество_листов);

        // Columns are autosized again after the data, so widths also fit the values.
        if (Заголовки_колонок_лога == null)
            return;

        for (int i = 0; i < Заголовки_колонок_лога.Count; i++)
        {
            Лист.AutoSizeColumn(i);
        }
    }

    private List<Строка_лога> GetGroupedLogs(List<Строка_лога> logs)
    {
        var arr = logs.GroupBy(l => l.Параметр);
        var list = new List<Строка_лога>();

        foreach (var a in arr)
        {
            foreach (var item in a)
            {
                list.Add(item);
            }
        }
        return list;
    }

    /// <summary>
    /// Итерация цикла экспорта листов лога
    /// </summary>
    private void Цикл_экспорта_листов_лога(int Количество_листов, int Максимум_строк_на_листе, HSSFWorkbook book)
    {
        if (Строки_таблицы == null)
            return;

        // Each sheet holds up to Максимум_строк_на_листе rows, and the last takes the remainder;
        // for example, 70,000 rows give sheets of 65,534 and 4,466.
        for (int i = 0; i < Количество_листов; i++)
        {
            int Количество_строк = i == Количество_листов - 1 ? Строки_таблицы.Count - i * Максимум_строк_на_листе : Максимум_строк_на_листе;
            // The table is copied to a list, and the sheet's slice is taken by start index and
            // count.
            var _строки_лога = Строки_таблицы.ToList().GetRange(i * Максимум_строк_на_листе, Количество_строк);
            // Sheets are named "Лист лога 1", "Лист лога 2" and so on.
            HSSFSheet _лист_лога = (HSSFSheet)book?.CreateSheet("Лист лога " + (i + 1).ToString());
            // The second export type writes one column per parameter; any other choice writes the
            // five-column layout.
            if (CurrentTableExportType == _tableExportType_2)
                SaveGroupedLogs(_лист_лога, _строки_лога, book);
            else
                Сохранить_часть_лога(_лист_лога, _строки_лога, book, Строки_таблицы.Count, i + 1);
        }
    }

    private void SaveGroupedLogs(HSSFSheet sheet, List<Строка_лога> logs, HSSFWorkbook book)
    {
        if (book == null || sheet == null || logs == null)
            return;

        Logger.Debug("Сохранить часть лога");

        // Rows are grouped by parameter. GroupBy keeps groups in order of first appearance, which
        // becomes the column order.
        var groupedLogs = logs.GroupBy(l => l.Параметр);

        CreateColumnHeaders(sheet, groupedLogs, book);
        FillTable(sheet, groupedLogs);

        // Autosizes as many columns as the header row has cells.
        for (int i = 0; i < sheet.GetRow(0).Cells.Count; i++)
        {
            sheet.AutoSizeColumn(i);
        }
    }

    private void CreateColumnHeaders(HSSFSheet sheet, IEnumerable<IGrouping<string, Строка_лога>> groupedLogs, HSSFWorkbook book)
    {
        // Header row: Дата and Время first, then one column per parameter starting at column 2.
        IRow row = sheet.CreateRow(0);

        row.CreateCell(0).SetCellValue("Дата");
        sheet.AutoSizeColumn(0);
        row.Cells[0].CellStyle = Стиль_ячейки_заголовка(book);

        row.CreateCell(1).SetCellValue("Время");
        sheet.AutoSizeColumn(1);
        row.Cells[1].CellStyle = Стиль_ячейки_заголовка(book);

        foreach (var (i, value) in groupedLogs.Select((value, i) => (i, value)))
        {
            row.CreateCell(i + 2).SetCellValue(value.Key);
            row.Cells[i + 2].CellStyle = Стиль_ячейки_заголовка(book);
        }
    }

    private void FillTable(HSSFSheet sheet, IEnumerable<IGrouping<string, Строка_лога>> groupedLogs)
    {
        foreach (var (i, value) in groupedLogs.Select((value, i) => (i, value)))
        {
            // Each group fills its own column, and the first group to reach a row also writes that
            // row's date and time.
            FillCommonColumns(sheet, value, i + 2);

            // Progress by column: 4 parameter columns give 0, 25, 50 and 75.
            Процент_парсинга =
                (int)Math.Round((double)i / (sheet.GetRow(0).Cells.Count() - 2) * 100);
        }

        int rowsCount = sheet.GetRow(0).Cells.Count;

        // Rows shorter than the header get "нет данных" in each empty parameter column.
        for (int i = 1; i <= sheet.LastRowNum; i++)
        {
            var nRow = sheet.GetRow(i);
            if (nRow.Cells.Count < rowsCount)
            {
                for (int j = 2; j < rowsCount; j++)
                {
                    if (nRow.GetCell(j) == null)
                    {
                        nRow.CreateCell(j).SetCellValue("нет данных");
                        nRow.GetCell(j).CellStyle.Alignment = HorizontalAlignment.Center;
                        nRow.GetCell(j).CellStyle.VerticalAlignment = VerticalAlignment.Center;
                    }
                }
            }
        }
    }

    private void FillCommonColumns(HSSFSheet sheet, IGrouping<string, Строка_лога> group, int columnNumber)
    {
        IRow row;
        // The group's i-th row goes to sheet row i+1, so values line up by their position within
        // each group, not by timestamp.
        foreach (var (i, value) in group.Select((value, i) => (i, value)))
        {
            row = sheet.GetRow(i + 1);
            if (row == null)
            {
                row = sheet.CreateRow(i + 1);
                row.CreateCell(0).SetCellValue(value.Дата);
                row.GetCell(0).CellStyle.Alignment = HorizontalAlignment.Center;
                row.CreateCell(1).SetCellValue(value.Время);
                row.GetCell(1).CellStyle.Alignment = HorizontalAlignment.Center;
            }

            if (double.TryParse(value.Значение, out double number))
            {
                row.CreateCell(columnNumber).SetCellValue(number);
            }
            else
            {
                row.CreateCell(columnNumber).SetCellValue(value.Значение);
            }

            row.GetCell(columnNumber).CellStyle.WrapText = true;
            row.GetCell(columnNumber).CellStyle.Alignment = HorizontalAlignment.Center;
            row.GetCell(columnNumber).CellStyle.VerticalAlignment = VerticalAlignment.Center;
        }
    }

    /// <summary>
    /// Получить количество листов таблицы 
    /// </summary>
    /// <param name="Максимум_строк_на_листе"></param>
    /// <param name="Количество_параметров"></param>
    /// <returns></returns>
    private static int Количество_листов_таблицы(int Максимум_строк_на_листе, int Количество_параметров)
    {
        // Ceiling division: 65,534 rows give 1 sheet, 65,535 give 2, and 0 give 0.
        int листы_таблицы = Количество_параметров / Максимум_строк_на_листе;
        if (Количество_параметров % Максимум_строк_на_листе != 0)
            листы_таблицы++;

        return листы_таблицы;
    }

    /// <summary>
    /// Сохранить лог в Excel (.xls)
    /// </summary>
    private void Сохранить_лог_в_Excel()
    {
        if (string.IsNullOrWhiteSpace(Путь_к_файлу) || Строки_таблицы == null)
            return;

        // 65,534 data rows plus the header row stay within the 65,536-row limit of an .xls sheet.
        const int Максимум_строк_на_листе = 65534;
        int Количество_листов = Количество_листов_таблицы(Максимум_строк_на_листе, Строки_таблицы.Count);
        HSSFWorkbook book = new();
        Цикл_экспорта_листов_лога(Количество_листов, Максимум_строк_на_листе, book);

        using FileStream fileStream = new(Путь_к_файлу, FileMode.Create, FileAccess.Write);
        // The workbook is written only after all sheets are built.
        book.Write(fileStream);
        fileStream.Close();

        Logger.Info("Лог успешно сохранён");
        MessageBox.Show("Лог успешно экспортирован", "Журнал MViewer");
    }

    /// <summary>
    /// Сохранить лог как базу данных (.db)
    /// </summary>
    private void Сохранить_лог_как_базу_данных()
    {
        if (string.IsNullOrWhiteSpace(Путь_к_файлу))
            return;

        // A missing file is first seeded with the LogBase resource bytes.
        if (!File.Exists(Путь_к_файлу) && Resources.LogBase != null)
            File.WriteAllBytes(Путь_к_файлу, Resources.LogBase);

        using Лог_Context ЛогКонтекст = new(Путь_к_файлу);
        try
        {
            // The database is deleted and recreated so that only the exported rows remain; the
            // rows are then bulk-inserted, and failures are logged.
            ЛогКонтекст.Database?.EnsureDeleted();
            ЛогКонтекст.Database?.EnsureCreated();
            ЛогКонтекст.BulkInsert(Строки_таблицы);
        }
        catch (Exception e)
        {
            Logger.Error($"Не удалось сохранить лог как базу данных. Ошибка: {e}");
        }
    }

    /// <summary>
    /// Экспорт таблицы лога
    /// </summary>
    private void Экспорт_таблицы_лога()
    {
        if (Строки_таблицы == null || Строки_таблицы.Count <= 0 || string.IsNullOrWhiteSpace(Путь_к_файлу))
            return;

        Logger.Debug("Сохранить лог");

        // An existing file is deleted before either format writes.
        if (File.Exists(Путь_к_файлу))
            File.Delete(Путь_к_файлу);

        // An empty format leaves only the deletion done.
        switch (Формат_лога)
        {
            case "db":
                Сохранить_лог_как_базу_данных();
                break;

            case "xls":
                Сохранить_лог_в_Excel();
                break;
        }
    }

    private void Поток_сохранения_лога_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Progress is reset when the save ends, whether or not it succeeded.
        Процент_парсинга = 0;
    }

    private void Поток_сохранения_лога_DoWork(object sender, DoWorkEventArgs e)
    {
        // A missing worker or a pending cancellation marks the run cancelled and writes nothing.
        if (Поток_сохранения_лога == null || Поток_сохранения_лога.CancellationPending)
        {
            if (e != null)
            {
                e.Cancel = true;
            }
            return;
        }

        Процент_парсинга = 0;
        Экспорт_таблицы_лога();
    }

    /// <summary>
    /// Создать окно сохранения таблицы лога
    /// </summary>
    private static System.Windows.Forms.SaveFileDialog Новое_диалоговое_окно_сохранения_таблицы_лога(string Заголовок)
    {
        // Index 1 is .xls and 2 is .db, matching the switch in Экспорт_лога.
        System.Windows.Forms.SaveFileDialog savedialog = new()
        {
            Title = Заголовок,
            Filter = "*.xls|*.xls|*.db|*.db",
            AddExtension = true,
            FileName = ""
        };
        return savedialog;
    }

    /// <summary>
    /// Экспортировать лог
    /// </summary>
    private void Экспорт_лога()
    {
        // An empty table opens no dialog.
        if (Строки_таблицы == null || Строки_таблицы.Count <= 0)
            return;

        Logger.Debug("Экспорт лога");

        using System.Windows.Forms.SaveFileDialog savedialog = Новое_диалоговое_окно_сохранения_таблицы_лога("Сохранить лог");
        if (savedialog == null || savedialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;

        // Path and format go into fields because the save worker is started without an argument.
        Путь_к_файлу = savedialog.FileName;

        switch (savedialog.FilterIndex)
        {
            case 1:
                Формат_лога = "xls";
                break;

            case 2:
                Формат_лога = "db";
                break;

            default:
                Формат_лога = "";
                break;
        }

        // A busy save worker drops the request, while the fields keep the new choice.
        if (Поток_сохранения_лога != null && Поток_сохранения_лога.IsBusy == false)
        {
            Сброс_времени_прогресса();
            Поток_сохранения_лога.RunWorkerAsync();
        }
    }

    /// <summary>
    /// Создать новую временную ось модели
    /// </summary>
    private static DateTimeAxis Новая_временнАя_ось_модели() =>
        new()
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
            AbsoluteMinimum = DateTimeAxis.ToDouble(new DateTime(0))
        };

    private void Установить_настройки_легенды_модели_графика()
    {
        if (_модель_графика_лога == null)
            return;

        // Legend at the bottom left, outside the plot, with white text and at most 100 px tall.
        _модель_графика_лога.IsLegendVisible = true;
        _модель_графика_лога.LegendPosition = LegendPosition.BottomLeft;
        _модель_графика_лога.LegendPlacement = LegendPlacement.Outside;
        _модель_графика_лога.LegendTextColor = OxyColors.White;
        _модель_графика_лога.LegendMaxHeight = 100;

    }

    private void Инициализация_модели_графика()
    {
        // Axis and legend are applied to the model the field holds; a null model is left alone.
        DateTimeAxis ось_времени = Новая_временнАя_ось_модели();
        ElementCollection<Axis> оси = _модель_графика_лога?.Axes;
        if (оси == null)
            return;

        Установить_настройки_легенды_модели_графика();
        // Added after the model's existing axes, so a new empty model gets it at index 0.
        оси.Add(ось_времени);
    }

    /// <summary>
    /// Формат логирования
    /// </summary>
    string Формат_лога;

    private void Удалить_пробелы_после_отрицания_в_тексте_фильтра()
    {
        // Repeats until no "! " or "!\t" remains: "!  x" becomes "! x" after one pass and "!x"
        // after the second.
        while (_cкрытый_текст_фильтра != null && (_cкрытый_текст_фильтра.Contains("! ") || _cкрытый_текст_фильтра.Contains("!\t")))
        {
            _cкрытый_текст_фильтра = _cкрытый_текст_фильтра.Replace("! ", "!").Replace("!\t", "!");
        }
    }

    private void Дополнить_фильтр_для_лямбды()
    {
        if (string.IsNullOrWhiteSpace(Текст_фильтра))
        {
            _cкрытый_текст_фильтра = "";
            return;
        }

        // Example: `#Параметр# == "Ток" && #Число# > 2` becomes `_строчка => _строчка.Параметр ==
        // "Ток" && (double.TryParse(_строчка.Значение, out double _значение) ? _значение :
        // double.NaN) > 2`. A non-numeric value becomes NaN, so ordered comparisons with it are
        // false.
        _cкрытый_текст_фильтра = "_строчка => " +
            Текст_фильтра.Replace("#Параметр#", "_строчка.Параметр")
            .Replace("#Число#", $"(double.TryParse(_строчка.Значение, out double _значение) ? _значение : double.NaN)")
            .Replace("#Строка#", "_строчка.Значение")
            .Replace("#Событие#", "_строчка.Событие");

        // Spaces after "!" are removed from the generated source.
        Удалить_пробелы_после_отрицания_в_тексте_фильтра();
    }

    private async Task<Func<Строка_лога, bool>> Готовая_лямбда()
    {
        // The script sees the assembly of Строка_лога and imports System.Linq, so filters can use
        // LINQ methods on strings.
        ScriptOptions параметры_скрипта = ScriptOptions.Default?

            .AddReferences(typeof(Строка_лога).Assembly)?

            .AddImports("System.Linq");

        if (параметры_скрипта == null)
            return null;

        // The source is an expression whose value is the delegate. Compile errors surface as
        // exceptions to Лямбда_фильтра.
        return await CSharpScript.EvaluateAsync<Func<Строка_лога, bool>>(_cкрытый_текст_фильтра, параметры_скрипта);
    }

    private Func<Строка_лога, bool> Лямбда_фильтра()
    {
        if (string.IsNullOrWhiteSpace(_cкрытый_текст_фильтра))
            return null;

        try
        {
            // Compilation runs on the thread pool, but the caller blocks until it ends. On failure
            // the error is logged, a message box appears if the window exists, and null is
            // returned, which loads rows unfiltered.
            var task = Task.Run(Готовая_лямбда);
            task.Wait();
            return task.Result;
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось применить лямбду фильтра. Ошибка: {ex}");
            if (Данные.Окно_лог != null)
                MessageBox.Show(Данные.Окно_лог, "Не удалось применить фильтр", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return null;
    }

    /// <summary>
    /// Case-insensitive substring search over Параметр, Значение and Событие; blank search text
    /// matches nothing.
    /// </summary>
    private Func<Строка_лога, bool> Лямбда_поиска_элемента_лога() =>
         строка => строка != null && !string.IsNullOrWhiteSpace(текст_поиска_таблицы)
        && ((!string.IsNullOrWhiteSpace(строка.Параметр) && строка.Параметр.ToLower().Contains(текст_поиска_таблицы.ToLower()))
        || (!string.IsNullOrWhiteSpace(строка.Значение) && строка.Значение.ToLower().Contains(текст_поиска_таблицы.ToLower()))
        || (!string.IsNullOrWhiteSpace(строка.Событие) && строка.Событие.ToLower().Contains(текст_поиска_таблицы.ToLower())));

    /// <summary>
    /// Найти в таблице ячейку с совпадением
    /// </summary>
    private void Найти_ячейку_далее()
    {
        // Needs a current row that is inside the table; otherwise Enter does nothing.
        if (string.IsNullOrWhiteSpace(текст_поиска_таблицы) || Строки_таблицы == null || Строки_таблицы.Count <= 0
            || Текущая_строка_таблицы_фильтра == null || !Строки_таблицы.Contains(Текущая_строка_таблицы_фильтра))
            return;

        var правило = Лямбда_поиска_элемента_лога();

        if (правило == null)
            return;

        List<Строка_лога> список_совпадений = Строки_таблицы.Where(правило).ToList();
        // Cycles through the matches. With matches in rows 3, 7 and 9 and row 7 current, row 9 is
        // chosen; from row 9 it wraps to row 3.
        int индекс_текущего = список_совпадений.IndexOf(Текущая_строка_таблицы_фильтра);

        if (индекс_текущего >= 0)
        {
            if (список_совпадений.Count - 1 > индекс_текущего)
            {
                Текущая_строка_таблицы_фильтра = список_совпадений[индекс_текущего + 1];
                return;
            }
        }

        // A current row that is not a match also jumps to the first match.
        if (Строки_таблицы.FirstOrDefault(правило) is Строка_лога первыйЭлемент)
            Текущая_строка_таблицы_фильтра = первыйЭлемент;
    }

    /// <summary>
    /// Определить подходящую строку и столбец по тексту, введённому в поиск таблицы
    /// </summary>
    private void Определить_подходящую_строку_и_столбец_по_тексту_поиска_таблицы()
    {
        if (string.IsNullOrWhiteSpace(текст_поиска_таблицы) || Строки_таблицы == null || Строки_таблицы.Count <= 0)
            return;

        var правило = Лямбда_поиска_элемента_лога();
        if (правило == null)
            return;

        // Typing selects the first match, and the setter scrolls it into view.
        if (Строки_таблицы.FirstOrDefault(правило) is not Строка_лога Первый_элемент) return;
        Текущая_строка_таблицы_фильтра = Первый_элемент;
    }

    /// <summary>
    /// Получить файлы выбранной даты
    /// </summary>
    /// <returns></returns>
    private List<string> Файлы_выбранной_даты()
    {
        if (имена_файлов == null || имена_файлов.Length == 0)
            return null;

        return имена_файлов.Where(имя => 
        { 
            // The file stem is parsed as a date and compared by date only, with both bounds
            // inclusive; names that fail to parse are excluded.
            if (string.IsNullOrWhiteSpace(имя) || !DateTime.TryParse(имя.Remove(имя.LastIndexOf(".")).Remove(0, имя.LastIndexOf("\\") + 1), 
                out DateTime текущая_дата)) 
                return false; 
            return текущая_дата >= начальная_дата_таблицы_фильтра.Date && 
                текущая_дата <= конечная_дата_таблицы_фильтра.Date; 
        }).ToList();
    }

    /// <summary>
    /// Извлечь файл из архива
    /// </summary>
    /// <param name="имя_файла"></param>
    private string Имя_извлечённого_файла(string имя_файла)
    {
        if (string.IsNullOrWhiteSpace(имя_файла) || !File.Exists(имя_файла) || !имя_файла.ToLower().EndsWith(".zip"))
            return "";

        // Extraction goes into the archive's own folder.
        string папка_извлечения = имя_файла.Remove(имя_файла.LastIndexOf("\\"));
        // Root path with a trailing separator, so that a sibling folder sharing the name prefix
        // fails the check below.
        string корень_извлечения = Path.GetFullPath(папка_извлечения).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        using (ZipArchive archive = ZipArchive.Open(имя_файла))
        {
            foreach (ZipArchiveEntry entry in archive.Entries.Where(entry => !entry.IsDirectory))
            {
                if (entry == null || string.IsNullOrWhiteSpace(entry.Key)) continue;
                string путь_записи = Path.GetFullPath(Path.Combine(папка_извлечения, entry.Key));
                // Entries that resolve outside the archive folder are logged and not extracted.
                if (!путь_записи.StartsWith(корень_извлечения, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Error($"Запись архива {имя_файла} указывает за пределы папки архива: {entry.Key}");
                    continue;
                }
                // Existing files are overwritten, and entry subpaths are kept.
                entry.WriteToDirectory(папка_извлечения, new ExtractionOptions()
                {
                    ExtractFullPath = true,
                    Overwrite = true
                });
            }
        }

        // The result is the .db named like the archive, or "" if that file does not exist.
        string имя = имя_файла.Replace(".zip", ".db");
        return File.Exists(имя) ? имя : "";
    }

    private void Добавить_дату_фильтра(DateTime дата_фильтра)
    {
        // A date with filter matches joins the filter set and leaves the plain and edited sets, so
        // the calendar shows it only as a filter date.
        HashSet<DateTime> даты_фильтра = Данные.Календарь_лога?.Даты_фильтра;
        if (даты_фильтра != null && !даты_фильтра.Contains(дата_фильтра))
            даты_фильтра.Add(дата_фильтра);

        HashSet<DateTime> даты = Данные.Календарь_лога?.Даты;
        if (даты != null && даты.Contains(дата_фильтра))
            даты.Remove(дата_фильтра);

        HashSet<DateTime> даты_изменений = Данные.Календарь_лога?.Даты_изменений;
        if (даты_изменений != null && даты_изменений.Contains(дата_фильтра))
            даты_изменений.Remove(дата_фильтра);
    }

    private void Анализ_файла_через_фильтр(Лог_Context База_лога, string имя_файла)
    {
        try
        {
            // Without the calendar's filter set or the log data, nothing is loaded.
            if (Данные.Календарь_лога?.Даты_фильтра == null || База_лога?.LogData == null)
                return;

            string имя_файла_без_даты = имя_файла?.Remove(0, имя_файла.LastIndexOf("\\") + 1);
            имя_файла_без_даты = имя_файла_без_даты?.Remove(имя_файла_без_даты.LastIndexOf("."));

            if (!DateTime.TryParse(имя_файла_без_даты, out DateTime Дата))
                return;

            // Dates outside the range are only tested for any filter match to mark the calendar;
            // none of their rows are loaded.
            if (Начальная_дата_таблицы_фильтра.Date > Дата || Дата > Конечная_дата_таблицы_фильтра.Date)
            {
                if (Лямбда != null && База_лога.LogData.AsEnumerable().Any(Лямбда))
                {
                    Добавить_дату_фильтра(Дата);
                }
                return;
            }
            
            // Within the range, the matching rows, or every row when there is no filter, are added
            // to the buffer.
            var записи = Лямбда != null ? База_лога.LogData.AsEnumerable().Where(Лямбда).ToList() : База_лога.LogData.ToList();
            if (записи.Count <= 0)
                return;

            Новые_строки_таблицы?.AddRange(записи);

            // The date is marked only when a filter is active.
            if (Лямбда == null)
                return;

            Добавить_дату_фильтра(Дата);
        }
        catch (Exception e)
        {
            Logger.Error($"Не удалось выполнить анализ файла через фильтр. Ошибка: {e}");
        }
    }

    private void Парсинг_файла(string имя_файла)
    {
        try
        {
            using Лог_Context База_лога = new(имя_файла);

            HashSet<DateTime> даты_изменений = Данные.Календарь_лога?.Даты_изменений;
            if (даты_изменений != null)
            {
                // The first "Редактирование" row marks its date as edited and removes that date
                // from the plain dates.
                Строка_лога строка = База_лога.LogData?.FirstOrDefault(строка => строка.Событие == "Редактирование");
                if (строка != null && DateTime.TryParse(строка.Дата, out DateTime Дата))
                {
                    if (!даты_изменений.Contains(Дата))
                    {
                        даты_изменений.Add(Дата);

                        HashSet<DateTime> даты = Данные.Календарь_лога?.Даты;
                        if (даты != null && даты.Contains(Дата))
                            даты.Remove(Дата);
                    }
                }
            }

            // Filter analysis runs after edit marking, so a filter match moves the date out of the
            // edited set.
            Анализ_файла_через_фильтр(База_лога, имя_файла);
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось выполнить парсинг файла лога. Ошибка: {ex}");
        }
    }

    private void Удалить_архив(string имя_файла, bool архив)
    {
        // Deletes the extracted .db when the source was an archive, leaving only the .zip.
        if (архив == true && !string.IsNullOrWhiteSpace(имя_файла) && File.Exists(имя_файла))
            File.Delete(имя_файла);
    }

    /// <summary>
    /// Анализ файла
    /// </summary>
    private void Анализ_файла(string исходный_файл)
    {
        if (string.IsNullOrWhiteSpace(исходный_файл) || !File.Exists(исходный_файл))
            return;

        // Any non-.db file is treated as an archive. Extraction yields "" for files that are not
        // .zip, and those are skipped.
        bool архив = !исходный_файл.ToLower().EndsWith(".db");
        string имя_файла = архив ? Имя_извлечённого_файла(исходный_файл) : исходный_файл;

        if (string.IsNullOrWhiteSpace(имя_файла) || !File.Exists(имя_файла) || !имя_файла.ToLower().EndsWith(".db"))
            return;

        // The extracted database is read and then removed; a plain .db source stays in place.
        Парсинг_файла(имя_файла);
        Удалить_архив(имя_файла, архив);
    }

    /// <summary>
    /// Заполнить коллекцию кнопок графика лога
    /// </summary>
    private void Заполнить_кнопки_графика_лога()
    {
        // Existing buttons are unchecked before the collection is cleared.
        if (Кнопки_графика_лога is { Count: > 0 })
        {
            foreach (Класс_элемента_лога элемент in Кнопки_графика_лога)
            {
                if (элемент != null)
                    элемент.IsChecked = false;
            }
        }

        MainWindow.ClearCollection(Кнопки_графика_лога);

        if (_строки_таблицы == null || _строки_таблицы.Count == 0)
            return;

        // One button per parameter, carrying that parameter's rows. End-of-logging rows and blank
        // parameters are left out.
        foreach (IGrouping<string, Строка_лога> Лист in _строки_таблицы
            .Where(лист => лист is { Это_завершение_логирования: false } && !string.IsNullOrWhiteSpace(лист.Параметр))
            .GroupBy(лист => лист?.Параметр))
        {
            Кнопки_графика_лога?.Add(new Класс_элемента_лога(Лист?.Key, Лист?.ToList()));
        }
    }

    private static LineAnnotation Новая_линейная_аннотация(DateTime дата, OxyColor цвет)
    {
        // Vertical dashed line at the given time, in time-axis units.
        LineAnnotation линия_аннотации = new()
        {
            Type = LineAnnotationType.Vertical,
            X = DateTimeAxis.ToDouble(дата),
            Color = цвет,
            LineStyle = LineStyle.Dash,
        };

        return линия_аннотации;
    }

    /// <summary>
    /// Аннотация изменённого параметра
    /// </summary>
    /// <param name="время"></param>
    /// <param name="текст"></param>
    /// <returns></returns>
    private static LineAnnotation Аннотация_изменений(DateTime время, string текст)
    {
        // Edit annotations are gold and carry the parameter name as text;
        // Скрыть_аннотации_изменений finds them by that colour.
        LineAnnotation линия_аннотации = Новая_линейная_аннотация(время, OxyColors.Gold);
        if (линия_аннотации == null)
            return null;

        линия_аннотации.Text = текст;
        линия_аннотации.TextColor = OxyColors.Gold;

        return линия_аннотации;
    }

    private void Заполнить_коллекцию_аннотаций_изменений(List<Строка_лога> строки_редактирования)
    {
        if (строки_редактирования == null || строки_редактирования.Count == 0)
            return;

        foreach (Строка_лога строка in строки_редактирования)
        {
            // Date and time text are joined and parsed; rows that fail to parse get no line.
            if (строка != null && DateTime.TryParse($"{строка.Дата} {строка.Время}", out DateTime Дата))
            {
                Модель_графика_лога?.Annotations?.Add(Аннотация_изменений(Дата, строка.Параметр));
            }
        }
    }

    private void Обновить_модель_графика()
    {
        if (Модель_графика_лога == null)
            return;

        try
        {
            // Passing true also refreshes the data, not only the drawing.
            Модель_графика_лога.InvalidatePlot(true);
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось обновить модель графика лога. Ошибка: {ex}");
        }
    }

    private void Отобразить_аннотации_изменений()
    {
        // Runs only when the option is on: lines for every "Редактирование" row are added, then
        // the plot is redrawn.
        if (Отображать_изменённые_параметры == true && Модель_графика_лога?.Annotations != null &&
            Строки_таблицы?.Where(элемент => элемент != null && элемент.Событие == "Редактирование") is IEnumerable<Строка_лога> Строки_редактирования)
        {
            Заполнить_коллекцию_аннотаций_изменений(Строки_редактирования.ToList());
            Обновить_модель_графика();
        }
    }

    /// <summary>
    /// Обновить аннотации графика
    /// </summary>
    private void Обновить_аннотации_графика()
    {
        ElementCollection<Annotation> аннотации = Модель_графика_лога?.Annotations;
        if (аннотации == null)
            return;

        // Every annotation is removed, then the edit annotations are added again if enabled.
        if (аннотации.Count > 0)
            аннотации.Clear();

        Отобразить_аннотации_изменений();
    }

    /// <summary>
    /// Обновить таблицу фильтра
    /// </summary>
    private void Обновить_таблицу_фильтра()
    {
        // The table is replaced with the buffer contents; an empty buffer leaves the table empty.
        MainWindow.ClearCollection(Строки_таблицы);

        if (Новые_строки_таблицы != null && Новые_строки_таблицы.Count > 0)
            Строки_таблицы.AddRange(Новые_строки_таблицы);

        // Chart buttons and annotations are rebuilt from the new table.
        Заполнить_кнопки_графика_лога();
        Обновить_аннотации_графика();
    }

    /// <summary>
    /// Попереключать состояния календаря для корректной прорисовки
    /// </summary>
    private void Попереключать_состояния_календаря_для_корректной_прорисовки()
    {
        // Cycles the calendar through each display mode and back to the original one, so the
        // control redraws.
        CalendarMode первоначальное_состояние_календаря = состояние_календаря;

        foreach (CalendarMode состояние_календаря in Состояния_календаря())
        {
            Состояние_календаря = состояние_календаря;
        }

        Состояние_календаря = первоначальное_состояние_календаря;
    }

    /// <summary>
    /// Все состояния календаря (месяц, год, десятилетие)
    /// </summary>
    private static IEnumerable<CalendarMode> Состояния_календаря() => (CalendarMode[])Enum.GetValues(typeof(CalendarMode));

    private void Обновить_календарь()
    {
        Calendar календарь = Данные.Окно_лог?.Календарь_контрол;
        if (календарь == null)
            return;

        // Without the style resource the refresh is skipped.
        if (Данные.Окно_лог.TryFindResource("CalendarDayButtonStyle") == null)
            return;

        // The style is cleared and then reassigned, so the day buttons are restyled from the
        // updated date sets.
        календарь.CalendarDayButtonStyle = null;
        календарь.CalendarDayButtonStyle = (Style)Данные.Окно_лог.FindResource("CalendarDayButtonStyle");
        Попереключать_состояния_календаря_для_корректной_прорисовки();
    }

    private void Обновить_таблицу_и_график_после_выбора_даты()
    {
        Обновить_таблицу_фильтра();
        Обновить_календарь();
    }

    private void Парсинг_выбранной_даты()
    {
        // While the worker parses, it fills the same list; its completion parses the selected date.
        if (Поток_парсера?.IsBusy == true)
            return;

        // The buffer is cleared before loading. With no files in the range the method returns, and
        // the table keeps its old rows.
        MainWindow.ClearCollection(Новые_строки_таблицы);

        List<string> Файлы = Файлы_выбранной_даты();
        if (Файлы == null || Файлы.Count == 0)
            return;

        // Files are read one after another on the calling thread.
        foreach (string файл in Файлы)
        {
            Анализ_файла(файл);
        }

        Обновить_таблицу_и_график_после_выбора_даты();
    }

    private void Поток_парсера_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        Процент_парсинга = 0;
        // The selected date is loaded after the scan. The second refresh also runs when that date
        // has no files, and in that case it empties the table.
        Парсинг_выбранной_даты();
        Обновить_таблицу_и_график_после_выбора_даты();
    }

    /// <summary>
    /// Скрыть аннотации изменённых параметров
    /// </summary>
    private void Скрыть_аннотации_изменений()
    {
        if (Модель_графика_лога?.Annotations == null || Модель_графика_лога.Annotations.Count <= 0)
            return;

        // Gold line annotations are removed one at a time until none is left; removal errors are
        // logged.
        while (Модель_графика_лога.Annotations.FirstOrDefault(аннотация => аннотация is LineAnnotation линейная_аннотация && линейная_аннотация.Color == OxyColors.Gold) is Annotation Аннотация)
        {
            try
            {
                Модель_графика_лога.Annotations.Remove(Аннотация);
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось скрыть аннотации изменений на графике лога. Ошибка: {ex}");
            }
        }

        Обновить_модель_графика();
    }

    /// <summary>
    /// Включить выключить аннотации изменённых параметров на графике лога
    /// </summary>
    private void ВКЛ_ВЫКЛ_аннотации_изменений()
    {
        if (отображать_изменённые_параметры == true)
            Отобразить_аннотации_изменений();
        else
            Скрыть_аннотации_изменений();
    }

    /// <summary>
    /// Перезапуск таймера лога
    /// </summary>
    private void Перезапуск_таймера_лога()
    {
        // Starts only a disabled timer, so a running countdown is not reset.
        if (Таймер_лога != null && Таймер_лога.Enabled == false)
            Таймер_лога.Start();
    }

    /// <summary>
    /// Старт и стоп таймера логирования
    /// </summary>
    private void Старт_Стоп_таймера_лога()
    {
        if (логирование_по_таймеру == true)
            Перезапуск_таймера_лога();
        else
            Таймер_лога?.Stop();
    }

    /// <summary>
    /// Установить интервал таймера лога
    /// </summary>
    private void Установить_интервал_таймера_лога()
    {
        // Zero or negative spans are ignored.
        if (Таймер_лога != null && интервал_лога.TotalMilliseconds > 0)
            Таймер_лога.Interval = интервал_лога.TotalMilliseconds;
    }

    /// <summary>
    /// Удалось заархивировать файл
    /// </summary>
    /// <param name="путь"></param>
    /// <returns></returns>
    private bool Удалось_архивировать_файл(string путь)
    {
        if (string.IsNullOrWhiteSpace(путь) || !File.Exists(путь))
            return false;
        try
        {
            using ZipArchive archive = ZipArchive.Create();
            // The zip holds the single file under its bare name.
            FileInfo fileInfo = new(путь);
            archive.AddEntry(fileInfo.Name, fileInfo);
            // The archive is saved beside the file with the extension replaced, for example "x.db"
            // to "x.zip". Returns true only if saving succeeded.
            archive.SaveTo(путь.Replace(путь.Substring(путь.LastIndexOf(".")), ".zip"), CompressionType.Deflate);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось архивировать файл. Ошибка: {ex}");
        }
        return false;
    }

    /// <summary>
    /// Архивировать старые файлы лога
    /// </summary>
    private void Архивировать_старые_файлы()
    {
        if (string.IsNullOrWhiteSpace(ProjectInformationHelper.MyLogsDirectory) || Directory.Exists(ProjectInformationHelper.MyLogsDirectory) == false)
            return;

        // Today's date as yyyy-MM-dd. Paths containing it are skipped, as are files whose
        // extension contains "zip".
        string название = DateTime.Now.ToString("yyyy-MM-dd");
        string[] файлы = Directory.GetFiles(ProjectInformationHelper.MyLogsDirectory, "*.*", SearchOption.AllDirectories).Where(f => f != null && !f.Substring(f.LastIndexOf('.') + 1).Contains("zip") && !f.Contains(название)).ToArray();

        if (файлы == null || файлы.Length == 0)
            return;

        foreach (string путь in файлы)
        {
            // The original is deleted only after its archive was written.
            if (!string.IsNullOrWhiteSpace(путь) && Удалось_архивировать_файл(путь) && File.Exists(путь))
                File.Delete(путь);
        }
    }

    /// <summary>
    /// Возвращает суммарный объём в байтах БД лога и последний встретившийся первый файл архива заархивированных файлов в папке логов
    /// </summary>
    private (long Основная_БД_размер_в_байтах, string Первый_файл_архива) GetDirectorySize()
    {
        if (string.IsNullOrWhiteSpace(ProjectInformationHelper.MyLogsDirectory) || Directory.Exists(ProjectInformationHelper.MyLogsDirectory) == false)
            return (0, "");

        // Files are sorted by name without their folder; the first .zip in that order is the
        // candidate for deletion.
        string[] файлы = Directory.GetFiles(ProjectInformationHelper.MyLogsDirectory, "*.*", SearchOption.AllDirectories).OrderBy(f => f?.Substring(f.LastIndexOf('\\') + 1)).ToArray();
        string Первый_файл_архива = "";
        long Основная_БД_размер_в_байтах = 0;

        if (файлы.Length != 0)
        {
            // Only archives are deleted to free space: the day's log being written is not one.
            Первый_файл_архива = файлы.FirstOrDefault(f => f.EndsWith(".zip")) ?? "";

            // The total counts every file in the folder tree, archives and databases alike.
            foreach (string путь in файлы)
            {
                if (!string.IsNullOrWhiteSpace(путь) && File.Exists(путь))
                {
                    FileInfo fileInfo = new(путь);
                    Основная_БД_размер_в_байтах += fileInfo.Length;
                }
            }
        }

        return (Основная_БД_размер_в_байтах, Первый_файл_архива);
    }

    /// <summary> 
    /// Получить размер свободного места на диске лога в байтах
    /// </summary>
    /// <returns></returns>
    private long Свободное_место_на_диске()
    {
        if (string.IsNullOrWhiteSpace(ProjectInformationHelper.MyLogsDirectory))
            return 0;

        // The first character of the directory path is passed to DriveInfo as the drive letter.
        DriveInfo Диск_лога = new(ProjectInformationHelper.MyLogsDirectory.Remove(1));
        return Диск_лога.AvailableFreeSpace;
    }

    /// <summary>
    /// Проверка статуса о переполнении лога
    /// </summary>
    private void Проверка_статуса_о_переполнении_лога()
    {
        if (Данные.Состояние_приложения == null)
            return;

        (long Основная_БД_размер_в_байтах, string Первый_файл_архива) = GetDirectorySize();
        // With the defaults (50 GB folder, 2 GB margin, 10 GB reserve), the flag is set once the
        // folder reaches 48 GB or free disk space falls to 12 GB or less.
        Данные.Состояние_приложения.Лог_параметров_переполнен = Макс_размер_папки_в_байтах - Основная_БД_размер_в_байтах <= Остаток_места_лога_в_байтах || Свободное_место_на_диске() - Остаток_места_на_диске_в_байтах <= Остаток_места_лога_в_байтах;
    }

    /// <summary>
    /// Проверить максимальный размер
    /// </summary>
    private void Проверить_максимальный_размер()
    {
        (long Основная_БД_размер_в_байтах, string Первый_файл_архива) = GetDirectorySize();

        // Without archives nothing can be deleted, which also ends the recursion.
        if (string.IsNullOrWhiteSpace(Первый_файл_архива))
            return;

        // Deletes the first archive and checks again, one archive per call, until both limits are
        // met or no archive remains.
        if (Основная_БД_размер_в_байтах >= Макс_размер_папки_в_байтах || Свободное_место_на_диске() <= Остаток_места_на_диске_в_байтах)
        {
            if (File.Exists(Первый_файл_архива))
                File.Delete(Первый_файл_архива);
            Проверить_максимальный_размер();
        }
    }

    /// <summary>
    /// Удалить пустые папки
    /// </summary>
    /// <param name="path"></param>
    private void Удалить_пустые_папки(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return;

        DirectoryInfo dir = new(path);
        // Subfolders are processed first, so a parent that they leave empty can be removed in the
        // same call.
        int dirs_length = dir.GetDirectories().Length;
        int files_length = dir.GetFiles().Length;

        if (dirs_length > 0)
        {
            foreach (DirectoryInfo nextDir in dir.GetDirectories())
            {
                Удалить_пустые_папки(nextDir?.FullName);
            }
        }

        // A folder that contains any file is kept.
        if (files_length > 0)
            return;

        // Subfolders are counted again after the recursion, since some may have been deleted.
        if (dir.GetDirectories().Length + files_length == 0)
            dir.Delete();
    }

    /// <summary>
    /// Основная функция работы с файлами
    /// </summary>
    public void Работа_с_файлами()
    {
        // Runs only while recording. Archiving comes first, then the overflow flag, then deleting
        // archives over the limits.
        if (Лог_активен == false)
            return;

        Архивировать_старые_файлы();
        Проверка_статуса_о_переполнении_лога();
        Проверить_максимальный_размер();
    }

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    private protected void NotifyPropertyChanged(string info)
    {
        // Raises PropertyChanged for bindings; without handlers nothing happens.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }

    #endregion
}
