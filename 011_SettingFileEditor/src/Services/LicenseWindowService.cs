/*
 * Shows the license window modally over the owner window and ignores its result.
 */
using SettingFileEditor.Views;
using System.Windows;

namespace SettingFileEditor.Services
{
    public class LicenseWindowService : DialogServiceCommon
    {
        public LicenseWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        public void ShowDialog()
        {
            LicenseWindow window = new LicenseWindow();
            ShowDialog(window);
        }
    }
}
