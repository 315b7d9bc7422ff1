/*
 * Lists file kinds, each member carrying its dotted extension string through the StringValue
 * attribute.
 */
using Umbrella.Common.Deployment;

namespace SettingFileEditor.Models.ETC.Files
{
    public enum ExtType
    {
        [StringValue(".json")]
        Json,

        [StringValue(".dpk")]
        Dpk,

        [StringValue(".edpk")]
        Edpk,

        [StringValue(".csv")]
        Csv,

        [StringValue(".zip")]
        Zip,
    }
}
