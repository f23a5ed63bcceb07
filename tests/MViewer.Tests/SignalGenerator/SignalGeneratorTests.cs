/*
 * Runs the signal generator's parts against worked numbers. A cyclogram is saved to JSON, loaded
 * back and played. Profile snapshots are checked for independence from later edits. Malformed
 * cyclogram files are refused. Each validation rule yields its own message. Each waveform
 * generator is sampled at chosen times. The written-values export is read back cell by cell with
 * NPOI.
 */
using MViewer.SignalGenerator.Generators;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;
using NPOI.XSSF.UserModel;
using Xunit;

namespace MViewer.Tests.SignalGenerator;

public class SignalGeneratorTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test gets its own temporary
    /// folder, and Dispose removes it with all its files.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("siggen").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Samples a generator at a time given in seconds, so the asserts below read as value-at-time
    /// pairs.
    /// </summary>
    private static double At(ISignalGenerator generator, SignalProfile profile, double seconds) =>
        generator.GetValue(TimeSpan.FromSeconds(seconds), profile);

    [Fact]
    public void SavedCyclogramLoadsBackAndPlaysHoldAndLinearSegments()
    {
        // The segments are added in play order. The 2 s linear segment starts at 10 and ends at
        // the next segment's value. The 1 s hold segment then keeps 30.
        var profile = new SignalProfile { Type = SignalType.Cyclogram, CyclogramCycleCount = 2, CyclogramPauseSeconds = 1 };
        profile.Cyclogram.Clear();
        profile.Cyclogram.Add(new CyclogramPoint { TimeSeconds = 2, Value = 10, Interpolation = CyclogramInterpolation.Linear, Note = "разгон" });
        profile.Cyclogram.Add(new CyclogramPoint { TimeSeconds = 1, Value = 30, Interpolation = CyclogramInterpolation.Hold });

        var path = Path.Combine(_dir, "test.cyclogram.json");
        var files = new CyclogramFileService();
        files.Save(path, profile);
        var loaded = files.Load(path);

        // Rebuilds a playable profile from what the file service returned. The test expects the
        // segments, the note, the cycle count and the pause to survive the round trip.
        var replay = new SignalProfile { Type = SignalType.Cyclogram, CyclogramCycleCount = loaded.CycleCount, CyclogramPauseSeconds = loaded.PauseSeconds };
        replay.Cyclogram.Clear();
        foreach (var point in loaded.Segments)
            replay.Cyclogram.Add(point);

        Assert.Equal("разгон", replay.Cyclogram[0].Note);
        Assert.Empty(new SignalValidationService().ValidateProfile(replay));

        var generator = new CyclogramSignalGenerator();
        // One cycle lasts 2 + 1 = 3 s. At 1 s the linear segment is halfway, giving 20. The pause
        // fills 3 to 4 s, so 5 s is 1 s into the second cycle. Two cycles and one pause end at 3 +
        // 1 + 3 = 7 s.
        Assert.Equal(10, At(generator, replay, 0));
        Assert.Equal(20, At(generator, replay, 1), 6);   // halfway from 10 to 30
        Assert.Equal(30, At(generator, replay, 2.5));
        Assert.Equal(30, At(generator, replay, 3.5));    // pause holds the last value
        Assert.Equal(20, At(generator, replay, 5), 6);   // second cycle starts after the pause
        Assert.False(generator.IsCompleted(TimeSpan.FromSeconds(6.5), replay));
        Assert.True(generator.IsCompleted(TimeSpan.FromSeconds(7), replay));
    }

    [Fact]
    public void ARunningSnapshotIsNotChangedByLaterEditsOfTheProfile()
    {
        var profile = new SignalProfile { Type = SignalType.Cyclogram, SineAmplitude = 3 };
        profile.Cyclogram.Add(null);
        // The snapshot holds two points, so the null entry added above is not among them. Its
        // points are copies: setting the profile's first point to 99 leaves the snapshot's first
        // point at 0.
        var snapshot = profile.CreateSnapshot();

        profile.Cyclogram[0].Value = 99;
        profile.SineAmplitude = 4;

        Assert.Equal(2, snapshot.Cyclogram.Count);
        Assert.Equal(0, snapshot.Cyclogram[0].Value);
        Assert.Equal(3, snapshot.SineAmplitude);
        Assert.Equal(SignalType.Cyclogram, snapshot.Type);
    }

    [Fact]
    public void CyclogramFilesOfAnotherFormatOrWithoutSegmentsAreRefused()
    {
        var files = new CyclogramFileService();
        // Each JSON text gets its own file under the test folder, so one refused file cannot
        // affect the next load.
        string Write(string json)
        {
            var path = Path.Combine(_dir, Guid.NewGuid() + ".json");
            File.WriteAllText(path, json);
            return path;
        }

        // Refused in turn: a format name that does not match, an empty segment list, a segment
        // with no duration, and an interpolation name that is not known.
        Assert.Throws<InvalidDataException>(() => files.Load(Write("""{ "format": "Other", "segments": [ { "durationSeconds": 1 } ] }""")));
        Assert.Throws<InvalidDataException>(() => files.Load(Write("""{ "segments": [] }""")));
        Assert.Throws<InvalidDataException>(() => files.Load(Write("""{ "segments": [ { "value": 1 } ] }""")));
        Assert.Throws<InvalidDataException>(() => files.Load(Write("""{ "segments": [ { "durationSeconds": 1, "interpolation": "Cubic" } ] }""")));

        // No format, timeSeconds for the duration, numeric interpolation, defaults for the cycle.
        var loaded = files.Load(Write("""{ "Segments": [ { "TimeSeconds": 4, "Value": 7, "Interpolation": "1" } ] }"""));
        // Keys with a capital first letter are accepted, as is the interpolation given as the
        // string "1". The test expects "1" to map to Linear. A missing note comes back empty, and
        // the missing cycle fields fall back to one cycle with no pause.
        var segment = Assert.Single(loaded.Segments);
        Assert.Equal(4, segment.TimeSeconds);
        Assert.Equal(CyclogramInterpolation.Linear, segment.Interpolation);
        Assert.Equal(string.Empty, segment.Note);
        Assert.Equal(1, loaded.CycleCount);
        Assert.Equal(0, loaded.PauseSeconds);
    }

    [Fact]
    public void ProfileRulesRejectWhatTheGeneratorsCannotPlay()
    {
        var validation = new SignalValidationService();
        Assert.Empty(validation.ValidateProfile(new SignalProfile()));

        // Each case breaks exactly one rule of a default profile. The test expects that rule's
        // message alone, so no other check may fire for it.
        var cases = new (SignalProfile Profile, string Error)[]
        {
            (new SignalProfile { WriteFrequencyHz = 0 }, "Частота записи должна быть больше нуля."),
            (new SignalProfile { Type = SignalType.Ramp, RampUpSeconds = 0, RampDownSeconds = 0 }, "Суммарная длительность подъёма и спада должна быть больше нуля."),
            (new SignalProfile { Type = SignalType.Step, StepValue = 0 }, "Величина ступени должна быть отлична от нуля."),
            (new SignalProfile { Type = SignalType.Triangle, TriangleMin = 5, TriangleMax = 5 }, "Минимум треугольной волны должен быть меньше максимума."),
            (new SignalProfile { Type = SignalType.Saw, SawCycles = 0 }, "Количество циклов должно быть не меньше 1."),
            (new SignalProfile { Type = SignalType.SquareWave, SquareDutyCyclePercent = 120 }, "Скважность меандра должна быть от 0 до 100 %."),
            (new SignalProfile { Type = SignalType.Noise, NoiseAmplitude = -1 }, "Амплитуда шума не может быть отрицательной."),
        };
        foreach (var (profile, error) in cases)
            Assert.Equal(new[] { error }, validation.ValidateProfile(profile));

        // The default cyclogram has at least two points. Breaking the second point's duration
        // reports "Участок 2", so segments are numbered from one. The segment message comes before
        // the cycle-count message.
        var cyclogram = new SignalProfile { Type = SignalType.Cyclogram, CyclogramCycleCount = 0 };
        cyclogram.Cyclogram[1].TimeSeconds = 0;
        Assert.Equal(
            new[] { "Участок 2: длительность должна быть больше нуля.", "Количество циклов циклограммы должно быть не меньше 1." },
            validation.ValidateProfile(cyclogram));
        // With the list empty, only the "no segments" message remains, although the cycle count is
        // still 0.
        cyclogram.Cyclogram.Clear();
        Assert.Equal(new[] { "Циклограмма не содержит участков." }, validation.ValidateProfile(cyclogram));

        // A sine faster than half the write rate is allowed but warned about.
        var fastSine = new SignalProfile { Type = SignalType.Sine, SineFrequencyHz = 8, WriteFrequencyHz = 10 };
        Assert.Empty(validation.ValidateProfile(fastSine));
        Assert.Single(validation.GetProfileWarnings(fastSine));
        Assert.Empty(validation.GetProfileWarnings(new SignalProfile { Type = SignalType.Sine }));
    }

    [Fact]
    public void WaveformsFollowTheirOwnShapeRules()
    {
        // Square starting low: the low part comes first, and the end value is the start level.
        var square = new SignalProfile { SquarePeriodSeconds = 4, SquareDutyCyclePercent = 25, SquareStartHigh = false, SquareCycles = 2 };
        var squareGen = new SquareWaveSignalGenerator();
        // With a 25 % duty cycle and a low start, the low part fills the first 3 s of each 4 s
        // period. So 2.9 s is low and 3.5 s is high. At 8 s, the end of two periods, the value is
        // back at the start level.
        Assert.Equal(0, At(squareGen, square, 2.9));
        Assert.Equal(100, At(squareGen, square, 3.5));
        Assert.Equal(0, At(squareGen, square, 8));

        // Step: an uneven last step is clamped to the end value, reached at the run's last planned
        // point although 0.6 / 0.2 is 2.999... in binary.
        var step = new SignalProfile { Type = SignalType.Step, StepStartValue = 0, StepEndValue = 7, StepValue = 3, StepHoldSeconds = 0.2 };
        var stepGen = new StepSignalGenerator();
        var lastPoint = SignalScheduler.BuildPlannedElapses(step).Last();
        // 0.5 s lies in the third hold, from 0.4 to 0.6 s, after two steps of 3. That gives 6. The
        // last planned point is 0.6 s, where 7 replaces the uneven 9.
        Assert.Equal(6, At(stepGen, step, 0.5));
        Assert.Equal(7, stepGen.GetValue(lastPoint, step));
        Assert.True(stepGen.IsCompleted(lastPoint, step));

        // Saw falling: every period restarts at the maximum and ends at the minimum.
        var saw = new SignalProfile { SawMin = 0, SawMax = 100, SawPeriodSeconds = 10, SawCycles = 2, SawDirection = SawDirection.Down };
        var sawGen = new SawSignalGenerator();
        // 12.5 s is 2.5 s into the second 10 s period. The fall from 100 to 0 is a quarter done
        // there, giving 75.
        Assert.Equal(75, At(sawGen, saw, 12.5), 6);
        Assert.Equal(0, At(sawGen, saw, 20));

        // Triangle rises in the first half of the period and falls in the second.
        var triangle = new SignalProfile { TriangleMin = 0, TriangleMax = 100, TrianglePeriodSeconds = 10 };
        // At 7 s the triangle is 2 s into its 5 s falling half: 100 − 100 × 2 / 5 = 60.
        Assert.Equal(60, At(new TriangleSignalGenerator(), triangle, 7), 6);

        // Ramp without a rise falls from the end value to the start value.
        var ramp = new SignalProfile { RampStartValue = 0, RampEndValue = 100, RampUpSeconds = 0, RampDownSeconds = 10 };
        // With no rise, the whole 10 s is the fall: 100 − 100 × 2 / 10 = 80 at 2 s.
        Assert.Equal(80, At(new RampSignalGenerator(), ramp, 2), 6);

        // Random walk and noise repeat for the same seed and stay within their bounds.
        var random = new SignalProfile { RandomMin = 0, RandomMax = 1, RandomMaxDeltaPerSecond = 50, RandomSeed = 7 };
        // A new generator is made for every sample, yet both lists match. So for a given seed,
        // each value depends only on the time and the profile.
        var first = Enumerable.Range(0, 50).Select(i => At(new RandomSignalGenerator(), random, i * 0.1)).ToList();
        var again = Enumerable.Range(0, 50).Select(i => At(new RandomSignalGenerator(), random, i * 0.1)).ToList();
        Assert.Equal(first, again);
        Assert.All(first, value => Assert.InRange(value, 0, 1));
        var noise = new SignalProfile { NoiseBaseValue = 50, NoiseAmplitude = 5, NoiseSeed = 3 };
        Assert.Equal(At(new NoiseSignalGenerator(), noise, 1.2), At(new NoiseSignalGenerator(), noise, 1.2));
        // Noise with base 50 and amplitude 5 is expected to stay within 45 to 55 at every sampled
        // time.
        Assert.All(Enumerable.Range(0, 50), i => Assert.InRange(At(new NoiseSignalGenerator(), noise, i * 0.1), 45, 55));
    }

    [Fact]
    public void WrittenValuesExportListsTheRunAndItsValuesInOrder()
    {
        var items = new List<SignalWriteHistoryItem>
        {
            new() { Index = 1, ElapsedSeconds = 0, Timestamp = new DateTime(2026, 1, 2, 3, 4, 5), Value = 1.5, Status = "Записано" },
            new() { Index = 2, ElapsedSeconds = 0.1, Timestamp = new DateTime(2026, 1, 2, 3, 4, 5, 100), Value = 2.5, Status = "Записано", Note = "конец" },
        };
        var context = new WrittenValuesExportContext
        {
            DeviceName = "МРП", ParameterName = "Уставка", ParameterUnit = "A", SignalTypeName = "Синус",
            FrequencyHz = 10, ExportedAt = new DateTime(2026, 1, 2), ValuesCount = 2
        };
        // The sheet is read with 0-based rows and columns. Row 1 holds the parameter name, row 4
        // the frequency and row 6 the value count. Row 8 is the table header. The items follow
        // from row 9, with the value in column 3 and the note in column 5.
        var path = Path.Combine(_dir, "values.xlsx");
        new WrittenValuesXlsxExporter().Export(items, context, path);

        using var stream = File.OpenRead(path);
        var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
        Assert.Equal("Уставка", sheet.GetRow(1).GetCell(1).StringCellValue);
        Assert.Equal(10, sheet.GetRow(4).GetCell(1).NumericCellValue);
        Assert.Equal(2, sheet.GetRow(6).GetCell(1).NumericCellValue);
        Assert.Equal("Значение", sheet.GetRow(8).GetCell(3).StringCellValue);
        Assert.Equal(1.5, sheet.GetRow(9).GetCell(3).NumericCellValue);
        // The time column holds the time of day with milliseconds, as text rather than a numeric
        // cell.
        Assert.Equal("03:04:05.100", sheet.GetRow(10).GetCell(1).StringCellValue);
        Assert.Equal("конец", sheet.GetRow(10).GetCell(5).StringCellValue);
        // No row exists after the last item, so nothing is written below the table.
        Assert.Null(sheet.GetRow(11));
    }
}
