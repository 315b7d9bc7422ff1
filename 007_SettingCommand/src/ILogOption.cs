/*
 * Declares the output log path option implemented by MultiCommonOption.
 */
namespace SettingCommand
{
    internal interface ILogOption
    {
        string LogPath { get; set; }
    }
}
