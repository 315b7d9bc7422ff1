/*
 * Fallback port of type Etc whose destination is its name.
 */
namespace Umbrella.PF.Interface.Printer
{
    public class ETCPort : CommonPort
    {
        public ETCPort(string portName) 
            : base(portName, PortType.Etc)
        {
        }
    }
}
