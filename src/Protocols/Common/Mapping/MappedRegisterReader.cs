using MViewer.Protocols.Common.Communication;

namespace MViewer.Protocols.Common.Mapping;

public sealed class RegisterParameter
{
    public RegisterParameter(string key, ushort address, ushort registerCount)
    {
        Key = key;
        Address = address;
        RegisterCount = registerCount;
    }

    public string Key { get; }
    public ushort Address { get; }
    public ushort RegisterCount { get; }
}

public enum ReadMergeMode
{
    /// <summary> One request per parameter </summary>
    None,

    /// <summary> Parameters whose registers touch or overlap are read in one request </summary>
    Adjacent
}

/// <summary> Reads parameters from the device, joining neighbouring ones into fewer requests. </summary>
public sealed class MappedRegisterReader
{
    private readonly ICommunicationProtocol _protocol;
    private readonly DeviceAddressMap _map;

    public MappedRegisterReader(ICommunicationProtocol protocol, DeviceAddressMap map)
    {
        _protocol = protocol ?? throw new ArgumentNullException(nameof(protocol));
        _map = map ?? throw new ArgumentNullException(nameof(map));
        MaximumMergedRegisters = protocol.MaximumReadHoldingRegisters;
    }

    /// <summary> Upper bound of registers in one merged request </summary>
    public ushort MaximumMergedRegisters { get; set; }

    /// <summary>
    /// Values by key, each its own RegisterCount * 2 bytes. The first failed request fails the
    /// whole read; a parameter outside the map fails it without a request.
    /// </summary>
    public CommunicationResult<IReadOnlyDictionary<string, byte[]>> Read(IEnumerable<RegisterParameter> parameters, ReadMergeMode mode)
    {
        var sorted = parameters.OrderBy(p => p.Address).ToList();
        var values = new Dictionary<string, byte[]>(StringComparer.Ordinal);

        foreach (var parameter in sorted)
        {
            if (_map.FindFirstMissingAddress(parameter.Address, parameter.RegisterCount) is { } missing)
                return CommunicationErrorClassifier.Create(new UnsupportedAddressException(missing), _protocol.DeviceId, 3, missing);
        }

        int index = 0;
        while (index < sorted.Count)
        {
            int start = sorted[index].Address;
            int end = start + sorted[index].RegisterCount;
            int next = index + 1;
            while (mode == ReadMergeMode.Adjacent && next < sorted.Count && sorted[next].Address <= end
                   && Math.Max(end, sorted[next].Address + sorted[next].RegisterCount) - start <= MaximumMergedRegisters)
            {
                end = Math.Max(end, sorted[next].Address + sorted[next].RegisterCount);
                next++;
            }

            var read = _protocol.ReadHoldingRegisters((ushort)start, (ushort)(end - start));
            if (!read.IsSuccess)
                return read.Error!;

            for (int i = index; i < next; i++)
            {
                var parameter = sorted[i];
                var bytes = new byte[parameter.RegisterCount * 2];
                Array.Copy(read.Value, (parameter.Address - start) * 2, bytes, 0, bytes.Length);
                values[parameter.Key] = bytes;
            }

            index = next;
        }

        return CommunicationResult<IReadOnlyDictionary<string, byte[]>>.Success(values);
    }
}
