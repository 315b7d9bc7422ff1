/*
 * A profile row for the active-function listing; it overrides OnNotify so that the detail set by
 * the manager is kept when a Result notification arrives.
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
    public class MlistActiveFuncProfile : McommonProfile
    {
        public MlistActiveFuncProfile(string[] values = null) : base(values)
        {
        }

        public override bool OnNotify(CallbackResult result, bool isRecoredTime = true)
        {
            // The detail is saved before the base call. If the base returns false and the result
            // is Result, the detail is written back. Every path returns true.
            var resultDetail = ResultObject.ResultDetail;
            if (base.OnNotify(result, isRecoredTime))
            {
                return true;
            }

            if (result != CallbackResult.Result)
            {
                return true;
            }

            ResultObject.ResultDetail = resultDetail;
            return true;
        }
    }
}
