namespace MViewer.Классы.Приложение;

/// <summary>
/// Представляет класс, отслеживающий прогресс и видимость строки состояния, а также событие
/// изменения свойств для уведомления об изменениях.
/// </summary>
/// <remarks>Класс реализует интерфейс INotifyPropertyChanged, позволяя подписчикам
/// получать уведомления об изменениях свойств Значение и Видимость. При
/// изменении Значение автоматически уведомляется об изменении Проценты. Класс может использоваться
/// для привязки данных в WPF приложениях для отображения прогресса и скрытия/показа строки состояния
/// в зависимости от состояния.</remarks>
public class Прогресс_класс : INotifyPropertyChanged
{
    /// <summary>
    /// The value is shown as a percentage, so the expected range is 0 to 100.
    /// </summary>
    private double _value;
    private Visibility _visibility;

    /// <summary>
    /// Получает или задает числовое значение, отображаемое в пользовательском интерфейсе.
    /// </summary>
    public double Значение
    {
        get => _value;
        set
        {
            // Проценты is derived from this value, so both names are notified every time the value
            // is set.
            _value = value;
            NotifyPropertyChanged(nameof(Значение));
            NotifyPropertyChanged(nameof(Проценты));
        }
    }

    /// <summary>
    /// Получает или задает видимость элемента интерфейса пользователя.
    /// </summary>
    public Visibility Видимость
    {
        get => _visibility;
        set
        {
            // Notification is raised on every set, even when the value does not change.
            _visibility = value;
            NotifyPropertyChanged(nameof(Видимость));
        }
    }

    /// <summary>
    /// Получает представление процентов в виде строки.
    /// </summary>
    public string Проценты => double.IsNaN(_value) ? "0%" : _value.ToString(@"###") + "%";

    /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged" />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Вызывает событие PropertyChanged для указанного свойства, уведомляя всех подписчиков об изменении значения свойства.
    /// </summary>
    /// <remarks>Если ни одного подписчика нет, событие не вызывается.</remarks>
    /// <param name="info">Имя свойства, значение которого изменилось.</param>
    protected void NotifyPropertyChanged(string info)
    {
        // Handlers run on the calling thread.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
