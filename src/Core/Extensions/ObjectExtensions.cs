namespace MViewer.Core.Extensions;

public static class ObjectExtensions
{
    /// <summary>Передаёт значение в функцию и возвращает её результат (для цепочек вызовов).</summary>
    public static TResult Let<T, TResult>(this T value, Func<T, TResult> func) => func(value);

    /// <summary>Добавляет пару, если ключа ещё нет; иначе ничего не меняет и возвращает false.</summary>
    public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (dictionary.ContainsKey(key))
            return false;
        dictionary.Add(key, value);
        return true;
    }
}
