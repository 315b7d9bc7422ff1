/*
 * Declares the password option shared by several verbs' option classes.
 */
namespace SettingCommand
{
    internal interface IPasswordOption
    {
        string Password { get; set; }
    }
}
