using System.ComponentModel.DataAnnotations;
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
    [Display(Name = "Значение")]
    public double Value { get; set; }

    /// <summary>Длительность участка, секунды.</summary>
    [Reactive]
    [Display(Name = "Время, с")]
    public double TimeSeconds { get; set; }

    [Reactive]
    [Display(Name = "Интерполяция")]
    public CyclogramInterpolation Interpolation { get; set; }

    [Reactive]
    [Display(Name = "Примечание")]
    public string Note { get; set; } = string.Empty;
}
