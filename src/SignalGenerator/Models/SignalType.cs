/*
 * Ten signal waveform kinds, Constant at 0 through SquareWave at 9.
 */
namespace MViewer.SignalGenerator.Models;

public enum SignalType
{
    Constant,
    Ramp,
    Triangle,
    Saw,
    Sine,
    Step,
    Cyclogram,
    Random,
    Noise,
    SquareWave
}
