using Umbrella.Common.Deployment;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// Command-line switches the program reads at start.
    /// </summary>
    public enum CommandLineOperationType
    {
        [StringValue("/Debug")]
        Debug,
        [StringValue("/LangTest")]
        LanguageTest,
        [StringValue("/SelectLang")]
        SelectLang
    }
}
