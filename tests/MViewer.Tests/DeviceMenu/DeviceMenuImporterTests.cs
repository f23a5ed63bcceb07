using System.Text;
using MViewer.DeviceMenu;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MViewer.Tests.DeviceMenu;

/// <summary>
/// The checks DeviceMenuImporter makes before it builds the device. Building the device itself
/// (Устройство, Parameter, Visibility) needs WPF and cannot run here.
/// </summary>
public class DeviceMenuImporterTests
{
    /// <summary> A map with a broken byte is refused as corrupted rather than read with the byte replaced. </summary>
    [Fact]
    public void AMapThatIsNotStrictUtf8IsCorrupted()
    {
        var json = Encoding.UTF8.GetBytes("{\"format\":1,\"tree\":[],\"name\":\"x\"}");
        json[json.Length - 3] = 0xFF; // the x

        var error = Assert.Throws<FormatException>(() => DeviceMenuImporter.Import(json));
        Assert.IsType<DecoderFallbackException>(error.InnerException);
    }

    /// <summary> Any other map is refused before a device is built. </summary>
    [Theory]
    [InlineData("{\"format\":2,\"tree\":[]}")]
    [InlineData("{\"format\":1}")]
    [InlineData("{\"tree\":[]}")]
    public void OnlyFormatOneWithATreeIsAccepted(string json)
    {
        var error = Assert.Throws<FormatException>(() => DeviceMenuImporter.Import(Encoding.UTF8.GetBytes(json)));
        Assert.Null(error.InnerException);
    }

    /// <summary> A map that starts with the UTF-8 byte order mark is read, not refused as corrupted. </summary>
    [Fact]
    public void AMapWithAByteOrderMarkIsRead()
    {
        var json = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("{\"format\":2,\"tree\":[]}")).ToArray();

        var error = Assert.Throws<FormatException>(() => DeviceMenuImporter.Import(json));
        Assert.Equal("Формат JSON-карты не поддерживается.", error.Message);
    }

    [Fact]
    public void TheNameReadFromTheDeviceWinsOverTheMapsOwn()
    {
        var map = JObject.Parse("{\"DeviceName\":\" ПЧ-1 \"}");

        Assert.Equal("ПЧ-2", DeviceMenuImporter.ResolveDeviceName(map, "ПЧ-2"));
        Assert.Equal("ПЧ-1", DeviceMenuImporter.ResolveDeviceName(map, " "));
        Assert.Equal("Устройство", DeviceMenuImporter.ResolveDeviceName(new JObject(), null));
    }
}
