// Stand-in for Windows.Foundation of the Windows Runtime (package Microsoft.Windows.SDK.Contracts,
// not served here): the event handler and asynchronous operation types the Bluetooth code awaits.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>An operation that ends with a result; awaitable, or turned into a Task.</summary>
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask(CancellationToken cancellationToken = default);

        TaskAwaiter<TResult> GetAwaiter();
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> _task;

        private AsyncOperation(Task<TResult> task) => _task = task;

        public static IAsyncOperation<TResult> FromResult(TResult result) =>
            new AsyncOperation<TResult>(Task.FromResult(result));

        public Task<TResult> AsTask(CancellationToken cancellationToken = default) =>
            cancellationToken.IsCancellationRequested ? Task.FromCanceled<TResult>(cancellationToken) : _task;

        public TaskAwaiter<TResult> GetAwaiter() => _task.GetAwaiter();
    }
}
