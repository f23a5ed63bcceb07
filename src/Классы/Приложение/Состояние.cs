/*
 * Keeps serializable application state whose setters raise PropertyChanged; several setters also
 * drive the main window and the panel window directly. Setting Путь_к_файлу recomputes
 * Наличие_пути and updates the project name label, close button and border of Данные.Главное_окно.
 * Setting Редактирование_пульта binds the panel's editing and properties column widths to
 * Данные.Размеры_элементов, restores or zeroes those widths, sizes the splitter columns and
 * toolbar rows, then re-selects the current control. The six oscilloscope button properties share
 * one bool array, and each write recomputes Работает_буфер; two counters wrap back to zero instead
 * of growing.
 */
using System.IO;

namespace MViewer.Классы.Приложение;

/// <summary>
/// Класс, отвечающий за хранение состояния приложения.
/// </summary>
[Serializable]
public class Состояние : INotifyPropertyChanged
{
    private float _cpLoadValue;
    private bool наличие_пути;
    private int процент_посылок;
    private string путь_к_файлу;
    private long[] время_пакета;
    private short текущая_посылка;
    private TimeSpan среднее_время;
    private DateTime системное_время;
    private int пауза_между_запросами;
    private bool редактирование_пульта;
    private short крайний_индекс_элемента;
    private bool лог_параметров_переполнен;
    private bool открытие_сохранение_проекта;

    public bool Работает_буфер; // <-- метод Обновить_статус_осциллографа, отвечает за эту переменную

    /// <summary>
    /// Поле содержит тот факт, было ли записано устройство с момента запуска приложения.
    /// </summary>
    public bool Настройки_буфера_записаны; // false при запуске приложения.

    /// <summary>
    /// XmlIgnore keeps this list out of XML serialization; the constructor gives it an empty list.
    /// </summary>
    [XmlIgnore]
    public List<bool> Удачные_посылки;

    /// <summary>
    /// Загруженность процессора.
    /// </summary>
    public float CPLoadValue
    {
        get => _cpLoadValue;
        set
        {
            _cpLoadValue = value;
            NotifyPropertyChanged(nameof(CPLoadValue));
        }
    }

    /// <summary>
    /// Проверка файла на наличие.
    /// </summary>
    public bool Наличие_пути
    {
        get => наличие_пути;
        set
        {
            наличие_пути = value;
            NotifyPropertyChanged(nameof(Наличие_пути));
        }
    }

    /// <summary>
    /// Отображает процент удачных посылок.
    /// </summary>
    public int Процент_удачных_посылок
    {
        get => процент_посылок;
        set
        {
            процент_посылок = value;
            NotifyPropertyChanged(nameof(Процент_удачных_посылок));
        }
    }

    /// <summary>
    /// Путь к файлу.
    /// </summary>
    public string Путь_к_файлу
    {
        get => путь_к_файлу;
        set
        {
            путь_к_файлу = value;
            // A path counts as present only if it is not blank and contains ".xml" or ".mv"
            // anywhere in it. So "proj.mv" and "a.xml.bak" give true, while "proj.txt" or null
            // give false. This assignment goes through the property and raises its own
            // notification.
            Наличие_пути = !string.IsNullOrWhiteSpace(путь_к_файлу) && (путь_к_файлу.Contains(".xml")
                                                                      || путь_к_файлу.Contains(".mv"));
            // The UI part is skipped when the main window or its label is not available yet, while
            // the path is still stored and notified.
            var главное_окно = Данные.Главное_окно;
            var видимое_название = главное_окно?.Лэйбл_название_проекта;
            if (видимое_название != null)
            {
                // The label shows only the file name, so a full path ending in "a.mv" shows
                // "a.mv". With no valid path, the label is empty.
                видимое_название.Text = наличие_пути ? Path.GetFileName(путь_к_файлу) : "";
                var кнопка_закрытия_файла = главное_окно.Кнопка_закрыть_проект;
                if (кнопка_закрытия_файла != null)
                {
                    // The close button is collapsed and the border hidden whenever the label is
                    // empty. Hidden keeps the border's layout space, while Collapsed removes the
                    // button's.
                    кнопка_закрытия_файла.Visibility = string.IsNullOrWhiteSpace(видимое_название.Text)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                    главное_окно.ProjectBorder.Visibility = string.IsNullOrWhiteSpace(видимое_название.Text)
                        ? Visibility.Hidden
                        : Visibility.Visible;
                }
            }

            NotifyPropertyChanged(nameof(Путь_к_файлу));
        }
    }

    /// <summary>
    /// Массив времени пакета.
    /// </summary>
    public long[] Время_пакета
    {
        get => время_пакета;
        set
        {
            время_пакета = value;
            NotifyPropertyChanged(nameof(Время_пакета));
        }
    }

    /// <summary>
    /// Текущая посылка.
    /// </summary>
    public short Текущая_посылка
    {
        get => текущая_посылка;
        // Values above 99 wrap to 0, so 100 becomes 0 and 99 stays 99. Other values, negatives
        // included, are stored as given, and no notification is raised.
        set => текущая_посылка = value > 99 ? (short)0 : value;
    }

    /// <summary>
    /// Среднее время.
    /// </summary>
    public TimeSpan Среднее_время
    {
        get => среднее_время;
        set
        {
            среднее_время = value;
            NotifyPropertyChanged(nameof(Среднее_время));
        }
    }

    /// <summary>
    /// Системное время.
    /// </summary>
    public DateTime Системное_время
    {
        get => системное_время;
        set
        {
            системное_время = value;
            NotifyPropertyChanged(nameof(Системное_время));
        }
    }

    /// <summary>
    /// Работающий или нет режим редактирования пульта.
    /// </summary>
    public bool Редактирование_пульта
    {
        get => редактирование_пульта;
        set
        {
            редактирование_пульта = value;
            // Layout is updated before the control selection, and both run before subscribers are
            // notified, so handlers see the final column widths and selection.
            Изменить_размеры_окна_Пульт();
            Выделить_текущий_контрол();
            NotifyPropertyChanged(nameof(Редактирование_пульта));
        }
    }

    /// <summary>
    /// Проверка индекса элемента на 9.
    /// </summary>
    public short Крайний_индекс_элемента
    {
        get => крайний_индекс_элемента;
        // Values above 9 wrap to 0 (10 becomes 0, 9 stays 9), and no change notification is
        // raised.
        set => крайний_индекс_элемента = value > 9 ? (short)0 : value;
    }

    /// <summary>
    /// Поле проверяет параметр в datagrid логгера, не переполнится ли 32-разрядное целое число
    /// при умножении параметра.
    /// </summary>
    public bool Лог_параметров_переполнен
    {
        get => лог_параметров_переполнен;
        set
        {
            лог_параметров_переполнен = value;
            NotifyPropertyChanged(nameof(Лог_параметров_переполнен));
        }
    }

    /// <summary>
    /// Открытие или сохранение проекта.
    /// </summary>
    public bool Открытие_сохранение_проекта
    {
        get => открытие_сохранение_проекта;
        set
        {
            открытие_сохранение_проекта = value;
            NotifyPropertyChanged(nameof(Открытие_сохранение_проекта));
        }
    }

    /// <summary>
    /// Кнопка осциллографа.
    /// </summary>
    public bool Первая_кнопка_осциллографа_нажата
    {
        // The six button properties read and write slots 0 to 5 of the shared array, and each
        // setter refreshes Работает_буфер before notifying.
        get => _buttonsOscilloscopeIsChecked[0];
        set
        {
            _buttonsOscilloscopeIsChecked[0] = value;
            Обновить_статус_осциллографа();
            NotifyPropertyChanged(nameof(Первая_кнопка_осциллографа_нажата));
        }
    }

    /// <summary>
    /// Кнопка осциллографа.
    /// </summary>
    public bool Вторая_кнопка_осциллографа_нажата
    {
        get => _buttonsOscilloscopeIsChecked[1];
        set
        {
            _buttonsOscilloscopeIsChecked[1] = value;
            Обновить_статус_осциллографа();
            NotifyPropertyChanged(nameof(Вторая_кнопка_осциллографа_нажата));
        }
    }

    /// <summary>
    /// Кнопка осциллографа.
    /// </summary>
    public bool Третья_кнопка_осциллографа_нажата
    {
        get => _buttonsOscilloscopeIsChecked[2];
        set
        {
            _buttonsOscilloscopeIsChecked[2] = value;
            Обновить_статус_осциллографа();
            NotifyPropertyChanged(nameof(Третья_кнопка_осциллографа_нажата));
        }
    }

    /// <summary>
    /// Кнопка осциллографа.
    /// </summary>
    public bool Четвертая_кнопка_осциллографа_нажата
    {
        get => _buttonsOscilloscopeIsChecked[3];
        set
        {
            _buttonsOscilloscopeIsChecked[3] = value;
            Обновить_статус_осциллографа();
            NotifyPropertyChanged(nameof(Четвертая_кнопка_осциллографа_нажата));
        }
    }

    /// <summary>
    /// Кнопка осциллографа.
    /// </summary>
    public bool Пятая_кнопка_осциллографа_нажата
    {
        get => _buttonsOscilloscopeIsChecked[4];
        set
        {
            _buttonsOscilloscopeIsChecked[4] = value;
            Обновить_статус_осциллографа();
            NotifyPropertyChanged(nameof(Пятая_кнопка_осциллографа_нажата));
        }
    }

    /// <summary>
    /// Кнопка осциллографа.
    /// </summary>
    public bool Шестая_кнопка_осциллографа_нажата
    {
        get => _buttonsOscilloscopeIsChecked[5];
        set
        {
            _buttonsOscilloscopeIsChecked[5] = value;
            Обновить_статус_осциллографа();
            NotifyPropertyChanged(nameof(Шестая_кнопка_осциллографа_нажата));
        }
    }

    /// <summary>
    /// Вернуть или получить массив кнопок по индексу.
    /// </summary>
    public bool[] GetArrayButtonsOscilloscopeIsChecked
    {
        get => _buttonsOscilloscopeIsChecked;
        // Assigning a new array replaces the storage for all six buttons without recomputing
        // Работает_буфер or raising notifications. An array shorter than six makes the higher
        // button getters throw IndexOutOfRangeException.
        set => _buttonsOscilloscopeIsChecked = value;
    }

    /// <summary>
    /// Обновление статуса осциллографа.
    /// </summary>
    private void Обновить_статус_осциллографа()
    {
        // The buffer counts as running when at least one button is pressed: only the third pressed
        // gives true, and none pressed gives false.
        Работает_буфер = _buttonsOscilloscopeIsChecked.Contains(true);
    }

    /// <summary>
    /// Привязки для колонок.
    /// </summary>
    /// <param name="свойство">Свойство.</param>
    private Binding Привязка_ширины_колонок(string свойство)
    {
        // The binding's Source is the Размер instance current at creation time, so it keeps
        // pointing there even if Данные.Размеры_элементов is replaced later. TwoWay with
        // PropertyChanged writes column resizing back to the Размер property immediately.
        return new Binding()
        {
            Source = Данные.Размеры_элементов,
            Path = new PropertyPath(свойство),
            Mode = BindingMode.TwoWay,
            Converter = new Отображение_Converter(),
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    /// <summary>
    /// Установить привязку для колонок.
    /// </summary>
    /// <param name="колонка">Колонка.</param>
    /// <param name="свойство">Свойство.</param>
    private void Установить_привязку_ширины_колонки(ColumnDefinition колонка, string свойство)
    {
        // Each of these guards silently skips binding and leaves the column width unbound.
        if (колонка == null) return;
        if (Данные.Размеры_элементов == null) return;
        if (string.IsNullOrWhiteSpace(свойство)) return;
        // A binding is set only once per column, so toggling editing mode repeatedly does not
        // replace the first binding.
        if (BindingOperations.GetBinding(колонка, ColumnDefinition.WidthProperty) == null)
            BindingOperations.SetBinding(колонка, ColumnDefinition.WidthProperty, Привязка_ширины_колонок(свойство));
    }

    /// <summary>
    /// Установить привязки для колонок.
    /// </summary>
    /// <param name="пульт">Пульт.</param>
    private void Установить_привязки_колонок_редактирования_и_свойств(MViewer.Пульт пульт)
    {
        // An instance under construction is not stored in Данные.Состояние_приложения yet. If no
        // earlier instance is stored there, the constructor's editing-mode assignment skips
        // binding.
        if (Данные.Состояние_приложения == null) return;
        if (пульт == null) return;

        Установить_привязку_ширины_колонки(пульт.Колонка_редактирования, nameof(Размер.Ширина_колонки_редактирования_пульта));
        Установить_привязку_ширины_колонки(пульт.Колонка_свойств, nameof(Размер.Ширина_колонки_свойств_контрола));
    }

    /// <summary>
    /// Установить ширину колонок пульта.
    /// </summary>
    /// <param name="пульт">Пульт.</param>
    /// <param name="размеры">Размеры.</param>
    private void Установить_ширину_колонок(MViewer.Пульт пульт, Размер размеры)
    {
        if (пульт?.Колонка_сплиттер_1 == null || пульт.Колонка_сплиттер_2 == null) return;
        if (размеры == null) return;

        // Switching editing off writes 0, which the Размер setters do not record as the previous
        // width, so the remembered value survives. For example, at width 300, turning editing off
        // gives 0 and keeps 300; turning it on again restores 300.
        размеры.Ширина_колонки_редактирования_пульта = редактирование_пульта
            ? размеры.предыдущая_ширина_колонки_редактирования
            : 0;
        размеры.Ширина_колонки_свойств_контрола = редактирование_пульта
            ? размеры.предыдущая_ширина_свойств_контрола
            : 0;
        // Both splitter columns are 10 pixels wide in editing mode and 0 otherwise.
        пульт.Колонка_сплиттер_1.Width = редактирование_пульта ? new GridLength(10) : new GridLength(0);
        пульт.Колонка_сплиттер_2.Width = редактирование_пульта ? new GridLength(10) : new GridLength(0);
    }

    /// <summary>
    /// Задает высоту строк в окне редактирования пульта.
    /// </summary>
    /// <param name="пульт">Пульт.</param>
    private void SetRowsHeight(MViewer.Пульт пульт)
    {
        // Assumes пульт is not null, which its only caller checks first. In editing mode the
        // toolbar row gets 30 pixels and its splitter 5; otherwise both get 0.
        пульт.ControlPanel.Height = редактирование_пульта ? new GridLength(30) : new GridLength(0);
        пульт.ControlPanelSplitter.Height = редактирование_пульта ? new GridLength(5) : new GridLength(0);
    }

    /// <summary>
    /// Корректировка предыдущих значений колонок управляющего редактирования.
    /// </summary>
    /// <param name="размеры">Размер.</param>
    private void Корректировка_предыдущих_значений_колонок(Размер размеры)
    {
        if (размеры == null) return;
        // A remembered width of 0, as on first use, becomes 250, so turning editing on shows the
        // columns instead of restoring zero width.
        if (размеры.предыдущая_ширина_колонки_редактирования == 0) размеры.предыдущая_ширина_колонки_редактирования = 250;
        if (размеры.предыдущая_ширина_свойств_контрола == 0) размеры.предыдущая_ширина_свойств_контрола = 250;
    }

    /// <summary>
    /// Выделить текущий контрол.
    /// </summary>
    private void Выделить_текущий_контрол()
    {
        if (Данные.Контролы_пульта == null) return;
        if (Данные.Контролы_пульта.Count == 0) return;
        // Every control is deselected first, with null entries skipped, so leaving editing mode
        // clears any highlight.
        foreach (Классы.Пульт.Класс_контрола контрол in Данные.Контролы_пульта)
        {
            if (контрол == null) continue;
            контрол.Выделенный = false;
        }

        // Only in editing mode is the current control, if any, highlighted again.
        if (редактирование_пульта)
        {
            if (Данные.Текущий_контрол == null) return;
            Данные.Текущий_контрол.Выделенный = true;
        }
    }

    /// <summary>
    /// Изменение размеров окна Пульт управления.
    /// </summary>
    private void Изменить_размеры_окна_Пульт()
    {
        // Nothing happens without stored sizes or an open panel window.
        var размеры = Данные.Размеры_элементов;
        if (размеры == null) return;
        var пульт = MViewer.MainWindow.Окно_пульта;
        if (пульт == null) return;

        // Order matters here. Bindings are attached before widths are written so the writes reach
        // the columns, and previous widths are corrected before being restored so a first switch
        // does not restore 0.
        Установить_привязки_колонок_редактирования_и_свойств(пульт);
        Корректировка_предыдущих_значений_колонок(размеры);
        Установить_ширину_колонок(пульт, размеры);
        SetRowsHeight(пульт);
    }

    /// <summary>
    /// Field initializers run before the constructor body, so the array exists when the constructor
    /// assigns the button properties.
    /// </summary>
    private bool[] _buttonsOscilloscopeIsChecked = new bool[6];

    public Состояние()
    {
        // Values go through the property setters, but nothing can have subscribed yet, so no
        // notifications reach listeners.
        CPLoadValue = 0;
        Время_пакета = new long[10];
        Крайний_индекс_элемента = 0;
        Процент_удачных_посылок = 0;
        Текущая_посылка = 0;
        Удачные_посылки = new List<bool>();
        Работает_буфер = false;
        
        // Each of these assignments also recomputes Работает_буфер, leaving it false.
        Первая_кнопка_осциллографа_нажата = false;
        Вторая_кнопка_осциллографа_нажата = false;
        Третья_кнопка_осциллографа_нажата = false;
        Четвертая_кнопка_осциллографа_нажата = false;
        Пятая_кнопка_осциллографа_нажата = false;
        Шестая_кнопка_осциллографа_нажата = false;
        Настройки_буфера_записаны = false;
        // Set last: turning editing mode on lays out the panel window and selects the current
        // control, if those already exist.
        Редактирование_пульта = true;
    }

    /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged" />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Вызывает событие PropertyChanged для указанного имени свойства, уведомляя всех подписчиков об изменении свойства.
    /// </summary>
    /// <remarks>Если ни одного подписчика нет, событие не вызывается.</remarks>
    /// <param name="info">Имя свойства, значение которого изменилось.</param>
    protected void NotifyPropertyChanged(string info)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
