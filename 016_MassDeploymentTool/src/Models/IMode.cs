using System.Collections.Generic;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// One management mode of the main window: what it treats, which devices it supports, and the
    /// apply button's work.
    /// </summary>
    public interface IMode
    {
        string ModeName { get; }

        string CommandName { get; }

        bool IsTreatSettingFile { get; }

        bool IsTreatSendingFile { get; }

        bool IsTreatDevicePassword { get; }

        string LogFileNamePrefix { get; }

        bool CanExecute { get; }

        bool IsSupport(SettingProfile settingProfile);

        (bool, string) PreExecute(IEnumerable<SettingProfile> profiles);

        (bool, string) Execute(IEnumerable<SettingProfile> profiles);
    }
}
