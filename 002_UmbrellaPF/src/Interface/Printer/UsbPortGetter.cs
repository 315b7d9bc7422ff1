/*
 * Wraps port names of the form USB plus three digits as USB ports, and returns null for anything
 * else.
 */
using System.Text.RegularExpressions;

namespace Umbrella.PF.Interface.Printer
{
    public static class UsbPortGetter
    {
        public static IPort? Get(string? portName)
        {
            if (portName == null)
            {
                return null;
            }
            
            // The length check anchors the unanchored pattern: USB001 passes, while USB0012 and
            // XUSB001 fail.
            if (!Regex.IsMatch(portName, @"USB\d{3}") || 
                portName.Length != 6)
            {
                return null;
            }

            return new USBPort(portName);
        }
    }
}
