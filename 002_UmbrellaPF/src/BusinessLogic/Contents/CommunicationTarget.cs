namespace Umbrella.PF.BusinessLogic.Contents
{
    /// <summary>
    /// Which devices a refresh reaches: those on the network, those on USB, or both.
    /// </summary>
    public enum CommunicationTarget
    {
        Both = 0,
        Network = 1,
        Usb = 2,
        // used by 010 (the service)
        NetworkOnly = Network, UsbOnly = Usb, wire = Network, wireless = Network,

    }
}
