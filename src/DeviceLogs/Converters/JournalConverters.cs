/*
 * Shows a version as text only when it equals DeviceJournalVersion1Handler.VersionNumber; any
 * other value, or null, shows "н/а".
 */
using MViewer.Design.Converters;
using MViewer.DeviceLogs.Models;

namespace MViewer.DeviceLogs.Converters;

public static class JournalConverters
{
    public static readonly FuncValueConverter<byte?, string> ToSupportedVersion = new(
        version => version == DeviceLogs.Versions.DeviceJournalVersion1Handler.VersionNumber
            ? version.ToString()
            : "н/а");
}
