/*
 * Base for the loader and saver, supplying the default settings file setting.ini inside the folder
 * given by AppInfo.UserFolder.
 */
using System.IO;
using Umbrella.Common.Data;
using Umbrella.Common.Util;

namespace Bralenix.Models.Configurations
{
    public abstract class ConfigurationFileCommon
    {
        /// <summary>
        /// デフォルトの設定ファイルのディレクトリパス
        /// </summary>
        protected string DefaultConfigurationFileDirectoryPath => AppInfo.UserFolder;

        /// <summary>
        /// デフォルトの設定ファイルパス
        /// </summary>
        public string DefaultConfigurationFilePath => Path.Combine(DefaultConfigurationFileDirectoryPath, "setting.ini");
    }
}
