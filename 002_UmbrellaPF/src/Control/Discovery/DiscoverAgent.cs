/*
 * Finds network devices through agent hosts over TCP and feeds them into device-info collection.
 * For each agent, Discover sends a version handshake and may upload the local data file. After a
 * configurable wait, ListGet opens a new connection, asks how many records the agent has and
 * parses each one into a DeviceData with IP, MAC and maker. Both search methods run the agents in
 * parallel and stamp each found device as a connected network device. They then pass the devices
 * to GetDeviceInfo, either one device at a time with a callback or all at once as a returned list.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Snmp;

#endregion

namespace Umbrella.PF.Control.Discovery
{
    public class DiscoverAgent : DiscoverNetwork
    {
        #region Constants

        private const string BrotherSubOid = "1.3.6.1.4.1.2435.2.3.9.1";
        private const int AgentDataId = 153;
        private const string DataFile = "Agentoid.dat";
        private const string Version = "<Version>";
        private const string DiscoverNum = "<Discover Number>";

        #endregion

        #region Properties

        public int TimeOut { get; set; } = 3;

        public int AgentPort { get; set; } = 11561;

        #endregion

        #region Constructor

        public DiscoverAgent()
        {
        }

        public DiscoverAgent(int timeout, int agentPort)
        {
            TimeOut = timeout;
            AgentPort = agentPort;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reopens the data file on each call and returns the line that follows the first line
        /// equal to item. Returns null when no line matches, or when the match is the last line.
        /// </summary>
        private static string ReadDataItem(string item)
        {
            using (var dataReader = new StreamReader(DataFile))
            {
                while (dataReader.Peek() > -1)
                {
                    if (dataReader.ReadLine() != item)
                    {
                        continue;
                    }

                    return dataReader.ReadLine();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns deviceCount as the number of devices passed to callbackAction. ret stays 0 here.
        /// </summary>
        public async Task<(int ret, int deviceCount)> SearchSolvaDexAsync(
            Action<DeviceData> callbackAction,
            IEnumerable<string> agentList,
            SnmpConfig cfg,
            CancellationToken token)
        {
            var ret = 0;
            var deviceCount = 0;
            var waitTime = 15;
            // The wait defaults to 15 seconds; a readable discover-number entry sets it to three
            // times that number, so an entry of 4 gives 12 seconds.
            var strWaitTime = ReadDataItem(DiscoverNum);
            if (strWaitTime != null && int.TryParse(strWaitTime, out var tmpWaitTime))
            {
                waitTime = tmpWaitTime * 3;
            }

            // Search Agent
            var tasks = agentList.Select(
                    agent => Task.Run(
                        () =>
                        {
                            token.ThrowIfCancellationRequested();
                            if (Discover(agent, AgentPort, token) != 0)
                            {
                                return null;
                            }

                            // Gives the agent time to finish its own discovery before its list is
                            // read; a cancelled token ends the wait early.
                            token.WaitHandle.WaitOne(waitTime * 1000);
                            token.ThrowIfCancellationRequested();
                            return ListGet(agent, AgentPort);
                        }))
                .ToArray();

            // Every agent task must finish before any device is processed, because t.Result is
            // read right after.
            await Task.WhenAll(tasks).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();

            var devs = tasks.Select(t => t.Result)
                .Where(l => l != null)
                .SelectMany(l => l)
                .Select(dev =>
                {
                    dev.Connected = true;
                    dev.CommunicationType = CommunicationType.Network;
                    dev.AddDeviceDate = DateTime.Now;
                    dev.InitialDiscoveryDate = DateTime.Now;
                    dev.LastUpdateDate = DateTime.Now;
                    return dev;
                })
                .ToList();

            foreach (var device in devs)
            {
                // Devices are handled one after another, so deviceCount, which the local function
                // captures, is only changed by one device at a time.
                await GetDeviceAndRegister(device).ConfigureAwait(false);
            }

            return (ret, deviceCount);

            async Task GetDeviceAndRegister(DeviceData device)
            {
                token.ThrowIfCancellationRequested();

                // Wraps the single device in its own one-entry dictionary so GetDeviceInfo works
                // on this device alone.
                var devices = new Dictionary<string, DeviceData>
                {
                    [device.Ip] = device
                };

                var ipList = devices.Keys.ToList();
                await GetDeviceInfo(
                        devices,
                        ipList,
                        token,
                        cfg,
                        connectionMax: 1_000)
                    .ConfigureAwait(false);

                token.ThrowIfCancellationRequested();

                // The callback runs and the count goes up only if the device's IP key is still in
                // the dictionary after GetDeviceInfo.
                if (!devices.ContainsKey(device.Ip))
                {
                    return;
                }

                callbackAction(device);
                deviceCount++;
            }
        }

        /// <summary>
        /// Blocking variant that collects every device first, then runs GetDeviceInfo once over all
        /// of them with the caller's connectionMax and useConnectedIp.
        /// </summary>
        public async Task<Tuple<int, List<DeviceData>>>
            SearchSolvaDex(
                IEnumerable<string> agentList,
                SnmpConfig cfg,
                CancellationToken token,
                int connectionMax = 1_000,
                bool useConnectedIp = false)
        {
            var ret = 0;

            var devs = new Dictionary<string, DeviceData>();
            var waitTime = 15;
            var strWaitTime = ReadDataItem(DiscoverNum);
            if (strWaitTime != null)
            {
                if (int.TryParse(strWaitTime, out var tmpWaitTime))
                {
                    waitTime = tmpWaitTime * 3;
                }
            }

            var tmpdevlist = new List<DeviceData>();
            // Task.WaitAll blocks the calling thread until every agent has been handled. ListGet
            // returns an empty list on failure, so AddRange always gets a list.
            Task.WaitAll(agentList.Select(
                    agent => Task.Run(
                        () =>
                        {
                            if (Discover(agent, AgentPort, token) != 0)
                            {
                                return;
                            }

                            token.WaitHandle.WaitOne(waitTime * 1000);
                            var found = ListGet(agent, AgentPort);
                            // Agents finish in parallel, so adds to the shared list are serialized
                            // by this lock.
                            lock (tmpdevlist)
                            {
                                tmpdevlist.AddRange(found);
                            }
                        }))
                .ToArray());
            token.ThrowIfCancellationRequested();

            foreach (var dev in tmpdevlist)
            {
                if (dev == null)
                {
                    continue;
                }

                dev.Connected = true;
                dev.CommunicationType = CommunicationType.Network;
                dev.AddDeviceDate = DateTime.Now;
                dev.InitialDiscoveryDate = DateTime.Now;
                dev.LastUpdateDate = DateTime.Now;
                // Keyed by IP, so when two agents report the same IP, the later entry in
                // tmpdevlist replaces the earlier one.
                devs[dev.Ip] = dev;
            }

            var ipList = devs.Keys.ToList();
            await GetDeviceInfo(devs, ipList, token, cfg, connectionMax, useConnectedIp)
                .ConfigureAwait(false);
            token.ThrowIfCancellationRequested();

            return new Tuple<int, List<DeviceData>>(ret, devs.Values.ToList());
        }

        /// <summary>
        /// Returns -1 on a failed handshake or any exception. It returns 0 after a full upload, and
        /// also when the agent's reply byte is not 1, so the file is then not sent.
        /// </summary>
        private int Discover(string ip, int port, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            var bufSend = new byte[2];
            // The request is two bytes: 2 and the version number read from the data file. The
            // version must parse as a byte from 0 to 255.
            bufSend[0] = 2;
            var version = ReadDataItem(Version);

            if (version == null)
            {
                return -1;
            }

            if (!byte.TryParse(version, out var verbyte))
            {
                return -1;
            }

            bufSend[1] = verbyte;
            TcpClient tcpClient = null;
            NetworkStream networkStream = null;
            FileStream fileStream = null;

            try
            {
                tcpClient = new TcpClient(ip, port);
                networkStream = tcpClient.GetStream();
                DataSend(networkStream, bufSend);

                token.ThrowIfCancellationRequested();

                var var = DataRevOnce(networkStream);
                if (var == null)
                {
                    return -1;
                }

                // Only a reply starting with 1 goes on to the file upload.
                if (var[0] != 1)
                {
                    return 0;
                }

                var fileInfo = new FileInfo(DataFile);
                // Reversing the BitConverter bytes sends the length high byte first on a
                // little-endian machine; a 300-byte file goes out as 00 00 01 2C.
                var fileLenArray = BitConverter.GetBytes((int)fileInfo.Length).AsEnumerable().Reverse().ToArray();

                token.ThrowIfCancellationRequested();

                DataSend(networkStream, fileLenArray);

                token.ThrowIfCancellationRequested();

                // The whole file is read into one buffer and written in one call, right after its
                // length.
                fileStream = new FileStream(DataFile, FileMode.Open, FileAccess.Read);
                var buf = new byte[fileStream.Length];
                fileStream.Read(buf, 0, buf.Length);
                networkStream.Write(buf, 0, buf.Length);
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                tcpClient?.Close();

                if (networkStream != null)
                {
                    networkStream.Close();
                }

                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return 0;
        }

        /// <summary>
        /// TimeOut is in seconds, so both timeouts are set in milliseconds before each write.
        /// </summary>
        private void DataSend(NetworkStream ns, byte[] buf)
        {
            ns.ReadTimeout = TimeOut * 1000;
            ns.WriteTimeout = TimeOut * 1000;
            ns.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Makes one read of up to 256 bytes and returns the whole 256-byte buffer. Bytes past what
        /// was received stay zero.
        /// </summary>
        private byte[] DataRevOnce(NetworkStream ns)
        {
            ns.ReadTimeout = TimeOut * 1000;
            ns.WriteTimeout = TimeOut * 1000;
            var dd = new MemoryStream();
            var recvBuf = new byte[256];
            var size = ns.Read(recvBuf, 0, recvBuf.Length);
            dd.Write(recvBuf, 0, size);
            dd.Close();
            return recvBuf;
        }

        /// <summary>
        /// Record layout: byte 0 is the record id, bytes 5 to 8 the IPv4 address, and bytes 12 to
        /// 15 a big-endian sub-OID length. The sub-OID starts at byte 16, with a big-endian
        /// hardware-address length at 18+len to 21+len, then the address.
        /// </summary>
        private DeviceData DeviceDataAnalyze(byte[] buf)
        {
            if (buf == null || buf.Length < 22)
            {
                return null;
            }

            if (buf[0] != AgentDataId)
            {
                return null;
            }

            var retdata = new DeviceData();

            var ip = buf[5] + "." + buf[6] + "." + buf[7] + "." + buf[8];
            retdata.Ip = ip;
            uint subOidLen = (uint)buf[12] << 24;
            subOidLen += (uint)buf[13] << 16;
            subOidLen += (uint)buf[14] << 8;
            subOidLen += (uint)buf[15];

            // With the 256-byte buffer from DataRevOnce, this lets a sub-OID be up to 234 bytes
            // long.
            if (subOidLen > buf.Length - 22)
            {
                return null;
            }

            var subOidByte = new byte[subOidLen];
            Buffer.BlockCopy(buf, 16, subOidByte, 0, (int)subOidLen);
            var subOid = Encoding.ASCII.GetString(subOidByte);
            // The maker is set only on an exact match; otherwise DeviceMaker keeps its default.
            if (BrotherSubOid == subOid)
            {
                retdata.DeviceMaker = DeviceMaker.Brother;
            }

            var ofs = (int)subOidLen;
            // For a 24-byte sub-OID, ofs is 24, so the length is read from bytes 42 to 45 and the
            // MAC from bytes 46 to 51.
            var hwaddrTypeLen = (uint)buf[18 + ofs] << 24;
            hwaddrTypeLen += (uint)buf[19 + ofs] << 16;
            hwaddrTypeLen += (uint)buf[20 + ofs] << 8;
            hwaddrTypeLen += buf[21 + ofs];
            if (hwaddrTypeLen != 6)
            {
                return null;
            }

            if (22 + ofs + (int)hwaddrTypeLen > buf.Length)
            {
                return null;
            }

            // Formats the six bytes as hyphen-separated hex pairs, such as 00-1A-2B-3C-4D-5E.
            var macAddr = BitConverter.ToString(buf, 22 + ofs, (int)hwaddrTypeLen);
            retdata.MacAddress = macAddr;

            return retdata;
        }

        /// <summary>
        /// Reads exactly nListMaxSize records and drops those that fail to parse.
        /// </summary>
        private void AddDeviceAddress(NetworkStream ns, int nListMaxSize, ref List<DeviceData> list)
        {
            int i;
            var sendbuf = new byte[1];
            sendbuf[0] = 0;
            for (i = 0; i < nListMaxSize; i++)
            {
                var buf = DataRevOnce(ns);
                var dev = DeviceDataAnalyze(buf);
                if (dev != null)
                {
                    list.Add(dev);
                }

                // Each record is acknowledged with a single zero byte, whether or not it parsed,
                // before the next one is read.
                DataSend(ns, sendbuf);
            }
        }

        /// <summary>
        /// Sends the list request (4, 0) and reads the record count big-endian from reply bytes 1
        /// to 4; bytes 0, 0, 0, 3 give 3. A reply whose first byte is 0 gives a count of 0.
        /// </summary>
        private int AgentSend(NetworkStream ns)
        {
            var buf = new byte[2];
            buf[0] = 4;
            buf[1] = 0;

            DataSend(ns, buf);
            var ret = DataRevOnce(ns);

            if (ret[0] == 0 || ret.Length < 5)
            {
                return 0;
            }

            var retNum = (ret[1] << 24) + (ret[2] << 16) + (ret[3] << 8) + ret[4];
            return retNum;
        }

        /// <summary>
        /// Opens a new connection of its own, separate from the Discover handshake.
        /// </summary>
        private List<DeviceData> ListGet(string ip, int port)
        {
            var deviceList = new List<DeviceData>();

            try
            {
                using (var tcpClient = new TcpClient(ip, port))
                {
                    var networkStream = tcpClient.GetStream();
                    var devMax = AgentSend(networkStream);
                    AddDeviceAddress(networkStream, devMax, ref deviceList);
                }
            }
            catch (Exception)
            {
                // Any socket or read error discards the devices already parsed and returns an
                // empty list, never null.
                return new List<DeviceData>();
            }

            return deviceList;
        }

        #endregion
    }
}
