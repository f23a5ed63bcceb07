namespace MViewer.Классы.Приложение;

/// <summary>
/// Класс, отвечающий за хранение размеров элементов окна.
/// </summary>
[Serializable]
public class Размер : INotifyPropertyChanged
{
    /// <summary>
    /// The backing fields are written through the properties, which raise notification. Bindings
    /// with TwoWay mode also write back into them.
    /// </summary>
    private double окно_таблиц;
    private double ширина_дерева;
    private double ширина_таблицы;
    private double ширина_сплиттера;
    private double ширина_окна_пульта;
    private double высота_окна_пульта;
    private double окно_выбора_устройств;
    private double ширина_колонки_свойств_контрола;
    private double ширина_колонки_редактирования_пульта;
    /// <summary>
    /// These two public fields remember the last width above zero. They let a column collapse to 0
    /// and later return to its earlier size.
    /// </summary>
    public double предыдущая_ширина_свойств_контрола;
    public double предыдущая_ширина_колонки_редактирования;

    /// <summary>
    /// Ширина окна в приложении.
    /// </summary>
    public double Окно_таблиц
    {
        get => окно_таблиц;
        set
        {
            окно_таблиц = value;
            NotifyPropertyChanged("Окно_таблиц");
        }
    }

    /// <summary>
    /// Устанавливает или возвращает ширину дерева.
    /// </summary>
    public double Ширина_дерева
    {
        get => ширина_дерева;
        set
        {
            ширина_дерева = value;
            NotifyPropertyChanged("Ширина_дерева");
        }
    }

    /// <summary>
    /// Устанавливает или возвращает ширину таблицы.
    /// </summary>
    public double Ширина_таблицы
    {
        get => ширина_таблицы;
        set
        {
            ширина_таблицы = value;
            NotifyPropertyChanged("Ширина_таблицы");
        }
    }

    /// <summary>
    /// Ширина сплиттера.
    /// </summary>
    public double Ширина_сплиттера
    {
        get => ширина_сплиттера;
        set
        {
            ширина_сплиттера = value;
            NotifyPropertyChanged("Ширина_сплиттера");
        }
    }

    /// <summary>
    /// Устанавливает или получает ширину окна пульта.
    /// </summary>
    public double Ширина_окна_пульта
    {
        get => ширина_окна_пульта;
        set
        {
            ширина_окна_пульта = value;
            NotifyPropertyChanged("Ширина_окна_пульта");
        }
    }

    /// <summary>
    /// Устанавливает или возвращает высоту окна пульта.
    /// </summary>
    public double Высота_окна_пульта
    {
        get => высота_окна_пульта;
        set
        {
            высота_окна_пульта = value;
            NotifyPropertyChanged("Высота_окна_пульта");
        }
    }

    /// <summary>
    /// Свойство, используемое для привязки данных к окну выбора устройств.
    /// </summary>
    public double Окно_выбора_устройств
    {
        get => окно_выбора_устройств;
        set
        {
            окно_выбора_устройств = value;
            NotifyPropertyChanged("Окно_выбора_устройств");
        }
    }

    /// <summary>
    /// Ширина колонки свойств контрола.
    /// </summary>
    public double Ширина_колонки_свойств_контрола
    {
        get => ширина_колонки_свойств_контрола;
        set
        {
            ширина_колонки_свойств_контрола = value;
            // Zero or a negative width collapses the column but keeps the remembered width.
            // Example: setting 300 and then 0 leaves the remembered width at 300.
            if (ширина_колонки_свойств_контрола > 0)
            {
                предыдущая_ширина_свойств_контрола = ширина_колонки_свойств_контрола;
            }

            NotifyPropertyChanged("Ширина_колонки_свойств_контрола");
        }
    }

    /// <summary>
    /// Устанавливает или возвращает ширину колонки, используемой для редактирования пульта управления.
    /// </summary>
    public double Ширина_колонки_редактирования_пульта
    {
        get => ширина_колонки_редактирования_пульта;
        set
        {
            ширина_колонки_редактирования_пульта = value;
            // This works the same way as the properties column: only a positive width replaces the
            // remembered one.
            if (ширина_колонки_редактирования_пульта > 0)
            {
                предыдущая_ширина_колонки_редактирования = ширина_колонки_редактирования_пульта;
            }

            NotifyPropertyChanged("Ширина_колонки_редактирования_пульта");
        }
    }
        
    /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged" />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Вызывает событие PropertyChanged для указанного свойства, уведомляя всех подписчиков об изменении значения свойства.
    /// </summary>
    /// <remarks>Если ни одного подписчика нет, событие не вызывается.</remarks>
    /// <param name="info">Имя свойства, значение которого изменилось.</param>
    protected void NotifyPropertyChanged(string info)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
