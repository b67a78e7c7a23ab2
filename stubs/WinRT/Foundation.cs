// Stand-in for the WinRT namespace Windows.Foundation, which Mono does not have: only what the
// library calls. An asynchronous operation is a Task underneath.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    /// <summary>An event handler whose sender is typed.</summary>
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>An asynchronous operation that can be awaited or turned into a Task.</summary>
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();

        TaskAwaiter<TResult> GetAwaiter();
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;

        internal AsyncOperation(Task<TResult> task)
        {
            this.task = task;
        }

        public Task<TResult> AsTask()
        {
            return task;
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return task.GetAwaiter();
        }
    }
}
