
/*
 * Light solution support state. None (0) is the default, and AzureNotSupport equals NotSupported.
 */
namespace Umbrella.Common.Data.LightSolutionData
{
    public enum LsSupport
    {
        None,
        Supported,
        NotSupported,
        // used by 010 (the service)
        AzureNotSupport = NotSupported

    }
}
