/*
 * A profile row for the password-change command, carrying the new password to apply.
 */
using CommandLine;
using System.Runtime.CompilerServices;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.BusinessLogic.Password;
using Umbrella.PF.Control.Deploy;

namespace SettingCommand
{
    public class MsetpasswordProfile : McommonProfile
    {
        /// <summary>
        /// Starts as "" rather than null, so the Length checks in MsetpasswordManager have a string
        /// to test.
        /// </summary>
        public string NewPassword { get; set; } = "";

        public MsetpasswordProfile(string[] values = null) : base(values)
        {
        }
    }
}
