/*
 * Shows a modal progress window that applies settings to a set of profiles and returns each
 * profile's result. The view model runs the supplied apply action. When it reports completion, the
 * callback stores a success result holding the profile and result pairs and closes the window. If
 * the window closes any other way, the failure result created up front is returned.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Views;
using System.Collections.Generic;
using System.Windows;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Services
{
    public class ApplyProgressWindowService : DialogServiceCommon
    {
        public ApplyProgressWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        public static ResultInfo<IEnumerable<System.Tuple<SettingProfile, ResultType>>> ShowDialog(
            IEnumerable<SettingProfile> profiles, 
            System.Action<System.Action<UmbrellaCallbackResult>, System.Threading.CancellationToken> applyAction,
            string windowTitle,
            ProgressMessages progressMessages,
            bool isVisibleSettingFileRow = false,
            string backupFolderPath = null)
        {
            ResultInfo<IEnumerable<System.Tuple<SettingProfile, ResultType>>> answer = ResultInfo<IEnumerable<System.Tuple<SettingProfile, ResultType>>>.CreateFail();
            // Declared before the assignment so the completion callback can refer to the window it
            // closes.
            Window window = null;
            window = new ApplyProgressWindow
            {
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = new ApplyProgressWindowViewModel(
                    profiles, 
                    isVisibleSettingFileRow, 
                    backupFolderPath, 
                    applyAction, (settingProfilesAndResults) =>
                {
                    answer = ResultInfo<
                        IEnumerable<System.Tuple<SettingProfile, ResultType>>
                    >.CreateSuccess(settingProfilesAndResults);
                    // Errors from closing are swallowed so the stored result still reaches the
                    // caller.
                    try
                    {
                        window?.Close();
                    }
                    catch { }
                },
                windowTitle,
                progressMessages)
            };
            window.ShowDialog();
            return answer;
        }
    }
}
