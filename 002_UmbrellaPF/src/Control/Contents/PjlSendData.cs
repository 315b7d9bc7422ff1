using System.Linq;
using System.Text;

namespace Umbrella.PF.Control.Contents
{
    /// <summary>
    /// Ready-made PJL jobs sent to devices: each is wrapped in the universal exit language
    /// (UEL) and "@PJL" lines, with the commands PjlIdContents names.
    /// </summary>
    public static class PjlSendData
    {
        /// <summary>UEL and the "@PJL " that starts a PJL command line.</summary>
        public static readonly byte[] PjlPrefix = Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\r\n@PJL ");

        /// <summary>End of the command line and the closing UEL.</summary>
        public static readonly byte[] PjlSuffix = Encoding.ASCII.GetBytes("\r\n\u001B%-12345X");

        public static readonly byte[] PjlStatus = Job("INFO STATUS");
        public static readonly byte[] PjlNotifyBrDevStatus = Job("INFO BRDEVSTATUS");
        public static readonly byte[] PjlSerialNumPrn = Job("DINQUIRE SERIALNUMPRN");
        public static readonly byte[] PjlModelInfo = Job("INFO ID");
        public static readonly byte[] PjlBrModelCode = Job("DINQUIRE BRMODELCODE");
        public static readonly byte[] PjlBrInfoMaintenance = Job("INFO BRMAINTENANCE");
        public static readonly byte[] PjlInfoBrFirmware = Job("INFO BRFIRMWARE");
        public static readonly byte[] PjlGetChallengeKey = Job("DINQUIRE CHALLENGE");
        public static readonly byte[] PjlGetActivationEnable = Job("DINQUIRE LSACTIVATIONENABLE");
        public static readonly byte[] PjlGetSsw = Job("INFO ALLSSW");

        /// <summary>Asks the device to restart.</summary>
        public static readonly byte[] PjlSetReboot = Job("RESET");

        private static byte[] Job(string command)
        {
            return PjlPrefix.Concat(Encoding.ASCII.GetBytes(command)).Concat(PjlSuffix).ToArray();
        }
    }
}
