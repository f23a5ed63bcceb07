/*
 * Nine option positions stored as a byte, Name at 0 through Description at 8.
 */
using System;

namespace MViewer.Constructor.Service.DeviceParser.Model;

[Flags]
public enum OldestOptions : byte
{
    Name = 0,
    LongName = 1,
    Unit = 2,
    MinValue = 3,
    MaxValue = 4,
    DefaultValue = 5,
    Config = 6,
    Address = 7,
    Description = 8
}
