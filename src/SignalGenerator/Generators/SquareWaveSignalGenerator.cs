/*
 * Produces a square wave that switches between SquareHighValue and SquareLowValue every
 * SquarePeriodSeconds for SquareCycles cycles, at least one, and then holds its starting level.
 * SquareDutyCyclePercent sets the share of each period spent high, and SquareStartHigh chooses
 * whether the high or the low part comes first. IsCompleted floors the period at zero, so a period
 * of zero or less completes at once.
 */
using System;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class SquareWaveSignalGenerator : ISignalGenerator
    {
        public SignalType Type => SignalType.SquareWave;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            var period = Math.Max(profile.SquarePeriodSeconds, double.Epsilon);
            var cycles = Math.Max(profile.SquareCycles, 1);
            var totalDuration = period * cycles;
            var seconds = elapsed.TotalSeconds;
            if (seconds >= totalDuration)
            {
                return profile.SquareStartHigh ? profile.SquareHighValue : profile.SquareLowValue;
            }

            var phase = seconds % period;
            // Example: period 2 s, duty 25 %: the high part lasts 0.5 s, so when starting high,
            // 0.3 s into a period is high and 0.7 s is low.
            var highDuration = period * profile.SquareDutyCyclePercent / 100.0;
            if (profile.SquareStartHigh)
            {
                return phase < highDuration ? profile.SquareHighValue : profile.SquareLowValue;
            }

            // Starting low, the low part comes first and fills the rest of the period; a duty
            // above 100 % leaves no low part.
            var lowDuration = Math.Max(0, period - highDuration);
            return phase < lowDuration ? profile.SquareLowValue : profile.SquareHighValue;
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            var period = Math.Max(profile.SquarePeriodSeconds, 0);
            var cycles = Math.Max(profile.SquareCycles, 1);
            return elapsed.TotalSeconds >= period * cycles;
        }
    }
}
