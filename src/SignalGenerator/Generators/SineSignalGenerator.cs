/*
 * Produces SineOffset + SineAmplitude × sin(2π × SineFrequencyHz × t + phase), with the phase
 * given in degrees and turned into radians; no state is kept, and IsCompleted turns true once
 * elapsed reaches SineDurationSeconds, while a duration of zero or less makes it always return
 * false.
 */
using System;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class SineSignalGenerator : ISignalGenerator
    {
        public SignalType Type => SignalType.Sine;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            var phase = profile.SinePhaseDegrees * Math.PI / 180.0;
            var angle = (2.0 * Math.PI) * profile.SineFrequencyHz * elapsed.TotalSeconds + phase;
            return profile.SineOffset + profile.SineAmplitude * Math.Sin(angle);
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            return profile.SineDurationSeconds > 0 && elapsed.TotalSeconds >= profile.SineDurationSeconds;
        }
    }
}
