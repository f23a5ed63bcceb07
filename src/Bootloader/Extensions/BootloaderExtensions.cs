/*
 * Registers the bootloader's services and provides helpers for boot address lists and firmware
 * files. ConfigureBootloaderServices puts one LogViewModel instance into both the container and
 * the view logger provider, so log entries reach the same view model that the UI resolves. The
 * address helpers look up entries by name. The GetStreamAsync overloads load a .bin file into a
 * MemoryStream and keep BootloaderViewModel.IsBusy true while loading. FindFilePaths lists .bin
 * files under the bin-files directory whose path contains a device name.
 */
using MViewer.Bootloader.Model.Logger;
using MViewer.Bootloader.Model.Settings;
using MViewer.Bootloader.ViewModels;
using MViewer.Bootloader.ViewModels.Controls;
using MViewer.Core.Helpers;
using MViewer.Design.Dialogs;
using MViewer.Design.WPF.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MViewer.Bootloader.Extensions;

public static class BootloaderExtensions
{
    public static IServiceCollection ConfigureBootloaderServices(this IServiceCollection collection)
    {
        collection.AddSingleton<DevicesManager>();

        // Each window's view model takes the dialog manager registered under its own name.
        collection.AddKeyedSingleton<DialogManager>(nameof(BootloaderViewModel));
        collection.AddKeyedSingleton<DialogManager>(nameof(ViewModels.Settings.SettingsViewModel));

        // The instance is created here so that the logger configuration below can capture the same
        // object that is registered.
        var logViewModel = new LogViewModel();
        collection.AddSingleton(logViewModel);

        collection.AddLogging(x =>
        {
            x.SetMinimumLevel(LogLevel.Information);
            x.Services.AddSingleton<ILoggerProvider, ViewLoggerProvider>();
            x.Services.Configure<ViewLoggerProviderConfiguration>(logger =>
            {
                // Takes the dispatcher of the thread that calls ConfigureBootloaderServices, so
                // the logger gets that thread's dispatcher.
                logger.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                logger.ViewModel = logViewModel;
            });
        });

        return collection;
    }

    public static ushort GetAddress(this List<BootAddressModel> list, string key, ushort defaultValue = 0)
    {
        // The first entry whose Name matches is used; with no match, defaultValue is returned.
        var container = list.FirstOrDefault(x => x.Name == key);
        return container?.Value ?? defaultValue;
    }

    public static void SetAddress(this List<BootAddressModel> list, string key, ushort value)
    {
        // An unknown key is ignored; no entry is added.
        var container = list.FirstOrDefault(x => x.Name == key);
        if (container is not null)
        {
            container.Value = value;
        }
    }

    [Obsolete("Устаревший вариант, сам определяющий файл для прошивки")]
    public static async Task<MemoryStream> GetStreamAsync(this DeviceData data)
    {
        string? fileName = null;
        var dataStream = new MemoryStream();
        var finded = new DirectoryInfo(ProjectInformationHelper.MyBinFilesDirectory)
            .GetFiles("*.bin", SearchOption.AllDirectories)
            .Where(x => x.FullName.Contains(data.Device.Model.FileName))
            .ToArray();

        var vm = Locator.ServiceProvider.GetRequiredService<BootloaderViewModel>();
        vm.IsBusy = true;

        // With zero matches or more than one, the user picks the file through an open-file dialog;
        // exactly one match is used directly.
        if (finded.Length is > 1 or 0)
        {
            var dialog = new OpenFileDialog
            {
                InitialDirectory = ProjectInformationHelper.MyBinFilesDirectory,
                DefaultExt = ".bin",
                Filter = "Binary files (*.bin)|*.bin",
                Multiselect = false
            };
            var result = dialog.ShowDialog();
            if (result is true)
            {
                fileName = dialog.FileName;
            }

            // A cancelled dialog leaves fileName null, which File.Exists reports as false.
            // Cancelling therefore ends in OperationCanceledException after the stream is disposed
            // and IsBusy is cleared.
            if ((!File.Exists(fileName)))
            {
                dataStream.Dispose();
                vm.IsBusy = false;
                throw new OperationCanceledException("Не выбран бинарный файл.");
            }
        }
        else
        {
            fileName = finded[0].FullName;
        }

        // The chosen path is recorded on the device before the file is read.
        data.Device.Information.FirmwareName = fileName;

        try
        {
            using var streamReader = File.OpenRead(fileName);
            await streamReader.CopyToAsync(dataStream);
        }
        catch
        {
            dataStream.Dispose();
            vm.IsBusy = false;
            throw;
        }
        // Rewinds the stream after copying so callers read the firmware from the start.
        dataStream.Seek(0, SeekOrigin.Begin);
        vm.IsBusy = false;
        return dataStream;
    }

    public static async Task<MemoryStream> GetStreamAsync(this string path)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }
        
        var dataStream = new MemoryStream();
        
        var vm = Locator.ServiceProvider.GetRequiredService<BootloaderViewModel>();
        vm.IsBusy = true;
        try
        {
            using var streamReader = File.OpenRead(path);
            await streamReader.CopyToAsync(dataStream);
            dataStream.Seek(0, SeekOrigin.Begin);
            return dataStream;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
        finally
        {
            // IsBusy is cleared whether the copy succeeds or throws.
            vm.IsBusy = false;
        }
    }

    /// <summary> Метод для поиска всех файлов для устройства </summary>
    [Obsolete]
    public static string[] FindFilePaths(this DeviceData data)
    {
        // Returns bare file names, while the string overload returns full paths.
        return new DirectoryInfo(ProjectInformationHelper.MyBinFilesDirectory)
            .GetFiles("*.bin", SearchOption.AllDirectories)
            .Where(x => x.FullName.Contains(data.Device.Model.FileName))
            .Select(x => x.Name).ToArray();
    }


    public static string[] FindFilePaths(this string deviceName)
    {
        // Matching is a case-sensitive substring test on the full path, so directory names can
        // produce a match too.
        return new DirectoryInfo(ProjectInformationHelper.MyBinFilesDirectory)
            .GetFiles("*.bin", SearchOption.AllDirectories)
            .Where(x => x.FullName.Contains(deviceName))
            .Select(x => x.FullName)
            .ToArray();
    }
}
