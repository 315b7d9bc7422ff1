/*
 * Port of type Usb whose destination is its own name.
 */
namespace Umbrella.PF.Interface.Printer
{
    public class USBPort : CommonPort
    {
        public USBPort(string portName) 
            : base(portName, PortType.Usb)
        {
        }
    }
}
