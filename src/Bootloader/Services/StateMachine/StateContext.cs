/*
 * Holds what all bootloader states share: the connection flags, the device data, the current
 * protocol and transport, and the cancellation tokens. The progress helpers forward to the
 * device's progress object. CreateTransport builds a transport from the selected protocol and
 * transport view models. It does the model updates and the pairing check on the main-thread
 * scheduler and blocks until that work reports a result. CreateProtocol then wraps a given
 * transport in an application protocol. Each create method disposes the stored instance before
 * replacing it, so the context holds at most one protocol and one transport.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Base;
using MViewer.Bootloader.ViewModels;
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Protocol;
using MViewer.Connection.ViewModels.Transport;
using MViewer.LogService;
using MViewer.Services.FSM;
using MViewer.Services.Protocols;
using MViewer.Классы.Устройство.Services;
using MViewer.Protocols.Common.Transport;
using ReactiveUI;

namespace MViewer.Bootloader.Services.StateMachine
{
    public class StateContext
    {
        public StateContext(DeviceData data)
        {
            Data = data;
        }
        public bool IsConnected { get; set; }
        public bool ForceDisconnect { get; set; }
        public bool HasProject { get; set; }

        public DeviceData Data { get; }
        public IApplicationProtocol Protocol { get; private set; }
        public ITransportClient TransportClient { get; private set; }
        public CancellationToken BaseToken { get; set; }
        /// <summary>
        /// Linked to BaseToken. It is replaced by BootloaderStateMachine.RunAsync and by
        /// CancelOperationState, and is set to null when RunAsync finishes.
        /// </summary>
        public CancellationTokenSource TokenSource { get; set; }

        public void StartTimer() => Data.Device.Progress.Start();
        public void StopTimer() => Data.Device.Progress.Dispose();
        public void ResetTimer() => Data.Device.Progress.Dispose(true);
        public void SetProgress(double value) => Data.Device.Progress.Value = value;
        public void SetMaximum(double value) => Data.Device.Progress.Maximum = value;
        public void SetState(FiniteState value) => Data.Device.Progress.State = value;

        /// <summary>
        /// Returns null in three cases: no protocol or transport is selected, the pairing check
        /// fails, or creation throws. The exception is logged, not rethrown.
        /// </summary>
        public ITransportClient CreateTransport()
        {
            IProtocolViewModel protocolViewModel = Data.Device.SelectedProtocol?.Protocol;
            ITransportViewModel transportViewModel = protocolViewModel?.SelectedTransport;
            if (protocolViewModel is null || transportViewModel is null)
            {
                return null;
            }

            // Every path of the scheduled work completes this source, and the blocking wait below
            // depends on that.
            TaskCompletionSource<ITransportClient> tcs = new TaskCompletionSource<ITransportClient>();
            RxApp.MainThreadScheduler.Schedule(() =>
            {
                protocolViewModel.ChangeModel();
                transportViewModel.ChangeModel();
                IProtocolModel protocol = protocolViewModel.Model;
                IConnectionDialogService dialog = Locator.ServiceProvider.GetRequiredService<IConnectionDialogService>();
                if (!dialog.EnsureBlePairedIfNeeded(protocol))
                {
                    tcs.SetResult(null);
                    return;
                }

                try
                {
                    ITransportService transportService = Locator.ServiceProvider.GetRequiredService<ITransportService>();
                    IProtocolService protocolService = Locator.ServiceProvider.GetRequiredService<IProtocolService>();
                    // A null transport from the service is turned into an exception, so it takes
                    // the same logged, null-returning path as other failures.
                    ITransportClient transport = transportService.CreateTransport(protocol.GetTransportModel(), 300, protocolService.GetDeviceIdentifier(protocol))
                                                 ?? throw new Exception("Не удалось создать транспорт");
                    tcs.SetResult(transport);
                }
                catch (Exception ex)
                {
                    Locator.Logger.Error("{message}", ex.Message);
                    tcs.SetResult(null);
                }
            });

            TransportClient?.Dispose();
            // Blocks the caller until the scheduled work sets a result. The old transport has
            // already been disposed and is replaced even when the new result is null.
            TransportClient = tcs.Task.GetAwaiter().GetResult();
            return TransportClient;
        }
        /// <summary>
        /// Returns null only when no protocol is selected. Unlike CreateTransport, a null from the
        /// service throws here. The previous protocol is disposed before the new one is created.
        /// </summary>
        public IApplicationProtocol CreateProtocol(ITransportClient transport)
        {
            IProtocolViewModel protocolViewModel = Data.Device.SelectedProtocol?.Protocol;
            if (protocolViewModel is null)
            {
                return null;
            }
            IProtocolService protocolService = Locator.ServiceProvider.GetRequiredService<IProtocolService>();
            Protocol?.Dispose();
            Protocol = protocolService.CreateProtocol(protocolViewModel.Model, transport, 1000, 0) ?? throw new Exception("Не удалось создать протокол");
            return Protocol;
        }
    }
}
