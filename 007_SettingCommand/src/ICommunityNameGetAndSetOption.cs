/*
 * Declares the get and set community name options of MultiCommonOption.
 */
namespace SettingCommand
{
    internal interface ICommunityNameGetAndSetOption
    {
        string CommunityNameGet { get; set; }

        string CommunityNameSet { get; set; }
    }
}
