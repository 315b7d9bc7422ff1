using System.Windows;


namespace SettingFileEditor.Views.UserControls
{
    public enum SystemIconType
    {
        None,
        Information,
        Question,
        Warning,
        Error
    }
}
