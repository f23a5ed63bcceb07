/*
 * Produces a flat signal: GetValue returns profile.ConstantValue at any time, and IsCompleted
 * turns true once elapsed reaches ConstantDurationSeconds, while a duration of zero or less makes
 * IsCompleted always return false.
 */
using System;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;

namespace MViewer.SignalGenerator.Generators
{
    public sealed class ConstantSignalGenerator : ISignalGenerator
    {
        public SignalType Type => SignalType.Constant;

        public double GetValue(TimeSpan elapsed, SignalProfile profile)
        {
            return profile.ConstantValue;
        }

        public bool IsCompleted(TimeSpan elapsed, SignalProfile profile)
        {
            return profile.ConstantDurationSeconds > 0 && elapsed.TotalSeconds >= profile.ConstantDurationSeconds;
        }
    }
}
