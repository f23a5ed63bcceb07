/*
 * Menu parameter flags stored in a ushort, one bit each from 1 << 0 to 1 << 4, so they combine
 * freely.
 */
using System;
using MViewer;
using MViewer.Services;
using Newtonsoft.Json;

namespace MViewer.DeviceMenu;

[Flags]
internal enum DeviceMenuParameterFlags : ushort
{
    None = 0,
    PasswordProtected = 1 << 0,
    ReadOnly = 1 << 1,
    NonVolatile = 1 << 2,
    IgnoreFactoryReset = 1 << 3,
    Hidden = 1 << 4
}
