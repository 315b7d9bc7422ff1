/*
 * Declares the updateschema verb, which takes only what LogOption supplies.
 */
using CommandLine;
using System.Linq;

namespace Umbrella.Common.Deployment
{
    [Verb("updateschema", HelpText = "Download update_config.json from update server")]
    public class UpdateSchemaOptions : LogOption
    {
    }
}
