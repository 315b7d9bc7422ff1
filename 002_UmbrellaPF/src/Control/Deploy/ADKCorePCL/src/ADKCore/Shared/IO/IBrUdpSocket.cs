using System;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.IO
{
    /// <summary>
    /// Udp socket interface.
    /// </summary>
    public interface IBrUdpSocket : IDisposable
    {
        /// <summary>
        /// Bind a udp socket.
        /// </summary>
        /// <param name="localIP">local IP address string to bind.</param>
        void Bind(string localIP);

        /// <summary>
        /// Send a broadcast
        /// </summary>
        /// <param name="buffer">Buffer to send data.</param>
        /// <param name="remoteIP">Destination IP address string.</param>
        /// <param name="remotePort">Destination port number.</param>
        /// <returns>The number of bytes sent.</returns>
        int SendTo(byte[] buffer, string remoteIP, int remotePort);

        /// <summary>
        /// Receive data
        /// </summary>
        /// <param name="buffer">Buffer to receive data.</param>
        /// <param name="remoteIp">Sender IP address string.</param>
        /// <param name="remotePort">Sender port number.</param>
        /// <returns>The number of bytes received.</returns>
        int ReceiveFrom(byte[] buffer, ref string remoteIp, ref int remotePort);

        /// <summary>
        /// Set socket option
        /// </summary>
        /// <param name="optionLevel">Socket option level</param>
        /// <param name="optionName">Socket option name</param>
        /// <param name="optionValue">Socket option value</param>
        void SetSocketOption(BrSocketOptionLevel optionLevel, BrSocketOptionName optionName, object optionValue);

        /// <summary>
        /// Set socket option
        /// </summary>
        /// <param name="optionLevel">Socket option level</param>
        /// <param name="optionName">Socket option name</param>
        /// <param name="optionValue">Socket option value</param>
        void SetSocketOption(BrSocketOptionLevel optionLevel, BrSocketOptionName optionName, int optionValue);

        /// <summary>
        /// Set socket option
        /// </summary>
        /// <param name="optionLevel">Socket option level</param>
        /// <param name="optionName">Socket option name</param>
        /// <param name="optionValue">Socket option value</param>
        void SetSocketOption(BrSocketOptionLevel optionLevel, BrSocketOptionName optionName, byte[] optionValue);

        /// <summary>
        /// Set socket option
        /// </summary>
        /// <param name="optionLevel">Socket option level</param>
        /// <param name="optionName">Socket option name</param>
        /// <param name="optionValue">Socket option value</param>
        void SetSocketOption(BrSocketOptionLevel optionLevel, BrSocketOptionName optionName, bool optionValue);
    }
}
