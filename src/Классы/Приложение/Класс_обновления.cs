namespace MViewer.Классы.Приложение;

/// <summary>
/// Представляет информацию об обновлениях программного обеспечения, включая текущую версию, обнаруженные обновления и состояние процесса обновления.
/// </summary>
/// <remarks>Класс хранит сведения, используемые в процессе обновления. Он реализует интерфейс INotifyPropertyChanged,
/// позволяя привязывать пользовательские интерфейсы к изменениям состояния обновления.</remarks>
[Serializable]
public class Класс_обновления : INotifyPropertyChanged
{
    /// <summary>
    /// Используется для загрузки обновлений с удаленного сервера по протоколу HTTP(S).
    /// </summary>
    public WebClient Клиент;

    /// <summary>
    /// Представляет текущую версию программного обеспечения или системы в числовом формате.
    /// </summary>
    public int Текущая_версия;

    /// <summary>
    /// Используется для хранения числового значения, обнаруженного в ходе выполнения операции.
    /// </summary>
    public int Обнаруженное_число;

    /// <summary>
    /// Используется для указания необходимости завершения работы приложения или сервиса.
    /// </summary>
    public bool Завершение_работы;

    /// <summary>
    /// Используется для хранения информации о версии, обнаруженной в ходе работы приложения.
    /// </summary>
    public string Обнаруженная_версия;

    /// <summary>
    /// Используется для хранения пути к папке на рабочем столе пользователя.
    /// </summary>
    public string Папка_на_рабочем_столе;

    /// <summary>
    /// Представляет путь к последней доступной версии приложения или программного обеспечения.
    /// </summary>
    public string Путь_к_актуальной_версии;
        
    /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged" />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Вызывает событие PropertyChanged для указанного свойства, уведомляя всех подписчиков об изменении значения свойства.
    /// </summary>
    /// <remarks>Если ни одного подписчика нет, событие не вызывается.</remarks>
    /// <param name="info">Имя свойства, значение которого изменилось.</param>
    protected void NotifyPropertyChanged(string info)
    {
        // Handlers run on whichever thread calls this.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
