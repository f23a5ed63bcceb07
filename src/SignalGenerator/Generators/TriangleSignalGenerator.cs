/*
 * Produces a triangle wave that rises from TriangleMin to TriangleMax over the first half of each
 * TrianglePeriodSeconds and falls back over the second half, for TriangleCycles cycles, at least
 * one, and then holds TriangleMin. GetValue floors the period at double.Epsilon, while IsCompleted
 * floors it at zero, so a period of zero or less completes at once.
 */
using System;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class TriangleSignalGenerator : ISignalGenerator
    {
        public SignalType Type => SignalType.Triangle;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            var period = Math.Max(profile.TrianglePeriodSeconds, double.Epsilon);
            var totalDuration = period * Math.Max(profile.TriangleCycles, 1);
            if (elapsed.TotalSeconds >= totalDuration)
            {
                return profile.TriangleMin;
            }
            var halfPeriod = period / 2.0;
            var phase = elapsed.TotalSeconds % period;

            // Example: period 4 s, min 0, max 10: at 1 s the value is 5 on the way up, and at 3 s
            // it is 5 again on the way down.
            if (phase <= halfPeriod)
            {
                return Interpolate(profile.TriangleMin, profile.TriangleMax, phase / halfPeriod);
            }

            return Interpolate(profile.TriangleMax, profile.TriangleMin, (phase - halfPeriod) / halfPeriod);
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            var period = Math.Max(profile.TrianglePeriodSeconds, 0);
            var cycles = Math.Max(profile.TriangleCycles, 1);
            return elapsed.TotalSeconds >= period * cycles;
        }

        private static double Interpolate(double start, double end, double ratio)
        {
            ratio = Math.Max(0, Math.Min(1, ratio));
            return start + (end - start) * ratio;
        }
    }
}
