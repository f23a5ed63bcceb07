/*
 * Cyclogram interpolation mode: Hold (0) or Linear (1).
 */
using System.ComponentModel.DataAnnotations;
using ReactiveUI;

namespace MViewer.SignalGenerator.Models;

public enum CyclogramInterpolation
{
    Hold,
    Linear
}
