using System;
using System.IO;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// One device of a deploy run and what it is given: the device, the setting file and its
    /// password, and the BusinessLogic profile it was made from.
    /// </summary>
    public class SettingProfile
    {
        public Guid UniqueID { get; } = Guid.NewGuid();

        public DeviceProfile DeviceInformation { get; set; }

        public SettingFileData SettingFileData { get; set; }

        public string SettingPassword { get; set; } = string.Empty;

        public BusinessLogic.Deploy.Profile Profile { get; set; }

        /// <summary>The node names, contact and location that override the setting file's (016).</summary>
        public ExtraSettingProfile ExtraSettings { get; set; }
    }

    /// <summary>
    /// A profile whose retrieved settings are written to OutputFile.
    /// </summary>
    public class SettingRetrieveProfile : SettingProfile
    {
        public FileInfo OutputFile { get; set; }
    }

    /// <summary>
    /// What a commander reports for one profile: a progress state or a result.
    /// </summary>
    public class SettingCommandEventArgs : EventArgs
    {
        public object CommandState { get; }

        public SettingProfile Profile { get; set; }

        public SettingCommandEventArgs(object state)
        {
            CommandState = state;
        }
    }
}
