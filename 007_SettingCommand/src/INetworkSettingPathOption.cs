/*
 * Declares the network setting file path option used by multi-device verbs.
 */
namespace SettingCommand
{
    internal interface INetworkSettingPathOption
    {
        string NetworkSettingPath { get; set; }
    }
}
