/*
 * Static checks on whether a device's event journal is usable, plus the version text to show for
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using MViewer.Классы.Устройство;
using MViewer.DeviceLogs.Versions;

namespace MViewer.DeviceLogs.Services;

internal static class DeviceJournalDeviceService
{
    public static bool IsAvailableForJournal(Устройство device)
    {
        // Any null along the chain gives false, as do an unchecked connection or an absent
        // journal.
        return device?.Connection?.HasCheckedConnect == true &&
               device.ЖурналСобытий?.Журнал_присутствует == true;
    }

    public static IReadOnlyList<Устройство> GetDevices(IEnumerable<Устройство> devices)
    {
        // A null input gives an empty list; otherwise the result is a new list without null
        // devices.
        return devices?
            .Where(device => device != null)
            .ToList() ?? new List<Устройство>();
    }

    public static string GetDisplayVersion(Устройство device)
    {
        // A version that is not registered shows "н/а" even when the journal is available.
        return IsAvailableForJournal(device) &&
               DeviceJournalVersionRegistry.IsSupported(device.ЖурналСобытий.Версия_журнала)
            ? device.ЖурналСобытий.Версия_журнала.ToString()
            : "н/а";
    }
}
