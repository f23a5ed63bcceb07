using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MViewer.Connection.Models;
using MViewer.Design.Styles.Controls;
using MViewer.Классы.Устройство;
using MViewer.Tests.Protocols;
using Xunit;

namespace MViewer.Tests.Connection;

public class ConnectFailureTests
{
    /// <summary> A device that cannot be reached shows the red lamp and is retried until it answers; Disconnect returns the lamp to grey. </summary>
    [Fact]
    public void AFailedConnectShowsTheErrorAndIsRetried() => WpfLoadContext.Run(typeof(ConnectFailureTests), nameof(AFailedConnectShowsTheErrorAndIsRetriedBody));

    private static void AFailedConnectShowsTheErrorAndIsRetriedBody()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start(0);
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        var settings = TcpSettings.For(port, timeout: 500);
        var connection = new ConnectionViewModel(settings);
        try
        {
            // The listener's queue is full, so the connect waits out its timeout: Disconnect comes first
            // and the lamp stays grey when the connect fails.
            using (var queued = new TcpClient())
            {
                queued.Connect(IPAddress.Loopback, port);
                connection.Connect();
                connection.Disconnect();
                Assert.False(SpinWait.SpinUntil(() => connection.LedState != LedState.Default, 1500));
            }
            listener.Stop();

            connection.Connect();
            Assert.True(SpinWait.SpinUntil(() => connection.LedState == LedState.Red, TimeSpan.FromSeconds(5)));
            Assert.Equal(ConnectionViewModel.ConnectionStates.ConnectionError, connection.ConnectionState);

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Assert.True(SpinWait.SpinUntil(() => connection.LedState == LedState.Yellow, TimeSpan.FromSeconds(5)));
            Assert.True(connection.HasCheckedConnect);

            connection.Disconnect();
            Assert.Equal(LedState.Default, connection.LedState);
        }
        finally
        {
            connection.Dispose();
            listener.Stop();
        }
    }

    /// <summary> A connect made by hand while the device is being retried is not cut off by the retry, and the retries go on after it fails. </summary>
    [Fact]
    public void AConnectDuringRetriesLeavesThemRunning() => WpfLoadContext.Run(typeof(ConnectFailureTests), nameof(AConnectDuringRetriesLeavesThemRunningBody));

    private static void AConnectDuringRetriesLeavesThemRunningBody()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start(0);
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var connection = new ConnectionViewModel(TcpSettings.For(port, timeout: 500));
        var connecting = (SemaphoreSlim)typeof(ConnectionViewModel).GetField("_connectionLock", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(connection)!;
        try
        {
            // The listener's queue is full, so every connect waits out its timeout.
            using (var queued = new TcpClient())
            {
                queued.Connect(IPAddress.Loopback, port);
                connection.Connect();
                Assert.True(SpinWait.SpinUntil(() => connection.ConnectionState == ConnectionViewModel.ConnectionStates.ConnectionError && connecting.CurrentCount == 1, 5000));
                // Before the first retry's tick; that tick comes while this connect is under way.
                connection.Connect();
                Thread.Sleep(1000);
            }
            listener.Stop();

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Assert.True(SpinWait.SpinUntil(() => connection.LedState == LedState.Yellow, TimeSpan.FromSeconds(5)));
        }
        finally
        {
            connection.Dispose();
            listener.Stop();
        }
    }
}
