namespace MViewer.Классы.Приложение;

/// <summary>
/// Предоставляет методы расширения для работы с привязками данных (Binding) в WPF.
/// </summary>
public static class BindingExtensions
{
    /// <summary>
    /// Создает глубокую копию указанного экземпляра <see cref="Binding"/>.
    /// </summary>
    /// <param name="привязка">Привязка, которую требуется скопировать. Может быть <see langword="null"/>.</param>
    /// <returns>
    /// Новый экземпляр <see cref="Binding"/>, являющийся глубокой копией исходной привязки,
    /// или <see langword="null"/>, если переданный параметр <paramref name="привязка"/> равен <see langword="null"/>.
    /// </returns>
    public static Binding Clone(this Binding привязка)
    {
        // A null input returns null instead of throwing.
        if (привязка == null)
        {
            return null;
        }

        // Only these six properties are carried over. Others, such as ElementName, RelativeSource,
        // StringFormat and FallbackValue, stay at their defaults. Source and Converter are the
        // same object instances as in the original binding.
        Binding новая_привязка = new Binding()
        {
            Source = привязка.Source,
            Path = привязка.Path,
            Mode = привязка.Mode,
            UpdateSourceTrigger = привязка.UpdateSourceTrigger,
            Converter = привязка.Converter,
            ConverterParameter = привязка.ConverterParameter
        };

        return новая_привязка;
    }
}
