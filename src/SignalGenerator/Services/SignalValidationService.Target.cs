using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.SignalGenerator.Models;

namespace MViewer.SignalGenerator.Services;

/// <summary>
/// Проверки цели генерации: параметр, его формат и диапазон, устройство и занятость параметра.
/// </summary>
public sealed partial class SignalValidationService
{
    /// <summary>Числовые форматы, в которые генератор может писать значения.</summary>
    private static readonly HashSet<string> NumericFormats = new(StringComparer.OrdinalIgnoreCase)
    {
        "UINT16", "INT16", "UINT32", "INT32", "FLOAT"
    };

    /// <summary>
    /// Генератор пишет одно число, поэтому подходят только скалярные числовые форматы (в том числе
    /// IQn); строки, объединения, даты, время и массивы не поддерживаются.
    /// </summary>
    public bool IsSupportedParameter(Parameter parameter)
    {
        string format = parameter?.Значение_и_формат?.Формат?.Текущий_элемент;
        if (string.IsNullOrWhiteSpace(format))
            return false;

        return NumericFormats.Contains(format) || Regex.IsMatch(format, @"^IQ\d+$", RegexOptions.IgnoreCase);
    }

    public IReadOnlyList<string> ValidateBeforeStart(Устройство device, Parameter parameter, SignalProfile profile, SignalScheduler scheduler)
    {
        var errors = new List<string>();
        if (device == null)
            errors.Add("Не выбрано устройство.");
        if (parameter == null)
            errors.Add("Не выбран параметр.");

        if (parameter != null)
        {
            if (!parameter.Запись)
                errors.Add("Параметр недоступен для записи.");
            if (!IsSupportedParameter(parameter))
                errors.Add("Формат параметра не поддерживается генератором сигналов.");
        }

        if (device != null && device.Connection?.HasCheckedConnect != true)
            errors.Add(DeviceParameterWriter.DeviceNotConnectedMessage);

        if (scheduler != null && scheduler.IsBusy(device, parameter))
            errors.Add("Для выбранного параметра уже запущен генератор.");

        errors.AddRange(ValidateProfile(profile));
        return errors;
    }

    /// <summary>
    /// Значение, которое не является числом, не пишется. С включённым ограничением значение
    /// приводится к диапазону Мин..Макс параметра; иначе уходит как есть.
    /// </summary>
    public double ValidateOrClampValue(Parameter parameter, double value, bool clampToParameterRange)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            throw new InvalidOperationException("Генератор выдал значение, не являющееся числом.");

        if (!clampToParameterRange || parameter == null)
            return value;

        double min = parameter.Мин;
        double max = parameter.Макс;
        if (!double.IsNaN(min) && !double.IsInfinity(min) && value < min)
            value = min;
        if (!double.IsNaN(max) && !double.IsInfinity(max) && value > max)
            value = max;
        return value;
    }
}
