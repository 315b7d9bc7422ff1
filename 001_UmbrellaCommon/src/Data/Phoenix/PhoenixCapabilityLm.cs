/*
 * Same parsing scheme as PhoenixCapability, reduced to two capabilities: Command is key 1 and
 * UserData is key 2, each with its own 0/1/2 status enum. Absent entries, unparsable values and
 * unknown keys leave a property at Unsupported, as does a null result from the parser.
 */
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;

namespace Umbrella.Common.Data.Phoenix
{
    [Serializable]
    public class PhoenixCapabilityLm
    {
        public enum CapabilityStatus
        {
            Unsupported = 0,
            Enabled = 1,
            Disabled = 2
        }

        private enum CapabilityType
        {
            Command = 1,
            UserData
        }

        public PhoenixCapabilityLm.CapabilityStatus Command { get; set; }

        public PhoenixCapabilityLm.CapabilityStatus UserData { get; set; }

        public PhoenixCapabilityLm()
        {
        }
        public PhoenixCapabilityLm(string hexstring)
        {
            var dict = LogMibParser.ConvLikeReplaceCount(hexstring);

            if (dict == null)
            {
                return;
            }

            foreach (KeyValuePair<int, string> dictValue in dict)
            {
                if (!int.TryParse(dictValue.Value, out var intvalue))
                {
                    continue;
                }

                // Keys other than 1 and 2 reach the default case and are ignored; an integer value
                // outside 0 to 2 is cast through unchanged as an undefined status.
                switch ((CapabilityType)dictValue.Key)
                {
                    case CapabilityType.Command:
                        {
                            this.Command = (PhoenixCapabilityLm.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.UserData:
                        {
                            this.UserData = (PhoenixCapabilityLm.CapabilityStatus)intvalue;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }
}
