/*
 * Progress row for one setting profile. It adds the setting file's full path and file name to the
 * base display device, and both are null when the profile has no setting file data.
 */
using MassDeploymentTool.Models;
using Umbrella.PF.Control.Deploy;
using Umbrella.Common.Data.Result;

namespace MassDeploymentTool.ViewModels
{
    public class ApplySettingProfileDispObj : ProgressDisplayDevice
    {
        public string SettingFilePath => SettingProfile.SettingFileData?.FullName;
     
        public string SettingFileName => System.IO.Path.GetFileName(SettingFilePath);

        public ApplySettingProfileDispObj(
            SettingProfile profile,
            string working = "") : base(profile, working)
        {
        }
	}

}
