/*
 * Round-trips bootloader projects through the settings file. Projects are written to a temporary
 * file with SaveUniqueIniFile, read back with LoadFileService.LoadUniqueIniFile, and their
 * devices, interface settings and boot addresses are compared with what was saved. Each test
 * deletes its file in finally, so a failed assertion leaves no file behind.
 */
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model;
using MViewer.Bootloader.Services;
using Xunit;

namespace MViewer.Tests.Bootloader;

/// <summary>
/// The bootloader's settings file: what the settings window saves, the bootloader window loads.
/// </summary>
public class BootloaderSettingsFileTests
{
    [Fact]
    public void SavedProjectsLoadBackWithDevicesInterfacesAndAddresses()
    {
        var project = new ProjectModel("Стенд");
        var device = new DeviceModel("ПЧ-1") { FileName = "pch1_fw" };
        var rs485 = device.ProtocolConfig.ModbusRtuConfig;
        // Selects the RTU interface by its index; the loaded device must then report exactly this
        // one selected model.
        device.ProtocolConfig.SelectedIndexes.Add(device.ProtocolConfig.GetIndex(rs485));
        rs485.UnitId = 5;
        rs485.SerialPortConfig.BaudRate = 19200;
        // Package size is keyed by the interface object itself, so after loading it must be found
        // under the loaded device's own model, as checked below.
        device.PackageByteSize[rs485] = 64;
        project.Devices.Add(device);
        project.BootAddresses.SetAddress("Максимальный размер файла", 40);
        project.BootAddresses.SetAddress("Размер файла", 42);
        project.BootAddresses.SetAddress("Размер посылки", 44);
        project.BootAddresses.SetAddress("Буфер на чтение", 300);
        var path = Path.GetTempFileName();
        try
        {
            // A second project with no devices checks that projects keep their order and that an
            // empty project survives the round trip.
            new[] { project, new ProjectModel("Пустой") }.SaveUniqueIniFile(path);

            var loaded = LoadFileService.LoadUniqueIniFile(path);

            Assert.Equal(["Стенд", "Пустой"], loaded.Select(x => x.Name));
            var loadedDevice = Assert.Single(loaded[0].Devices);
            Assert.Equal("ПЧ-1", loadedDevice.Name);
            Assert.Equal("pch1_fw", loadedDevice.FileName);
            var loadedRs485 = Assert.Single(loadedDevice.ProtocolConfig.GetSelectedModels());
            // Same checks identity: the selected model must be the device's own ModbusRtuConfig,
            // not a separate copy.
            Assert.Same(loadedDevice.ProtocolConfig.ModbusRtuConfig, loadedRs485);
            Assert.Equal(5, loadedDevice.ProtocolConfig.ModbusRtuConfig.UnitId);
            Assert.Equal(19200, loadedDevice.ProtocolConfig.ModbusRtuConfig.SerialPortConfig.BaudRate);
            Assert.Equal(64, loadedDevice.PackageByteSize[loadedRs485]);
            Assert.Equal(40, loaded[0].BootAddresses.GetAddress("Максимальный размер файла"));
            Assert.Equal(42, loaded[0].BootAddresses.GetAddress("Размер файла"));
            Assert.Equal(44, loaded[0].BootAddresses.GetAddress("Размер посылки"));
            Assert.Equal(300, loaded[0].BootAddresses.GetAddress("Буфер на чтение"));
            Assert.Empty(loaded[1].Devices);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void AddressesLoadBackWhenTheDeviceHasNoInterface()
    {
        var project = new ProjectModel("Стенд");
        // This device has no interface selected; the addresses must still load back.
        project.Devices.Add(new DeviceModel("ПЧ-1"));
        project.BootAddresses.SetAddress("Статус", 7);
        project.BootAddresses.SetAddress("Команды", 9);
        var path = Path.GetTempFileName();
        try
        {
            new[] { project }.SaveUniqueIniFile(path);

            var loaded = Assert.Single(LoadFileService.LoadUniqueIniFile(path));

            Assert.Equal(7, loaded.BootAddresses.GetAddress("Статус"));
            Assert.Equal(9, loaded.BootAddresses.GetAddress("Команды"));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
