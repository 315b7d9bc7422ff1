/*
 * A result object for registration, holding an error code and a detail string, and building a
 * readable "Unregistered" message from them.
 */
using Umbrella.Common.Data.Device;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    public class MupResultObject : McommonResultObject
    {
        public ZenleVikRegistrationError Error { get; set; }
        public string Detail { get; set; }

        /// <summary>
        /// For example, with Error set to RegistrationTimedOut and Detail set to "x", the result is
        /// "Unregistered - Registration timed out. Please try again. x".
        /// </summary>
        public string GetErrorString()
        {
            string errorReason;
            switch (this.Error)
            {
                case ZenleVikRegistrationError.InternalError:
                    errorReason = " - Internal Error";
                    break;
                case ZenleVikRegistrationError.NoUserCodeEntered:
                    errorReason = " - No User Code entered. Please try again.";
                    break;
                case ZenleVikRegistrationError.RegistrationTimedOut:
                    errorReason = " - Registration timed out. Please try again.";
                    break;
                case ZenleVikRegistrationError.ServiceTemporarilyUnavailable:
                    errorReason = " - Service unavailable. Please try again later.";
                    break;
                case ZenleVikRegistrationError.ClockNotInSync:
                    errorReason = " - Set the Date and Time on your machine, and then try again.";
                    break;
                case ZenleVikRegistrationError.ResolveNameFailed:
                    errorReason = " - Cannot resolve server address. Check your DNS settings and try again.";
                    break;
                case ZenleVikRegistrationError.ConnectionToServerFailed:
                    errorReason = " - Cannot connect to Universal Print. Check your network settings.";
                    break;
                case ZenleVikRegistrationError.RegistrationFailed:
                    errorReason = " - Registration failed.";
                    break;
                default:
                    // Concatenating a null string adds nothing, so an unmatched code gives
                    // "Unregistered " followed by Detail.
                    errorReason = null;
                    break;
            }

            return "Unregistered" + errorReason + " " + Detail;
        }
    }
}
