/*
 * Lists four expiry states, numbered 0 to 3 in declaration order, from NoExpireDate through Ok and
 * Near to Expired.
 */
namespace Umbrella.Common.Data.Deploy
{
    public enum ExpireDateStatus
    {
        NoExpireDate,
        Ok,
        Near,
        Expired,
    }
}
