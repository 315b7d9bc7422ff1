using System.IO;
using System.Text;
using Newtonsoft.Json;
using Umbrella.Common.Deployment;
using Umbrella.Common.Util.Deploy;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    /// <summary>
    /// A deploy key file: the device password and the setting package (.edpk) password, kept
    /// encrypted with the key file's own password, so that commands can be given the file instead
    /// of the passwords.
    /// </summary>
    public class DeployKey
    {
        public string DevicePassword { get; set; }

        public string EdpkPassword { get; set; }

        public DeployKey(string devicePassword, string edpkPassword)
        {
            DevicePassword = devicePassword;
            EdpkPassword = edpkPassword;
        }

        /// <summary>
        /// Writes the key to path, encrypted with keyPassword.
        /// </summary>
        public void Save(string path, string keyPassword)
        {
            var plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
            File.WriteAllBytes(path, FilePackager.EncryptDpkData(plain, new FilePackager.EncryptInfo { Password = keyPassword ?? string.Empty }));
        }

        /// <summary>
        /// Opens the key file the option names; null when it names none. A wrong key password
        /// throws (System.Security.Cryptography.CryptographicException).
        /// </summary>
        public static DeployKey Open(IDeployKeyOption option)
        {
            if (string.IsNullOrEmpty(option?.DkeyFilePath))
            {
                return null;
            }
            var plain = FilePackager.DecryptEdpkData(File.ReadAllBytes(option.DkeyFilePath), new FilePackager.EncryptInfo { Password = option.DkeyPassword ?? string.Empty });
            return JsonConvert.DeserializeObject<DeployKey>(Encoding.UTF8.GetString(plain));
        }
    }
}
