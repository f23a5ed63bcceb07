/*
 * Bootloader state flags; each value after NoDefinition is its own bit, so states combine, e.g.
 * WaitKey | WaitShift gives 0x0003.
 */
using System;

namespace MViewer.Bootloader.Model.Core;

/// <summary>
/// Определяют состояние загрузчика
/// </summary>
[Flags]
public enum BootStatusFlags
{
    /// <summary>
    /// NoDefinition is 0, so HasFlag(NoDefinition) is true for every value; test it with equality
    /// instead.
    /// </summary>
    NoDefinition = 0x0000,
    WaitKey = 0x0001,
    WaitShift = 0x0002,
    WaitData = 0x0004,
    WaitReadData = 0x0008,
    WriteInProgress = 0x0010,
    ReadInProgress = 0x0020,
    WriteFinished = 0x0040,
    ReadFinished = 0x0080,
    ReadWriteStopped = 0x0100,
    EraseInProgress = 0x0200,
    EraseFinished = 0x0400,
    OversizeFile = 0x0800,
    WriteOversize = 0x1000,
    MainProgramReady = 0x2000,
    LoadingMainProgram = 0x4000
}
