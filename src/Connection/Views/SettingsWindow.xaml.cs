/*
 * Code-behind for a settings window whose view model comes from the service locator. Closing the
 * window calls CancelPendingChanges on that view model. Handlers open a modal read-device menu or
 * the devices folder, and expanding a device view selects its view model.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Connection.ViewModels;
using MViewer.Core.Helpers;
using MViewer.Themes;

namespace MViewer.Connection.Views
{
    public partial class SettingsWindow : ViewerWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            // GetRequiredService throws if the view model is not registered, so the window cannot
            // be built without it.
            DataContext = Locator.ServiceProvider.GetRequiredService<SettingsWindowViewModel>();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DataContext is SettingsWindowViewModel vm)
            {
                // Runs before base.OnClosing on every close, including OnClickCloseWindow.
                vm.CancelPendingChanges();
            }

            base.OnClosing(e);
        }

        private void OnClickCloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClickReadDeviceMenu(object sender, RoutedEventArgs e)
        {
            ReadDeviceMenuWindow readMenuWindow = new ReadDeviceMenuWindow();
            // Owner keeps the menu over this window; ShowDialog blocks until the menu closes.
            readMenuWindow.Owner = this;
            readMenuWindow.ShowDialog();
        }

        private void OnClickOpenDeviceFolder(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the folder is shown in a message box, and the window stays
                // open.
                System.Diagnostics.Process.Start(ProjectInformationHelper.MyDevicesDirectory);
            }
            catch (System.Exception ex) { MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        public void ShowAddDeviceDialog()
        {
            // The window is shown first; if the add command cannot execute, nothing else happens.
            Show();
            if (DataContext is SettingsWindowViewModel vm)
            {
                if (vm.DeviceAddCommand.CanExecute(null))
                {
                    vm.DeviceAddCommand.Execute(null);
                }
            }
        }

        private void OnDeviceExpanded(object sender, RoutedEventArgs e)
        {
            // Each guard returns silently when a sender or data context has an unexpected type.
            if (sender is not MViewer.Connection.Views.Device.DeviceView view) return;
            if (view.DataContext is not MViewer.Connection.ViewModels.Device.DeviceViewModel vm) return;
            if (DataContext is not SettingsWindowViewModel svm) return;
            svm.SelectDevice(vm);
        }
    }
}
