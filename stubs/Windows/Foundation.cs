// Stand-in for Windows.Foundation (asynchronous operations and typed events of the Windows Runtime); only
// what SimHub.Bluetooth calls. The awaiter that System.Runtime.WindowsRuntime adds to an operation as
// an extension in namespace System is a member here, since the callers do not all import System.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// An operation that completes with a result.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        TaskAwaiter<TResult> GetAwaiter();
    }

    /// <summary>
    /// The stand-in has no radio to wait for, so the work is done at once and the operation is complete
    /// when returned (an exception is kept for the awaiter, as the platform does).
    /// </summary>
    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;

        public AsyncOperation(Func<TResult> work)
        {
            try
            {
                task = Task.FromResult(work());
            }
            catch (Exception ex)
            {
                task = Task.FromException<TResult>(ex);
            }
        }

        public TaskAwaiter<TResult> GetAwaiter() => task.GetAwaiter();
    }
}
