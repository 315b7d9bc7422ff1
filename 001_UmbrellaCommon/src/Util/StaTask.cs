/*
 * Runs a delegate on a new thread in a single-threaded apartment. Its return value or thrown
 * exception completes a TaskCompletionSource, so callers can await work that needs an STA thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
namespace Umbrella.Common.Util
{
    internal class StaTask
    {
        public static Task<T> RunAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }
    }
}
