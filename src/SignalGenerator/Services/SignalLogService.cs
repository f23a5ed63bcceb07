/*
 * Records the signal generator's lifecycle events in two places. One is a text line in the
 * application logger at Info, Warn or Error level; the other is an entry in the parameter journal
 * tagged with the SignalGenerator reason. Start, pause, resume, stop, completion, connection loss,
 * runtime errors, rejected starts and failed writes each build their text from shared helpers.
 * These helpers name the device and parameter and describe the profile with type-specific
 * settings. A logger line is written on every call, but the journal entry is skipped when no
 * parameter is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.SignalGenerator.Models;
using Параметр = MViewer.Классы.Устройство.Параметр.Parameter;
using Устройство = MViewer.Классы.Устройство.Устройство;

namespace MViewer.SignalGenerator.Services
{
    public sealed class SignalLogService
    {
        /// <summary>
        /// Both the logger line and the journal entry carry the full profile description; a null
        /// profile is described as "not set".
        /// </summary>
        public void Started(Устройство? device, Параметр? parameter, SignalProfile? profile)
        {
            MViewer.LogService.Logger.Info(
                $"Генератор сигналов запущен: {Target(device, parameter)}. {ProfileDescription(profile)}.");
            WriteJournal(parameter, $"Запуск. {ProfileDescription(profile)}");
        }

        public void Paused(Устройство? device, Параметр? parameter, SignalProfile? profile = null)
        {
            MViewer.LogService.Logger.Info($"Генератор сигналов поставлен на паузу: {Target(device, parameter)}.");
            WriteJournal(parameter, "Пауза");
        }

        /// <summary>
        /// The profile description is appended to both outputs only when a profile is passed.
        /// </summary>
        public void Resumed(Устройство? device, Параметр? parameter, SignalProfile? profile = null)
        {
            MViewer.LogService.Logger.Info(
                $"Генератор сигналов продолжен: {Target(device, parameter)}{ProfileSuffix(profile)}.");
            WriteJournal(parameter, profile is null ? "Продолжение" : $"Продолжение. {ProfileDescription(profile)}");
        }

        /// <summary>
        /// The caller's reason text goes into both the logger line and the journal entry unchanged.
        /// </summary>
        public void Stopped(Устройство? device, Параметр? parameter, string reason, SignalProfile? profile = null)
        {
            MViewer.LogService.Logger.Info(
                $"Генератор сигналов остановлен: {Target(device, parameter)}. Причина: {reason}.");
            WriteJournal(parameter, $"Остановлен. Причина: {reason}");
        }

        /// <summary>
        /// As with Resumed, the profile description is added only when a profile is supplied.
        /// </summary>
        public void ProfileCompleted(Устройство? device, Параметр? parameter, SignalProfile? profile = null)
        {
            MViewer.LogService.Logger.Info(
                $"Генератор сигналов завершил работу: {Target(device, parameter)}{ProfileSuffix(profile)}.");
            WriteJournal(parameter, profile is null
                ? "Завершение профиля"
                : $"Завершение профиля. {ProfileDescription(profile)}");
        }

        /// <summary>
        /// Logged at Warn level, with a journal entry marking the stop as safe-stop caused by lost
        /// connection.
        /// </summary>
        public void ConnectionLost(Устройство? device, Параметр? parameter)
        {
            MViewer.LogService.Logger.Warn(
                $"Генератор сигналов остановлен по safe-stop: потеря связи с устройством {Target(device, parameter)}.");
            WriteJournal(parameter, "Safe-stop: потеря связи");
        }

        /// <summary>
        /// Logged at Error level; the message is appended as given, with no extra punctuation.
        /// </summary>
        public void RuntimeError(Устройство? device, Параметр? parameter, string message)
        {
            MViewer.LogService.Logger.Error(
                $"Ошибка runtime генератора сигналов: {Target(device, parameter)}. {message}");
            WriteJournal(parameter, $"Ошибка runtime: {message}");
        }

        /// <summary>
        /// Null or empty errors produce a generic "failed validation" text; otherwise blank
        /// messages are dropped and the rest are joined with " | ", so ["a", "", "b"] gives "a |
        /// b". If every message is blank, the details text is empty.
        /// </summary>
        public void InvalidStart(Устройство? device, Параметр? parameter, IReadOnlyCollection<string>? errors)
        {
            var details = errors is null || errors.Count == 0
                ? "профиль не прошел валидацию"
                : string.Join(" | ", errors.Where(error => !string.IsNullOrWhiteSpace(error)));
            MViewer.LogService.Logger.Warn(
                $"Отклонен запуск генератора сигналов: {Target(device, parameter)}. {details}");
            WriteJournal(parameter, $"Отклонен запуск: {details}");
        }

        /// <summary>
        /// The logger line formats value with the current culture at full precision, while the
        /// journal uses Format; for 1.23456 the log shows "1.23456" and the journal "1.235".
        /// </summary>
        public void WriteRejected(Устройство? device, Параметр? parameter, double value, string message)
        {
            MViewer.LogService.Logger.Error(
                $"Генератор сигналов: не удалось записать значение {value} для {Target(device, parameter)} через очередь записи MViewer. {message}");
            WriteJournal(parameter, $"Ошибка записи: {Format(value)}. {message}");
        }

        /// <summary>
        /// Stamps the entry with local time, keys it by the parameter's Название and stores the
        /// event text as the logged value.
        /// </summary>
        private static void WriteJournal(Параметр? parameter, string value)
        {
            if (parameter is null)
            {
                return;
            }

            Запись_лога.Записать(new Строка_лога(DateTime.Now,
                new Логируемый_параметр
                {
                    Название_параметра = parameter.Название,
                    Значение = value,
                    Reason = ParamsLogReason.SignalGenerator
                }), "генератор сигналов");
        }

        /// <summary>
        /// Builds "device/parameter [address]". The name falls back to the tag and then to the
        /// address, and only null triggers a fallback. For a device "Pump" and a parameter with no
        /// name or tag and address "40001", the result is "Pump/40001 [40001]".
        /// </summary>
        private static string Target(Устройство? device, Параметр? parameter)
        {
            var deviceName = device?.Название ?? "<нет устройства>";
            if (parameter is null)
            {
                return $"{deviceName}/<нет параметра>";
            }

            var parameterName = parameter.Название ?? parameter.Тэг ?? parameter.Адрес ?? "<нет параметра>";
            var address = string.IsNullOrWhiteSpace(parameter.Адрес) ? string.Empty : $" [{parameter.Адрес}]";
            return $"{deviceName}/{parameterName}{address}";
        }

        /// <summary>
        /// Returns ". description" or an empty string, so callers can append it right after the
        /// target name.
        /// </summary>
        private static string ProfileSuffix(SignalProfile? profile)
        {
            return profile is null ? string.Empty : $". {ProfileDescription(profile)}";
        }

        /// <summary>
        /// The duration comes from SignalScheduler.ResolveProfileDurationSeconds; frequency and
        /// duration pass through Format.
        /// </summary>
        private static string ProfileDescription(SignalProfile? profile)
        {
            if (profile is null)
            {
                return "Профиль сигнала не задан";
            }

            var durationSeconds = SignalScheduler.ResolveProfileDurationSeconds(profile);
            return
                $"Сигнал: {SignalDisplayName(profile.Type)}; частота: {Format(profile.WriteFrequencyHz)} Гц; длительность: {Format(durationSeconds)} с; параметры: {ProfileParameters(profile)}";
        }

        /// <summary>
        /// Lists only the settings that belong to the profile's signal type; an unlisted type gives
        /// "нет данных". A null seed shows as "auto", and a null cyclogram list counts as 0
        /// segments.
        /// </summary>
        private static string ProfileParameters(SignalProfile profile)
        {
            return profile.Type switch
            {
                SignalType.Constant => $"значение={Format(profile.ConstantValue)}",
                SignalType.Ramp =>
                    $"старт={Format(profile.RampStartValue)}, финиш={Format(profile.RampEndValue)}, разгон={Format(profile.RampUpSeconds)} с, торможение={Format(profile.RampDownSeconds)} с",
                SignalType.Sine =>
                    $"смещение={Format(profile.SineOffset)}, амплитуда={Format(profile.SineAmplitude)}, частота формы={Format(profile.SineFrequencyHz)} Гц, фаза={Format(profile.SinePhaseDegrees)} град",
                SignalType.Step =>
                    $"старт={Format(profile.StepStartValue)}, финиш={Format(profile.StepEndValue)}, шаг={Format(profile.StepValue)}, удержание={Format(profile.StepHoldSeconds)} с",
                SignalType.Cyclogram =>
                    $"участков={profile.Cyclogram?.Count ?? 0}, циклов={profile.CyclogramCycleCount}, пауза={Format(profile.CyclogramPauseSeconds)} с",
                SignalType.Triangle =>
                    $"мин={Format(profile.TriangleMin)}, макс={Format(profile.TriangleMax)}, период={Format(profile.TrianglePeriodSeconds)} с, циклов={profile.TriangleCycles}",
                SignalType.Saw =>
                    $"мин={Format(profile.SawMin)}, макс={Format(profile.SawMax)}, период={Format(profile.SawPeriodSeconds)} с, циклов={profile.SawCycles}, направление={(profile.SawDirection == SawDirection.Up ? "вверх" : "вниз")}",
                SignalType.Random =>
                    $"мин={Format(profile.RandomMin)}, макс={Format(profile.RandomMax)}, max dV/dt={Format(profile.RandomMaxDeltaPerSecond)}, seed={profile.RandomSeed?.ToString(CultureInfo.InvariantCulture) ?? "auto"}",
                SignalType.Noise =>
                    $"база={Format(profile.NoiseBaseValue)}, амплитуда={Format(profile.NoiseAmplitude)}, seed={profile.NoiseSeed?.ToString(CultureInfo.InvariantCulture) ?? "auto"}, распределение={profile.NoiseDistribution}",
                SignalType.SquareWave =>
                    $"низкий={Format(profile.SquareLowValue)}, высокий={Format(profile.SquareHighValue)}, период={Format(profile.SquarePeriodSeconds)} с, скважность={Format(profile.SquareDutyCyclePercent)} %, циклов={profile.SquareCycles}, старт высокий={(profile.SquareStartHigh ? "да" : "нет")}",
                _ => "нет данных"
            };
        }

        /// <summary>
        /// Russian display name for each signal type; any value not listed falls back to the enum
        /// member's name.
        /// </summary>
        private static string SignalDisplayName(SignalType type)
        {
            return type switch
            {
                SignalType.Constant => "Константа",
                SignalType.Ramp => "Линейный разгон/торможение",
                SignalType.Triangle => "Треугольник",
                SignalType.Saw => "Пила",
                SignalType.Sine => "Синусоида",
                SignalType.Step => "Ступенчатый",
                SignalType.Cyclogram => "Циклограмма",
                SignalType.Random => "Случайные значения",
                SignalType.Noise => "Шум",
                SignalType.SquareWave => "Меандр",
                _ => type.ToString()
            };
        }

        /// <summary>
        /// Uses invariant culture and at most three decimals, with trailing zeros dropped: 2.5
        /// gives "2.5", 1.23456 gives "1.235" and 3.0 gives "3".
        /// </summary>
        private static string Format(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
