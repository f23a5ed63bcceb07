/*
 * Plays back a cyclogram, an ordered list of points where each point's TimeSeconds is the length
 * of its segment and its Value is held, or for Linear points ramped toward the next point's value.
 * The cycle repeats CyclogramCycleCount times, at least once, with CyclogramPauseSeconds between
 * cycles. GetValue maps elapsed time into one cycle through CycleElapsedSeconds and then walks the
 * segments, while IsCompleted compares elapsed time with TotalDurationSeconds; both rely on
 * ResolveCycleDurationSeconds, which sums the segment lengths with negatives counted as zero.
 */
using System;
using System.Linq;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class CyclogramSignalGenerator : ISignalGenerator
    {
        /// <summary>
        /// Tolerance for comparing summed segment boundaries with elapsed time, so floating-point
        /// rounding at a boundary does not pick the wrong segment.
        /// </summary>
        private const double Epsilon = 0.000000001;

        public SignalType Type => SignalType.Cyclogram;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            if (profile.Cyclogram.Count == 0)
            {
                return 0;
            }

            var cycleDuration = ResolveCycleDurationSeconds(profile);
            // When every segment has zero length, the last point's value stands for the whole
            // signal.
            if (cycleDuration <= 0)
            {
                return profile.Cyclogram[profile.Cyclogram.Count - 1].Value;
            }

            var cycleElapsed = CycleElapsedSeconds(elapsed.TotalSeconds, profile, cycleDuration);
            // At the end of a cycle, during a pause and after the last cycle, CycleElapsedSeconds
            // yields cycleDuration, so the last point's value is held.
            if (cycleElapsed >= cycleDuration - Epsilon)
            {
                return profile.Cyclogram[profile.Cyclogram.Count - 1].Value;
            }

            var segmentStart = 0.0;
            for (var index = 0; index < profile.Cyclogram.Count; index++)
            {
                var point = profile.Cyclogram[index];
                var duration = Math.Max(point.TimeSeconds, 0);
                var segmentEnd = segmentStart + duration;
                var isLastPoint = index == profile.Cyclogram.Count - 1;

                // Elapsed time lies strictly inside this segment.
                if (cycleElapsed < segmentEnd - Epsilon)
                {
                    if (point.Interpolation == CyclogramInterpolation.Linear
                        && !isLastPoint
                        && duration > Epsilon)
                    {
                        // Example: points (TimeSeconds 2, Value 0, Linear) and (TimeSeconds 3,
                        // Value 10); at cycleElapsed 1.5 the ratio is 0.75 and the result is 7.5.
                        var ratio = (cycleElapsed - segmentStart) / duration;
                        var next = profile.Cyclogram[index + 1];
                        return point.Value + (next.Value - point.Value) * ratio;
                    }

                    // Non-linear points, the last point and zero-length segments hold their own
                    // value for the whole segment.
                    return point.Value;
                }

                // Exactly on a boundary the next point's value is used, so a Linear segment ends
                // on its target.
                if (Math.Abs(cycleElapsed - segmentEnd) <= Epsilon)
                {
                    return isLastPoint ? point.Value : profile.Cyclogram[index + 1].Value;
                }

                segmentStart = segmentEnd;
            }

            return profile.Cyclogram[profile.Cyclogram.Count - 1].Value;
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            if (profile.Cyclogram.Count == 0)
            {
                return true;
            }

            var cycleDuration = ResolveCycleDurationSeconds(profile);
            var totalDuration = TotalDurationSeconds(profile, cycleDuration);
            // An empty cyclogram counts as complete at once; otherwise completion comes at the end
            // of the last cycle, with no pause after it.
            return elapsed.TotalSeconds >= totalDuration;
        }

        private static double CycleElapsedSeconds(
            double elapsedSeconds,
            SignalProfile profile,
            double cycleDuration)
        {
            if (cycleDuration <= 0)
            {
                return 0;
            }

            // The cycle count is at least 1 and a negative pause counts as zero, matching
            // TotalDurationSeconds.
            var cycleCount = Math.Max(profile.CyclogramCycleCount, 1);
            var pauseSeconds = Math.Max(profile.CyclogramPauseSeconds, 0);
            var cyclePeriod = cycleDuration + pauseSeconds;
            if (cyclePeriod <= 0)
            {
                return 0;
            }

            var cycleIndex = (int)Math.Floor(elapsedSeconds / cyclePeriod);
            if (cycleIndex >= cycleCount)
            {
                return cycleDuration;
            }

            // Example: cycleDuration 5, pause 2, elapsed 13: period 7, cycleIndex 1, remainder 6
            // clipped to 5, so the pause reads as the end of the cycle.
            return Math.Min(elapsedSeconds - (cycleIndex * cyclePeriod), cycleDuration);
        }

        private static double TotalDurationSeconds(SignalProfile profile, double cycleDuration)
        {
            var cycleCount = Math.Max(profile.CyclogramCycleCount, 1);
            var pauseSeconds = Math.Max(profile.CyclogramPauseSeconds, 0);
            // Pauses fall only between cycles: 3 cycles of 5 s with 2 s pauses give 15 + 4 = 19 s.
            return (cycleDuration * cycleCount) + (pauseSeconds * Math.Max(cycleCount - 1, 0));
        }

        private static double ResolveCycleDurationSeconds(SignalProfile profile)
        {
            var duration = 0.0;
            foreach (var point in profile.Cyclogram)
            {
                // Null points add nothing to the duration.
                if (point is null)
                {
                    continue;
                }

                duration += Math.Max(point.TimeSeconds, 0);
            }

            return duration;
        }
    }
}
