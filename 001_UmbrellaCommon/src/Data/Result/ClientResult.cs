/*
 * Callback result that also carries file content as bytes and the name to save it under.
 */
namespace Umbrella.Common.Data.Result
{
    [System.Serializable]
    public class ClientResult : UmbrellaCallbackResult
    {
        public byte[] Content { get; set; }
        public string OutputFileName { get; set; }

        public ClientResult() { }
    }
}
