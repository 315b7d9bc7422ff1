/*
 * Exposes a log path as a single settable string property.
 */
namespace Umbrella.Common.Deployment
{
    public interface ILogOption
    {
        string LogPath { get; set; }
    }
}
