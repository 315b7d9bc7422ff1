using System;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Common.DeviceControl;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.IO
{
    /// <summary>
    /// Socket interface.
    /// </summary>
    public interface IBrSocket : IDisposable
    {
        /// <summary>
        /// Connects to remote host.
        /// </summary>
        /// <param name="hostName">Remote hostname, IP address.</param>
        /// <param name="port">Remote port.</param>
        void Connect(string hostName, int port);

        /// <summary>
        /// Send data to remote host.
        /// </summary>
        /// <param name="buffer">A byte array containing the data to send.</param>
        /// <param name="offset">Sending start reference position.</param>
        /// <param name="count">Amount of data to send.</param>
        /// <returns>Sending amount of data.</returns>
        int Send(byte[] buffer, int offset, int count);

        /// <summary>
        /// Receives incoming data.
        /// </summary>
        /// <param name="buffer">A byte array to use for receive data storage.</param>
        /// <param name="byteOffset">Receiving start reference position.</param>
        /// <param name="byteCount">Amount of data to receive.</param>
        /// <returns>Receiving amount of data.</returns>
        int Receive(byte[] buffer, int byteOffset, int byteCount);

        /// <summary>
        /// Closes the socket.
        /// </summary>
        void Close();

        /// <summary>
        /// Shuts down the send/receive of the socket.
        /// </summary>
        /// <param name="connection">Connection direction.</param>
        void Shutdown(BrConnectionDirection connection);

        /// <summary>
        /// Sets socket timeout.
        /// </summary>
        /// <param name="milisec">Timeout time in milliseconds.</param>
        /// <param name="connection">Connection direction.</param>
        void SetTimeout(int milisec, BrConnectionDirection connection);
    }
}
