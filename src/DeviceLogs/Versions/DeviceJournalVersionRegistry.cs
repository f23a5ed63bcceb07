/*
 * Maps journal version numbers to their handlers. Only version 1 is registered, so every other
 * version is unsupported.
 */
using System.Collections.Generic;
using MViewer.DeviceLogs.Models;

namespace MViewer.DeviceLogs.Versions;

internal static class DeviceJournalVersionRegistry
{
    private static readonly IReadOnlyDictionary<byte, IDeviceJournalVersionHandler> Handlers = new Dictionary<byte, IDeviceJournalVersionHandler>
    {
        [DeviceJournalVersion1Handler.VersionNumber] = new DeviceJournalVersion1Handler()
    };

    public static bool IsSupported(byte version)
    {
        return Handlers.ContainsKey(version);
    }

    /// <summary>
    /// An unknown version returns false with addresses set to null, so callers must check the
    /// result before using addresses.
    /// </summary>
    public static bool TryCreateAddresses(byte version, ulong configurationAddress, out Адреса_журнала addresses)
    {
        if (Handlers.TryGetValue(version, out var handler))
        {
            addresses = handler.CreateAddresses(configurationAddress);
            return true;
        }

        addresses = null;
        return false;
    }
}
