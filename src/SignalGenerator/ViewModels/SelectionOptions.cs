/*
 * Five immutable option classes, each pairing a generator enum value with a display string. They
 * serve lists where the user picks a signal type, saw direction, cyclogram interpolation, plot
 * colour or grid colour. Each constructor stores its two arguments as they are, without checking
 * them.
 */
using System;
using System.Windows;
using MViewer.SignalGenerator.Models;

namespace MViewer.SignalGenerator.ViewModels
{
    /// <summary>
    /// Type is the value that the selection stands for; DisplayName is the text shown for it.
    /// </summary>
    public sealed class SignalTypeOption
    {
        public SignalTypeOption(SignalType type, string displayName)
        {
            Type = type;
            DisplayName = displayName;
        }

        public SignalType Type { get; }

        public string DisplayName { get; }
    }

    public sealed class SawDirectionOption
    {
        public SawDirectionOption(SawDirection value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public SawDirection Value { get; }

        public string DisplayName { get; }
    }

    public sealed class CyclogramInterpolationOption
    {
        public CyclogramInterpolationOption(CyclogramInterpolation value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public CyclogramInterpolation Value { get; }

        public string DisplayName { get; }
    }

    public sealed class SignalPlotColorOption
    {
        public SignalPlotColorOption(SignalPlotColor value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public SignalPlotColor Value { get; }

        public string DisplayName { get; }
    }

    /// <summary>
    /// Same pattern as the plot colour option, but for the colour of the plot's grid.
    /// </summary>
    public sealed class SignalGridColorOption
    {
        public SignalGridColorOption(SignalGridColor value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public SignalGridColor Value { get; }

        public string DisplayName { get; }
    }
}
