namespace MViewer.Core.Classes;

/// <summary>
/// Групповые операции над коллекциями и сравнение двух списков как наборов.
/// </summary>
public static class CollectionExtensions
{
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items.ToList())
            collection.Add(item);
    }

    public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items.ToList())
            collection.Remove(item);
    }

    /// <summary>
    /// Сравнивает состав двух последовательностей без учёта порядка.
    /// included — элементы other, которых нет в source; removed — элементы source, которых нет в other.
    /// Возвращает true, когда обе разницы пусты.
    /// </summary>
    public static bool SequenceEqual<T>(this IEnumerable<T> source, IEnumerable<T> other,
        out List<T> included, out List<T> removed)
    {
        var first = source.ToList();
        var second = other.ToList();
        included = second.Where(item => !first.Contains(item)).ToList();
        removed = first.Where(item => !second.Contains(item)).ToList();
        return included.Count == 0 && removed.Count == 0;
    }
}
