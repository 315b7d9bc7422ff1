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
        Postscript = 9
    }
}
