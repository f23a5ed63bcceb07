using Microsoft.Extensions.DependencyInjection;
using MViewer.Bootloader.ViewModels.Settings;
using MViewer.Connection.ViewModels;
using MViewer.Design.Dialogs;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Services;
using Xunit;

namespace MViewer.Tests.Main;

/// <summary> The services the program's container (Locator) hands to the connections, the settings windows and the bootloader. </summary>
public class ContainerServicesTests
{
    private static readonly IServiceProvider Container = Locator.ServiceProvider;

    /// <summary> Every ConnectionViewModel takes these from Locator.ServiceProvider; the settings window is one per program and keeps its list between openings. </summary>
    [Fact]
    public void EveryConnectionTakesTheProgramsOneSetOfConnectionServices()
    {
        Assert.IsType<TransportService>(Container.GetRequiredService<ITransportService>());
        Assert.IsType<ProtocolService>(Container.GetRequiredService<IProtocolService>());
        Assert.IsType<ConnectionDialogService>(Container.GetRequiredService<IConnectionDialogService>());
        Assert.IsType<TimeoutService>(Container.GetRequiredService<ITimeoutService>());
        Assert.IsType<ReconnectService>(Container.GetRequiredService<IReconnectService>());
        Assert.Same(Container.GetRequiredService<ITransportService>(), Container.GetRequiredService<ITransportService>());
        Assert.Same(Container.GetRequiredService<IReconnectService>(), Container.GetRequiredService<IReconnectService>());
        Assert.Same(Container.GetRequiredService<SettingsWindowViewModel>(), Container.GetRequiredService<SettingsWindowViewModel>());
    }

    /// <summary> A connection in error is retried on every tick until its state changes, and no more once the loop is stopped. </summary>
    [Fact]
    public void ReconnectIsRetriedWhileTheLinkIsInErrorOnly()
    {
        var state = ConnectionViewModel.ConnectionStates.ConnectionError;
        var attempts = 0;
        using var twoAttempts = new CountdownEvent(2);
        var loop = Container.GetRequiredService<IReconnectService>().Start(() => state, () =>
        {
            Interlocked.Increment(ref attempts);
            if (!twoAttempts.IsSet) twoAttempts.Signal();
        });

        Assert.True(twoAttempts.Wait(TimeSpan.FromSeconds(5)));
        state = ConnectionViewModel.ConnectionStates.ConnectedWithoutResponse;
        Thread.Sleep(400);
        var whileConnected = Volatile.Read(ref attempts);
        Thread.Sleep(700);
        Assert.Equal(whileConnected, Volatile.Read(ref attempts));

        loop.Dispose();
        state = ConnectionViewModel.ConnectionStates.ConnectionError;
        Thread.Sleep(700);
        Assert.Equal(whileConnected, Volatile.Read(ref attempts));
    }

    /// <summary>
    /// The bootloader's settings window keeps its state between openings and shows its dialogs through the
    /// dialog manager registered under its own name, not the bootloader window's.
    /// </summary>
    [Fact]
    public void BootloaderSettingsWindowKeepsItsStateAndItsOwnDialogManager()
    {
        var settings = Container.GetRequiredService<SettingsViewModel>();

        Assert.Same(settings, Container.GetRequiredService<SettingsViewModel>());
        Assert.Same(Container.GetRequiredKeyedService<DialogManager>(nameof(SettingsViewModel)), settings.DialogManager);
        Assert.NotSame(Container.GetRequiredKeyedService<DialogManager>("BootloaderViewModel"), settings.DialogManager);
    }
}
