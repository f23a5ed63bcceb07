/*
 * Version handler that builds journal addresses from a configuration address.
 */
using MViewer.DeviceLogs.Models;

namespace MViewer.DeviceLogs.Versions;

internal interface IDeviceJournalVersionHandler
{
    byte Version { get; }

    Адреса_журнала CreateAddresses(ulong configurationAddress);
}
