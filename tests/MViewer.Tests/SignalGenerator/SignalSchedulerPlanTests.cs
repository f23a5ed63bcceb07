using MViewer.SignalGenerator.Generators;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;
using Xunit;

namespace MViewer.Tests.SignalGenerator;

// A run itself (StartAsync → DeviceParameterWriter) needs a Parameter and an Устройство, whose
// types hold WPF members (Visibility, brushes) and cannot load here; the plan it writes by can.
public class SignalSchedulerPlanTests
{
    private static double[] Plan(SignalProfile profile) =>
        SignalScheduler.BuildPlannedElapses(profile).Select(t => t.TotalSeconds).ToArray();

    [Fact]
    public void AStepRunIsPlannedOnTheStepEdgesAndEndsWhereTheGeneratorCompletes()
    {
        var profile = new SignalProfile
        {
            Type = SignalType.Step, StepStartValue = 0, StepEndValue = 10, StepValue = 3, StepHoldSeconds = 2,
            WriteFrequencyHz = 0.5
        };
        var generator = new StepSignalGenerator();
        var plan = SignalScheduler.BuildPlannedElapses(profile);

        // Four steps (the last one partial) of 2 s each: the run lasts 8 s.
        Assert.Equal(new double[] { 0, 2, 4, 6, 8 }, Plan(profile));
        Assert.Equal(new double[] { 0, 3, 6, 9, 10 }, plan.Select(t => generator.GetValue(t, profile)));
        Assert.All(plan.Take(plan.Count - 1), t => Assert.False(generator.IsCompleted(t, profile)));
        Assert.True(generator.IsCompleted(plan[^1], profile));
    }

    [Fact]
    public void ThePlanEndsExactlyAtTheProfileDuration()
    {
        // Off the write grid: the exact end is added after the last grid point.
        var constant = Plan(new SignalProfile { Type = SignalType.Constant, ConstantDurationSeconds = 1.25 });
        Assert.Equal(14, constant.Length);
        Assert.Equal(1.2, constant[^2], 9);
        Assert.Equal(1.25, constant[^1]);

        // On the grid: no extra point.
        Assert.Equal(new[] { 0, 0.5, 1, 1.5, 2 },
            Plan(new SignalProfile { Type = SignalType.Saw, SawPeriodSeconds = 1, SawCycles = 2, WriteFrequencyHz = 2 }));

        // No duration: one value is written at once and the run completes.
        Assert.Equal(new double[] { 0 }, Plan(new SignalProfile { Type = SignalType.Constant, ConstantDurationSeconds = -5 }));
        Assert.Equal(new double[] { 0 }, Plan(null));
        Assert.Equal(new double[] { 0 }, Plan(new SignalProfile { Type = SignalType.Triangle, TriangleCycles = -1 }));
        Assert.Equal(new double[] { 0 }, Plan(new SignalProfile { Type = (SignalType)99 }));
    }

    [Fact]
    public void CyclogramPausesFallOnlyBetweenCycles()
    {
        var profile = new SignalProfile { Type = SignalType.Cyclogram, CyclogramCycleCount = 3, CyclogramPauseSeconds = 2 };
        profile.Cyclogram.Clear();
        profile.Cyclogram.Add(new CyclogramPoint { TimeSeconds = 2, Value = 1 });
        profile.Cyclogram.Add(new CyclogramPoint { TimeSeconds = 3, Value = 5 });
        Assert.Equal(19, SignalScheduler.ResolveProfileDurationSeconds(profile));

        // A cycle count below one plays once, without a pause.
        profile.CyclogramCycleCount = 0;
        Assert.Equal(5, SignalScheduler.ResolveProfileDurationSeconds(profile));
    }
}
