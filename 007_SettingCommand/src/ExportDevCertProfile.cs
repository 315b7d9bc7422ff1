using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// Settings for one export-devcert profile row. Each added field starts as an empty string,
    /// never null.
    /// </summary>
    class ExportDevCertProfile : McommonProfile
    {
        internal string Password { get; set; } = "";

        internal string EntryIdx { get; set; } = "";

        internal string DeviceIdentifier { get; set; } = "";

        internal ExportDevCertProfile(string[] values = null) : base(values)
        {
        }
    }
}
