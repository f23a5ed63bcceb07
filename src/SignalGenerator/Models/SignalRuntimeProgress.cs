/*
 * Carries one progress report of a runtime, matched by RuntimeId: elapsed time, value, step index
 * and final-point flag.
 */
using System;

namespace MViewer.SignalGenerator.Models
{
    public sealed class SignalRuntimeProgress
    {
        public Guid RuntimeId { get; set; }
        public double ElapsedSeconds { get; set; }
        public double Value { get; set; }
        public int StepIndex { get; set; }
        public bool IsFinalPoint { get; set; }
    }
}
