/*
 * Holds the key under which ConfigurationSectionTransferredFilesExport reads its output count
 * setting.
 */
namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    public class ConfigConstantsTransferredFilesExport
    {
        #region const for configuration

        // anchor string
        public const string OutputCount = "output_count";

        #endregion
    }
}
