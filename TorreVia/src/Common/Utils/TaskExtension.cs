/*
 * Adds a timeout to a task by racing it against a delay. If the task finishes first, the delay is
 * cancelled and the task is awaited again so its result or exception comes through. If the delay
 * finishes first, a TimeoutException is thrown while the original task keeps running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TorreVia.Common.Utils
{
    public static class TaskExtension
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    timeoutCancellationTokenSource.Cancel();
                    return await task;  //Very important in order to propagate exceptions
                }
                else
                {
                    throw new TimeoutException("The operation has timed out.");
                }
            }
        }
    }
}
