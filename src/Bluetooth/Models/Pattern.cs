/*
 * Fixed catalogue of three patterns, each pairing a name and a priority with a view model type;
 * the private constructor means Available holds the only instances.
 */
using MViewer.Bluetooth.Templates;
using System;

namespace MViewer.Bluetooth.Models;

public class Pattern 
{
    Pattern(int priority, Names name, Type type)
    {
        Priority = priority;
        Name = name;
        Type = type;
    }

    public enum Names
    {
        DeviceName,
        UsartSettings,
        Tunnel
    }

    #region Properties

    public int Priority { get; }
    public Names Name { get; }
    public Type Type { get; }

    #endregion

    #region Static

    /// <summary>
    /// Listed out of priority order (20, 0, 30); sort by Priority if order matters.
    /// </summary>
    public static Pattern[] Available { get; } = new[]
    {
        new Pattern(20, Names.UsartSettings, typeof(UsartSettingsViewModel)),
        new Pattern(0, Names.DeviceName, typeof(TextBlockViewModel)),
         new Pattern(30, Names.Tunnel, typeof(TunnelViewModel)),
    };

    #endregion
}
