/*
 * Entry point: hands a new BackgroundService to the Windows service runtime.
 */
using System.ServiceProcess;

namespace Umbrella.BackgroundService
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new BackgroundService());
        }
    }
}
