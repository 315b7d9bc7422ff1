/*
 * Builds the text shown in an About window from the running assembly's file version resource.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Livet;
using SettingFileEditor.Properties;

namespace SettingFileEditor.ViewModels
{
    public class AboutWindowViewModel : ViewModel
    {
        public static string VersionInfo
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return Resources.EDITOR_NAME + " Version " + fileVersionInfo.FileVersion + Environment.NewLine + fileVersionInfo.LegalCopyright;
            }
        }

        public AboutWindowViewModel()
        {
        }
    }
}
