using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Common.DeviceControl;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.IO
{
    /// <summary>
    /// Define a specification to create each communication objects.
    /// </summary>
    public interface IBrNetworkClientFactory
    {
        /// <summary>
        /// Create tcp client instance.
        /// </summary>
        /// <param name="hostName">device host name.</param>
        /// <param name="port">tcp port number.</param>
        /// <returns>tcp client instance.</returns>
        BrTcpClient CreateTcpClient(string hostName, int port);

        /// <summary>
        /// Create udp client instance.
        /// </summary>
        /// <param name="hostName">device host name.</param>
        /// <param name="port">udp port number.</param>
        /// <returns>udp client instance.</returns>
        BrUdpClient CreateUdpClient(string hostName, int port);

        /// <summary>
        /// Create dns resolver instance.
        /// </summary>
        /// <returns>dns resolver instance.</returns>
        BrDns CreateDns();

        /// <summary>
        /// Create socket instance.
        /// </summary>
        /// <param name="protocol">network protocol.</param>
        /// <returns>socket instance.</returns>
        IBrSocket CreateSocket(BrProtocolType protocol);

        /// <summary>
        /// Create udp socket instance.
        /// </summary>
        /// <param name="addressFamily">address family.</param>
        /// <param name="socketType">socket type.</param>
        /// <param name="protocolType">protocol type.</param>
        /// <returns>udp socket instance.</returns>
        IBrUdpSocket CreateUdpSocket(BrAddressFamily addressFamily, BrSocketType socketType, BrProtocolType protocolType);
    }
}
