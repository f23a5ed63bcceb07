/*
 * Produces a sawtooth that runs from SawMin to SawMax, or from SawMax to SawMin when the direction
 * is not Up, once per SawPeriodSeconds for SawCycles cycles, at least one, and then holds the end
 * value. GetValue floors the period at double.Epsilon to avoid dividing by zero, while IsCompleted
 * floors it at zero, so a period of zero or less completes at once.
 */
using System;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class SawSignalGenerator : ISignalGenerator
    {
        public SignalType Type => SignalType.Saw;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            var period = Math.Max(profile.SawPeriodSeconds, double.Epsilon);
            var totalDuration = period * Math.Max(profile.SawCycles, 1);
            if (elapsed.TotalSeconds >= totalDuration)
            {
                // After the last cycle the value stays at the end of the ramp: SawMax for Up,
                // SawMin otherwise.
                return profile.SawDirection == SawDirection.Up ? profile.SawMax : profile.SawMin;
            }
            // Example: period 4 s, Up, min 0, max 8, at 5 s: phase 0.25, value 2.
            var phase = (elapsed.TotalSeconds % period) / period;
            var start = profile.SawDirection == SawDirection.Up ? profile.SawMin : profile.SawMax;
            var end = profile.SawDirection == SawDirection.Up ? profile.SawMax : profile.SawMin;

            return Interpolate(start, end, phase);
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            var period = Math.Max(profile.SawPeriodSeconds, 0);
            var cycles = Math.Max(profile.SawCycles, 1);
            return elapsed.TotalSeconds >= period * cycles;
        }

        private static double Interpolate(double start, double end, double ratio)
        {
            ratio = Math.Max(0, Math.Min(1, ratio));
            return start + (end - start) * ratio;
        }
    }
}
