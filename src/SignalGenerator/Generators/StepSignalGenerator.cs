/*
 * Produces a staircase from StepStartValue toward StepEndValue, moving by the size of StepValue
 * every StepHoldSeconds in whichever direction the end lies. CalculateStepCount gives the number
 * of steps that both GetValue and IsCompleted use, so the value reaches StepEndValue exactly when
 * the signal completes. Hold time and step size are raised to fixed minimums so neither division
 * is by zero.
 */
using System;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class StepSignalGenerator : ISignalGenerator
    {
        private const double MinimumHoldSeconds = 0.001;
        private const double MinimumStepMagnitude = 0.000001;

        public SignalType Type => SignalType.Step;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            var holdSeconds = Math.Max(profile.StepHoldSeconds, MinimumHoldSeconds);
            var stepCount = CalculateStepCount(profile);
            var direction = profile.StepEndValue >= profile.StepStartValue ? 1 : -1;
            // Adding a nanosecond before flooring keeps a time that rounding left just below a
            // hold boundary from falling one step short; the index is capped at stepCount.
            var stepIndex = Math.Min(
                Math.Max(0, (int)Math.Floor((elapsed.TotalSeconds + 0.000000001d) / holdSeconds)),
                stepCount);

            if (stepIndex >= stepCount)
            {
                return profile.StepEndValue;
            }

            var stepMagnitude = Math.Max(Math.Abs(profile.StepValue), MinimumStepMagnitude);
            // Example: start 0, end 10, step 3, hold 1 s gives 4 steps; at 2.5 s the index is 2
            // and the value 6, at 3 s it is 9, and from 4 s on it is 10, the clamp keeping any
            // partial last step from passing the end.
            var value = profile.StepStartValue + (direction * stepMagnitude * stepIndex);

            return direction > 0
                ? Math.Min(value, profile.StepEndValue)
                : Math.Max(value, profile.StepEndValue);
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            var holdSeconds = Math.Max(profile.StepHoldSeconds, MinimumHoldSeconds);
            var stepCount = CalculateStepCount(profile);
            return elapsed.TotalSeconds + 0.000000001d >= stepCount * holdSeconds;
        }

        private static int CalculateStepCount(SignalProfile profile)
        {
            var range = Math.Abs(profile.StepEndValue - profile.StepStartValue);
            // Equal start and end give zero steps, so the value is StepEndValue and the signal is
            // complete from the start.
            if (range <= double.Epsilon)
            {
                return 0;
            }

            var stepMagnitude = Math.Max(Math.Abs(profile.StepValue), MinimumStepMagnitude);
            return (int)Math.Ceiling(range / stepMagnitude);
        }
    }
}
