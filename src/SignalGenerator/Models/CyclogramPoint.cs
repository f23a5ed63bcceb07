using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MViewer.SignalGenerator.Models;

/// <summary>
/// Один участок циклограммы: значение, удерживаемое (или линейно ведомое к следующему участку)
/// в течение TimeSeconds. Строка таблицы циклограммы в окне генератора.
/// </summary>
public sealed class CyclogramPoint : ReactiveObject
{
    /// <summary>Значение участка в единицах параметра.</summary>
    [Reactive]
    public double Value { get; set; }

    /// <summary>Длительность участка, секунды.</summary>
    [Reactive]
    public double TimeSeconds { get; set; }

    [Reactive]
    public CyclogramInterpolation Interpolation { get; set; }

    [Reactive]
    public string Note { get; set; } = string.Empty;
}
