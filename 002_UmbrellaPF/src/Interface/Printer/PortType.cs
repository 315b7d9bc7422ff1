namespace Umbrella.PF.Interface.Printer
{
    /// <summary>
    /// Printer port type.
    /// </summary>
    public enum PortType
    {
        /// <summary>
        /// Port type is USB.
        /// </summary>
        Usb = 0,
        
        /// <summary>
        /// Port type is Network.
        /// </summary>
        Net,

        /// <summary>
        /// Port type is etc.
        /// </summary>
        Etc,
    }
}
