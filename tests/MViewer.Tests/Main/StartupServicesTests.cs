/*
 * Checks three startup behaviours: the service container hands out a new
 * DeviceInformationViewModel on each request, CpuLoader raises ValueChanged with a percentage once
 * started, and App's private WriteErrorLog keeps an earlier entry when the current culture is
 * en-US. The error-log check runs by method name through WpfLoadContext.Run. It builds App without
 * running its constructor and restores both the culture and any existing log file afterwards.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using MViewer;
using MViewer.Core.Helpers;
using Xunit;

namespace MViewer.Tests.Main;

public class StartupServicesTests
{
    [Fact]
    public void Each_device_takes_its_own_information_from_the_container()
    {
        // Устройство's constructor resolves its DeviceInformationViewModel; the "About device"
        // window of one device must not show what another device answered.
        var первое = Locator.ServiceProvider.GetRequiredService<DeviceInformationViewModel>();
        var второе = Locator.ServiceProvider.GetRequiredService<DeviceInformationViewModel>();

        первое.DeviceName = "ПЧ-1";

        // A singleton registration would return one object for both requests. That would let one
        // device's answers show in another device's window.
        Assert.NotSame(первое, второе);
        // The name set on the first instance must not reach the second, which still holds null.
        Assert.Null(второе.DeviceName);
    }

    [Fact]
    public void Cpu_load_is_measured_on_the_interval_and_reported_as_a_percentage()
    {
        using var замер = new ManualResetEventSlim();
        float значение = -1;
        CpuLoader.ValueChanged += v => { значение = v; замер.Set(); };

        CpuLoader.Start(50);

        // Wait returns false if nothing is reported within five seconds, so the test fails instead
        // of hanging. The 50 passed to Start is the measuring interval the test name refers to.
        Assert.True(замер.Wait(TimeSpan.FromSeconds(5)));
        Assert.True(CpuLoader.IsActive);
        Assert.InRange(значение, 0f, 100f);
    }

    [Fact]
    public void An_error_logged_under_another_culture_survives_the_next_one() => WpfLoadContext.Run(typeof(StartupServicesTests), nameof(Two_errors_under_en_US));

    private static void Two_errors_under_en_US()
    {
        // GetUninitializedObject skips App's constructor, so WriteErrorLog runs on an App whose
        // fields all hold their defaults.
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        var write = typeof(App).GetMethod("WriteErrorLog", BindingFlags.Instance | BindingFlags.NonPublic)!;
        string path = Path.Combine(ProjectInformationHelper.LocalDirectory, "Logs", "Debug", "ErrorLogs", "errorLog.log");
        string? before = File.Exists(path) ? File.ReadAllText(path) : null;
        var culture = CultureInfo.CurrentCulture;
        // Switching to en-US makes WriteErrorLog write and later read back its time stamps under a
        // culture other than the one the test started with.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        try
        {
            // The earlier log text is already saved in before, so the file is removed and the
            // assertions see only the two entries written here.
            if (before != null) File.Delete(path);
            write.Invoke(app, new object[] { "first" });
            write.Invoke(app, new object[] { "second" });

            // Pruning keeps entries whose time stamp it can read; the first one is recent.
            string text = File.ReadAllText(path);
            Assert.Contains("first", text);
            Assert.Contains("second", text);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            // Puts back the earlier log, or deletes the log this test created when there was none
            // before.
            if (before != null) File.WriteAllText(path, before);
            else if (File.Exists(path)) File.Delete(path);
        }
    }
}
