using System.Collections.Generic;
using System.Linq;
using Umbrella.PF.Control.DeviceLog;
using Umbrella.PF.Protocol.Smtp;

namespace Umbrella.PF.BusinessLogic.DeviceLog
{
    public class DeviceLogMainResult
    {
        public Dictionary<string , DeviceLogScenarioStatus> CollectionResult;
        public Dictionary<string, SmtpWrapperResult> SmtpResult;
        public DeviceLogOtherError OtherResult;
        // The state of the OAuth account the log was mailed with.
        public Umbrella.Common.Data.OAuth.RequestTokensResult OauthResult;
        public DeviceLogMainResult() 
        {
            CollectionResult = new Dictionary<string , DeviceLogScenarioStatus>();
            SmtpResult= new Dictionary<string, SmtpWrapperResult>();
            OtherResult = DeviceLogOtherError.Success;
        }

        /// <summary>
        /// Check whether the result match following condtion.
        /// Result of all Device collection : Error
        /// </summary>
        public bool IsCollectionResultAllError()
        {
            // Any status other than Success counts as an error. On an empty CollectionResult, All
            // returns true, so this also reports "all error" when no device was collected.
            return CollectionResult.All((kv) => kv.Value != DeviceLogScenarioStatus.Success);
        }

        public bool ContainCollectionError()
        {
            return CollectionResult.Any((kv) => kv.Value != DeviceLogScenarioStatus.Success);
        }
        public int CountCollectionError()
        {
            return CollectionResult.Count((kv) => kv.Value != DeviceLogScenarioStatus.Success);
        }
        public bool ContainSmtpError()
        {
            return SmtpResult.Any((kv) => kv.Value != SmtpWrapperResult.Success);
        }
        public bool ContainOtherError()
        {
            return OtherResult != DeviceLogOtherError.Success;
        }

        /// <summary>
        /// True if even one entry in any part failed, whereas ContainSendEmailError needs every
        /// e-mail to fail.
        /// </summary>
        public bool ContainError()
        {
            return ContainCollectionError() || ContainSmtpError() || ContainOtherError();
        }

        /// <summary>
        /// Check whether the result match following condtion.
        /// 1.SMTP Count : 1 or more
        /// 2.Result of all Smtp sending email : Error
        /// </summary>
        public bool ContainSendEmailError()
        {
            // Unlike IsCollectionResultAllError, an empty SMTP result counts as no error here.
            if (!SmtpResult.Any())
            {
                // no email sent
                return false;
            }
            if (SmtpResult.All((kv) => kv.Value != SmtpWrapperResult.Success))
            {
                // error all
                return true;
            }

            return false;
    }
    }
}
