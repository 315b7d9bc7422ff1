/*
 * Port of type Net that also records whether its destination string is a node name or an IP
 * address.
 */
namespace Umbrella.PF.Interface.Printer
{
    public class NetworkPort : CommonPort
    {
        public NetworkPort(string portName, string destination, NetworkPortDestinationType type)
            : base(portName, destination, PortType.Net)
        {
            NetworkPortDestinationType = type;
        }

        public NetworkPortDestinationType NetworkPortDestinationType { get; }
    }
}
