/*
 * Converts a signal profile's cyclogram to and from an indented camelCase JSON file. Save copies
 * the profile's segments, cycle count and pause into a CyclogramFileDto, stamps it with a format
 * tag, a version and the local creation time, and writes the text in one call. Load reads the text
 * back with case-insensitive keys and checks the format tag and the segment list. It then turns
 * each segment DTO into a CyclogramPoint and returns the points with the cycle count and pause in
 * a CyclogramFileData. The two DTO classes are the on-disk shape that both directions share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using MViewer.SignalGenerator.Models;

namespace MViewer.SignalGenerator.Services
{
    public sealed class CyclogramFileService
    {
        /// <summary>
        /// Tag written into every saved file; Load rejects a file whose non-blank tag differs from
        /// this text, ignoring case.
        /// </summary>
        private const string FormatName = "MViewer.SignalGenerator.Cyclogram";

        /// <summary>
        /// The camelCase policy makes saved keys look like "durationSeconds" and "cycleCount".
        /// </summary>
        private static readonly JsonSerializerOptions SaveOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };

        /// <summary>
        /// Case-insensitive matching lets Load accept keys in the camelCase that Save writes as
        /// well as in other casings such as PascalCase.
        /// </summary>
        private static readonly JsonSerializerOptions LoadOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Throws on a blank path or a null profile before touching the disk; File.WriteAllText
        /// replaces any existing file at the path.
        /// </summary>
        public void Save(string filePath, SignalProfile profile)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("Не задан путь к файлу циклограммы.", nameof(filePath));
            }

            if (profile is null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // Null entries are skipped, and a null Cyclogram list gives an empty Segments list,
            // which Load will refuse. Each segment's TimeSeconds is stored as DurationSeconds, and
            // its interpolation is stored by enum name, e.g. "Hold".
            var dto = new CyclogramFileDto
            {
                Version = 1,
                Format = FormatName,
                CreatedAt = DateTimeOffset.Now,
                CycleCount = profile.CyclogramCycleCount,
                PauseSeconds = profile.CyclogramPauseSeconds,
                Segments = profile.Cyclogram?.Where(segment => segment is not null)
                    .Select(segment => new CyclogramSegmentDto
                    {
                        DurationSeconds = segment.TimeSeconds,
                        Value = segment.Value,
                        Interpolation = segment.Interpolation.ToString(),
                        Note = segment.Note
                    })
                    .ToList() ?? []
            };

            var json = JsonSerializer.Serialize(dto, SaveOptions);
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Throws ArgumentException for a blank path and InvalidDataException when the content does
        /// not fit the format; file read errors from File.ReadAllText propagate.
        /// </summary>
        public CyclogramFileData Load(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("Не задан путь к файлу циклограммы.", nameof(filePath));
            }

            var json = File.ReadAllText(filePath);
            // A JSON literal null deserializes to null and becomes InvalidDataException here; text
            // that is not valid JSON makes the serializer throw JsonException instead.
            var dto = JsonSerializer.Deserialize<CyclogramFileDto>(json, LoadOptions)
                ?? throw new InvalidDataException("Файл циклограммы пустой или имеет неверный формат.");

            // A missing or blank Format is accepted, so untagged files still load; only a
            // different non-blank tag is refused.
            if (!string.IsNullOrWhiteSpace(dto.Format)
                && !string.Equals(dto.Format, FormatName, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Файл не является циклограммой SignalGenerator.");
            }

            if (dto.Segments is null || dto.Segments.Count == 0)
            {
                throw new InvalidDataException("Файл циклограммы не содержит участков.");
            }

            var segments = new List<CyclogramPoint>(dto.Segments.Count);
            foreach (var segment in dto.Segments)
            {
                if (segment is null)
                {
                    throw new InvalidDataException("Файл циклограммы содержит пустой участок.");
                }

                // DurationSeconds takes priority over TimeSeconds, so a segment with only
                // "timeSeconds": 2.5 loads with 2.5, and a segment with neither key is refused.
                var duration = segment.DurationSeconds ?? segment.TimeSeconds;
                if (!duration.HasValue)
                {
                    throw new InvalidDataException("Участок циклограммы не содержит durationSeconds.");
                }

                // An explicit null falls back to Hold, and an absent key already holds Hold from
                // the DTO initializer. Parsing ignores case, so "hold" works, and Enum.TryParse
                // also accepts numeric strings.
                var interpolationText = segment.Interpolation ?? nameof(CyclogramInterpolation.Hold);
                if (!Enum.TryParse(interpolationText, ignoreCase: true, out CyclogramInterpolation interpolation))
                {
                    throw new InvalidDataException($"Неизвестный тип интерполяции: {segment.Interpolation}.");
                }

                // A null note becomes an empty string, so loaded points never carry a null Note.
                segments.Add(new CyclogramPoint
                {
                    TimeSeconds = duration.Value,
                    Value = segment.Value,
                    Interpolation = interpolation,
                    Note = segment.Note ?? string.Empty
                });
            }

            // A missing cycleCount becomes 1 and a missing pauseSeconds becomes 0.0; values that
            // are present pass through unchanged with no range check.
            return new CyclogramFileData(segments, dto.CycleCount ?? 1, dto.PauseSeconds ?? 0.0);
        }
    }

    /// <summary>
    /// Immutable result of Load: the parsed points in file order, together with the cycle count and
    /// pause.
    /// </summary>
    public sealed class CyclogramFileData
    {
        public CyclogramFileData(IReadOnlyList<CyclogramPoint> segments, int cycleCount, double pauseSeconds)
        {
            Segments = segments ?? throw new ArgumentNullException(nameof(segments));
            CycleCount = cycleCount;
            PauseSeconds = pauseSeconds;
        }

        public IReadOnlyList<CyclogramPoint> Segments { get; }

        public int CycleCount { get; }

        public double PauseSeconds { get; }
    }

    /// <summary>
    /// Root object of the file. CycleCount and PauseSeconds are nullable so that Load can tell an
    /// absent key apart from an explicit zero.
    /// </summary>
    public sealed class CyclogramFileDto
    {
        public int Version { get; set; } = 1;

        public string Format { get; set; } = "MViewer.SignalGenerator.Cyclogram";

        public DateTimeOffset CreatedAt { get; set; }

        public int? CycleCount { get; set; }

        public double? PauseSeconds { get; set; }

        public List<CyclogramSegmentDto> Segments { get; set; } = [];
    }

    /// <summary>
    /// One cyclogram segment on disk. Save fills only DurationSeconds; TimeSeconds is read as an
    /// alternative key. A missing "value" reads as 0.
    /// </summary>
    public sealed class CyclogramSegmentDto
    {
        public double? DurationSeconds { get; set; }

        public double? TimeSeconds { get; set; }

        public double Value { get; set; }

        public string Interpolation { get; set; } = nameof(CyclogramInterpolation.Hold);

        public string? Note { get; set; }
    }
}
