using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// Reads the profile rows of the get-empty-cert-ids commands as MdevicerebootProfileManager reads
    /// them, into McertIdsProfile rows.
    /// </summary>
    internal class McertIdsProfileManager : MdevicerebootProfileManager
    {
        internal McertIdsProfileManager(GetEmptyCertIdsGroupCommandOptions option, string delim)
            : base(option, delim)
        {
        }

        protected override McommonProfile CreateProfile(string[] values, string password)
            => new McertIdsProfile(values) { Password = password, ResultObject = new McommonResultObject() };
    }
}
