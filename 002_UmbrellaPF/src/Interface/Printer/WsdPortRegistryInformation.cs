/*
 * Immutable snapshot of one DAFWSDProvider registry entry; any of its strings may be null when the
 * value is absent.
 */
namespace Umbrella.PF.Interface.Printer
{
    public class WsdPortRegistryInformation
    {
        public string FriendlyName { get; }
        public string LocationInformation { get; }
        public string Service { get; }
        public string ContainerId { get; }

        /// <summary>
        /// Recomputed from LocationInformation on every read; it is empty, not null, when no
        /// address pattern is found.
        /// </summary>
        public string IpAddressString => WsdLocationInformationToIpAddressString.ToIpAddressString(LocationInformation);

        public WsdPortRegistryInformation(string friendlyName,
                                          string locationInformation,
                                          string service,
                                          string containerId)
        {
            FriendlyName = friendlyName;
            LocationInformation = locationInformation;
            Service = service;
            ContainerId = containerId;
        }
    }
}
