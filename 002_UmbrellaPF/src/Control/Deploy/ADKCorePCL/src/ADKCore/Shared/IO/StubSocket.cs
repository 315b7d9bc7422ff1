/*
 * Stands in for a network socket in record and replay tests. Sends are appended to numbered files
 * "Send_N.created" in SendDataCacheDir, or to the DeviceReceivedData stream when no directory is
 * set. Receives are served from "Receive_N.basedata" in ReceiveDataSetDir. N is the number of send
 * batches so far, and a batch ends whenever the direction switches. For example, Send, Send,
 * Receive, Receive, Send, Receive writes both sends to Send_1, reads both receives from Receive_1,
 * then writes Send_2 and reads Receive_2. The configuration and replay streams are static, so
 * every instance shares them, and they must be set before the first call. StubSocketFactory hands
 * out a BrStubSocket for any protocol.
 */
using System;
using System.IO;
using System.Text;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Common.DeviceControl;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.IO
{
    internal class StubSocket
    {

        /// Sends datas from DUT to "SendDataCacheDir" folder.
        /// The stream that "Send" method receives is stored in order("Send_1.created","Send_2.created",..) in the "SendDataCacheDir" folder.

        /// Reflects datas in "ReceiveDataSetDir" folder when this class inject "Receive" method.
        /// When this class receives inject of "Receive" method first, this class open "Receive_1.basedata" assumed is the first receive data.
        public class BrStubSocket : IBrSocket
        {
            public static IBrDirectoryInfo SendDataCacheDir = null;//target dir to put Send_xx.data.
            public static IBrDirectoryInfo ReceiveDataSetDir = null; //root dir of Receive_xx.source
            public static bool NeedCheckingConnection = true; //connection cmd
            /// <summary>
            /// Gets the sent bytes when SendDataCacheDir is null, so it must be set in that mode
            /// before the first Send.
            /// </summary>
            public static Stream DeviceReceivedData = null;

            /// <summary>
            /// Send batch counter that names both file series. If no send directory is set, it
            /// stays 0 and receives open "Receive_0.basedata".
            /// </summary>
            private int _dataCount = 0;
            /// <summary>
            /// Starts as Send, but _currentSendFile is null at first, so the first Send still opens
            /// Send_1.
            /// </summary>
            private SocketRecorder.SocketDirection _direction = SocketRecorder.SocketDirection.Send;
            private IBrFileInfo _currentSendFile = null;
            /// <summary>
            /// Set by either Connect overload and cleared by the next Receive, which then answers
            /// the connection check instead of reading data.
            /// </summary>
            private bool _connectingStart = false;

            /// <summary>
            /// The replay stream currently being read. It is static, so all instances share one
            /// read position.
            /// </summary>
            public static Stream DeviceSentData = null;

            public void Connect(string hostName, int port)
            {
                _connectingStart = true;
            }

            public void Connect(byte[] ipAddress, int port)
            {
                _connectingStart = true;
            }

            public int Send(byte[] buffer, int offset, int count)
            {
                if (SendDataCacheDir != null)
                {
                    // A new batch file starts on the first Send ever or the first Send after a
                    // Receive. The counter is raised first, so the files start at Send_1.
                    if (_direction != SocketRecorder.SocketDirection.Send || _currentSendFile == null)
                    {
                        _dataCount++; _direction = SocketRecorder.SocketDirection.Send;
                        _currentSendFile = SendDataCacheDir.CreateNewFile("Send_" + _dataCount.ToString() + ".created");
                    }
                    // The file is reopened on every Send and, when not empty, positioned at its
                    // end, so the calls in one batch append in order.
                    using (Stream stream = _currentSendFile.Open(BrFileMode.Open))
                    {
                        if (stream.Length != 0)
                        {
                            stream.Seek(0, SeekOrigin.End);
                        }
                        stream.Write(buffer, offset, count);
                    }
                }
                // SendDataCacheDir is null during receiving or replay.
                if (SendDataCacheDir == null)
                {
                    DeviceReceivedData.Write(buffer, offset, count);
                }
                // Always reports the full count as sent.
                return count;
            }

            public int Receive(byte[] buffer, int byteOffset, int byteCount)
            {
                // Answers once per Connect with the three UTF-8 bytes of "+OK" instead of replayed
                // data. This happens only while NeedCheckingConnection is true.
                if (_connectingStart == true && NeedCheckingConnection == true)
                {
                    _connectingStart = false;
                    /// for testing connection
                    string message = "+OK";
                    int receivedsize = Encoding.UTF8.GetBytes(message, 0, message.Length, buffer, byteOffset);
                    return receivedsize;
                }
                // Opens the replay file for the current batch on the first Receive after a Send,
                // or when no stream is open yet. With ReceiveDataSetDir null, it reads from
                // whatever DeviceSentData already holds.
                if (ReceiveDataSetDir != null && (_direction != SocketRecorder.SocketDirection.Receive || DeviceSentData == null))
                {
                    _direction = SocketRecorder.SocketDirection.Receive;
                    var receiveFile = ReceiveDataSetDir.GetFile("Receive_" + _dataCount.ToString() + ".basedata");
                    // The file is opened on the first Receive after a Send, and later Receives
                    // continue from where the last one stopped. The previous stream is disposed.
                    DeviceSentData?.Dispose();
                    DeviceSentData = receiveFile.Open(BrFileMode.Open);
                }
                // Returns fewer bytes near the end of the file and 0 once the file is used up.
                return DeviceSentData.Read(buffer, byteOffset, byteCount);
            }

            /// <summary>
            /// Same as the offset overload, but fills from index 0 up to the whole buffer length.
            /// </summary>
            public int Receive(byte[] buffer)
            {
                if (_connectingStart == true && NeedCheckingConnection == true)
                {
                    _connectingStart = false;
                    /// for testing connection
                    string message = "+OK";
                    int receivedsize = Encoding.UTF8.GetBytes(message, 0, message.Length, buffer, 0);
                    return receivedsize;
                }
                if (ReceiveDataSetDir != null && (_direction != SocketRecorder.SocketDirection.Receive || DeviceSentData == null))
                {
                    _direction = SocketRecorder.SocketDirection.Receive;
                    var receiveFile = ReceiveDataSetDir.GetFile("Receive_" + _dataCount.ToString() + ".basedata");
                    DeviceSentData?.Dispose();
                    DeviceSentData = receiveFile.Open(BrFileMode.Open);
                }
                return DeviceSentData.Read(buffer, 0, buffer.Length);
            }

            /// <summary>
            /// Close, Shutdown and SetTimeout do nothing, so timeouts never fire on replayed data.
            /// </summary>
            public void Close()
            {
            }

            public void Shutdown(BrConnectionDirection connection)
            {
            }

            public void SetTimeout(int milisec, BrConnectionDirection connection)
            {
            }

            /// <summary>
            /// Disposes the shared static stream, which also ends replay for any other instance
            /// still reading it.
            /// </summary>
            public void Dispose()
            {
                DeviceSentData?.Dispose();
            }
        }

        /// <summary>
        /// Only CreateSocket returns a working object. The TCP and UDP client methods throw
        /// NotImplementedException, and the DNS and UDP socket methods return null.
        /// </summary>
        public class StubSocketFactory : IBrNetworkClientFactory
        {
            public BrTcpClient CreateTcpClient(string hostName, int port)
            {
                throw new NotImplementedException();
            }

            public BrUdpClient CreateUdpClient(string hostName, int port)
            {
                throw new NotImplementedException();
            }

            public IBrSocket CreateSocket(BrProtocolType protocol)
            {
                return new BrStubSocket();
            }

            public BrDns CreateDns()
            {
                return null;
            }

            public IBrUdpSocket CreateUdpSocket(BrAddressFamily addressFamily, BrSocketType socketType, BrProtocolType protocolType)
            {
                return null;
            }

        }

        /// <summary>
        /// Every override throws NotImplementedException.
        /// </summary>
        public class BrStubTcp : BrTcpClient
        {
            internal BrStubTcp(string hostName, int port) : base(hostName, port)
            {
            }

            public override bool Connect()
            {
                throw new NotImplementedException();
            }

            public override Stream GetStream()
            {
                throw new NotImplementedException();
            }

            public override void Close()
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Send throws NotImplementedException.
        /// </summary>
        public class BrStubUdp : BrUdpClient
        {
            internal BrStubUdp(string hostName, int port) : base(hostName, port)
            {
            }

            internal override int Send(byte[] dgram, int bytes)
            {
                throw new NotImplementedException();
            }
        }

    }
}
