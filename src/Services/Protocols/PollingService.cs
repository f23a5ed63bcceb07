/*
 * Reads a batch of named register ranges from a device in one pass. Poll first rejects duplicate
 * keys and turns every range that the address map doesn't fully cover into an unsupported-address
 * result, without touching the device. It then reads the remaining ranges through a
 * MappedRegisterReader that merges adjacent ranges. Finally it wraps the per-key results with the
 * read time and a quality value.
 */
using System.Diagnostics;
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Common.Mapping;

namespace MViewer.Services.Protocols;

public sealed class PollingParameter
{
    public PollingParameter(string key, ushort address, ushort registerCount)
    {
        // Keys must be non-blank and counts non-zero, so every parameter names at least one
        // register.
        Key = string.IsNullOrWhiteSpace(key)
            ? throw new ArgumentException("Ключ параметра не может быть пустым.", nameof(key))
            : key;
        Address = address;
        RegisterCount = registerCount == 0
            ? throw new ArgumentOutOfRangeException(nameof(registerCount))
            : registerCount;
    }

    public string Key { get; }
    public ushort Address { get; }
    public ushort RegisterCount { get; }
}

public sealed class PollingParameterResult
{
    internal PollingParameterResult(
        string key,
        byte[]? data,
        CommunicationError? error)
    {
        Key = key;
        Data = data;
        Error = error;
    }

    public string Key { get; }
    public byte[]? Data { get; }
    public CommunicationError? Error { get; }
    /// <summary>
    /// Success means the error is absent, and Data is null for failed parameters.
    /// </summary>
    public bool IsSuccess => Error is null;
}

public sealed class PollingBatchResult
{
    internal PollingBatchResult(
        IReadOnlyDictionary<string, PollingParameterResult> parameters,
        TimeSpan duration,
        double quality)
    {
        Parameters = parameters;
        Duration = duration;
        Quality = quality;
    }

    public IReadOnlyDictionary<string, PollingParameterResult> Parameters { get; }
    public TimeSpan Duration { get; }
    public double Quality { get; }
}

public sealed class PollingService
{
    public PollingBatchResult Poll(
        ICommunicationProtocol protocol,
        DeviceAddressMap addressMap,
        IEnumerable<PollingParameter> parameters,
        Func<double>? qualityProvider = null,
        ushort? maximumMergedRegisters = null)
    {
        if (protocol == null) throw new ArgumentNullException(nameof(protocol));
        if (addressMap == null) throw new ArgumentNullException(nameof(addressMap));
        if (parameters == null) throw new ArgumentNullException(nameof(parameters));

        PollingParameter[] requested = parameters.ToArray();
        var results = new Dictionary<string, PollingParameterResult>(StringComparer.Ordinal);

        var readable = new List<PollingParameter>();
        foreach (PollingParameter parameter in requested)
        {
            // Duplicate keys are compared ordinally and throw before any device read, because this
            // whole loop runs first.
            if (results.ContainsKey(parameter.Key) || readable.Any(item => item.Key == parameter.Key))
                throw new ArgumentException($"Повторяющийся ключ параметра '{parameter.Key}'.", nameof(parameters));

            ushort? missing = addressMap.FindFirstMissingAddress(parameter.Address, parameter.RegisterCount);
            if (missing is null)
            {
                readable.Add(parameter);
                continue;
            }

            // Recorded as if function 3 had failed at the first unmapped address. For example, a
            // 4-register range at 100 that is missing 102 reports address 102.
            CommunicationError error = CommunicationErrorClassifier.Create(
                new UnsupportedAddressException(missing.Value),
                protocol.DeviceId,
                3,
                missing.Value);

            results.Add(
                parameter.Key,
                new PollingParameterResult(
                    parameter.Key,
                    null,
                    error));
        }

        // Started after the address checks, so Duration covers only the device read and is near
        // zero when nothing is readable.
        var stopwatch = Stopwatch.StartNew();
        if (readable.Count > 0)
        {
            IEnumerable<RegisterParameter> registers = readable.Select(
                parameter => new RegisterParameter(
                    parameter.Key,
                    parameter.Address,
                    parameter.RegisterCount));
            CommunicationResult<IReadOnlyDictionary<string, byte[]>> read =
                CreateReader(protocol, addressMap, maximumMergedRegisters)
                    .Read(registers, ReadMergeMode.Adjacent);

            // The read succeeds or fails for the whole batch, so on failure every readable
            // parameter shares the same error. On success, the indexer throws if the reader left
            // out a key.
            foreach (PollingParameter parameter in readable)
            {
                results.Add(parameter.Key, read.IsSuccess
                    ? new PollingParameterResult(
                        parameter.Key,
                        read.Value[parameter.Key],
                        null)
                    : new PollingParameterResult(
                        parameter.Key,
                        null,
                        read.Error));
            }
        }
        stopwatch.Stop();

        // A missing provider counts as full quality, and any returned value is clamped to 0..1, so
        // 1.3 becomes 1.
        double quality = Math.Max(0, Math.Min(1, qualityProvider?.Invoke() ?? 1));
        return new PollingBatchResult(results, stopwatch.Elapsed, quality);
    }

    private static MappedRegisterReader CreateReader(
        ICommunicationProtocol protocol,
        DeviceAddressMap addressMap,
        ushort? maximumMergedRegisters)
    {
        var reader = new MappedRegisterReader(protocol, addressMap);

        if (maximumMergedRegisters.HasValue)
        {
            ushort requested = maximumMergedRegisters.Value;
            // Clamped between one and the protocol's read limit: 200 with a limit of 125 gives
            // 125, and 0 gives 1. Without a value, the reader keeps its own default.
            reader.MaximumMergedRegisters = Math.Max(
                (ushort)1,
                Math.Min(requested, protocol.MaximumReadHoldingRegisters));
        }

        return reader;
    }
}
