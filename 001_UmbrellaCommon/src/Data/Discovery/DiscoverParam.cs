using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Umbrella.Common.Data.ConfigurationControl;

namespace Umbrella.Common.Data.Discovery
{
    /// <summary>
    /// IpRange
    /// </summary>
    public class IpRange
    {
        /// <summary>Start IP address. (ex. "192.168.0.1") </summary>
        public string Start { get; }

        /// <summary>End IP address. (ex. "192.168.0.255") </summary>
        public string End { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="start">Start IP address. (ex. "192.168.0.1") </param>
        /// <param name="end">End IP address. (ex. "192.168.0.255") </param>
        public IpRange(string start, string end)
        {
            // Values are stored as given; no parsing or ordering check happens here, so Start may
            // be greater than End or not an address at all.
            Start = start;
            // Callers must validate the pair, since a malformed range is only found when discovery
            // uses it.
            End = end;
        }
    }

    /// <summary>
    /// DiscoverParam
    /// </summary>
    /// <typeparam name="T">Type of progress report value</typeparam>
    public class DiscoverParam<T>
    {
        /// <summary>Broadcast search. (ex."192.168.0.255") </summary>
        public List<string> Broadcast { get; set; } = new List<string>();

        /// <summary>Unicast search. (ex."10.32.0.1") </summary>
        public List<string> Unicast { get; set; } = new List<string>();

        /// <summary>Range search. </summary>
        public List<IpRange> IpRange { get; set; } = new List<IpRange>();

        /// <summary>Interface for receiving progress reports and an instance may be constructed by using a System.Progress object. </summary>
        public IProgress<T> Progress { get; set; }

        /// <summary>Interface for receiving cancellation notifications and an instance is obtained by using a System.Threading.CancellationTokenSource object. </summary>
        public CancellationToken Cancel { get; set; }

        /// <summary>Enable broadcast search. </summary>
        public bool EnableBroadcast { get; set; } = true;

        /// <summary>Enable unicast search. </summary>
        public bool EnableUnicast { get; set; }

        /// <summary>Enable agent search. </summary>
        public bool EnableAgent { get; set; }

        /// <summary>Enable usb connection check test. </summary>
        public bool EnableUsb { get; set; } = true;

        /// <summary>Force machine to identify connection by IP address.</summary>
        public bool UseConnectionIp { get; set; }

        /// <summary>Maximum number of connections. (range 1 - ) </summary>
        public int ConnectionMax { get; set; } = 1500;

        /// <summary>Agent IP address. </summary>
        public List<string> Agent { get; set; } = new List<string>();

        /// <summary>Port number to connect to agent. (range 1-65535) </summary>
        public int AgentPort { get; set; } = 11561;

        /// <summary>Proxy server setting. </summary>
        public IWebProxy Proxy { get; set; }

        /// <summary>For discovery timeout. (ex. if this param is "3", timeout is 3 seconds.) </summary>
        public int Timeout { get; set; } = 3;

        /// <summary>
        /// ConfigurationControl.ConfigurationSectionAzureProfileの配列
        /// </summary>
        public List<ConfigurationSectionAzureProfile> AzureProfileList { get; set; }

        /// <summary>
        /// アクションモード
        /// </summary>
        public ModeFilter AzureMode { get; set; }
    }
}
