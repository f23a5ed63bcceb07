/*
 * Makes sure a Bluetooth connection has a paired BLE device before connecting, opening the BLE
 * window as a modal dialog when it is not yet paired. Null configs and other transports pass
 * straight through.
 */
using Microsoft.Extensions.DependencyInjection;
using MViewer.Bluetooth.BleWindow;
using MViewer.Bluetooth.Services;
using MViewer.Connection.Models;
using System.Linq;
using System.Windows;
using System;

namespace MViewer.Классы.Устройство.Services
{
    public class ConnectionDialogService : IConnectionDialogService
    {
        private readonly IServiceProvider _provider;
        public ConnectionDialogService(IServiceProvider provider)
        {
            _provider = provider;
        }
        public bool EnsureBlePairedIfNeeded(IProtocolModel config)
        {
            var transport = config?.GetTransportModel();
            // A null config or a non-Bluetooth transport needs no pairing, so the check succeeds.
            if (transport is not BluetoothConfigModel)
                return true;
            var ble = _provider.GetRequiredService<BleService>();
            if (ble.IsPaired) return true;

            var window = new BleWindow()
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            };

            window.ShowDialog();
            // The dialog's own result is ignored: only the pairing state read after it closes
            // counts.
            return ble.IsPaired;
        }
    }
}
