using MViewer.Классы.Устройство.Параметр;

namespace MViewer.SignalGenerator.ViewModels;

/// <summary>
/// Строка списка выбора параметра: сам параметр, поддерживает ли его генератор, и текст,
/// по которому ищет фильтр окна (в верхнем регистре).
/// </summary>
public sealed class ParameterPickerItem
{
    public ParameterPickerItem(Parameter parameter, bool isSupported)
    {
        Parameter = parameter;
        IsSupported = isSupported;
        DisplayName = string.IsNullOrWhiteSpace(parameter?.Единица_измерения)
            ? parameter?.Название ?? string.Empty
            : $"{parameter.Название}, {parameter.Единица_измерения}";
        SearchText = $"{parameter?.Название} {parameter?.Адрес} {parameter?.Тэг}".ToUpperInvariant();
    }

    public Parameter Parameter { get; }

    public bool IsSupported { get; }

    public string DisplayName { get; }

    public string Address => Parameter?.Адрес ?? string.Empty;

    public string SearchText { get; }
}
