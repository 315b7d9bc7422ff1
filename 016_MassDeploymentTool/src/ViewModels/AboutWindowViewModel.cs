using System;
using System.Diagnostics;
using System.Windows;
using MassDeploymentTool.Properties;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels
{
    public class AboutWindowViewModel : Livet.ViewModel
    {
        public static string VersionInfo
        {
            get
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return Resources.APP_NAME + " Version " + fileVersionInfo.FileVersion + Environment.NewLine + fileVersionInfo.LegalCopyright;
            }
        }
    }
}
