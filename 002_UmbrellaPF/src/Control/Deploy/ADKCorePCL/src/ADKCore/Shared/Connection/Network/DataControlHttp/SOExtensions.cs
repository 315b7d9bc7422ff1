/*
 * Adds a timeout wrapper that waits for a task's result on a thread-pool task and yields
 * default(T) if the task does not finish in time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Connection.Network.DataControlHttp
{
    public static class SOExtensions
    {
        public static Task<T> WithTimeoutAsync<T>(this Task<T> task, int duration)
        {
            return Task.Factory
                .StartNew(() =>
                    {
                        var isCompleted = false;
                        try
                        {
                            // Task.Wait takes milliseconds and blocks a pool thread meanwhile. On
                            // timeout the wrapped task is not cancelled and keeps running.
                            isCompleted = task.Wait(duration);
                        }
                        catch (AggregateException exception)
                        {
                            if (exception.InnerException != null)
                            {
                                // A faulted task surfaces as its first inner exception rather than
                                // as the AggregateException.
                                throw exception.InnerException;
                            }
                        }

                        if (isCompleted == false)
                        {
                            // A timeout therefore looks the same as a task that really returned
                            // default(T), such as null.
                            return default(T);
                        }

                        return task.Result;
                    }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }
    }
}
