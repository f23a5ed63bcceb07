/*
 * Contract for one asynchronous bootloader action on device data, returning a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace MViewer.Bootloader.ViewModels.Controls.Actions;

public interface IBootAction
{
    Task<bool> ExecuteAsync(DeviceData data, CancellationToken token);
}
