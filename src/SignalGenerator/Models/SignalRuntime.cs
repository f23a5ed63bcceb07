/*
 * Holds the state of one running signal generation: the device, parameter and profile it drives,
 * its own cancellation source, pause bookkeeping and the count of written samples. AdvanceSample
 * moves logical time forward one sample at a time. EffectiveElapsed measures wall time since start
 * minus every paused interval, including a pause still in progress.
 */
using System;
using System.Threading;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.SignalGenerator.Models
{
    /// <summary>
    /// Активный поток генерации сигнала для выбранного параметра.
    /// Отвечает только за своё состояние.
    /// </summary>
    public sealed class SignalRuntime
    {
        public SignalRuntime(Устройство device, Parameter parameter, SignalProfile profile, SignalTargetKey targetKey)
        {
            // Each runtime gets a fresh identifier, so two runs on the same target stay
            // distinguishable.
            RuntimeId = Guid.NewGuid();
            Device = device;
            Parameter = parameter;
            Profile = profile;
            TargetKey = targetKey;
            // The start time is fixed once at construction, and EffectiveElapsed measures against
            // it.
            StartedAtUtc = DateTime.UtcNow;
            Cancellation = new CancellationTokenSource();
        }

        public Guid RuntimeId { get; }
        public Устройство Device { get; }
        public Parameter Parameter { get; }
        public SignalProfile Profile { get; }
        public SignalTargetKey TargetKey { get; }
        public CancellationTokenSource Cancellation { get; }

        public bool IsPaused { get; set; }
        public DateTime StartedAtUtc { get; }
        public DateTime? PausedAtUtc { get; set; }
        public TimeSpan TotalPaused { get; set; }
        public int EmittedSamplesCount { get; private set; }
        public string StopReason { get; set; }

        /// <summary>
        /// Логическое время запуска. Расчёт берёт его из EmittedSamplesCount,
        /// а не из секундомера, чтобы пауза не сдвигала значения сигнала.
        /// </summary>
        public TimeSpan CurrentSampleElapsed => TimeSpan.FromSeconds(EmittedSamplesCount);

        public void AdvanceSample()
        {
            EmittedSamplesCount++;
        }

        /// <summary>
        /// Example: started at 0 s, now 30 s, TotalPaused 5 s, paused since 25 s; pausedDuration =
        /// 5 + 5 = 10 s and the result is 20 s. A negative result, as when utcNow precedes the
        /// start, becomes zero.
        /// </summary>
        public TimeSpan EffectiveElapsed(DateTime utcNow)
        {
            var pausedDuration = TotalPaused;
            if (IsPaused && PausedAtUtc.HasValue)
                pausedDuration += utcNow - PausedAtUtc.Value;

            var result = utcNow - StartedAtUtc - pausedDuration;
            return result < TimeSpan.Zero ? TimeSpan.Zero : result;
        }
    }
}
