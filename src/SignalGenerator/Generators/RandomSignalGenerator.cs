/*
 * Produces a bounded random walk between RandomMin and RandomMax whose change per second is
 * limited to RandomMaxDeltaPerSecond. The walk is built one step per write period at
 * WriteFrequencyHz and stored in a RandomCache, so for unchanged profile values and seed any
 * elapsed time, even one earlier than the last call, yields the same value. Between steps a
 * partial move from the stored step value is computed without changing the cache. The cache is
 * replaced whenever a value in RandomCacheKey changes, and every access to it happens under a
 * lock.
 */
using System;
using System.Collections.Generic;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class RandomSignalGenerator : ISignalGenerator
    {
        private const int DefaultSeed = 0x5EED1234;
        private const double Epsilon = 0.000000001;
        /// <summary>
        /// Guards _cache, which is shared by every caller of this generator instance.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Holds the walk for one set of profile values; null until the first GetValue call.
        /// </summary>
        private RandomCache _cache;

        public SignalType Type => SignalType.Random;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            if (profile is null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            var minimum = profile.RandomMin;
            var maximum = profile.RandomMax;
            var maxDeltaPerSecond = Math.Max(profile.RandomMaxDeltaPerSecond, 0);
            var frequencyHz = Math.Max(profile.WriteFrequencyHz, double.Epsilon);
            var periodSeconds = 1 / frequencyHz;
            // Adding Epsilon before flooring puts a time that rounding left just under a step
            // boundary into the step starting there. Example: at 10 Hz and 0.35 s the step is 3
            // and the phase about 0.05 s.
            var stepIndex = Math.Max(0, (int)Math.Floor((elapsed.TotalSeconds / periodSeconds) + Epsilon));
            var stepPhaseSeconds = Math.Max(0, elapsed.TotalSeconds - (stepIndex * periodSeconds));
            var seed = profile.RandomSeed ?? DefaultSeed;

            var key = new RandomCacheKey(minimum, maximum, maxDeltaPerSecond, frequencyHz, seed);
            lock (_sync)
            {
                // Any change to minimum, maximum, rate limit, frequency or seed starts a new walk
                // from the midpoint.
                if (_cache is null || !_cache.Key.Equals(key))
                {
                    _cache = new RandomCache(key);
                }

                // Extends the cached walk up to stepIndex; earlier steps are reused, so going back
                // in time recomputes nothing.
                _cache.EnsureStep(stepIndex);
                var value = _cache.Values[stepIndex];
                // The state and salt here are the ones EnsureStep uses to build the next step, so
                // the random draw is the same and the value moves linearly toward the next step's
                // value as the phase grows, up to clamping; state is a local copy, so the cache
                // stays unchanged.
                if (stepPhaseSeconds > Epsilon)
                {
                    var state = _cache.States[stepIndex];
                    value = NextValue(value, minimum, maximum, maxDeltaPerSecond, stepPhaseSeconds, ref state, stepIndex);
                }

                return Clamp(value, minimum, maximum);
            }
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            return elapsed.TotalSeconds >= profile.RandomDurationSeconds;
        }

        private static uint NextState(uint state, int salt)
        {
            unchecked
            {
                // Unchecked makes the addition and cast wrap to 32 bits instead of throwing when
                // overflow checking is on; the salt makes the result depend on the step index as
                // well as the state.
                state ^= (uint)(0x9E3779B9 + salt);
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
            }

            return state;
        }

        private static double Clamp(double value, double minimum, double maximum)
        {
            return Math.Max(minimum, Math.Min(maximum, value));
        }

        private static double NextValue(
            double currentValue,
            double minimum,
            double maximum,
            double maxDeltaPerSecond,
            double stepSeconds,
            ref uint state,
            int salt)
        {
            state = NextState(state, salt);
            // Maps the state onto 0..1 and then onto -1..1, so one move is at most
            // maxDeltaPerSecond × stepSeconds either way. Example: a limit of 2 per second at 10
            // Hz moves at most 0.2 per step.
            var random01 = state / (double)uint.MaxValue;
            var delta = (random01 * 2 - 1) * maxDeltaPerSecond * stepSeconds;
            return Clamp(currentValue + delta, minimum, maximum);
        }

        /// <summary>
        /// Holds every profile value that shapes the walk; equal keys let the cached walk be
        /// reused.
        /// </summary>
        private struct RandomCacheKey : IEquatable<RandomCacheKey>
        {
            public RandomCacheKey(
                double minimum,
                double maximum,
                double maxDeltaPerSecond,
                double frequencyHz,
                int seed)
            {
                Minimum = minimum;
                Maximum = maximum;
                MaxDeltaPerSecond = maxDeltaPerSecond;
                FrequencyHz = frequencyHz;
                Seed = seed;
            }

            public double Minimum { get; }

            public double Maximum { get; }

            public double MaxDeltaPerSecond { get; }

            public double FrequencyHz { get; }

            public int Seed { get; }

            /// <summary>
            /// Length of one cached step; the frequency floor avoids dividing by zero.
            /// </summary>
            public double PeriodSeconds => 1 / Math.Max(FrequencyHz, double.Epsilon);

            public bool Equals(RandomCacheKey other)
            {
                return Minimum.Equals(other.Minimum)
                       && Maximum.Equals(other.Maximum)
                       && MaxDeltaPerSecond.Equals(other.MaxDeltaPerSecond)
                       && FrequencyHz.Equals(other.FrequencyHz)
                       && Seed == other.Seed;
            }

            public override bool Equals(object obj)
            {
                return obj is RandomCacheKey other && Equals(other);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Minimum.GetHashCode();
                    hashCode = (hashCode * 397) ^ Maximum.GetHashCode();
                    hashCode = (hashCode * 397) ^ MaxDeltaPerSecond.GetHashCode();
                    hashCode = (hashCode * 397) ^ FrequencyHz.GetHashCode();
                    hashCode = (hashCode * 397) ^ Seed;
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// States[i] and Values[i] are the generator state and value at step i; EnsureStep appends
        /// to both together, and nothing here removes entries.
        /// </summary>
        private sealed class RandomCache
        {
            public List<uint> States { get; } = new List<uint>();

            public List<double> Values { get; } = new List<double>();

            public RandomCache(RandomCacheKey key)
            {
                Key = key;
                // Step 0 starts with the seed as state and the midpoint of the range as value.
                States.Add((uint)key.Seed);
                Values.Add(key.Minimum + ((key.Maximum - key.Minimum) / 2));
            }

            public RandomCacheKey Key { get; }

            /// <summary>
            /// Appends steps until index stepCount exists; each new step moves from the previous
            /// one over one full period, with the previous index as salt.
            /// </summary>
            public void EnsureStep(int stepCount)
            {
                while (Values.Count <= stepCount)
                {
                    var previousValue = Values[Values.Count - 1];
                    var state = States[Values.Count - 1];
                    var value = NextValue(
                        previousValue,
                        Key.Minimum,
                        Key.Maximum,
                        Key.MaxDeltaPerSecond,
                        Key.PeriodSeconds,
                        ref state,
                        Values.Count - 1);
                    States.Add(state);
                    Values.Add(value);
                }
            }
        }
    }
}
