/*
 * Gathers the outcome of a device-status notification run: per-key scenario collection statuses,
 * per-key SMTP send results, notification logs and one other-status value. It then answers error
 * questions over them. The constructor starts every collection empty and OtherResult at Success,
 * so callers fill these before querying. Empty data counts as an error in the collection and email
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Notification;
using Umbrella.PF.Control.Notification;
using Umbrella.PF.Protocol.Smtp;

namespace Umbrella.PF.BusinessLogic.Notification
{
    public class DeviceStatusMainResult
    {
        public Dictionary<string, DeviceStatusScenarioStatus> CollectionResult;
        public Dictionary<string, SmtpWrapperResult> SmtpResult;
        public List<NotificationLog> LogResult;
        public DeviceStatusOtherResult OtherResult;

        public DeviceStatusMainResult()
        {
            CollectionResult = new Dictionary<string, DeviceStatusScenarioStatus>();
            SmtpResult = new Dictionary<string, SmtpWrapperResult>();
            OtherResult = DeviceStatusOtherResult.Success;
            LogResult = new List<NotificationLog>();
        }

        public bool IsCollectionResultAllError()
        {
            // All returns true on an empty dictionary, so having no entries reads as all errors.
            return CollectionResult.All(
                kv => kv.Value != DeviceStatusScenarioStatus.Success
                    );
        }
        
        public bool ContainCollectionError()
        {
            // An empty collection is treated as an error.
            if (!CollectionResult.Any())
            {
                return true;
            }

            return CollectionResult.Any(
                kv => kv.Value != DeviceStatusScenarioStatus.Success
                );
        }

        public bool ContainOtherError()
        {
            return OtherResult != DeviceStatusOtherResult.Success;
        }

        public bool IsSendEmail(string profileName)
        {
            // Matching is by substring, and the trailing comma keeps profile "A" from matching a
            // key containing "Profile: AB,".
            return SmtpResult.Any(
                kv => kv.Key.Contains("Profile: " + profileName + ",")
                );
        }

        public bool ContainSendEmailError(string profileName)
        {
            // True when no key matches the profile or none of the matching keys succeeded. A
            // single Success among them makes this false.
            if (SmtpResult
                .Where(kv => kv.Key.Contains("Profile: " + profileName + ","))
                .All(kv => kv.Value != SmtpWrapperResult.Success))
            {
                return true;
            }

            return false;
        }
    }
}
