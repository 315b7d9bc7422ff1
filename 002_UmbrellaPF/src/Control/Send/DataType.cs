namespace Umbrella.PF.Control.Send
{
    /// <summary>
    /// The kind of data sent to a device; it decides the path (web API or port 9100) and how the
    /// answer is read.
    /// </summary>
    public enum DataType
    {
        Other,
        Pjl,
        Pjlf,
        Pclf,
        Firmware,
        RawDataEncrypted,
        Ssf,
    }
}
