/*
 * Produces a ramp that rises from RampStartValue to RampEndValue over RampUpSeconds, falls back to
 * RampStartValue over RampDownSeconds and then holds RampStartValue. Negative durations count as
 * zero; with both zero the signal is just RampEndValue and IsCompleted always returns false.
 */
using System;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class RampSignalGenerator : ISignalGenerator
    {
        public SignalType Type => SignalType.Ramp;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            var rampUp = Math.Max(profile.RampUpSeconds, 0);
            var rampDown = Math.Max(profile.RampDownSeconds, 0);
            var seconds = elapsed.TotalSeconds;

            // Without a rise phase the signal starts at RampEndValue and only runs the fall.
            if (rampUp <= 0)
            {
                if (rampDown <= 0)
                {
                    return profile.RampEndValue;
                }

                if (seconds <= rampDown)
                {
                    return Interpolate(profile.RampEndValue, profile.RampStartValue, seconds / rampDown);
                }

                return profile.RampStartValue;
            }

            if (seconds <= rampUp)
            {
                return Interpolate(profile.RampStartValue, profile.RampEndValue, seconds / rampUp);
            }

            if (rampDown <= 0)
            {
                return profile.RampEndValue;
            }

            var downSeconds = seconds - rampUp;
            if (downSeconds <= rampDown)
            {
                // Example: up 2 s, down 4 s, start 0, end 10, at 5 s: downSeconds 3, ratio 0.75,
                // value 10 + (0 - 10) * 0.75 = 2.5.
                return Interpolate(profile.RampEndValue, profile.RampStartValue, downSeconds / rampDown);
            }

            return profile.RampStartValue;
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            var total = Math.Max(profile.RampUpSeconds, 0) + Math.Max(profile.RampDownSeconds, 0);
            return total > 0 && elapsed.TotalSeconds >= total;
        }

        private static double Interpolate(double start, double end, double ratio)
        {
            // Clamping the ratio to 0..1 keeps the value between the two ends.
            ratio = Math.Max(0, Math.Min(1, ratio));
            return start + (end - start) * ratio;
        }
    }
}
