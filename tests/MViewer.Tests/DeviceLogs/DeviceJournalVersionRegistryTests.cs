/*
 * Checks that journal layout version 1 is supported and maps a configuration start address onto
 * the journal's registers. Version 2 is not supported and yields null addresses.
 */
using MViewer.DeviceLogs.Versions;
using Xunit;

namespace MViewer.Tests.DeviceLogs;

public class DeviceJournalVersionRegistryTests
{
    [Fact]
    public void Version1LaysOutJournalRegistersFromTheConfigurationAddress()
    {
        Assert.True(DeviceJournalVersionRegistry.IsSupported(1));
        // With base 100 the registers follow one another. The command is at 100 as a single byte
        // (byte 1), the maximum record size at 101 and the configuration count at 102. The current
        // record count at 103 spans two registers, so the second count starts at 105. That leaves
        // 107 for the four configuration registers.
        Assert.True(DeviceJournalVersionRegistry.TryCreateAddresses(1, 100, out var addresses));

        Assert.Equal(100UL, addresses.Команда.Адрес_регистра);
        Assert.True(addresses.Команда.Один_байт);
        Assert.Equal((ushort)1, addresses.Команда.Номер_байта);
        Assert.Equal(101UL, addresses.Максимальный_размер_записи_в_байтах.Адрес_регистра);
        Assert.Equal(102UL, addresses.Количество_элементов_конфигурации.Адрес_регистра);
        Assert.Equal(103UL, addresses.Текущее_количество_записей_в_журнале.Адрес_регистра);
        Assert.Equal((ushort)2, addresses.Текущее_количество_записей_в_журнале.Количество_регистров);
        Assert.Equal(105UL, addresses.Текущее_количество_записей_в_журнале_2.Адрес_регистра);
        Assert.Equal(107UL, addresses.Элементы_конфигурации.Адрес_регистра);
        Assert.Equal((ushort)4, addresses.Элементы_конфигурации.Количество_регистров);
    }

    [Fact]
    public void UnknownVersionIsUnsupportedAndGivesNoAddresses()
    {
        Assert.False(DeviceJournalVersionRegistry.IsSupported(2));
        Assert.False(DeviceJournalVersionRegistry.TryCreateAddresses(2, 100, out var addresses));
        Assert.Null(addresses);
    }
}
