/*
 * Lists removal states numbered from 0. NotRegister shares value 0 with None, so the two names
 * compare equal.
 */
namespace Umbrella.Common.Data.Device
{
    public enum RegisterStatus
    {
        None,
        MasterDelete,
        ClientCloudConnectionDelete,
        // used by 010 (the service)
        NotRegister = None

    }
}
