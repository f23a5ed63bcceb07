/*
 * Produces repeatable noise around NoiseBaseValue: elapsed time becomes a write-step index at
 * WriteFrequencyHz, and Mix hashes the seed and step into a pseudo-random number scaled to plus or
 * minus NoiseAmplitude. No state is kept between calls, so the same seed, step and profile give
 * the same value.
 */
using System;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class NoiseSignalGenerator : ISignalGenerator
    {
        private const int DefaultSeed = 0x4E4F4953;

        public SignalType Type => SignalType.Noise;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            var frequency = Math.Max(profile.WriteFrequencyHz, double.Epsilon);
            // Example: at 10 Hz and 0.25 s, 2.5 rounds away from zero to step 3.
            var step = Math.Max(0, (int)Math.Round(elapsed.TotalSeconds * frequency, MidpointRounding.AwayFromZero));
            var random = Mix((uint)(profile.NoiseSeed ?? DefaultSeed), (uint)step);
            // Maps the hash onto -1..1, so the offset spans -amplitude..+amplitude; a negative
            // amplitude counts as zero.
            var normalized = random / (double)uint.MaxValue * 2 - 1;
            var offset = normalized * Math.Max(profile.NoiseAmplitude, 0);
            return profile.NoiseBaseValue + offset;
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            // A duration of zero or less reports completion at once.
            return elapsed.TotalSeconds >= profile.NoiseDurationSeconds;
        }

        private static uint Mix(uint seed, uint step)
        {
            var value = seed ^ (0x9E3779B9u + step * 0x85EBCA6Bu);
            value ^= value << 13;
            value ^= value >> 17;
            value ^= value << 5;
            return value;
        }
    }
}
