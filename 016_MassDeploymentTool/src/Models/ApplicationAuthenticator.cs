/*
 * Gates use of the tool on EULA acceptance by keeping an empty marker file in a fixed subfolder of
 * the user's local application data folder. The file is named from a hash of the EULA file, so a
 * changed EULA has to be accepted again. Authenticate shows the dialog only when no marker exists,
 * and it creates the marker once the user accepts.
 */
using MassDeploymentTool.Services;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Umbrella.Common.Util;

namespace MassDeploymentTool.Models
{
    public static class ApplicationAuthenticator
    {
        public static bool AlreadyAccepted => File.Exists(GetEulaAgreedFilePath());

        public static bool Authenticate()
        {
            if (AlreadyAccepted)
            {
                return true;
            }

            // eulaアグリーしていない場合はeulaウィンドウを出す
            var window = new EulaWindowService(null);
            var result = window.ShowDialog();
            if (result)
            {
                AgreeToEula();
            }

            // Reports acceptance by whether the marker file now exists, not by the dialog result
            // alone.
            return AlreadyAccepted;
        }

        private static void AgreeToEula()
        {
            var file = new FileInfo(GetEulaAgreedFilePath());
            if (file.Directory != null && !file.Directory.Exists)
            {
                file.Directory.Create();
            }
            File.Create(file.FullName).Dispose();
        }

        private static string GetEulaAgreedFilePath()
        {
            var directoryPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Contoso\\deploytool\\MassDeploymentTool");

            var hash = MdtEulaUtil.GetEulaFileHash();
            // Bytes become lowercase hex with no padding, so {0x0A, 0xFF} yields
            // "eula_agreed_aff". An empty hash makes Aggregate throw.
            string hashString = "eula_agreed_" + hash.Select(b => b.ToString("x", CultureInfo.InvariantCulture)).Aggregate((a, b) => a + b);

            return Path.Combine(directoryPath, hashString);
        }
    }
}
