/*
 * Downloads a device's menu map through a manufacturer Modbus function. ReadMenuInfoAsync asks for
 * the stored image's size, CRC32 and packing. ReadMenuJsonAsync takes that info and reuses a
 * cached copy whose size and CRC32 match; otherwise it reads the image in chunks, checks the
 * CRC32, stores it and unpacks it to JSON. Every request goes through WhileBusyAsync, which
 * repeats it while the device reports itself busy. The chunk length is instance state: it shrinks
 * after lost answers and stays shrunk for later downloads on the same instance.
 */
using System.IO;
using System.IO.Compression;
using MViewer.Protocols.Common.Communication;

namespace MViewer.Protocols.Modbus.DeviceMenu;

public enum DeviceMenuReadStage
{
    ReadingInfo,
    ReadingData,
    CheckingCrc,
    Decompressing,
    Completed
}

/// <summary>
/// Immutable snapshot passed to IProgress; ReceivedBytes counts image bytes read so far and equals
/// TotalBytes in the stages after reading.
/// </summary>
public sealed class DeviceMenuProgress
{
    public DeviceMenuProgress(DeviceMenuReadStage stage, long receivedBytes, long totalBytes)
    {
        Stage = stage;
        ReceivedBytes = receivedBytes;
        TotalBytes = totalBytes;
    }

    public DeviceMenuReadStage Stage { get; }
    public long ReceivedBytes { get; }
    public long TotalBytes { get; }
}

/// <summary> What the device says about its map: the stored image's size and CRC32, and how it is packed. </summary>
public sealed class DeviceMenuInfo
{
    public DeviceMenuInfo(byte version, byte format, uint size, uint crc32)
    {
        Version = version;
        Format = format;
        Size = size;
        Crc32 = crc32;
    }

    public byte Version { get; }

    /// <summary> 0: the image is the JSON itself; 1: the JSON packed with Deflate </summary>
    public byte Format { get; }

    public uint Size { get; }
    public uint Crc32 { get; }
}

/// <summary>
/// Reads the device map over function 0x41. Command INFO (01) answers
/// 01 version format size(4) crc32(4); command READ (02) with offset(4) and length(1) answers
/// 02 offset(4) length(1) and the bytes. Numbers are big-endian.
/// </summary>
public sealed class DeviceMenuProtocol
{
    public const byte FunctionCode = 0x41;
    private const byte InfoCommand = 1;
    private const byte ReadCommand = 2;
    private const int BusyWaitMilliseconds = 250;
    private const int BusyDeadlineMilliseconds = 10000;

    private readonly IModbusCustomFunctionProtocol _protocol;
    private readonly string _cacheDirectory;
    private readonly ushort _minimumChunkLength;
    /// <summary>
    /// Mutable, unlike the other fields: ReadMenuJsonAsync lowers it on timeouts and never raises
    /// it again.
    /// </summary>
    private ushort _chunkLength;

    /// <param name="cacheDirectory"> Downloaded images are kept here under their CRC32, so an unchanged map is not read again </param>
    /// <param name="chunkLength"> Bytes per READ; after a lost answer it is halved down to minimumChunkLength </param>
    public DeviceMenuProtocol(IModbusCustomFunctionProtocol protocol, string cacheDirectory,
        ushort chunkLength = 240, ushort minimumChunkLength = 64)
    {
        _protocol = protocol ?? throw new ArgumentNullException(nameof(protocol));
        _cacheDirectory = cacheDirectory;
        // The cap keeps a READ length within its one-byte field and each answer at most 246 data
        // bytes. For example, chunkLength 300 becomes 240, and minimumChunkLength 100 with
        // chunkLength 80 becomes 80.
        _chunkLength = (ushort)Math.Min(chunkLength, (ushort)240);
        _minimumChunkLength = (ushort)Math.Max((ushort)1, Math.Min(minimumChunkLength, _chunkLength));
    }

    public async Task<DeviceMenuInfo> ReadMenuInfoAsync(CancellationToken cancellationToken)
    {
        // The expected 11 data bytes are the command echo, version, format and the two 4-byte
        // numbers.
        var answer = await WhileBusyAsync(() => _protocol.ExecuteCustomFunctionAsync(FunctionCode, [InfoCommand], 11, cancellationToken),
            cancellationToken).ConfigureAwait(false);
        if (answer[0] != InfoCommand)
            throw new ModbusCustomFunctionException(FunctionCode, null, $"Ответ на команду INFO начинается с {answer[0]:X2}.");

        // Size sits at bytes 3..6 and CRC32 at bytes 7..10 of the answer.
        return new DeviceMenuInfo(answer[1], answer[2], ReadUInt32(answer, 3), ReadUInt32(answer, 7));
    }

    /// <summary> The map's JSON bytes, checked against the CRC32 and unpacked. </summary>
    public async Task<byte[]> ReadMenuJsonAsync(DeviceMenuInfo info, IProgress<DeviceMenuProgress>? progress,
        CancellationToken cancellationToken)
    {
        // The cache key is the expected CRC in eight hex digits, e.g. 0x0000ABCD gives
        // "0000ABCD.bin"; a null or empty directory turns caching off.
        var cacheFile = string.IsNullOrEmpty(_cacheDirectory) ? null : Path.Combine(_cacheDirectory, $"{info.Crc32:X8}.bin");
        byte[]? image = cacheFile != null && File.Exists(cacheFile) ? File.ReadAllBytes(cacheFile) : null;
        // A cached file counts only if both its length and its own CRC match the info; otherwise
        // the image is downloaded again and the file is overwritten.
        if (image == null || image.Length != info.Size || Crc32(image) != info.Crc32)
        {
            image = new byte[info.Size];
            uint offset = 0;
            progress?.Report(new DeviceMenuProgress(DeviceMenuReadStage.ReadingData, 0, info.Size));
            while (offset < info.Size)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Always at most 240, so the byte cast holds. For Size 500 and chunk length 240
                // the reads are 240, 240 and 20 bytes.
                byte length = (byte)Math.Min(_chunkLength, info.Size - offset);
                byte[] chunk;
                try
                {
                    chunk = await ReadChunkAsync(offset, length, cancellationToken).ConfigureAwait(false);
                }
                catch (TimeoutException) when (_chunkLength > _minimumChunkLength)
                {
                    _chunkLength = (ushort)Math.Max(_minimumChunkLength, _chunkLength / 2);
                    continue;
                }

                // The chunk has exactly `length` bytes, because the fixed response length is
                // checked before parsing, so advancing by `length` matches the copy.
                Array.Copy(chunk, 0, image, offset, chunk.Length);
                offset += length;
                progress?.Report(new DeviceMenuProgress(DeviceMenuReadStage.ReadingData, offset, info.Size));
            }

            progress?.Report(new DeviceMenuProgress(DeviceMenuReadStage.CheckingCrc, info.Size, info.Size));
            // The cache is written only after this check passes, so a damaged download is never
            // kept on disk.
            uint crc = Crc32(image);
            if (crc != info.Crc32)
                throw new InvalidDataException($"CRC32 карты не совпадает: получено {crc:X8}, ожидалось {info.Crc32:X8}.");

            if (cacheFile != null)
            {
                Directory.CreateDirectory(_cacheDirectory);
                File.WriteAllBytes(cacheFile, image);
            }
        }

        byte[] json;
        switch (info.Format)
        {
            case 0:
                json = image;
                break;
            case 1:
                progress?.Report(new DeviceMenuProgress(DeviceMenuReadStage.Decompressing, info.Size, info.Size));
                // DeflateStream reads raw Deflate data without a zlib header.
                using (var input = new DeflateStream(new MemoryStream(image), CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    json = output.ToArray();
                }
                break;
            default:
                throw new NotSupportedException($"Формат карты {info.Format} не поддерживается.");
        }

        progress?.Report(new DeviceMenuProgress(DeviceMenuReadStage.Completed, info.Size, info.Size));
        return json;
    }

    private async Task<byte[]> ReadChunkAsync(uint offset, byte length, CancellationToken cancellationToken)
    {
        // Offset goes big-endian: offset 300 is sent as 00 00 01 2C.
        byte[] request = [ReadCommand, (byte)(offset >> 24), (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset, length];
        var answer = await WhileBusyAsync(
            () => _protocol.ExecuteCustomFunctionAsync(FunctionCode, request, 6 + length, cancellationToken),
            cancellationToken).ConfigureAwait(false);
        // The echoed command, offset and length must all match the request, so an answer that
        // belongs to another read is rejected instead of being copied in.
        if (answer[0] != ReadCommand || ReadUInt32(answer, 1) != offset || answer[5] != length)
            throw new ModbusCustomFunctionException(FunctionCode, null, $"Ответ на чтение карты не совпадает с запросом (смещение {offset}).");

        return answer.Skip(6).ToArray();
    }

    /// <summary> Codes 05 and 06 mean the device is still busy (e.g. packing the map): the request is repeated for up to 10 s. </summary>
    private static async Task<byte[]> WhileBusyAsync(Func<Task<byte[]>> request, CancellationToken cancellationToken)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(BusyDeadlineMilliseconds);
        while (true)
        {
            try
            {
                // The deadline counts from the first call. Only codes 5 and 6 are retried, every
                // 250 ms; once the deadline passes, the busy exception propagates, and cancelling
                // during the delay throws.
                return await request().ConfigureAwait(false);
            }
            catch (Exception e) when (ModbusExceptionCodes.TryGet(e, out var code) && code is 5 or 6 && DateTime.UtcNow < deadline)
            {
                await Task.Delay(BusyWaitMilliseconds, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Big-endian: bytes 00 00 01 2C give 300.
    /// </summary>
    private static uint ReadUInt32(byte[] data, int offset)
        => (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);

    /// <summary> CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) </summary>
    public static uint Crc32(byte[] data)
    {
        // The standard check value holds: the ASCII bytes "123456789" give 0xCBF43926.
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }

        return ~crc;
    }
}
