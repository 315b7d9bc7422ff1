/*
 * Carries one command between applications: the Azure profile and proxy sections, a target Uri
 * that defaults to empty, and action parameters as one string or a list, both null until set.
 */
using Umbrella.Common.Data.ConfigurationControl;
using System.Collections.Generic;

namespace Umbrella.Common.ApplicationCommunication.Command
{
    /// <summary>
    /// アプリケーション間の通信で使用するクラス。
    /// </summary>
    public class AzureCommandData
    {
        public ConfigurationSectionAzureProfile Profile { get; set; }
        public ConfigurationSectionProxy Proxy { get; set; }

        public string Uri { get; set; } = string.Empty;
        public string ActionParamString { get; set; }
        public List<string> ActionParamList { get; set; }
    }
}
