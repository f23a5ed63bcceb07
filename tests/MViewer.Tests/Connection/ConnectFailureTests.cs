using System.Net;
using System.Net.Sockets;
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
}
