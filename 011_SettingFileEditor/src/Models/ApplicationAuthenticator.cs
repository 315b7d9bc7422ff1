using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Umbrella.Common.Util;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// Acceptance is recorded by a marker file whose name includes the EULA hash, so a changed EULA
    /// needs new acceptance.
    /// </summary>
    public static class ApplicationAuthenticator
    {
        /// <summary>
        /// Get whether EULA has already been accepted.
        /// </summary>
        public static bool AlreadyAccepted => File.Exists(GetEulaAgreedFilePath());

        /// <summary>
        /// Get eula agreed filepath with the eula hash in it.
        /// </summary>
        /// <returns>Path to the agreed filepath.</returns>
        private static string GetEulaAgreedFilePath()
        {
            var mdtFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Contoso\deploytool\MassDeploymentTool");
            // Each hash byte is written as lowercase hex without padding, for example 0x0A gives
            // "a" and 0xFF gives "ff".
            var mdtEulaAgreedFileName = $"eula_agreed_{MdtEulaUtil.GetEulaFileHash().Select(b => b.ToString("x", CultureInfo.InvariantCulture)).Aggregate((a, b) => a + b)}";

            return Path.Combine(mdtFolder, mdtEulaAgreedFileName);
        }
    }
}
