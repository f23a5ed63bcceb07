/*
 * Collects validation messages for a signal profile at two levels: ValidateProfile returns errors
 * and GetProfileWarnings returns warnings. ValidateProfile checks the write frequency first, then
 * branches on the signal type into type-specific checks. Those checks go through small static
 * helpers that append to one shared list, so every failing rule is reported, not just the first.
 * An empty result means no errors. The warnings compare the signal period, or the length of each
 * cyclogram segment, with the interval between writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MViewer.SignalGenerator.Models;

namespace MViewer.SignalGenerator.Services;

/// <summary>
/// Проверки генератора сигналов. Здесь правила профиля: ошибки, с которыми генерация не
/// запускается и циклограмма не сохраняется, и предупреждения, которые её не останавливают.
/// Проверки параметра и устройства — в SignalValidationService.Target.cs.
/// </summary>
public sealed partial class SignalValidationService
{
    /// <summary>
    /// Returns all errors together; a null profile returns a single error at once because no other
    /// field can be read.
    /// </summary>
    public IReadOnlyList<string> ValidateProfile(SignalProfile profile)
    {
        var errors = new List<string>();
        if (profile is null)
        {
            errors.Add("Профиль генерации не задан.");
            return errors;
        }

        // This runs before the switch, so a bad write frequency is reported together with the
        // type-specific errors.
        RequirePositive(errors, profile.WriteFrequencyHz, "Частота записи должна быть больше нуля.");

        // A Type value with no case below gets only the frequency check.
        switch (profile.Type)
        {
            case SignalType.Constant:
                RequireFinite(errors, profile.ConstantValue, "Значение константы должно быть числом.");
                RequirePositive(errors, profile.ConstantDurationSeconds, "Длительность константы должна быть больше нуля.");
                break;
            case SignalType.Ramp:
                // The else-if makes the sum check run only when neither duration is negative: 0
                // and 0 give the sum error, while 0 up and 5 down pass.
                if (profile.RampUpSeconds < 0 || profile.RampDownSeconds < 0)
                    errors.Add("Длительности подъёма и спада не могут быть отрицательными.");
                else if (profile.RampUpSeconds + profile.RampDownSeconds <= 0)
                    errors.Add("Суммарная длительность подъёма и спада должна быть больше нуля.");
                break;
            case SignalType.Sine:
                // Zero amplitude is allowed; only negative values are rejected.
                if (profile.SineAmplitude < 0)
                    errors.Add("Амплитуда синуса не может быть отрицательной.");
                RequirePositive(errors, profile.SineFrequencyHz, "Частота синуса должна быть больше нуля.");
                RequirePositive(errors, profile.SineDurationSeconds, "Длительность синуса должна быть больше нуля.");
                break;
            case SignalType.Step:
                // double.Epsilon is the smallest positive double, so this rejects only a zero step
                // or one of that tiny size; negative steps pass.
                if (Math.Abs(profile.StepValue) <= double.Epsilon)
                    errors.Add("Величина ступени должна быть отлична от нуля.");
                RequirePositive(errors, profile.StepHoldSeconds, "Время удержания ступени должно быть больше нуля.");
                break;
            case SignalType.Triangle:
                RequireRange(errors, profile.TriangleMin, profile.TriangleMax, "треугольной волны");
                RequirePositive(errors, profile.TrianglePeriodSeconds, "Период треугольной волны должен быть больше нуля.");
                RequireCycles(errors, profile.TriangleCycles);
                break;
            case SignalType.Saw:
                RequireRange(errors, profile.SawMin, profile.SawMax, "пилы");
                RequirePositive(errors, profile.SawPeriodSeconds, "Период пилы должен быть больше нуля.");
                RequireCycles(errors, profile.SawCycles);
                break;
            case SignalType.Random:
                RequireRange(errors, profile.RandomMin, profile.RandomMax, "случайного блуждания");
                RequirePositive(errors, profile.RandomMaxDeltaPerSecond, "Максимальный шаг случайного блуждания должен быть больше нуля.");
                RequirePositive(errors, profile.RandomDurationSeconds, "Длительность случайного блуждания должна быть больше нуля.");
                break;
            case SignalType.Noise:
                if (profile.NoiseAmplitude < 0)
                    errors.Add("Амплитуда шума не может быть отрицательной.");
                RequirePositive(errors, profile.NoiseDurationSeconds, "Длительность шума должна быть больше нуля.");
                break;
            case SignalType.SquareWave:
                RequirePositive(errors, profile.SquarePeriodSeconds, "Период меандра должен быть больше нуля.");
                // Both ends are inclusive, so 0 % and 100 % pass and 100.5 fails.
                if (profile.SquareDutyCyclePercent < 0 || profile.SquareDutyCyclePercent > 100)
                    errors.Add("Скважность меандра должна быть от 0 до 100 %.");
                RequireCycles(errors, profile.SquareCycles);
                break;
            case SignalType.Cyclogram:
                ValidateCyclogram(errors, profile);
                break;
        }

        return errors;
    }

    /// <summary>
    /// Предупреждения не мешают запуску: частота записи слишком мала, чтобы передать форму сигнала.
    /// </summary>
    public IReadOnlyList<string> GetProfileWarnings(SignalProfile profile)
    {
        var warnings = new List<string>();
        // With no usable write frequency the period comparison means nothing, and ValidateProfile
        // already reports that case.
        if (profile is null || profile.WriteFrequencyHz <= 0)
            return warnings;

        // Types without a period, and a sine with a non-positive frequency, give NaN; NaN > 0 is
        // false, so those skip the check. For example, a 10 Hz sine has a 0.1 s period, and a 15
        // Hz write rate gives 1.5 writes per period, which triggers the warning. A 20 Hz rate
        // gives exactly 2, which does not.
        var periodSeconds = profile.Type switch
        {
            SignalType.Sine when profile.SineFrequencyHz > 0 => 1.0 / profile.SineFrequencyHz,
            SignalType.Triangle => profile.TrianglePeriodSeconds,
            SignalType.Saw => profile.SawPeriodSeconds,
            SignalType.SquareWave => profile.SquarePeriodSeconds,
            _ => double.NaN
        };

        // Fewer than two writes per period cannot reproduce the waveform.
        if (periodSeconds > 0 && periodSeconds * profile.WriteFrequencyHz < 2)
            warnings.Add("Частота записи слишком мала для периода сигнала: форма сигнала будет искажена.");

        if (profile.Type == SignalType.Cyclogram && profile.Cyclogram != null)
        {
            var stepSeconds = 1.0 / profile.WriteFrequencyHz;
            // Null segments and those of zero or negative length are skipped here because
            // ValidateCyclogram reports them as errors. At 10 Hz the step is 0.1 s, so a 0.05 s
            // segment warns.
            if (profile.Cyclogram.Any(point => point != null && point.TimeSeconds > 0 && point.TimeSeconds < stepSeconds))
                warnings.Add("Есть участки циклограммы короче периода записи: их значения могут быть не записаны.");
        }

        return warnings;
    }

    private static void ValidateCyclogram(List<string> errors, SignalProfile profile)
    {
        // Nulls are dropped before numbering, so "Участок N" counts only non-null segments. A null
        // or empty cyclogram gives one error and returns without checking the cycle count or the
        // pause.
        var points = profile.Cyclogram?.Where(point => point != null).ToList() ?? [];
        if (points.Count == 0)
        {
            errors.Add("Циклограмма не содержит участков.");
            return;
        }

        for (var index = 0; index < points.Count; index++)
        {
            var point = points[index];
            // NaN and infinite durations get the same "greater than zero" message as zero or
            // negative ones.
            if (double.IsNaN(point.TimeSeconds) || double.IsInfinity(point.TimeSeconds) || point.TimeSeconds <= 0)
                errors.Add($"Участок {index + 1}: длительность должна быть больше нуля.");
            if (double.IsNaN(point.Value) || double.IsInfinity(point.Value))
                errors.Add($"Участок {index + 1}: значение должно быть числом.");
        }

        if (profile.CyclogramCycleCount < 1)
            errors.Add("Количество циклов циклограммы должно быть не меньше 1.");
        // A zero pause is allowed. NaN is caught explicitly because NaN < 0 is false.
        if (profile.CyclogramPauseSeconds < 0 || double.IsNaN(profile.CyclogramPauseSeconds))
            errors.Add("Пауза между циклами не может быть отрицательной.");
    }

    private static void RequirePositive(List<string> errors, double value, string message)
    {
        // Fails for NaN, either infinity, zero and negatives.
        if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
            errors.Add(message);
    }

    private static void RequireFinite(List<string> errors, double value, string message)
    {
        // Zero and negative values pass; only NaN and infinities fail.
        if (double.IsNaN(value) || double.IsInfinity(value))
            errors.Add(message);
    }

    private static void RequireRange(List<string> errors, double min, double max, string signalName)
    {
        // The negated form also fails when either bound is NaN, since any comparison with NaN is
        // false. Equal bounds also fail, for example min 5 and max 5.
        if (!(min < max))
            errors.Add($"Минимум {signalName} должен быть меньше максимума.");
    }

    private static void RequireCycles(List<string> errors, int cycles)
    {
        if (cycles < 1)
            errors.Add("Количество циклов должно быть не меньше 1.");
    }
}
