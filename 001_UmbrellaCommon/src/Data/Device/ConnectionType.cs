namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// The type specified when acquiring device information.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Get device information directory from network.
        /// </summary>
        Network = 0,

        /// <summary>
        /// Get device information indirect by connecting to the client PC.
        /// </summary>
        Usb = 1,

        /// <summary>
        /// Get device information indirect from MR Proxy. 
        /// </summary>
        MRProxy = 2,

        /// <summary>
        /// Get device information indirect from Cloud Connector.
        /// </summary>
        CloudConnection = 3,

        /// <summary>
        /// Get device information from EDGE clint.
        /// </summary>
        EdgeClient = 4,
        Azure = CloudConnection,
        AzureWithoutWeb = EdgeClient,
        AzureClient = EdgeClient,
        AzureIot = EdgeClient,
        UsbStandard = Usb,
        // used by 002 (release connections, never deployed to)
        PreRelease = 5,
        GeneralRelease = 6,
        // used by 010 (the service)
        WakeUp = 7, WebSocket = 8, Direct = Network, ClientCloud = EdgeClient,
        // used by 014
        MasterModeAzure = 9,
        Mqtt,
        Network1,
        Wired,
    }
}
