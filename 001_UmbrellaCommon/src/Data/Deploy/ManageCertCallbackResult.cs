using System.Text.Json;
using System.Text.Json.Serialization;

namespace Umbrella.Common.Data.Deploy
{
    /// <summary>
    /// Adds no members to UmbrellaCallbackResult; it only names a distinct type.
    /// </summary>
    public class ManageCertCallbackResult : Result.UmbrellaCallbackResult
    {
    }
}
