/*
 * Runs at most one background signal-generation loop per device/parameter pair, turning a profile
 * into a list of planned time points and writing a computed value at each one through the
 * parameter writer's queue. StartAsync registers a runtime in a shared dictionary under a lock and
 * hands it to RunAsync on the thread pool. Pause, Resume and Stop only flip flags or cancel the
 * runtime's token, which the loop checks. All stop paths go through TryBeginStop so only the first
 * reason wins. The loop's finally block removes the entry and raises RuntimeStopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.SignalGenerator.Models;

namespace MViewer.SignalGenerator.Services;

public sealed class SignalScheduler
{
    /// <summary>
    /// Stop reasons passed to TryBeginStop and carried out in RuntimeStopped; callers may also pass
    /// their own text to the Stop methods.
    /// </summary>
    public const string UserStopReason = "остановлено пользователем";
    public const string ProfileCompletedReason = "профиль генерации завершен";
    public const string ConnectionLostReason = "потеря связи с устройством";
    public const string WriteQueueErrorReason = "ошибка записи значения через очередь MViewer";
    public const string RuntimeErrorReason = "аварийный останов";

    /// <summary>
    /// Built with ToDictionary, so two generators reporting the same Type make the constructor
    /// throw.
    /// </summary>
    private readonly IReadOnlyDictionary<SignalType, ISignalGenerator> _generators;
    private readonly DeviceParameterWriter _writer;
    private readonly SignalValidationService _validation;
    private readonly SignalLogService _log;
    /// <summary>
    /// Active runtimes keyed by target, read and written only under _sync; an entry lives from
    /// StartAsync until the end of RunAsync's finally block.
    /// </summary>
    private readonly Dictionary<SignalTargetKey, SignalRuntime> _active = new();
    private readonly object _sync = new();

    public SignalScheduler(IEnumerable<ISignalGenerator> generators, DeviceParameterWriter writer, SignalValidationService validation, SignalLogService log)
    {
        _generators = generators.ToDictionary(generator => generator.Type);
        _writer = writer;
        _validation = validation;
        _log = log;
    }

    public event EventHandler<SignalRuntimeStoppedEventArgs>? RuntimeStopped;

    public event EventHandler<SignalValueEnqueuedEventArgs>? ValueEnqueued;

    public event EventHandler<SignalWriteRejectedEventArgs>? WriteRejected;

    /// <summary>
    /// Like the other events, this is raised from the thread-pool loop, not the caller's thread, so
    /// UI subscribers must marshal back themselves.
    /// </summary>
    public event Action<SignalRuntimeProgress>? RuntimeProgress;

    public bool IsBusy(Устройство? device, Parameter? parameter)
    {
        if (device == null || parameter == null)
        {
            return false;
        }

        lock (_sync)
        {
            return _active.ContainsKey(SignalTargetKey.From(device, parameter));
        }
    }

    public Task StartAsync(Устройство device, Parameter parameter, SignalProfile profile)
    {
        if (device == null)
            throw new ArgumentNullException(nameof(device));
        if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));
        if (profile == null)
            throw new ArgumentNullException(nameof(profile));

        var targetKey = SignalTargetKey.From(device, parameter);
        // The profile is snapshotted so later edits to the caller's profile do not affect a
        // running loop.
        var runtime = new SignalRuntime(device, parameter, profile.CreateSnapshot(), targetKey);

        lock (_sync)
        {
            // Check and add happen in one lock, so two concurrent starts on the same target cannot
            // both succeed.
            if (_active.ContainsKey(targetKey))
            {
                throw new InvalidOperationException("Для выбранного параметра уже запущен генератор.");
            }

            _active.Add(targetKey, runtime);
        }

        _log.Started(device, parameter, profile);
        // Fire-and-forget: the returned task completes at once, and errors inside the loop are
        // handled by RunAsync rather than surfacing here.
        _ = Task.Run(() => RunAsync(runtime));
        return Task.CompletedTask;
    }

    public void Pause(Устройство? device, Parameter? parameter)
    {
        if (device != null && parameter != null)
        {
            Pause(SignalTargetKey.From(device, parameter));
        }
    }

    public void Pause(SignalTargetKey targetKey)
    {
        // Only the running-to-paused transition records a time and logs; pausing twice or pausing
        // an unknown target does nothing.
        if (!TryGetRuntime(targetKey, out var runtime) || runtime.IsPaused)
        {
            return;
        }

        runtime.IsPaused = true;
        runtime.PausedAtUtc = DateTime.UtcNow;
        _log.Paused(runtime.Device, runtime.Parameter, runtime.Profile);
    }

    public void Resume(Устройство? device, Parameter? parameter)
    {
        if (device != null && parameter != null)
        {
            Resume(SignalTargetKey.From(device, parameter));
        }
    }

    public void Resume(SignalTargetKey targetKey)
    {
        if (!TryGetRuntime(targetKey, out var runtime) || !runtime.IsPaused)
        {
            return;
        }

        if (runtime.PausedAtUtc != null)
        {
            // Accumulates wall-clock time spent paused; the loop itself does not use this, because
            // the pause-aware delays simply stop consuming the schedule.
            runtime.TotalPaused += DateTime.UtcNow - runtime.PausedAtUtc.Value;
        }

        runtime.IsPaused = false;
        runtime.PausedAtUtc = null;
        _log.Resumed(runtime.Device, runtime.Parameter, runtime.Profile);
    }

    public void Stop(Устройство? device, Parameter? parameter, string reason)
    {
        if (device != null && parameter != null)
        {
            Stop(SignalTargetKey.From(device, parameter), reason);
        }
    }

    public void Stop(SignalTargetKey targetKey, string reason)
    {
        if (!TryGetRuntime(targetKey, out var runtime))
        {
            return;
        }

        // Logs only if this call actually triggered cancellation, so repeated stops produce one
        // log entry.
        if (TryBeginStop(runtime, reason))
        {
            _log.Stopped(runtime.Device, runtime.Parameter, reason, runtime.Profile);
        }
    }

    public void StopByDevice(Устройство? device, string reason)
    {
        if (device == null)
        {
            return;
        }

        SignalRuntime[] runtimes;
        lock (_sync)
        {
            // Matches by object identity, and copies the list under the lock so stopping happens
            // outside it while loops remove their own entries.
            runtimes = _active.Values.Where(runtime => ReferenceEquals(runtime.Device, device)).ToArray();
        }

        foreach (var runtime in runtimes)
        {
            if (TryBeginStop(runtime, reason))
            {
                _log.Stopped(runtime.Device, runtime.Parameter, reason, runtime.Profile);
            }
        }
    }

    public void StopAll(string reason)
    {
        SignalRuntime[] runtimes;
        lock (_sync)
        {
            runtimes = _active.Values.ToArray();
        }

        foreach (var runtime in runtimes)
        {
            if (TryBeginStop(runtime, reason))
            {
                _log.Stopped(runtime.Device, runtime.Parameter, reason, runtime.Profile);
            }
        }
    }

    /// <summary>
    /// Negative durations, periods and cycle counts count as zero, and an unknown type or null
    /// profile gives 0. Example: a ramp with 3 s up and 2 s down lasts 5 s.
    /// </summary>
    public static double ResolveProfileDurationSeconds(SignalProfile? profile)
    {
        if (profile == null)
        {
            return 0d;
        }

        return profile.Type switch
        {
            SignalType.Constant => Math.Max(profile.ConstantDurationSeconds, 0d),
            SignalType.Ramp => Math.Max(profile.RampUpSeconds, 0d) + Math.Max(profile.RampDownSeconds, 0d),
            SignalType.Sine => Math.Max(profile.SineDurationSeconds, 0d),
            SignalType.Step => ResolveStepDurationSeconds(profile),
            SignalType.Triangle => Math.Max(profile.TrianglePeriodSeconds, 0d) * Math.Max(profile.TriangleCycles, 0),
            SignalType.Saw => Math.Max(profile.SawPeriodSeconds, 0d) * Math.Max(profile.SawCycles, 0),
            SignalType.Random => Math.Max(profile.RandomDurationSeconds, 0d),
            SignalType.Noise => Math.Max(profile.NoiseDurationSeconds, 0d),
            SignalType.SquareWave => Math.Max(profile.SquarePeriodSeconds, 0d) * Math.Max(profile.SquareCycles, 0),
            SignalType.Cyclogram => ResolveCyclogramDurationSeconds(profile),
            _ => 0d,
        };
    }

    public static IReadOnlyList<TimeSpan> BuildPlannedElapses(SignalProfile profile)
    {
        var durationSeconds = ResolveProfileDurationSeconds(profile);
        // The frequency defaults to 10 Hz, and double.Epsilon avoids dividing by zero. At 0 Hz the
        // step becomes huge, stepCount is 0, and the list is just zero and the duration.
        var stepSeconds = 1d / Math.Max(profile?.WriteFrequencyHz ?? 10d, double.Epsilon);
        var result = new List<TimeSpan> { TimeSpan.Zero };
        if (durationSeconds <= 0d)
        {
            return result;
        }

        // Example: 1.25 s at 2 Hz gives a 0.5 s step and floor(2.5) = 2, so the points are 0, 0.5
        // and 1.0, and the check below appends 1.25.
        var stepCount = (int)Math.Floor(durationSeconds / stepSeconds);
        for (var index = 1; index <= stepCount; index++)
        {
            result.Add(TimeSpan.FromSeconds(index * stepSeconds));
        }

        var lastElapsed = result[result.Count - 1];
        // Appends the exact end time when the grid does not land on it within a nanosecond
        // tolerance, so the last point always sits at the profile's end.
        if (Math.Abs(lastElapsed.TotalSeconds - durationSeconds) > 0.000000001d)
        {
            result.Add(TimeSpan.FromSeconds(durationSeconds));
        }

        return result;
    }

    private async Task RunAsync(SignalRuntime runtime)
    {
        try
        {
            if (!_generators.TryGetValue(runtime.Profile.Type, out var generator))
            {
                throw new InvalidOperationException("Не найден генератор выбранного типа сигнала.");
            }

            var plannedElapses = BuildPlannedElapses(runtime.Profile).ToArray();
            for (var index = 0; index < plannedElapses.Length && !runtime.Cancellation.IsCancellationRequested; index++)
            {
                // Checked before every point; a null device or connection also counts as lost.
                if (runtime.Device?.Connection?.HasCheckedConnect != true)
                {
                    if (TryBeginStop(runtime, ConnectionLostReason))
                        _log.ConnectionLost(runtime.Device, runtime.Parameter);
                    break;
                }

                if (runtime.IsPaused)
                {
                    await Task.Delay(250, runtime.Cancellation.Token).ConfigureAwait(false);
                    // Decrementing the index re-runs the same planned point once resumed, so a
                    // pause delays the schedule instead of skipping points.
                    index--;
                    continue;
                }

                var elapsed = plannedElapses[index];
                var value = generator.GetValue(elapsed, runtime.Profile);
                // Completion is judged on the planned elapsed time, while the value written is the
                // validated or clamped one.
                value = _validation.ValidateOrClampValue(runtime.Parameter, value, runtime.Profile.ClampToParameterRange);
                var isCompleted = generator.IsCompleted(elapsed, runtime.Profile);

                var result = await _writer.EnqueueWriteAsync(runtime.Parameter, value, runtime.Cancellation.Token).ConfigureAwait(false);
                if (result.Status == SignalWriteStatus.Enqueued)
                {
                    // Local time is used for event timestamps, whereas pause bookkeeping uses UTC.
                    var timestamp = DateTime.Now;
                    ValueEnqueued?.Invoke(this, new SignalValueEnqueuedEventArgs(
                        runtime.TargetKey,
                        value,
                        timestamp,
                        elapsed.TotalSeconds,
                        isCompleted || index == plannedElapses.Length - 1));

                    RuntimeProgress?.Invoke(new SignalRuntimeProgress
                    {
                        RuntimeId = runtime.RuntimeId,
                        ElapsedSeconds = elapsed.TotalSeconds,
                        Value = value,
                        StepIndex = index,
                        IsFinalPoint = isCompleted || index == plannedElapses.Length - 1
                    });
                }
                else
                {
                    _log.WriteRejected(runtime.Device, runtime.Parameter, value, result.Message);
                    WriteRejected?.Invoke(this, new SignalWriteRejectedEventArgs(
                        runtime.TargetKey,
                        value,
                        result.Message,
                        DateTime.Now));

                    // A rejection with exactly this writer message is treated as a lost connection
                    // and ends the loop whatever StopOnWriteError says; other rejections continue
                    // unless the profile asks to stop.
                    if (string.Equals(result.Message, "Устройство не подключено.", StringComparison.Ordinal))
                    {
                        if (TryBeginStop(runtime, ConnectionLostReason))
                            _log.ConnectionLost(runtime.Device, runtime.Parameter);
                        break;
                    }

                    if (runtime.Profile.StopOnWriteError)
                    {
                        TryBeginStop(runtime, WriteQueueErrorReason);
                        break;
                    }
                }

                // Ending here, with break, skips the delay after the last point so the loop
                // finishes as soon as the final write is queued.
                if (isCompleted || index == plannedElapses.Length - 1)
                {
                    if (TryBeginStop(runtime, ProfileCompletedReason))
                        _log.ProfileCompleted(runtime.Device, runtime.Parameter, runtime.Profile);
                    break;
                }

                runtime.AdvanceSample();
                // Waits only the gap to the next planned point, e.g. 0.5 s at 2 Hz. The time spent
                // generating and enqueuing is not subtracted.
                var delay = plannedElapses[index + 1] - elapsed;
                await DelayRespectingPauseAsync(runtime, delay).ConfigureAwait(false);
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception exception)
        {
            // If cancellation was already requested, this returns false, so an exception caused by
            // stopping is not logged as a runtime error.
            if (TryBeginStop(runtime, RuntimeErrorReason))
                _log.RuntimeError(runtime.Device, runtime.Parameter, exception.Message);
        }
        finally
        {
            lock (_sync)
            {
                // Removal happens before RuntimeStopped is raised, so handlers see the target as
                // free and may start it again.
                _active.Remove(runtime.TargetKey);
            }

            RuntimeStopped?.Invoke(this, new SignalRuntimeStoppedEventArgs(runtime.TargetKey, runtime.StopReason));
            // After disposal the token must not be touched, which is why all other stop paths stop
            // finding the runtime once it leaves _active.
            runtime.Cancellation.Dispose();
        }
    }

    /// <summary>
    /// The first caller cancels and sets the reason and returns true. Later callers return false
    /// and only fill the reason if it is still blank, which keeps logging and reporting to a single
    /// stop.
    /// </summary>
    private bool TryBeginStop(SignalRuntime runtime, string reason)
    {
        if (runtime == null)
        {
            return false;
        }

        if (runtime.Cancellation.IsCancellationRequested)
        {
            if (string.IsNullOrWhiteSpace(runtime.StopReason))
            {
                runtime.StopReason = reason;
            }

            return false;
        }

        runtime.StopReason = reason;
        runtime.Cancellation.Cancel();
        return true;
    }

    private bool TryGetRuntime(Устройство? device, Parameter? parameter, out SignalRuntime? runtime)
    {
        runtime = null;
        if (device == null || parameter == null)
        {
            return false;
        }

        lock (_sync)
        {
            return _active.TryGetValue(SignalTargetKey.From(device, parameter), out runtime);
        }
    }

    private bool TryGetRuntime(SignalTargetKey targetKey, out SignalRuntime? runtime)
    {
        lock (_sync)
        {
            return _active.TryGetValue(targetKey, out runtime);
        }
    }

    private static double ResolveStepDurationSeconds(SignalProfile profile)
    {
        // A zero span gives zero duration, so the loop writes only the zero-time point.
        var delta = Math.Abs(profile.StepEndValue - profile.StepStartValue);
        if (delta <= double.Epsilon)
        {
            return 0d;
        }

        var stepSize = Math.Max(Math.Abs(profile.StepValue), 0.000001d);
        var holdSeconds = Math.Max(profile.StepHoldSeconds, 0d);
        // Example: 0 to 10 in steps of 3 with a 2 s hold gives ceil(3.33) = 4 holds, which is 8 s.
        // The step size has a floor to avoid dividing by zero.
        return Math.Ceiling(delta / stepSize) * holdSeconds;
    }

    private static double ResolveCyclogramDurationSeconds(SignalProfile profile)
    {
        // Null points are skipped and negative point times count as zero.
        var totalSeconds = profile.Cyclogram
            .Where(point => point != null)
            .Sum(point => Math.Max(point.TimeSeconds, 0d));
        var cycleCount = Math.Max(profile.CyclogramCycleCount, 1);
        var pauseSeconds = Math.Max(profile.CyclogramPauseSeconds, 0d);
        // Pauses fall only between cycles. Example: points of 2 s and 3 s, 3 cycles and a 1 s
        // pause give 5·3 + 1·2 = 17 s.
        return totalSeconds * cycleCount + pauseSeconds * Math.Max(cycleCount - 1, 0);
    }

    private static async Task DelayRespectingPauseAsync(SignalRuntime runtime, TimeSpan delay)
    {
        var remaining = delay;
        // Waits in slices of at most 250 ms so pause and stop take effect quickly; 600 ms runs as
        // 250, 250 and 100.
        while (remaining > TimeSpan.Zero && !runtime.Cancellation.IsCancellationRequested)
        {
            if (runtime.IsPaused)
            {
                // Time spent paused does not reduce remaining, so the full gap is still waited
                // after resuming.
                await Task.Delay(250, runtime.Cancellation.Token).ConfigureAwait(false);
                continue;
            }

            var slice = remaining > TimeSpan.FromMilliseconds(250)
                ? TimeSpan.FromMilliseconds(250)
                : remaining;
            await Task.Delay(slice, runtime.Cancellation.Token).ConfigureAwait(false);
            remaining -= slice;
        }
    }
}

/// <summary>
/// Raised once per runtime from RunAsync's finally block; Reason is the first reason recorded by
/// TryBeginStop.
/// </summary>
public sealed class SignalRuntimeStoppedEventArgs : EventArgs
{
    public SignalRuntimeStoppedEventArgs(SignalTargetKey targetKey, string reason)
    {
        TargetKey = targetKey;
        Reason = reason;
    }

    public SignalTargetKey TargetKey { get; }

    public string Reason { get; }
}

/// <summary>
/// Raised only for writes the queue accepted, carrying the clamped value and the planned elapsed
/// seconds rather than the measured ones.
/// </summary>
public sealed class SignalValueEnqueuedEventArgs : EventArgs
{
    public SignalValueEnqueuedEventArgs(SignalTargetKey targetKey, double value, DateTime timestamp, double elapsedSeconds, bool isFinalPoint)
    {
        TargetKey = targetKey;
        Value = value;
        Timestamp = timestamp;
        ElapsedSeconds = elapsedSeconds;
        IsFinalPoint = isFinalPoint;
    }

    public SignalTargetKey TargetKey { get; }

    public double Value { get; }

    public DateTime Timestamp { get; }

    public double ElapsedSeconds { get; }

    public bool IsFinalPoint { get; }
}

/// <summary>
/// Raised for each write the queue refused, with the writer's message, before the loop decides
/// whether to stop.
/// </summary>
public sealed class SignalWriteRejectedEventArgs : EventArgs
{
    public SignalWriteRejectedEventArgs(SignalTargetKey targetKey, double value, string message, DateTime timestamp)
    {
        TargetKey = targetKey;
        Value = value;
        Message = message;
        Timestamp = timestamp;
    }

    public SignalTargetKey TargetKey { get; }

    public double Value { get; }

    public string Message { get; }

    public DateTime Timestamp { get; }
}
