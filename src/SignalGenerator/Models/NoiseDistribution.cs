/*
 * Noise distribution choice: Uniform (0) or Gaussian (1).
 */
namespace MViewer.SignalGenerator.Models;

public enum NoiseDistribution
{
    Uniform,
    Gaussian
}
