using Microsoft.Extensions.DependencyInjection;
using MViewer;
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

        Assert.NotSame(первое, второе);
        Assert.Null(второе.DeviceName);
    }

    [Fact]
    public void Cpu_load_is_measured_on_the_interval_and_reported_as_a_percentage()
    {
        using var замер = new ManualResetEventSlim();
        float значение = -1;
        CpuLoader.ValueChanged += v => { значение = v; замер.Set(); };

        CpuLoader.Start(50);

        Assert.True(замер.Wait(TimeSpan.FromSeconds(5)));
        Assert.True(CpuLoader.IsActive);
        Assert.InRange(значение, 0f, 100f);
    }
}
