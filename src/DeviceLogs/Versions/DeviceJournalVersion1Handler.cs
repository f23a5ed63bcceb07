/*
 * Version 1 journal layout, which places each journal parameter address consecutively after a
 * configuration base address.
 */
using MViewer.DeviceLogs.Models;

namespace MViewer.DeviceLogs.Versions;

internal sealed class DeviceJournalVersion1Handler : IDeviceJournalVersionHandler
{
    public const byte VersionNumber = 1;

    public byte Version => VersionNumber;

    public Адреса_журнала CreateAddresses(ulong configurationAddress)
    {
        // Each entry starts where the previous one ends. Example: base 100 gives Команда at 100,
        // then 101, 102, 103 (two registers), 105 (two registers) and 107 (four registers).
        return new Адреса_журнала
        {
            Команда = new Адрес_журнала(configurationAddress, 1, true, 1),
            Максимальный_размер_записи_в_байтах = new Адрес_журнала(configurationAddress + 1, 1),
            Количество_элементов_конфигурации = new Адрес_журнала(configurationAddress + 2, 1),
            Текущее_количество_записей_в_журнале = new Адрес_журнала(configurationAddress + 3, 2),
            Текущее_количество_записей_в_журнале_2 = new Адрес_журнала(configurationAddress + 5, 2),
            Элементы_конфигурации = new Адрес_журнала(configurationAddress + 7, 4)
        };
    }
}
