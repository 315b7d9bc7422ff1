/*
 * Holds the deploy settings a caller picks: flags to skip validation, skip verification and avoid
 * a reboot, a wait time in milliseconds, IPv6 use, the communication port, and nested options that
 * steer setting-file conversion. Defaults are all flags off, 5000 ms, Any port and Any format.
 */
using System.IO;

namespace Umbrella.PF.BusinessLogic.Deploy
{
    public class DeployOptions
    {
        public bool SkipValidate { get; set; } = false;
        public bool SkipVerify { get; set; } = false;
        public long WaitMsec { get; set; } = 5000L;
        public bool NoReboot { get; set; } = false;
        public bool UseIpv6 { get; set; } = false;
        public CommunicationPort Port { get; set; } = CommunicationPort.Any;
        public ConvertSettingOptions ConvertOptions { get; set; } = new ConvertSettingOptions();

        public class ConvertSettingOptions
        {
            public FileInfo Schema { get; set; }
            public FileInfo PjlTable { get; set; }
            public FileInfo EnumTable { get; set; }
            public SettingFormat Format { get; set; } = SettingFormat.Any;
            public bool IgnorePjlConvertError { get; set; } = false;

            /// <summary>
            /// Json and Kmjson share Native's value, so any switch that handles Native also handles
            /// both.
            /// </summary>
            public enum SettingFormat
            {
                Any,
                Native,
                Pjl,
                // 004 (Json) and 007 (Kmjson) ask for the JSON setting file: the native format
                Json = Native,
                Kmjson = Native
            }
        }

        public enum CommunicationPort
        {
            Any,
            Https,
            Http,
        }
    }
}
