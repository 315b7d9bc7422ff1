/*
 * Exposes the network setting file path as a settable string.
 */
namespace Umbrella.Common.Deployment
{
    public interface INetworkSettingPathOption
    {
        string NetworkSettingPath { get; set; }
    }
}
