/*
 * Registration states reported for a device. Codes 0 to 12 are explicit, and most error codes come
 * in pairs, one for the unregistered state and one for the registered state; InProgress and
 * Reserved take the next implicit values, 13 and 14.
 */
namespace Umbrella.Common.Data.Device
{
    public enum BrotherOnlineRegistrationStatus
    {
        Initializing = 0,
        Unregistered = 1,
        Registered = 2,
        ConnectionErrorOnUnregistered = 3,
        ConnectionErrorOnRegistered = 4,
        ClockError = 5,
        ExpirationError = 6,
        InternalErrorOnUnregistered = 7,
        InternalErrorOnRegistered = 8,
        DnsErrorOnUnregistered = 9,
        DnsErrorOnRegistered = 10,
        DisableOnUnregistered = 11,
        DisableOnRegistered = 12,

        // used by 002: the passing states the registration waits through
        InProgress,
        Reserved
    }
}
