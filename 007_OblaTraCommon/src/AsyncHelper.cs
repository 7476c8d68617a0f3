/*
 * Runs an async delegate to completion from synchronous code. The delegate starts on the default
 * thread-pool scheduler, so its awaits do not resume on the blocked caller's context, and the
 * caller then waits for the unwrapped inner task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace OblaTra.Common
{
    public static class AsyncHelper
    {
        private static readonly TaskFactory taskFactory = new
            TaskFactory(CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        /// <summary>
        /// GetResult rethrows the delegate's own exception rather than an AggregateException.
        /// </summary>
        public static void RunSync(Func<Task> task)
            => taskFactory.StartNew(task)
               .Unwrap().GetAwaiter().GetResult();

        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
            => taskFactory.StartNew(task)
               .Unwrap().GetAwaiter().GetResult();
    }
}
