/*
 * Declares the getoauthtoken verb, adding --provider to what LogOption supplies.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("getoauthtoken", HelpText = "Gets OAuth token.")]
    public class GetOAuthTokenOptions : LogOption
    {
        [Option("provider", HelpText = "Specifies the provider of OAuth token.")]
        public string Provider { get; set; }
    }
}
