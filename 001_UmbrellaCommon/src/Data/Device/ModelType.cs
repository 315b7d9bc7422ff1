namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// Model type. 
    /// Ads : Attendance device. 
    /// Cds : Cash Drawer. 
    /// Label : Label printer.
    /// </summary>
    public enum ModelType
    {
        /// <summary>
        /// Unknown is the last value (6), not 0, so default(ModelType) is Ink.
        /// </summary>
        Ink = 0,
        Laser = 1,
        Cobra = 2,
        Ads = 3,
        Cds = 4,
        Label = 5,
        Unknown = 6,
        LabelPrinter = Label,
        // printers without the standby-state check (002 BusinessLogic SnmpFunction.IsDeviceBusyAsync)
        Printer = 7,
        A3 = 8,
        Postscript = 9,
        // used by 002 (device search, deploy checks)
        ADSUSB = 10,
        System = 11,
        SecurePrint = 12,
        // used by 002 (USB discovery)
        ML = 13,
        Mfc = 14,
        InkJet = Ink,
        NONE = Unknown,
        // used by 010 (the service)
        LabelMedia = Label, LargeFormat = A3, Product = Unknown,
        // read by 004 (remote deployment): a model it does not deploy to
        Workplace = 21,
        // used by 014
        Linux = 15,
        // used by 002 (firmware update setup: USB printers take no PML set)
        USBPrinter = 16,
        // used by 002 (CryptPJL: models that take it without the busy check)
        HS = 17,
        // Read by 007 (SettingCommand): a paper model that only allows read-only deployment.
        OdmPaper = 20,
        // used by 002 (CustomUiDeploy: models reached through the ADS USB device)
        System17 = 18,
        // used by 002 (Light Solution over USB: models read through the ADS PJL path)
        IPDS = 19,
    }
}
