/*
 * Export section with a single output count read from the output_count key, kept between 1 and 255
 * and defaulting to 30; the setter is private, so outside code cannot change it.
 */
using System;
using log4net;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [Serializable]
    public class ConfigurationSectionTransferredFilesExport : ConfigurationSectionBase
    {
        /// <summary>
        /// output_count
        /// </summary>
        [SectionKey(ConfigConstantsTransferredFilesExport.OutputCount, false)]
        [ValidationValue(1, 255)]
        public int OutputCount { get; private set; } = 30;
    }
}
