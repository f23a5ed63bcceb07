/*
 * Waveform contract: Type names the kind, and GetValue and IsCompleted evaluate a profile at the
 * elapsed time.
 */
using System;
using MViewer.SignalGenerator.Models;

namespace MViewer.SignalGenerator.Services;

public interface ISignalGenerator
{
    SignalType Type { get; }

    double GetValue(TimeSpan elapsed, SignalProfile profile);

    bool IsCompleted(TimeSpan elapsed, SignalProfile profile);
}
