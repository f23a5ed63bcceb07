/*
 * Asynchronous bootloader command contract: it takes typed event arguments, returns a typed
 * result, and accepts an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace MViewer.Bootloader.Services.Commands;

public interface IBootloaderCommand<in TArgs, TResult>
    where TArgs : CommandEventArgs
    where TResult : CommandResult
{
    Task<TResult> ExecuteAsync(TArgs args, CancellationToken token = default);
}
