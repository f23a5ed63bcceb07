/*
 * One row of the write log: sequence index, elapsed time and timestamp, signal type, device,
 * parameter with unit, written value, status, note and details.
 */
using System;

namespace MViewer.SignalGenerator.Models
{
    public sealed class SignalWriteHistoryItem
    {
        public int Index { get; set; }
        public double ElapsedSeconds { get; set; }
        public DateTime Timestamp { get; set; }
        public string SignalTypeName { get; set; }
        public string DeviceName { get; set; }
        public string ParameterName { get; set; }
        public string ParameterUnit { get; set; }
        public double Value { get; set; }
        public string Status { get; set; }
        public string Note { get; set; }
        public string Details { get; set; }
    }
}
