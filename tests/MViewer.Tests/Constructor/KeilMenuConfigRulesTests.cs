using MViewer.Constructor.Service.DeviceParser.Model;
using Xunit;
using KeilOptions = Microsoft.Extensions.Options.Options;

namespace MViewer.Tests.Constructor;

/// <summary>
/// The rules the Keil parsers apply to each SET_PARAM line of menu_config.c: the config word gives the
/// parameter's type and flags (hidden and reserved ones are left out of the device, read-only ones
/// are not written, the precision becomes the coefficient), and string tables give the texts.
/// The parsers themselves build WPF-bound parameters and tree nodes, so they are checked by the build.
/// </summary>
public class KeilMenuConfigRulesTests
{
    [Fact]
    public void ConfigWordGivesTypeAndFlags()
    {
        var number = new ParameterConfig("DT_INT32 | M_RONLY | M_PREC(2) | M_NVM", typeof(KeilOptions));
        Assert.Equal(ParameterType.Number, number.Type);
        Assert.True(number.Flags.IsReadOnly);
        Assert.Equal(2, number.Flags.Precision);
        Assert.True(number.Flags.IsLong);
        Assert.True(number.Flags.IsSigned);
        Assert.False(number.Flags.IsHide);

        var unsigned = new ParameterConfig("DT_UINT32", typeof(KeilOptions));
        Assert.True(unsigned.Flags.IsLong);
        Assert.False(unsigned.Flags.IsSigned);
        Assert.Equal(byte.MaxValue, unsigned.Flags.Precision);

        var text = new ParameterConfig("VT_STRING | M_STRING(12)", typeof(KeilOptions));
        Assert.Equal(ParameterType.String, text.Type);
        Assert.Equal(12, text.Flags.StringAddress);

        var array = new ParameterConfig("M_ARRAY(8) | DT_UINT16", typeof(KeilOptions));
        Assert.Equal(ParameterType.UInt16Array, array.Type);
        Assert.True(array.Flags.IsArray);
        Assert.Equal(8, array.Flags.ArrayLength);
    }

    [Fact]
    public void HiddenParameterIsReservedAndHidden()
    {
        var hidden = new ParameterConfig("DT_UINT16 | M_HIDE", typeof(KeilOptions));

        Assert.True(hidden.Flags.IsHide);
        Assert.Equal(ParameterType.Reserved, hidden.Type);
    }

    [Fact]
    public void StringTableLineGivesTextAndItsComment()
    {
        var table = new List<TableString>();

        Assert.True(KeilSourceTextService.TryParseString("    \"Стоп\",   // [0] Остановлен", table));
        Assert.True(KeilSourceTextService.TryParseString("    \"Пуск\",   // [1] 7", table));
        Assert.False(KeilSourceTextService.TryParseString("static const char *modes[] = {", table));

        Assert.Equal(["Стоп", "Пуск"], table.Select(x => x.String));
        Assert.Equal("Остановлен", table[0].Description);
        Assert.Equal(string.Empty, table[1].Description);
    }
}
