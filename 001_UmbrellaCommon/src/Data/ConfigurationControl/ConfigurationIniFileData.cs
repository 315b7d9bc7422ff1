/*
 * Holds one process-wide ConfigurationIniFileData, created when the type initializes. The private
 * constructor leaves GetInstance as the only way to reach it.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Configuration情報（setting.ini）格納用クラス
    /// </summary>
    [Serializable]
    public class ConfigurationIniFileData
    {
        //...............................................................
        //  Fields
        //...............................................................
        private static readonly ConfigurationIniFileData Instance = new ConfigurationIniFileData();

        //...............................................................
        //  Accessors
        //...............................................................
        public ConfigurationControl Control { get; set; }

        /// <summary>
        /// Returns the same object on every call. Its Control property is null until some caller
        /// assigns it.
        /// </summary>
        public static ConfigurationIniFileData GetInstance()
        {
            return Instance;
        }

        //...............................................................
        //  Private methods
        //...............................................................
        private ConfigurationIniFileData()
        {
        }
    }
}
