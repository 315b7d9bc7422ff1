/*
 * Declares the HTTPS and legacy connection flags shared by deploy verbs.
 */
namespace SettingCommand
{
    internal interface IDeploySubOptions
    {
        bool ForceHttps { get; set; }

        bool LegacyConnection { get; set; }
    }
}
