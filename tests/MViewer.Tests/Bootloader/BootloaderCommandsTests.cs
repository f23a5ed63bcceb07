using MViewer.Bootloader.Model;
using MViewer.Bootloader.Model.Settings;
using MViewer.Bootloader.Services.Commands;
using MViewer.Protocols.Common.Communication;
using MViewer.Services.Protocols;
using Xunit;

namespace MViewer.Tests.Bootloader;

/// <summary>
/// The bootloader's commands against a device that answers on its registers as a bootloader does:
/// the switch key opens it, commands change its status, the offset and data registers carry the
/// image in both directions.
/// </summary>
public class BootloaderCommandsTests
{
    private sealed class FakeBootloader : ICommunicationProtocol
    {
        public const ushort Status = 0, Key = 1, Shift = 2, MaxFileSize = 4, FileSize = 6, PackageSize = 8, Command = 9,
            Version = 10, CheckBoot = 11, SwitchBoot = 12, WriteBuffer = 100, ReadBuffer = 200;

        private readonly byte[] _registers = new byte[2 * 400];
        public readonly byte[] Memory = new byte[4096];
        public bool Opens = true;
        public ushort StatusValue;
        private bool _reading;

        public FakeBootloader()
        {
            Put(Version, new byte[] { 0x01, 0x07 });
        }

        public static List<BootAddressModel> Addresses()
        {
            var addresses = new ProjectModel("p").BootAddresses;
            foreach (var (name, value) in new[]
                     {
                         ("Статус", Status), ("Ключ", Key), ("Сдвиг", Shift), ("Максимальный размер файла", MaxFileSize),
                         ("Размер файла", FileSize), ("Размер посылки", PackageSize), ("Команды", Command),
                         ("Версия загрузчика", Version), ("Буфер на запись", WriteBuffer), ("Буфер на чтение", ReadBuffer),
                         ("Проверка загрузчика", CheckBoot), ("Переход в режим загрузчика", SwitchBoot)
                     })
                addresses.Single(x => x.Name == name).Value = value;
            return addresses;
        }

        private void Put(ushort address, byte[] data) => Array.Copy(data, 0, _registers, address * 2, data.Length);
        private byte[] Get(ushort address, int count) => _registers.Skip(address * 2).Take(count).ToArray();
        private ushort Word(ushort address) => (ushort)(_registers[address * 2] << 8 | _registers[address * 2 + 1]);

        // The device keeps a 32-bit offset as two little-endian halves, the high half first.
        private uint Offset() => (uint)(_registers[Shift * 2] | _registers[Shift * 2 + 1] << 8) << 16
                                 | (uint)(_registers[Shift * 2 + 2] | _registers[Shift * 2 + 3] << 8);

        private void SetOffset(uint value) => Put(Shift, new[]
            { (byte)(value >> 16), (byte)(value >> 24), (byte)value, (byte)(value >> 8) });

        public CommunicationResult<byte[]> ReadHoldingRegisters(ushort address, ushort registersCount)
            => address == Status
                ? CommunicationResult<byte[]>.Success(new[] { (byte)(StatusValue >> 8), (byte)StatusValue })
                : CommunicationResult<byte[]>.Success(Get(address, registersCount * 2));

        public CommunicationResult<bool> WriteMultipleRegisters(ushort address, byte[] data)
        {
            Put(address, data);
            switch (address)
            {
                case SwitchBoot when Word(SwitchBoot) == 31415 && Opens:
                    Put(CheckBoot, new byte[] { 0x30, 0x39 }); // 12345
                    break;
                case Command:
                    switch (Word(Command))
                    {
                        case 1: StatusValue = 0; break;
                        case 2: StatusValue = 0x0040; break;
                        case 3: StatusValue = 0x0080; break;
                        case 7: _reading = false; StatusValue = 0x0002; break;
                        case 8: _reading = true; StatusValue = 0x0002; break;
                    }
                    break;
                case Shift when _reading:
                    var offset = Offset();
                    Put(ReadBuffer, Memory.Skip((int)offset).Take(200).ToArray());
                    StatusValue = 0x0008;
                    break;
                case Shift:
                    StatusValue = 0x0004;
                    break;
                case WriteBuffer:
                    var at = Offset();
                    Array.Copy(data, 0, Memory, at, data.Length);
                    SetOffset(at + (uint)data.Length);
                    StatusValue = 0x0002;
                    break;
            }

            return CommunicationResult<bool>.Success(true);
        }

        public int RetriesCount { get; set; }
        public int WaitToRetryMilliseconds { get; set; }
        public uint DeviceId => 1;
        public ushort MaximumReadHoldingRegisters => 125;
        public CommunicationResult<bool> WriteSingleRegister(ushort address, ushort value)
            => WriteMultipleRegisters(address, new[] { (byte)(value >> 8), (byte)value });
        public CommunicationResult<byte[]> ReadDeviceInformation() => throw new NotSupportedException();
        public CommunicationResult<byte[]> ReadFileRecord(uint recordNumber, byte recordLength) => throw new NotSupportedException();
        public void Dispose() { }
    }

    private static byte[] Image(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();

    [Fact]
    public async Task ConnectsFlashesAndVerifiesAnImage()
    {
        var device = new FakeBootloader();
        IApplicationProtocol protocol = new ApplicationProtocolAdapter(device);
        var addresses = FakeBootloader.Addresses();
        var image = Image(1050);

        var connected = await new ConnectCommand().ExecuteAsync(new CommandEventArgs(protocol, addresses));
        Assert.Null(connected.Exception);
        Assert.Equal(0x0107, connected.BootVersion);

        var firmware = new FirmwareCommand();
        var progress = new List<int>();
        using (firmware.ProgressChanged.Subscribe(progress.Add))
        {
            var flashed = await firmware.ExecuteAsync(new FlashCommandEventArgs(protocol, addresses, 100, new MemoryStream(image)));
            Assert.Null(flashed.Exception);
            Assert.Contains("ЗАГРУЗКА УСПЕШНО ЗАВЕРШЕНА", flashed.Statuses);
        }

        Assert.Equal(image, device.Memory.Take(image.Length).ToArray());
        Assert.Equal(1050, progress.Last());
        Assert.Equal(12, progress.Count); // the initial 0, then one per block of 100 and the last 50

        var verified = await new VerificationCommand().ExecuteAsync(new FlashCommandEventArgs(protocol, addresses, 100, new MemoryStream(image)));
        Assert.Null(verified.Exception);
        Assert.Contains("ЧТЕНИЕ УСПЕШНО ЗАВЕРШЕНО", verified.Statuses);
    }

    [Fact]
    public async Task VerificationReportsTheFirstByteThatDiffers()
    {
        var device = new FakeBootloader();
        var image = Image(300);
        Array.Copy(image, device.Memory, image.Length);
        device.Memory[257] ^= 0xFF;

        var result = await new VerificationCommand().ExecuteAsync(
            new FlashCommandEventArgs(new ApplicationProtocolAdapter(device), FakeBootloader.Addresses(), 100, new MemoryStream(image)));

        var error = Assert.IsType<InvalidDataException>(result.Exception);
        Assert.Contains("257", error.Message);
    }

    [Fact]
    public async Task ConnectFailsWhenTheDeviceNeverEntersTheBootloader()
    {
        var device = new FakeBootloader { Opens = false };

        var result = await new ConnectCommand().ExecuteAsync(
            new CommandEventArgs(new ApplicationProtocolAdapter(device), FakeBootloader.Addresses(), 300));

        Assert.IsAssignableFrom<OperationCanceledException>(result.Exception);
        Assert.Equal(ushort.MaxValue, result.BootVersion);
    }
}
