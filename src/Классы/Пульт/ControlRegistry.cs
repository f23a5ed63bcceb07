/*
 * Keeps a catalogue of control descriptors and looks them up either by display name or by control
 * type. The constructor drops null or unnamed descriptors and indexes the rest by name. It also
 * groups them by type and keeps the first descriptor of each type, but only if every descriptor of
 * that type shows the same set of property panel rows. GetCommonVisibleRows builds on the type
 * index to find the rows a mixed selection shares. CreateDefault supplies the built-in catalogue,
 * in which several display names map to one type and reuse one row set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace MViewer.Классы.Пульт;

public sealed class ControlRegistry
{
    /// <summary>
    /// Names are compared ordinally, so lookups are case-sensitive, and a repeated display name
    /// makes ToDictionary throw ArgumentException at construction.
    /// </summary>
    private readonly IReadOnlyDictionary<string, ControlDescriptor> _descriptorsByName;
    /// <summary>
    /// Holds one entry per type: the first descriptor of that type in input order.
    /// </summary>
    private readonly IReadOnlyDictionary<Тип_контрола, ControlDescriptor> _descriptorsByType;

    public ControlRegistry(IEnumerable<ControlDescriptor> descriptors)
    {
        if (descriptors == null) throw new ArgumentNullException(nameof(descriptors));

        // Null descriptors and those with an empty or whitespace DisplayName are skipped without
        // error, so they can be found neither by name nor by type.
        var list = descriptors.Where(descriptor => descriptor != null && !string.IsNullOrWhiteSpace(descriptor.DisplayName)).ToList();
        _descriptorsByName = list.ToDictionary(descriptor => descriptor.DisplayName, StringComparer.Ordinal);
        // In CreateDefault the three "Индикатор" entries share Тип_контрола.Лампочка and
        // indicatorRows, so Лампочка maps to the "Индикатор 1" descriptor.
        _descriptorsByType = list.GroupBy(descriptor => descriptor.Type).ToDictionary(group => group.Key, group =>
        {
            var first = group.First();
            // Rows are compared as sets, so order does not matter; a mismatch throws so that
            // GetByType's result cannot depend on which descriptor happens to come first.
            if (group.Any(descriptor => !VisibleRowsEqual(first.VisibleRows, descriptor.VisibleRows)))
                throw new InvalidOperationException($"Control type '{group.Key}' has inconsistent property panel rows.");
            return first;
        });
    }

    /// <summary>
    /// A blank name throws ArgumentException and an unknown name throws KeyNotFoundException;
    /// TryGetByName returns false for both cases instead.
    /// </summary>
    public ControlDescriptor GetByName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Control name is not specified.", nameof(name));
        if (_descriptorsByName.TryGetValue(name, out var descriptor)) return descriptor;
        throw new KeyNotFoundException($"Control descriptor '{name}' is not registered.");
    }

    public bool TryGetByName(string name, out ControlDescriptor descriptor)
    {
        descriptor = null;
        // The short-circuit leaves descriptor null when the name is blank, so TryGetValue is never
        // called with it.
        return !string.IsNullOrWhiteSpace(name) && _descriptorsByName.TryGetValue(name, out descriptor);
    }

    public ControlDescriptor GetByType(Тип_контрола type)
    {
        // A type is present only if at least one named, non-null descriptor of that type was
        // passed to the constructor.
        if (_descriptorsByType.TryGetValue(type, out var descriptor)) return descriptor;
        throw new KeyNotFoundException($"Control descriptor with type '{type}' is not registered.");
    }

    /// <summary>
    /// Rows shown for a multiple selection: those every selected type shows. Unregistered types
    /// throw as in GetByType; no types give no rows.
    /// </summary>
    public IReadOnlyCollection<PropertyPanelRow> GetCommonVisibleRows(IEnumerable<Тип_контрола> types)
    {
        // Null marks that no type has been seen yet, so the first type seeds the set and each
        // later type narrows it; e.g. Кнопка {ControlColor, ControlText, KeyPicker,
        // RecordableAndResettableValue} with Лампочка {Indicator, ControlText, WriteableProperty}
        // leaves {ControlText}.
        HashSet<PropertyPanelRow> common = null;
        foreach (var type in types ?? Enumerable.Empty<Тип_контрола>())
        {
            // Copying into a new set keeps IntersectWith from changing a descriptor's own row
            // collection.
            if (common == null) common = new HashSet<PropertyPanelRow>(GetByType(type).VisibleRows);
            else common.IntersectWith(GetByType(type).VisibleRows);
        }
        // A null or empty sequence of types yields an empty set rather than null.
        return common ?? new HashSet<PropertyPanelRow>();
    }

    public static ControlRegistry CreateDefault()
    {
        // Descriptors of one type reuse the same row array, so VisibleRowsEqual succeeds on the
        // reference check in the constructor.
        var buttonRows = Rows(PropertyPanelRow.ControlColor, PropertyPanelRow.ControlText, PropertyPanelRow.KeyPicker, PropertyPanelRow.RecordableAndResettableValue);
        var buttonStateRows = Rows(PropertyPanelRow.ControlColor, PropertyPanelRow.ControlText, PropertyPanelRow.KeyPicker, PropertyPanelRow.RecordableAndResettableValue, PropertyPanelRow.WriteableProperty, PropertyPanelRow.ControlDefaultState, PropertyPanelRow.ReadableProperty);
        var indicatorRows = Rows(PropertyPanelRow.Indicator, PropertyPanelRow.ControlText, PropertyPanelRow.WriteableProperty);
        var writeReadRangeRows = Rows(PropertyPanelRow.WriteableProperty, PropertyPanelRow.ReadableProperty, PropertyPanelRow.MinimumAndMaximum, PropertyPanelRow.Increment, PropertyPanelRow.Precision);
        var colorRangeRows = Rows(PropertyPanelRow.ControlColor, PropertyPanelRow.MinimumAndMaximum);

        // Display names here must stay unique, and any new entry for an existing Тип_контрола must
        // carry the same row set as the others, or construction throws.
        return new ControlRegistry(new[]
        {
            Descriptor("Кнопка", Тип_контрола.Кнопка, "Кнопка 2", 100, 100, Colors.DeepSkyBlue, buttonRows),
            Descriptor("Кнопка 1", Тип_контрола.Кнопка, "Кнопка 1", 100, 100, Colors.DeepSkyBlue, buttonRows),
            Descriptor("Кнопка 2", Тип_контрола.Кнопка, "Кнопка 2", 100, 100, Colors.DeepSkyBlue, buttonRows),
            Descriptor("Текстовое поле", Тип_контрола.Число, "Текстовое поле", 150, 50, Colors.White, writeReadRangeRows),
            Descriptor("Текстовый индикатор", Тип_контрола.Текстовый_индикатор, "Текстовый индикатор", 150, 50, Colors.White, Rows(PropertyPanelRow.ControlColor, PropertyPanelRow.SystemTime, PropertyPanelRow.Precision)),
            Descriptor("Индикатор 1", Тип_контрола.Лампочка, "Индикатор 1", 100, 100, Colors.Transparent, indicatorRows),
            Descriptor("Индикатор 2", Тип_контрола.Лампочка, "Индикатор 2", 100, 100, Colors.Transparent, indicatorRows),
            Descriptor("Индикатор 3", Тип_контрола.Лампочка, "Индикатор 3", 100, 100, Colors.Transparent, indicatorRows),
            Descriptor("Кнопка с фиксацией", Тип_контрола.Тумблер, "Кнопка с фиксацией", 120, 100, Colors.DeepSkyBlue, buttonStateRows),
            Descriptor("Тумблер", Тип_контрола.Тумблер, "Тумблер", 100, 100, Colors.Transparent, buttonStateRows),
            Descriptor("Переключатель", Тип_контрола.Тумблер, "Переключатель", 100, 100, Colors.Transparent, buttonStateRows),
            Descriptor("Выключатель", Тип_контрола.Тумблер, "Выключатель", 100, 100, Colors.Orange, buttonStateRows),
            Descriptor("Грибок", Тип_контрола.Тумблер, "Грибок", 100, 120, Colors.Red, buttonStateRows),
            Descriptor("Подпись", Тип_контрола.Подпись, "Подпись", 150, 50, Colors.White, Rows(PropertyPanelRow.ControlText)),
            Descriptor("Стрелочный", Тип_контрола.Стрелочный, "Стрелочный", 200, 200, Colors.Black, colorRangeRows),
            Descriptor("Битовая группа", Тип_контрола.Битовая_группа, "Битовая группа", 160, 160, Colors.Transparent, Rows(PropertyPanelRow.BitNames, PropertyPanelRow.WriteableProperty)),
            Descriptor("Слайдер", Тип_контрола.Слайдер, "Слайдер", 250, 50, Colors.White, Rows(PropertyPanelRow.ControlColor, PropertyPanelRow.MinimumAndMaximum, PropertyPanelRow.WriteableProperty, PropertyPanelRow.ReadableProperty, PropertyPanelRow.SliderProperties, PropertyPanelRow.Precision)),
            Descriptor("Изображение", Тип_контрола.Изображение, "Изображение", 100, 100, Colors.White, Rows(PropertyPanelRow.ImageSelection)),
            Descriptor("Выпадающий список", Тип_контрола.Выпадающий_список, "Выпадающий список", 200, 40, Colors.Transparent, Rows(PropertyPanelRow.WriteableProperty)),
            Descriptor("Список UNION", Тип_контрола.Список_UNION, "Список UNION", 200, 40, Colors.Transparent, Rows(PropertyPanelRow.WriteableProperty)),
            Descriptor("Фазовый портрет", Тип_контрола.Фазовый_портрет, "Фазовый портрет", 200, 200, Colors.Transparent, Rows(PropertyPanelRow.OscilloscopePoint, PropertyPanelRow.LabelProperties, PropertyPanelRow.ChartLineProperties, PropertyPanelRow.ChartGridProperties)),
            Descriptor("График", Тип_контрола.График, "График", 200, 200, Colors.Transparent, Rows(PropertyPanelRow.ChartLineProperties, PropertyPanelRow.ChartGridProperties, PropertyPanelRow.TimeLine)),
            Descriptor("Анимация", Тип_контрола.Анимация, "Анимация", 100, 100, Colors.White, Rows(PropertyPanelRow.Animation)),
            Descriptor("Прогрессбар", Тип_контрола.Прогрессбар, "Прогрессбар", 150, 50, Colors.DeepSkyBlue, Rows(PropertyPanelRow.ControlColor, PropertyPanelRow.MinimumAndMaximum, PropertyPanelRow.Progress)),
            Descriptor("Линейка", Тип_контрола.Линейка, "Линейка", 200, 10, Colors.DeepSkyBlue, colorRangeRows),
            Descriptor("Группа", Тип_контрола.Группа, "Группа", 100, 100, Colors.DeepSkyBlue, Rows(PropertyPanelRow.ControlColor, PropertyPanelRow.ControlText)),
            Descriptor("Таблица", Тип_контрола.Таблица, "Таблица", 300, 300, Colors.Transparent, Rows(Array.Empty<PropertyPanelRow>())),
            Descriptor("Системная команда", Тип_контрола.Системная_команда, "Системная команда", 150, 50, Colors.White, Rows(PropertyPanelRow.SystemCommand, PropertyPanelRow.ControlText)),
            Descriptor("Ключи Excel", Тип_контрола.Ключи_Excel, "Ключи Excel", 400, 300, Colors.Transparent, Rows(Array.Empty<PropertyPanelRow>())),
            Descriptor("Строка", Тип_контрола.Строка, "Строка", 150, 50, Colors.White, Rows(Array.Empty<PropertyPanelRow>()))
        });
    }

    private static ControlDescriptor Descriptor(string displayName, Тип_контрола type, string defaultName, double defaultWidth, double defaultHeight, System.Windows.Media.Color defaultColor, IReadOnlyCollection<PropertyPanelRow> visibleRows)
        => new()
        {
            DisplayName = displayName,
            Type = type,
            DefaultName = defaultName,
            DefaultWidth = defaultWidth,
            DefaultHeight = defaultHeight,
            DefaultColor = defaultColor,
            VisibleRows = visibleRows
        };

    /// <summary>
    /// Returns the params array itself; the empty fallback applies only when an explicit null array
    /// is passed.
    /// </summary>
    private static IReadOnlyCollection<PropertyPanelRow> Rows(params PropertyPanelRow[] rows) => rows ?? Array.Empty<PropertyPanelRow>();

    /// <summary>
    /// Identical references match at once and differing counts fail quickly; otherwise membership
    /// is compared as sets, so [ControlText, ControlColor] equals [ControlColor, ControlText].
    /// </summary>
    private static bool VisibleRowsEqual(IReadOnlyCollection<PropertyPanelRow> left, IReadOnlyCollection<PropertyPanelRow> right)
    {
        if (ReferenceEquals(left, right)) return true;
        if (left == null || right == null || left.Count != right.Count) return false;

        return new HashSet<PropertyPanelRow>(left).SetEquals(right);
    }
}
