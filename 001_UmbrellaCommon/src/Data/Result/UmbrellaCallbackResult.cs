namespace Umbrella.Common.Data.Result
{
    /// <summary>
    /// Pairs a machine identifier with the outcome of a callback for that machine.
    /// </summary>
    public class UmbrellaCallbackResult
    {
        public string MachineId { get; set; }

        public CallbackResult Result { get; set; }
    }
}
