/*
 * Probes remote agents over TCP and reports each as up or down. SingleStatusCheck first tests a
 * connection bounded by TimeOut seconds, then opens a second one, sends a fixed two-byte request
 * with 100 ms timeouts and calls the agent up when the ASCII reply begins with OK.
 * CheckSolvaDexStatus runs the checks in parallel and blocks for a dictionary, while
 * CheckSolvaDexStatusCallbackAsync reports each result through a callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util
{
    public class ConnectSolvaDex
    {
        public ConnectSolvaDex(int timeOut)
        {
            TimeOut = timeOut;
        }

        /// <summary>
        /// In seconds: used directly for the connect wait and multiplied by 1000 for stream
        /// timeouts in DataSendRev.
        /// </summary>
        public int TimeOut { get; set; }

        public Dictionary<string, bool> CheckSolvaDexStatus(IEnumerable<string> agentList, int port)
        {
            var agentsStatus = new ConcurrentDictionary<string, bool>();

            // Blocks until every probe ends; for a duplicated address TryAdd keeps whichever
            // result lands first.
            Task.WaitAll(agentList.Select(agent => Task.Run(() => agentsStatus.TryAdd(agent, SingleStatusCheck(agent, port)))).ToArray());

            return agentsStatus.ToDictionary(entry => entry.Key,
                                             entry => entry.Value);
        }

        /// <summary>
        /// The callback may run on several thread-pool threads at once. Cancellation is checked
        /// only before an agent's probe starts, cancelled agents are reported as false, and the
        /// method returns true in every case.
        /// </summary>
        public async Task<bool> CheckSolvaDexStatusCallbackAsync(Action<(string ip, bool status)> callbackAction, IEnumerable<string> agentList, int port, CancellationToken? cancelToken = default)
        {
            await Task.WhenAll(agentList.Select(agent => Task.Run(async () =>
            {
                await Task.Delay(1).ConfigureAwait(false);
                if (cancelToken?.IsCancellationRequested == true)
                {
                    // Cancelled
                    callbackAction.Invoke((agent, false));
                    return;
                }

                // Get value
                bool result = SingleStatusCheck(agent, port);

                // Report result
                callbackAction.Invoke((agent, result));
            }))).ConfigureAwait(false);

            return true;
        }

        public bool SingleStatusCheck(string ip, int port)
        {
            var buf = new[] { (byte)5, (byte)0 };

            if (!IsTcpConnectable(ip, port))
            {
                return false;
            }

            var agentRet = DataSendRev(ip, port, buf, 100);
            if (agentRet == null)
            {
                return false;
            }
            // A reply starting with OK gives true, while one with OK later or an empty one gives
            // false.
            return Encoding.ASCII.GetString(agentRet).IndexOf("OK", StringComparison.Ordinal) == 0;
        }

        internal bool IsTcpConnectable(string ip, int port)
        {
            using (TcpClient tcpClient = new TcpClient())
            {
                try
                {
                    var result = tcpClient.BeginConnect(ip, port, null, null);
                    // If the connect fails before the wait ends, the handle is still signalled and
                    // EndConnect throws, which the catch turns into false with the timeout log.
                    bool success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(TimeOut));
                    if (success)
                    {
                        Logger.Inform(LogCategory.Discover, $"SolvaDex: {ip}: connected.");
                        tcpClient.EndConnect(result);
                        return true;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            Logger.Inform(LogCategory.Discover, $"SolvaDex: {ip}: connection timeout.");
            return false;
        }

        private byte[] DataSendRev(string ip, int agentPort, byte[] buf, int timeout = -1)
        {
            TcpClient tc = null;
            byte[] byteArrayRet;
            try
            {
                // This constructor connects synchronously, so this connect is not bounded by
                // TimeOut.
                tc = new TcpClient(ip, agentPort);
                NetworkStream nw = tc.GetStream();

                // -1 means TimeOut in seconds; any other value is milliseconds, such as the 100
                // passed by SingleStatusCheck.
                if (timeout == -1)
                {
                    nw.ReadTimeout = TimeOut * 1000;
                    nw.WriteTimeout = TimeOut * 1000;
                }
                else
                {
                    nw.ReadTimeout = timeout;
                    nw.WriteTimeout = timeout;
                }

                nw.Write(buf, 0, buf.Length);

                MemoryStream ms = new MemoryStream();
                byte[] tempBuf = new byte[256];

                // Reads 256-byte chunks until the peer closes or no more data is waiting; a read
                // timeout throws and the method returns null.
                do
                {
                    int readSize = nw.Read(tempBuf, 0, tempBuf.Length);
                    if (readSize == 0)
                    {
                        break;
                    }
                    ms.Write(tempBuf, 0, readSize);
                } while (nw.DataAvailable);

                byteArrayRet = ms.GetBuffer();

                ms.Close();
                nw.Close();
            }
            catch (Exception)
            {
                // connect error
                return null;
            }
            finally
            {
                tc?.Close();
            }

            return byteArrayRet;
        }
    }
}
