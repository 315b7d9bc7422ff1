namespace Umbrella.PF.Control.Phoenix
{
    /// <summary>
    /// The status the device's web API reports for each MIB item of a set request.
    /// </summary>
    public enum MibStatusCode
    {
        Success,
        InvalidArgument,
        NotWritable,
        NoSuchName,
        Other,
    }
}
