/*
 * Opens a package file, optionally decrypting it with a password, and returns the text of the
 * single JSON entry inside it, or null when the package yields no data or holds zero or several
 * .json entries.
 */
using System.Linq;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util.Deploy;

namespace MassDeploymentTool.Models
{
    public static class DpkFileManager
    {

        public static string GetSettingJson(string dpkFilePath, string password = null)
        {
            // A null or empty password means no decryption info is passed to the extractor.
            var encryptInfo = !string.IsNullOrEmpty(password) ?
                new FilePackager.EncryptInfo(FilePackager.Model.NHSO2) { Password = password } : null;

            var data = FilePackager.ExtractDpkData(new SettingFileData(new System.IO.FileInfo(dpkFilePath), null).Contents, encryptInfo);
            if (data == null)
                return null;

            var jsons = data.Where(d => d.Name.EndsWith(".json", System.StringComparison.InvariantCultureIgnoreCase));
            if (jsons.Count() != 1)
                return null;

            return jsons.First().ReadAllText();
        }
    }
}
