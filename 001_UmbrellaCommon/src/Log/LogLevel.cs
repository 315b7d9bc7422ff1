/*
 * Log severities from Trace, 0, up to Fatal, 5; Unknown is 6.
 */
namespace Umbrella.Common.Log
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Inform,
        Warning,
        Error,
        Fatal,
        Unknown
    }
}
