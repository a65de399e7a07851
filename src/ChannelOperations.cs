using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// The Begin/End forms that the channel model asks for, run as a task over the synchronous
    /// form; the task is the IAsyncResult.
    /// </summary>
    static class ChannelOperations
    {
        public static IAsyncResult Begin<T>(Func<T> operation, AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(s => operation(), state, CancellationToken.None,
                TaskCreationOptions.None, TaskScheduler.Default);
            if (callback != null)
            {
                task.ContinueWith(t => callback(t), TaskScheduler.Default);
            }
            return task;
        }

        public static IAsyncResult Begin(Action operation, AsyncCallback callback, object state)
        {
            return Begin(() => { operation(); return true; }, callback, state);
        }

        public static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        public static void End(IAsyncResult result)
        {
            End<bool>(result);
        }

        /// <summary>
        /// A timeout as the milliseconds that waits take; one too long for them waits forever.
        /// </summary>
        public static int Milliseconds(TimeSpan timeout)
        {
            return timeout.TotalMilliseconds >= int.MaxValue ? Timeout.Infinite : (int)timeout.TotalMilliseconds;
        }
    }
}
